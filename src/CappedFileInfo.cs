using System;
using System.IO;

using Microsoft.Win32.SafeHandles;

/// <summary>
/// File information holding cached values for files smaller than 4 GB.
/// </summary>
public sealed class CappedFileInfo : FileInfoRecord, IFileInfoLoader
{
  private uint size;
  private uint sizeOnDisk;

  public CappedFileInfo(long size)
  {
    Size = size;
  }

  public override long Size
  {
    get { return size; }
    set
    {
      if (value > uint.MaxValue)
        throw new ArgumentOutOfRangeException(StringTable.Get(1353));

      size = (uint) value;
    }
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

    return sizeOnDisk == uint.MaxValue ? FileAttributeHelper.GetAllocatedSize(NativePath.ToPathString(entry.NativeFullPath)).GetValueOrDefault() : sizeOnDisk;
  }

  /// <summary>Do not call explicitly.</summary>
  protected override void LoadDetails(ChangeEntry entry, bool forceRefresh, SafeFileHandle handle)
  {
      if (handle.IsInvalid || !LoadFromHandle(entry, handle))
      {
        entry.IsDirty = true;
        return;
      }

      if (LinkCount == 0 && size > 1000) // No links found and size is larger than 1 KB, so check for links anyway.
        forceRefresh = true;

      if (forceRefresh || LinkCount < 0) // Shared file link count not set OR refresh.
        LinkCount = !entry.IsSymlink ? FileAttributeHelper.GetLinkCount(handle) : 0;

      // Init
      sizeOnDisk = size;

      var clusterSize = entry.ParentRoot.ClusterSize;

      if (clusterSize < size)
      {
        var allocatedLength = !entry.IsSymlink ? FileAttributeHelper.GetAllocatedSize(NativePath.ToPathString(entry.NativeFullPath)) : new long?(0);

        sizeOnDisk = (uint) Math.Min(allocatedLength.GetValueOrDefault(size), size);

        if (sizeOnDisk < size && sizeOnDisk > 0) // If zero, it was not set differently.
          IsSizeCapped = true;
      }

      // At this stage determine the sizeOnDisk, rounded by the cluster size; a size past the 32-bit maximum stays at it.
      sizeOnDisk = (uint) Math.Min(uint.MaxValue, clusterSize == 4096
        ? (sizeOnDisk + 4096L - 1) / 4096 * 4096
        : (sizeOnDisk + (long) clusterSize - 1) / clusterSize * clusterSize);

      if (LinkCount == 0 && size < 800)
        sizeOnDisk = 0;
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
    var length = info.Length;

    if (length != Size)
    {
      if (length > uint.MaxValue)
        entry.IsDirty = true;

      Size = length > uint.MaxValue ? uint.MaxValue : length;
    }

    return true;
  }
}
