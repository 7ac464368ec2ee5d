/*
 * Turns a past DateTime into a short localized "time since" label for file progress, stepping from
 * seconds through minutes, hours and yesterday before falling back to a formatted date.
 */
using System;
using Welletec.Cloud.UI.Localization;

namespace Welletec.Cloud.UI.Models
{
    public static class FileProgressDateExtension
    {
        public static string ToTimeSinceString(this DateTime value)
        {
            // Raw ticks are subtracted, so the DateTimeKind of value is ignored; a future value
            // gives a negative span, which falls into the just-now case.
            TimeSpan difference = new TimeSpan(DateTime.Now.Ticks - value.Ticks);

            if (difference.TotalSeconds < 1)
            {
                return Strings.FileProgressJustNow;
            }

            if (difference.TotalSeconds < 60)
            {
                return $"{difference.Seconds} {Strings.FileProgressSecAgo}";
            }

            if (difference.TotalSeconds < 3600)
            {
                return $"{difference.Minutes} {Strings.FileProgressMinAgo}";
            }

            if (difference.TotalSeconds < 86400)
            {
                //1 hours or greater, today
                return $"{difference.Hours} {Strings.FileProgressHrAgo}";
            }

            if (difference.TotalSeconds < 172800)
            {
                //1 day or greater , yesterday
                return Strings.FileProgressYesterday;
            }

            return value.ToString(Strings.FileProgressDateDisplay);
        }
    }
}
