/*
 * Translates a Windows time zone id into its IANA equivalent using TimeZoneConverter, returning
 * null when no mapping exists.
 */
using Welletec.Cloud.Abstractions.Backtrack;
using TimeZoneConverter;

namespace Welletec.Cloud.UI.Platform;

public class WindowsTimezoneConverterService : ITimezoneConverterService
{
    public string FindIanaTimezone(string timezoneId)
    {
        if (!TZConvert.TryWindowsToIana(timezoneId, out var olsonTimeZoneId))
        {
            return null;
        }

        return olsonTimeZoneId;
    }
}
