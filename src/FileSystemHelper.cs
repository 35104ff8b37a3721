using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

/// <summary>
///   Opens and describes entries inside a container file (a zip archive); the entry path is given relative
///   to the container, optionally behind its "{braced}" root.
/// </summary>
public static class FileSystemHelper
{
  /// <summary>Opens the entry as a seekable copy in memory; null when it is missing or larger than maxLength.</summary>
  public static Stream OpenFile(string container, string entryPath, int maxLength)
  {
    using (var archive = ZipFile.OpenRead(container))
    {
      var entry = FindEntry(archive, entryPath);
      if (entry == null || entry.Length > maxLength)
        return null;

      var copy = new MemoryStream((int) entry.Length);
      using (var stream = entry.Open())
        stream.CopyTo(copy);

      copy.Position = 0;
      return copy;
    }
  }

  /// <summary>Opens the entry for comparing, as <see cref="OpenFile" /> does, without a size limit below 2 GB.</summary>
  public static Stream OpenExtendedStream(string container, string entryPath, int bufferSize)
  {
    return OpenFile(container, entryPath, int.MaxValue);
  }

  /// <summary>The size, attributes and time of the entry; null when it cannot be read.</summary>
  public static IFileStats GetFileStats(string container, string entryPath)
  {
    try
    {
      using (var archive = ZipFile.OpenRead(container))
      {
        var entry = FindEntry(archive, entryPath);
        return entry == null ? null : new EntryStats(entry, container);
      }
    }
    catch (Exception ex)
    {
      ErrorLogger.LogException(ex, container);
      return null;
    }
  }

  private static ZipArchiveEntry FindEntry(ZipArchive archive, string entryPath)
  {
    var name = (entryPath ?? string.Empty).Replace('\\', '/');
    if (ArchiveEntry.IsBracedName(name))
    {
      var end = name.IndexOf(ArchiveEntry.Braces[1]);
      name = end < 0 ? string.Empty : name.Substring(end + 1);
    }

    name = name.Trim('/');
    return archive.Entries.FirstOrDefault(e => string.Equals(e.FullName.Trim('/'), name, StringComparison.OrdinalIgnoreCase));
  }

  private sealed class EntryStats : IFileStats
  {
    public EntryStats(ZipArchiveEntry entry, string container)
    {
      ByteLength    = entry.Length;
      Attributes = entry.ExternalAttributes & 0xFFFF;
      Hash          = string.Empty;
      LastWriteTime = entry.LastWriteTime;
      AllocatedSize = entry.CompressedLength;
      Path          = container + System.IO.Path.DirectorySeparatorChar + entry.FullName;
    }

    public long ByteLength { get; }
    public int Attributes { get; }
    public string Hash { get; }
    public DateTimeOffset LastWriteTime { get; }
    public long AllocatedSize { get; }
    public string Path { get; }
  }
}
