using System;

namespace Welletec.Cloud.CloudSyncEngine
{
    public static class CseExtensions
    {
        /// <summary>
        /// The date as a FILETIME split into its low and high 32-bit halves.
        /// </summary>
        public static System.Runtime.InteropServices.ComTypes.FILETIME ToFileTimeStruct(DateTime dateTime)
        {
            var fileTime = dateTime.ToFileTime();
            return new System.Runtime.InteropServices.ComTypes.FILETIME
            {
                dwLowDateTime = unchecked((int)(fileTime & 0xFFFFFFFF)),
                dwHighDateTime = unchecked((int)(fileTime >> 32))
            };
        }
    }
}
