using Microsoft.Win32.SafeHandles;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>
///   A file found during a scan, with its path, shared file information and packed state flags.
/// </summary>
public sealed class FileEntry : ChangeEntry
{
  public const string ReparsedPathError = "<reparsed path error>";


  // Since large number of instances of FileEntry are created, we will save on memory by packing all boolean values and flags
  // into a 32-bit integer flags, while saving the accessor boolean properties.

  private const int IncludedFlag = 0x1;
  private const int ReservedFlag = 0x2;
  private const int LinkResolvedFlag = 0x4;
  private const int HashableFlag = 0x8;
  private const int MarkedFlag = 0x10;
  private const int FlagMask = 0x1F;
  private const int PendingFlag = 0x8000000;
  private const int ReadyFlag = 0x10000000;
  private const int QueuedFlag = 0x20000000;
  private const int DirtyFlag = 0x40000000;
  private const int UnsetFlags = int.MinValue;
  private static long uniqueIdCounter;
  public static long totalBytesWritten;
  private FileInfoRecord info;
  private Category pathInfo;
  private readonly uint uniqueId;
  private int depth;
  private IHashState hashState;
  private int flags = UnsetFlags;

  public FileEntry() : this(string.Empty, Category.Empty, 0)
  {
  }

  public FileEntry(BatchItem file) : this(file.Name, file.Directory, file.Size)
  {
    if (file.IsSymlink)
      IsSymlink = file.IsSymlink;
  }

  public FileEntry(string name, Category dir, long size)
  {
    PathInfo = dir.GetChild(name);
    Info = FileInfoRecord.Create(size);
    uniqueId = NextUniqueId();
  }

  /// <summary>
  ///   Gets the information record of the physical file. Entries of files that share the same inode may share one record.
  /// </summary>
  public FileInfoRecord Info
  {
    get => info;
    private set => info = value;
  }

  /// <summary>Gets or sets the file name and full path.</summary>
  public string FilePath
  {
    get => PathInfo.FullPath;
    set
    {
      if (value != FilePath)
        PathInfo = ParentDirectory.GetChild(value);
    }
  }

  /// <summary>
  ///   Gets the file name without extension.
  /// </summary>
  public string BaseName => Path.GetFileNameWithoutExtension(StringUtil.CleanPath(FilePath));

  /// <summary>
  ///   Gets the file extension in lower case.
  /// </summary>
  public string Extension => Path.GetExtension(StringUtil.CleanPath(FilePath)).ToLower();


  /// <summary>Gets or sets the parent directory.</summary>
  public Category ParentDirectory
  {
    get => PathInfo.Parent ?? Category.Empty;
    set
    {
      if (!ParentDirectory.IsSame(value))
        PathInfo = value.GetChild(FilePath);
    }
  }

  public Category ParentRoot => ParentDirectory.Root;

  public Category PathInfo
  {
    get => pathInfo;
    set => pathInfo = value;
  }

  public Category PathRoot => PathInfo.Root;

  public NativePath NativeFullPath => NativePath.FromString(PathInfo.ToString());

  public NativePath NativeRootPath => NativePath.FromString(PathRoot.ToString());

  /// <summary>Gets or sets the length of the file.</summary>
  public long Size
  {
    get => Info.Size;
    set => Info.Size = value;
  }

  public long EffectiveSize
  {
    get
    {
      if (!IsSymlink)
        return Size;
      var path = SymlinkTarget;
      if (FileCleaner.FileExists(path))
        return FileAttributeHelper.GetFileSize(path, out var _, out var _);

      return 0;
    }
  }

  /// <summary>A sequence number that is unique for this instance.</summary>
  public uint UniqueId => uniqueId;

  public uint InodeNumber
  {
    get => Info.InodeNumber;
    set => Info.InodeNumber = value;
  }

  public int Depth
  {
    get => depth;
    set => depth = value;
  }

  public int HashGroup
  {
    get => HashState?.HashGroup ?? 0;
    set
    {
      if (HashState != null)
        HashState.HashGroup = value;
    }
  }

  /// <summary>Gets the number of links of this physical file.</summary>
  public int LinkCount => Info.LinkCount;

  public string SymlinkTarget
  {
    get
    {
      return !IsSymlink ? string.Empty : FileAttributeHelper.GetLinkTarget(NativePath.ToPathString(NativeFullPath));
    }
  }

  public FileIdentity Identity => new FileIdentity(Info.FileIndex, PathRoot.Key);

  public FileIdentity QueryIdentity()
  {
    var rootKey = PathRoot.Key;
    return FileAttributeHelper.GetIdentity(PathInfo.ToString(), IsSymlink, rootKey);
  }

  /// <summary>Gets the last modification time of the file.</summary>
  public DateTime ModifiedTime => Info.GetModifiedTime(this);

  public bool IsIncluded
  {
    get => (flags & IncludedFlag) != 0;
    set => flags = flags & ~IncludedFlag | (!value || IsPlaceholder ? 0 : IncludedFlag);
  }

  /// <summary>
  ///   Can only be set to TRUE when <see cref="IsHashable" /> is TRUE.
  /// </summary>
  public bool IsLinkResolved
  {
    get => (flags & LinkResolvedFlag) != 0 && IsHashable;
    set
    {
      if (!value || IsHashable)
        flags = flags & ~LinkResolvedFlag | (!value ? 0 : LinkResolvedFlag);
    }
  }


  public bool IsHashable
  {
    get => (flags & HashableFlag) != 0 && BlockCount < 1023;
    set
    {
      var num1 = flags & ~HashableFlag;
      var num2 = value ? HashableFlag : 0;
      flags = num1 | num2;
      if (value)
        return;
      IsLinkResolved = false;
    }
  }

  public bool IsMarked
  {
    get => (flags & MarkedFlag) != 0;
    set => flags = flags & ~MarkedFlag | (value ? MarkedFlag : 0);
  }

  public bool IsOpened
  {
    get => Info.IsOpened;
    set => Info.IsOpened = value;
  }

  public bool IsOpenable
  {
    get => Info.IsOpenable;
    set => Info.IsOpened = value;
  }

  public bool IsRegularFile => Info.IsRegularFile;

  public bool IsSizeCapped
  {
    get => Info.IsSizeCapped;
    set => Info.IsSizeCapped = value;
  }

  public bool IsSymlink
  {
    get => Info.IsSymlink;
    set => Info.IsSymlink = value;
  }

  public bool IsPending
  {
    get => (flags & PendingFlag) != 0;
    set => flags = flags & ~PendingFlag | (value ? PendingFlag : 0);
  }

  public bool IsReady
  {
    get => (flags & ReadyFlag) != 0;
    set => flags = flags & ~ReadyFlag | (value ? ReadyFlag : 0);
  }

  public bool IsQueued
  {
    get => (flags & QueuedFlag) != 0;
    set => flags = flags & ~QueuedFlag | (value ? QueuedFlag : 0);
  }

  public bool IsDirty
  {
    get => (flags & DirtyFlag) != 0;
    set => flags = flags & ~DirtyFlag | (value ? DirtyFlag : 0);
  }

  public bool IsMissing => !FileAttributeHelper.Exists(NativePath.ToPathString(NativeFullPath));

  public bool IsPlaceholder => false;

  public int FlagBits => flags & FlagMask;

  public long SizeOnDisk => Info.GetSizeOnDisk(this);

  public FileVersionInfo VersionInfo => FileVersionInfo.GetVersionInfo(NativePath.ToPathString(NativeFullPath));

  /// <summary>
  ///   Gets a value indicating whether the file exists. Once the file was found missing, it is marked dirty and
  ///   not checked again.
  /// </summary>
  public bool ExistsOnDisk
  {
    get
    {
      if (IsDirty)
        return false;
      if (!FileCleaner.FileExists(NativePath.ToPathString(NativeFullPath)))
      {
        IsDirty = true;
        return false;
      }

      return true;
    }
  }

  public int BlockCount => Info.GetBlockCount(this);

  public FileHash Group
  {
    get => Info.Group;
    set => Info.Group = value;
  }

  public IHashState HashState
  {
    get => hashState;
    private set => hashState = value;
  }

  public bool HasHashState => HashState != null;

  public static uint NextUniqueId()
  {
    return (uint) Interlocked.Increment(ref uniqueIdCounter);
  }

  public static void ResetUniqueIds()
  {
    uniqueIdCounter = 0;
  }

  public override string ToString()
  {
    return !IsSymlink ? NativePath.ToPathString(NativeFullPath) : $"{NativeFullPath} [symlink-to '{SymlinkTarget}']";
  }

  /// <summary>
  ///   We want unique class instancing for objects of this class.
  /// </summary>
  /// <param name="obj"></param>
  /// <returns></returns>
  public override bool Equals(object obj)
  {
    return ReferenceEquals(this, obj);
  }

  /// <summary>
  ///   We want constant hash codes for objects of this class.
  /// </summary>
  /// <returns>The unique id of this instance.</returns>
  public override int GetHashCode()
  {
    return (int) UniqueId;
  }

  public int GetLinkCount()
  {
    return Info.GetLinkCount(this);
  }

  public void LoadInfo(bool forceRefresh)
  {
    LoadInfo(forceRefresh, null);
  }

  public void LoadInfo(bool forceRefresh, SafeFileHandle handle)
  {
    var meter = IoMeter.Start();
    try
    {
      Info.Load(this, forceRefresh, handle);
      Interlocked.Add(ref totalBytesWritten, meter.Bytes);
    }
    catch (Exception)
    {
    }
  }

  public void LoadFromHandle(SafeFileHandle handle)
  {
    Info.LoadFromHandle(this, handle);
  }

  /// <summary>
  ///   Returns true when the other entry has the same inode number, path and parent root.
  /// </summary>
  /// <param name="other"></param>
  /// <returns></returns>
  public bool IsSameEntry(ChangeEntry other)
  {
    if (other == null)
      return false;

    return other.InodeNumber == InodeNumber && other.FilePath == FilePath && other.ParentRoot.Equals(ParentRoot);
  }

  /// <summary>
  ///   Returns true when this file is a symbolic link, the other entry has the same inode number and the link target
  ///   equals the path of the other entry.
  /// </summary>
  public bool HasSameSymlinkTarget(ChangeEntry other)
  {
    if (IsSymlink &&
        other?.InodeNumber == InodeNumber)
      return NativePath.Compare(NativePath.FromString(SymlinkTarget), other.NativeFullPath) == 0;

    return false;
  }

  public bool SharesInode(ChangeEntry other)
  {
    return other is { InodeNumber: > 0 } && other.InodeNumber == InodeNumber;
  }

  public bool IsHardlinkOf(ChangeEntry other)
  {
    return other is {InodeNumber: > 0} && other.InodeNumber == InodeNumber && !HasSameSymlinkTarget(other);
  }

  public bool SharesInfoWith(ChangeEntry other)
  {
    return other is FileEntry entry && ReferenceEquals(Info, entry.Info);
  }

  public void SetModifiedTime(DateTime LastWriteTimeUtc)
  {
    Info.SetModifiedTime(LastWriteTimeUtc);
  }

  public void ApplyFlags(int Attributes)
  {
    if (Attributes == 0 && flags == UnsetFlags)
      return;

    IsIncluded     = (Attributes & IncludedFlag) != 0;
    IsLinkResolved = (Attributes & LinkResolvedFlag) != 0;
    IsHashable     = (Attributes & HashableFlag) != 0;
  }

  public void SetInfoFlags(int arg0)
  {
    Info.SetFlags(arg0);
  }

  public IHashState GetOrCreateHashState()
  {
    return hashState ??= new TrackTagInfo(this);
  }

  public uint GetInfoNumber()
  {
    return Info.GetInfoNumber();
  }

  public void RecreateInfo()
  {
    var oldInfo = Info;
    Info        = FileInfoRecord.Create(Size);
    Info.Group  = oldInfo.Group;
    LoadInfo(true);
  }

  public void CopyStateFrom(ChangeEntry other)
  {
    if (ReferenceEquals(this, other))
      return;


    Depth = other.Depth;
    Group = other.Group;

    var identity = Identity;

    if (identity.IsValid)
    {
      var otherEntry = other as FileEntry;
      if (otherEntry != null &&
          FileIdentity.AreEqual(other.Identity, identity))
      {
        otherEntry.GetInfoNumber();
        Info = otherEntry.Info;
      }
    }


    if (other.HashState == null)
      return;

    if (HashState == null)
      GetOrCreateHashState();
    HashState?.CopyFrom(other.HashState);
  }
}
