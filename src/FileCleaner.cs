using System;
using System.IO;

/// <summary>
///   Tests for files and deletes them without throwing.
/// </summary>
public static class FileCleaner
{
  public static bool FileExists(string path)
  {
    return !string.IsNullOrEmpty(path) && File.Exists(path);
  }

  /// <summary>True when the path names an existing container file that "{braced}" entries live in.</summary>
  public static bool IsLinkPath(string path)
  {
    return FileExists(path);
  }

  /// <summary>Deletes the file, clearing a read-only attribute first.</summary>
  /// <returns>True when the file is gone afterwards.</returns>
  public static bool DeleteFile(string path)
  {
    try
    {
      if (File.Exists(path))
      {
        File.SetAttributes(path, FileAttributes.Normal);
        File.Delete(path);
      }

      return !File.Exists(path);
    }
    catch (Exception ex)
    {
      ErrorLogger.LogException(ex, path);
      return false;
    }
  }
}
