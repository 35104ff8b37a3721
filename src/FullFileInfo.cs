using System.Diagnostics.CodeAnalysis;
using System.IO;

using Microsoft.Win32.SafeHandles;

/// <summary>
///   File information holding cached values for files of any size.
/// </summary>
public sealed class FullFileInfo : FileInfoRecord, IFileInfoLoader
{
  private long size;
  private long sizeOnDisk;

  public FullFileInfo(long size)
  {
    Size = size;
  }

  public override long Size
  {
    get => size;
    set => size = value;
  }

  /// <summary>
  ///   Gets the number of bytes that are allocated for storing the file on the disk (physical size), rounded up to the
  ///   cluster size.
  /// </summary>
  /// <returns>The number of bytes that are allocated for storing the file on the disk.</returns>
  public override long GetSizeOnDisk(ChangeEntry entry)
  {
    if (Attributes == (FileAttributes) int.MinValue)
      Load(entry, false, null);

    return sizeOnDisk;
  }

  /// <summary>Do not call explicitly.</summary>
  protected override void LoadDetails(ChangeEntry entry, bool forceRefresh, SafeFileHandle handle)
  {
    if (handle.IsInvalid || !LoadFromHandle(entry, handle))
    {
      entry.IsDirty = true;
      return;
    }

    if (LinkCount == 0) // No links found, so check for links anyway.
      forceRefresh = true;

    if (forceRefresh || LinkCount < 0) // Shared file link count not set OR refresh.
      LinkCount = !entry.IsSymlink ? FileAttributeHelper.GetLinkCount(handle) : 0;

    // Init
    sizeOnDisk = Size;

    var clusterSize = entry.ParentRoot.ClusterSize;

    var allocatedLength = !entry.IsSymlink ? FileAttributeHelper.GetAllocatedSize(NativePath.ToPathString(entry.NativeFullPath)) : new long?(0);

    sizeOnDisk = allocatedLength.GetValueOrDefault(Size);

    if (sizeOnDisk < Size && sizeOnDisk > 0)
      // If zero, it was not set differently.
      IsSizeCapped = true;

    // At this stage determine the sizeOnDisk, rounded by the cluster size.
    sizeOnDisk = clusterSize == 4096
      ? (sizeOnDisk + 4096 - 1) / 4096 * 4096
      : (sizeOnDisk + clusterSize - 1) / clusterSize * clusterSize;
  }

  /// <summary>Do not call explicitly.</summary>
  public override bool LoadFromHandle(ChangeEntry entry, SafeFileHandle handle)
  {
    if (!FileAttributeHelper.TryGetStatus(handle, out var info))
      return false;

    LastWriteTime = info.LastWriteTime;
    Attributes    = (FileAttributes) info.Attributes;
    VolumeSerial  = info.VolumeSerial;
    FileIndex     = info.FileIndex;
    Size          = info.Length;

    return true;
  }
}

/// <summary>Extension methods for <see cref="ChangeEntry" />.</summary>
public static class EntryExtensions
{
  public static string GetLinkTarget(this ChangeEntry entry)
  {
    if (entry is {IsPlaceholder: true} and RenameEntry renameEntry)
    {
      return renameEntry.LinkTarget;
    }

    return string.Empty;
  }

  public static string GetArchivePath(this ChangeEntry entry)
  {
    if (entry is {IsPlaceholder: true} and ArchiveEntry archiveEntry)
    {
      return archiveEntry.BasePath;
    }

    return string.Empty;
  }

  public static bool IsPresent([NotNullWhen(true)] this ChangeEntry entry)
  {
    return entry != null;
  }
}
