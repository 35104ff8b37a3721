using System;
using System.IO;

using Microsoft.Win32.SafeHandles;

/// <summary>
///   Cached information of a physical file. Entries of files that share one inode may share one record.
/// </summary>
public abstract class FileInfoRecord : IFileInfoLoader
{
  private const int SelectedFlag = 0x1;
  private const int HiddenFlag = 0x2;
  private const int LockedFlag = 0x4;
  private const int MarkedFlag = 0x8;

  private int flags;
  private int blockCount = -1;
  private bool? isOpenable;

  /// <summary>Creates the record that holds a file of this size: a capped one below 4 GB, otherwise a full one.</summary>
  public static FileInfoRecord Create(long size)
  {
    return size <= uint.MaxValue ? new CappedFileInfo(size) : new FullFileInfo(size);
  }

  public abstract long Size { get; set; }

  public uint InodeNumber { get; set; }

  /// <summary>The number of links to the physical file; below 0 while it was not loaded.</summary>
  public int LinkCount { get; protected set; } = -1;

  public ulong FileIndex { get; set; }

  public uint VolumeSerial { get; set; }

  public DateTime LastWriteTime { get; set; }

  /// <summary>The attributes of the file; <c>(FileAttributes) int.MinValue</c> while they were not loaded.</summary>
  public FileAttributes Attributes { get; set; } = (FileAttributes) int.MinValue;

  public bool IsSizeCapped { get; set; }

  public bool IsSymlink { get; set; }

  public bool IsOpened { get; set; }

  /// <summary>Whether the file could be opened: as set, or else whether it was opened or its attributes were read.</summary>
  public bool IsOpenable
  {
    get => isOpenable ?? (IsOpened || Attributes != (FileAttributes) int.MinValue);
    set => isOpenable = value;
  }

  public bool IsRegularFile => Attributes != (FileAttributes) int.MinValue && (Attributes & (FileAttributes.Directory | FileAttributes.Device | FileAttributes.ReparsePoint)) == 0;

  public FileHash Group { get; set; } = FileHash.Empty;

  /// <summary>Loads the information through the handle, or through a handle opened here when none is given.</summary>
  public void Load(ChangeEntry entry, bool forceRefresh, SafeFileHandle handle)
  {
    if (handle != null)
    {
      LoadDetails(entry, forceRefresh, handle);
      return;
    }

    FileStream stream = null;
    try
    {
      stream = new FileStream(NativePath.ToPathString(entry.NativeFullPath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
      IsOpened = true;
    }
    catch (Exception)
    {
      IsOpened = false;
    }

    using (stream)
    {
      LoadDetails(entry, forceRefresh, stream?.SafeFileHandle ?? new SafeFileHandle(IntPtr.Zero, false));
    }
  }

  protected abstract void LoadDetails(ChangeEntry entry, bool forceRefresh, SafeFileHandle handle);

  public abstract bool LoadFromHandle(ChangeEntry entry, SafeFileHandle handle);

  public abstract long GetSizeOnDisk(ChangeEntry entry);

  /// <summary>Gets the number of fragments of the file; 1 when it is not known.</summary>
  public int GetBlockCount(ChangeEntry entry)
  {
    return blockCount < 0 ? 1 : blockCount;
  }

  public int GetLinkCount(ChangeEntry entry)
  {
    if (LinkCount < 0)
      Load(entry, false, null);

    return LinkCount;
  }

  public DateTime GetModifiedTime(ChangeEntry entry)
  {
    if (Attributes == (FileAttributes) int.MinValue)
      Load(entry, false, null);

    return LastWriteTime;
  }

  public void SetModifiedTime(DateTime dateTime)
  {
    LastWriteTime = dateTime;
  }

  public void SetFlags(int value)
  {
    flags = value;
  }

  public uint GetInfoNumber()
  {
    return InodeNumber;
  }

  #region IFileInfoLoader

  public uint FileId
  {
    get => InodeNumber;
    set => InodeNumber = value;
  }

  public int Index => (int) FileIndex;

  public FileHash ContentHash
  {
    get => Group;
    set => Group = value;
  }

  public bool IsSelected
  {
    get => (flags & SelectedFlag) != 0;
    set => flags = flags & ~SelectedFlag | (value ? SelectedFlag : 0);
  }

  public bool IsHidden
  {
    get => (flags & HiddenFlag) != 0;
    set => flags = flags & ~HiddenFlag | (value ? HiddenFlag : 0);
  }

  public bool IsReadOnly => Attributes != (FileAttributes) int.MinValue && (Attributes & FileAttributes.ReadOnly) != 0;

  public bool IsLocked
  {
    get => (flags & LockedFlag) != 0;
    set => flags = flags & ~LockedFlag | (value ? LockedFlag : 0);
  }

  public bool IsMarked
  {
    get => (flags & MarkedFlag) != 0;
    set => flags = flags & ~MarkedFlag | (value ? MarkedFlag : 0);
  }

  public long ByteCount
  {
    get => Size;
    set => Size = value;
  }

  public void SetFragmentsCount(int fragmentsCount)
  {
    blockCount = fragmentsCount;
  }

  public void SetTimestamp(DateTime dateTime)
  {
    SetModifiedTime(dateTime);
  }

  public int CompareByFileIndex(ChangeEntry entry)
  {
    return FileIndex.CompareTo(entry.Identity.FileIndex);
  }

  public int CompareBySize(ChangeEntry entry)
  {
    return Size.CompareTo(entry.Size);
  }

  public DateTime GetTimestamp(ChangeEntry entry)
  {
    return GetModifiedTime(entry);
  }

  public long GetLength(ChangeEntry entry)
  {
    return Size;
  }

  public void CopyTo(ChangeEntry target)
  {
    if (target is FileEntry entry)
    {
      entry.Group = Group;
      entry.SetModifiedTime(LastWriteTime);
    }
  }

  #endregion
}
