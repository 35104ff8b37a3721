using System;
using System.IO;
using System.Text;

/// <summary>
///   Text and tests for drive features and file attributes.
/// </summary>
public static class DriveInfoFormatter
{
  /// <summary>Appends the names of the features that are set, separated by ", ".</summary>
  public static void AppendSystemFeatures(FileAttributeHelper.AccessFlags flags, StringBuilder builder)
  {
    var first = true;
    foreach (FileAttributeHelper.AccessFlags flag in Enum.GetValues(typeof(FileAttributeHelper.AccessFlags)))
    {
      if (flag == FileAttributeHelper.AccessFlags.None || (flags & flag) != flag)
        continue;

      if (!first)
        builder.Append(", ");
      builder.Append(flag);
      first = false;
    }
  }

  public static bool IsReparsePoint(FileAttributes attributes)
  {
    return (attributes & FileAttributes.ReparsePoint) != 0;
  }
}
