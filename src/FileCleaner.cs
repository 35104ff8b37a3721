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

  /// <summary>
  ///   Moves the file to the user's trash, from where it can be restored: the recycle bin's stand-in, the
  ///   freedesktop.org trash folder (files/ and info/ under $XDG_DATA_HOME/Trash).
  /// </summary>
  public static void MoveToTrash(string path)
  {
    string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    if (string.IsNullOrEmpty(dataHome))
      dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
    string files = Path.Combine(dataHome, "Trash", "files");
    string info = Path.Combine(dataHome, "Trash", "info");
    Directory.CreateDirectory(files);
    Directory.CreateDirectory(info);

    string name = Path.GetFileName(path);
    for (int i = 2; File.Exists(Path.Combine(files, name)) || File.Exists(Path.Combine(info, name + ".trashinfo")); i++)
      name = Path.GetFileNameWithoutExtension(path) + "." + i + Path.GetExtension(path);

    string infoFile = Path.Combine(info, name + ".trashinfo");
    File.WriteAllText(infoFile, "[Trash Info]\nPath=" + Uri.EscapeUriString(path) + "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\n");
    try
    {
      File.Move(path, Path.Combine(files, name));
    }
    catch
    {
      File.Delete(infoFile);
      throw;
    }
  }
}
