/*
 * Holds one repository's data for the backtrack repository list, along with read-only properties
 * that format it for display. The size is humanized to one decimal place, dates use the "MMM dd,
 * yyyy" pattern, and the device count takes a singular or plural label. Grouped mobile and tablet
 * entries show a device count or grouped text in place of the platform name.
 */
#nullable enable
using System;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.UI.Localization;



namespace Welletec.Cloud.UI.ViewModels;

public class BacktrackRepo
{
    public string? RepoName { get; set; }
    public string? DisplayName { get; set; }
    public string? Platform { get; set; }
    public DateTime? LastBacktrackDate { get; set; }
    public DateTime? BacktrackedToDate { get; set; }
    public long SizeInBytes { get; set; }
    public int NumberOfDevices { get; set; }
    public DateTime? FirstUpload { get; set; }
    public string? PlatformImage { get; set; }
    /// <summary>
    /// Grouping here is decided by the DisplayName text, while DeviceType decides by the Platform
    /// value.
    /// </summary>
    public bool IsMobileOrTablet => DisplayName.Equals("Mobile devices")
                                  || DisplayName.Equals("Tablet devices");
    public bool IsBacktracked => LastBacktrackDate.HasValue;
    public string? DisplaySize => BytesToString(SizeInBytes);
    public bool IsSelected { get; set; }

    public string DisplayBacktrackedOn =>
        $"{Strings.LastbacktrackText} {FormatDate(LastBacktrackDate)}" +
        $" {Strings.BacktrackedToText} {FormatDate(BacktrackedToDate)}";

    /// <summary>
    /// Only a count of exactly 1 takes the singular label; 0 and 2 or more take the plural.
    /// </summary>
    public string DisplayNumberOfDevices => NumberOfDevices != 1
        ? $"{NumberOfDevices} {Strings.BacktrackRepoDevices}"
        : $"{NumberOfDevices} {Strings.BacktrackRepoDevice}";

    public string DisplayDeviceType => DeviceType();

    /// <summary>
    /// Grouped mobile and tablet entries show their device count, and every other entry shows its
    /// platform name.
    /// </summary>
    public string RepositoryType() => DisplayName switch
    {
        "Mobile devices" => DisplayNumberOfDevices,
        "Tablet devices" => DisplayNumberOfDevices,
        _ => Platform
    };

    private string DeviceType()
    {
        if (Platform.Equals("Mobile")) return Strings.GroupedMobileDevicesBacktracked;
        return Platform.Equals("Tablet") ? Strings.GroupedTabletDevicesBacktracked : Platform;
    }

    private static string BytesToString(double bytes) =>
        ByteSizeHelper.HumanizeByte( DecimalPlaces.OneDecimal , bytes);

    /// <summary>
    /// A missing date becomes an empty string, so DisplayBacktrackedOn still contains both labels,
    /// with nothing after them.
    /// </summary>
    private static string? FormatDate(DateTime? date) => !date.HasValue
        ? string.Empty
        : date?.ToString("MMM dd, yyyy");
}
