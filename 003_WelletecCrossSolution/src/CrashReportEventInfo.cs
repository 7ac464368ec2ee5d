/*
 * Holds the string fields of one crash report event, all readable and settable, so
 * CrashReportEventInfoStorage can write the whole record to a JSON file and read it back.
 */
namespace Welletec.CrossSolution
{
    public class CrashReportEventInfo
    {
        public string  Lcid { set; get; }
        public string  HashedLcid { set; get; }
        public string  Os { set; get; }
        public string  AppVersion { set; get; }
        public string  CustomerName { set; get; }
        public string  CustomerEmail { set; get; }
        public string  Culprit { set; get; }
        public string  ExceptionType { set; get; }
        public string  AppName { set; get; }
        public string  CrashReportName { set; get; }
    }
}
