/*
 * Turns a signed byte count into text with a binary unit. The magnitude picks bytes or the KiB,
 * MiB or GiB label, and FormatWithUnit prints values that are nearly whole as integers.
 */
using System;
using System.Globalization;

public static class FileSizeFormatter
{
    public static string FormatByteSize(long size)
    {
        string result;
        // Negative sizes use the same thresholds through absSize, but the value shown keeps its
        // sign.
        long absSize = Math.Abs(size);

        if (absSize < 1024)
        {
            result = FormatWithUnit(size, Labels.Bytes);
        }
        else if (absSize < 1024*1024)
        {
            result = FormatWithUnit((double) size/1024, Labels.KiB);
        }
        else if (absSize < 1024*1024 * 1024)
        {
            result = FormatWithUnit((double) size / (1024 * 1024), Labels.MiB);
        }
        else
        {
            result = FormatWithUnit((double) size / ((long)1024 * 1024 * 1024), Labels.GiB);
        }

        return result;
    }
    private static string FormatWithUnit(double value, string unit)
    {
        string result;

        long wholeValue =   (long) value;
        // Values within 0.005 of their truncated whole part print as that integer plus a space.
        // For example, 1536 bytes gives 1.5, which takes the format-string path.
        double fraction = Math.Abs(wholeValue - value);
        if (fraction >= 0.005)
        {
            result = value.ToString(StringTable.Get(1224), CultureInfo.CurrentCulture) + unit;
        }
        else
        {
            result = wholeValue+ " " + unit;
        }

        return result;

    }
}
