/*
 * Builds the widths and label texts of a storage bar from byte counts, passing unit formatting to
 * ByteSizeHelper and wrapping the results in localized strings.
 */
using Welletec.Cloud.UI.Localization;

namespace Welletec.Cloud.SharedModel.ViewModels.Helpers;

public class StorageBarHelper
{
    /// <summary>
    /// Added to every computed width, so even zero usage draws one unit wide.
    /// </summary>
    private static int buffer = 1;

    public static double CalculateWidth(double usedStorage, double actualWidth, double totalStoarge)
    {
        // For example, 5 GB used of 20 GB on a bar 200 wide gives 5*200/20+1 = 51. This is double
        // division, so a zero total gives infinity or NaN instead of an exception.
        return (usedStorage * actualWidth / totalStoarge) + buffer;
    }

    public static string GetLeftLabelText(double storageValue)
    {
        string storagePlanName = ToHumaizedString(DecimalPlaces.None, storageValue);
        return string.Format(Strings.OnBoardingAddDeviceStoragePlan, storagePlanName);
    }

    /// <summary>
    /// This method derives format from planName for Add Colleciton PopUp's Storage Bar Title
    /// </summary>
    /// <param name="planName"></param>
    /// <returns>Currently used as-is format(Ex - 15GB)</returns>
    public static string GetLeftLabelText(string planName)
    {
        return string.Format(Strings.OnBoardingAddDeviceStoragePlan, planName);
    }

    public static string GetLeftLabelPlanName(string planName)
    {
        return planName;
    }

    public static string GetRightLabelText(double usedStorage, double totalStoarge, bool isdecimalused=true)
    {
        // Used storage gets one decimal unless isdecimalused is false, and the total never gets
        // one; for example, '1.5 GB / 15 GB'.
        return ToHumaizedString(isdecimalused ? DecimalPlaces.OneDecimal : DecimalPlaces.None, usedStorage) + " / " + ToHumaizedString(DecimalPlaces.None, totalStoarge);
    }

    public static string GetOverPlanLimitText(double totalStorage)
    {
        return ToHumaizedString(DecimalPlaces.OneDecimal, totalStorage) + " " + Strings.StorageBarUsedMessage;
    }

    public static string GetUnlimitedText(double usedStorage)
    {
        return ToHumaizedString(DecimalPlaces.OneDecimal, usedStorage) + " " + Strings.StorageBarUsedMessage;
    }

    public static string ToHumaizedString(DecimalPlaces decimalPlaces, double bytes)
    {
        return ByteSizeHelper.HumanizeByte(decimalPlaces, bytes);
    }

    public static bool CheckIfEqual(double total, double used)
    {
        return ByteSizeHelper.CheckIfEqual(total, used);
    }

    public static bool CheckFullStorage(double total, double used)
    {
        // Full means equal as displayed at two decimals, or strictly more used than the total.
        return ByteSizeHelper.CheckIfEqual(total, used) || used > total;
    }
}
