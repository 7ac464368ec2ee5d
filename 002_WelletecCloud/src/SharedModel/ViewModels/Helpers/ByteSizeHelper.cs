/*
 * Formats a byte count as text in the largest unit among TB, GB and MB whose value is at least
 * one, falling back to KB. It uses Humanizer format strings with a chosen number of decimals. The
 * two public formatters differ only in whether a space comes before the unit, and CheckIfEqual
 * compares two sizes by their formatted text.
 */
using ByteSizeLib;
using Humanizer;

namespace Welletec.Cloud.SharedModel.ViewModels.Helpers;

public static class ByteSizeHelper
{
    public static string HumanizeByte(DecimalPlaces decimalPlaces, double totalspace)
    {
        var decimalFormat = GetDecimalFormat(decimalPlaces);

        // Units are tested from largest down, so 1.5 GB with TwoDecimal gives '1.5 GB' instead of
        // a figure in MB.
        if (ByteSize.FromBytes(totalspace).TeraBytes >= 1)
        {
            return totalspace.Bytes().Humanize(decimalFormat + " TB");
        }

        if (ByteSize.FromBytes(totalspace).GigaBytes >= 1)
        {
            return totalspace.Bytes().Humanize(decimalFormat + " GB");
        }

        if (ByteSize.FromBytes(totalspace).MegaBytes >= 1)
        {
            return totalspace.Bytes().Humanize(decimalFormat + " MB");
        }

        // Any positive size below 1 MB ends up here. Zero or negative input falls through to the
        // final '#0 KB' format.
        if (ByteSize.FromBytes(totalspace).KiloBytes > 0)
        {
            return totalspace.Bytes().Humanize(decimalFormat + " KB");
        }

        return totalspace.Bytes().Humanize("#0 KB");
    }

    public static string HumanizeByteWithoutSpace(DecimalPlaces decimalPlaces, double totalspace)
    {
        var decimalFormat = GetDecimalFormat(decimalPlaces);

        if (ByteSize.FromBytes(totalspace).TeraBytes >= 1)
        {
            return totalspace.Bytes().Humanize(decimalFormat + "TB");
        }

        if (ByteSize.FromBytes(totalspace).GigaBytes >= 1)
        {
            return totalspace.Bytes().Humanize(decimalFormat + "GB");
        }

        if (ByteSize.FromBytes(totalspace).MegaBytes >= 1)
        {
            return totalspace.Bytes().Humanize(decimalFormat + "MB");
        }

        if (ByteSize.FromBytes(totalspace).KiloBytes > 0)
        {
            return totalspace.Bytes().Humanize(decimalFormat + "KB");
        }

        return totalspace.Bytes().Humanize("#0KB");
    }

    private static string GetDecimalFormat(DecimalPlaces decimalPlaces)
    {
        // None, and any value not listed below, use '#', which rounds to a whole number; for
        // example, 1.6 GB becomes '2 GB'.
        var decimalFormat = "#";
        switch (decimalPlaces)
        {
            case DecimalPlaces.OneDecimal:
                decimalFormat = "0.#";
                break;

            case DecimalPlaces.TwoDecimal:
                decimalFormat = "0.##";
                break;

            case DecimalPlaces.ThreeDecimal:
                decimalFormat = "0.###";
                break;

            default: break;
        }
        return decimalFormat;
    }

    public static bool CheckIfEqual(double totalspace, double usedspace)
    {
        string totalHuman  = HumanizeByte(DecimalPlaces.TwoDecimal, totalspace);
        string usedHuman   = HumanizeByte(DecimalPlaces.TwoDecimal, usedspace);

        // Because the text is compared, sizes that round alike count as equal: 14.996 GB and 15 GB
        // both format as '15 GB'.
        return totalHuman.Equals(usedHuman);
    }
}
