namespace Welletec.Cloud.Abstractions.Backtrack
{
    /// <summary>
    /// Converts a time zone id of the host into its IANA id.
    /// </summary>
    public interface ITimezoneConverterService
    {
        string FindIanaTimezone(string timezoneId);
    }
}
