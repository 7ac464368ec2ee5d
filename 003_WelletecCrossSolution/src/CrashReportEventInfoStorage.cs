/*
 * Saves a CrashReportEventInfo as JSON to a file and loads it back with a default Newtonsoft.Json
 * serializer; Save and Read share nothing but the file path the caller passes.
 */
using Newtonsoft.Json;
using System.IO;

namespace Welletec.CrossSolution
{
    public class CrashReportEventInfoStorage
    {
        public void Save(CrashReportEventInfo userInfo, string userDataFilePath)
        {
            // File.CreateText overwrites any existing file at this path, so each save replaces the
            // previous record.
            using (StreamWriter sw = File.CreateText(userDataFilePath))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(sw, userInfo);
            }
        }

        public CrashReportEventInfo Read(string userDataFilePath)
        {
            using (StreamReader sw = new StreamReader(userDataFilePath))
            using (JsonTextReader reader = new JsonTextReader(sw))
            {
                var serializer = new JsonSerializer();
                
                // Properties absent from the JSON stay null on the returned object.
                var data = serializer.Deserialize<CrashReportEventInfo>(reader);

                return data;

            }
        }
    }
}
