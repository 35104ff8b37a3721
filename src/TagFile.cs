using System;
using System.IO;
using System.Linq;

/// <summary>
///   Opens media files with TagLib and describes their tags.
/// </summary>
public static class TagFile
{
  /// <summary>Reads the file through a read-only stream; with leaveOpen the caller disposes the stream.</summary>
  public static TagLib.File CreateFromPath(string path, bool leaveOpen)
  {
    var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
    try
    {
      return TagLib.File.Create(new StreamFileAbstraction(path, stream, leaveOpen));
    }
    catch
    {
      stream.Dispose();
      throw;
    }
  }

  /// <summary>Reads the data of the stream; the name tells the file type.</summary>
  public static TagLib.File CreateFromStream(Stream stream, string name, bool leaveOpen)
  {
    return TagLib.File.Create(new StreamFileAbstraction(name, stream, leaveOpen));
  }

  /// <summary>True when TagLib reads files with this extension (given with or without the dot).</summary>
  public static bool IsTagged(string extension)
  {
    var name = (extension ?? string.Empty).TrimStart('.');
    return name.Length > 0 && TagLib.SupportedMimeType.AllExtensions.Contains(name, StringComparer.OrdinalIgnoreCase);
  }

  /// <summary>The tag summary of the entry's file; empty when it has none or cannot be read.</summary>
  public static string ReadTags(ChangeEntry entry)
  {
    try
    {
      using (var file = CreateFromPath(NativePath.ToPathString(entry.NativeFullPath), false))
        return TrackTagInfo.BuildTagText(file.Tag);
    }
    catch (Exception)
    {
      return string.Empty;
    }
  }
}
