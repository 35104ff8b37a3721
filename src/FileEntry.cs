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
  private const int SuspendedFlag = 0x20;
  private const int FlaggedFlag = 0x40;
  private const int PinnedFlag = 0x80;
  private const int HighlightedFlag = 0x100;
  private const int SelectedFlag = 0x200;
  private const int PendingFlag = 0x8000000;
  private const int ReadyFlag = 0x10000000;
  private const int QueuedFlag = 0x20000000;
  private const int DirtyFlag = 0x40000000;
  private const int UnsetFlags = int.MinValue;
  private static long uniqueIdCounter;
  public static long TotalLoadTicks;
  private FileInfoRecord info;
  private Category pathInfo;
  private readonly uint uniqueId;
  private int depth;
  private IHashState hashState;
  private int flags = UnsetFlags;
  private int groupNumber;
  private int priority;
  private int copyCount = -1;
  private string[] linkageList;
  private TagLib.Tag metadata;

  public FileEntry() : this(string.Empty, Category.Empty, 0)
  {
  }

  public FileEntry(BatchItem file) : this(file.Name, file.Parent, file.Size)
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
    get => PathInfo.ToString();
    set
    {
      if (value != FilePath)
        PathInfo = ParentDirectory.GetChild(value);
    }
  }

  /// <summary>
  ///   Gets the file name without extension.
  /// </summary>
  public string BaseName => System.IO.Path.GetFileNameWithoutExtension(StringUtil.CleanPath(FilePath));

  /// <summary>
  ///   Gets the file extension in lower case.
  /// </summary>
  public string Extension => System.IO.Path.GetExtension(StringUtil.CleanPath(FilePath)).ToLower();


  /// <summary>Gets or sets the parent directory.</summary>
  public Category ParentDirectory
  {
    get => PathInfo.Parent ?? Category.Empty;
    set
    {
      if (!ParentDirectory.IsSameAs(value))
        PathInfo = value.GetChild(Name);
    }
  }

  public Category ParentRoot => ParentDirectory.GetTopAncestor();

  public Category PathInfo
  {
    get => pathInfo;
    set => pathInfo = value;
  }

  public Category PathRoot => PathInfo.GetTopAncestor();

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
      var path = TargetPath;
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

  public string TargetPath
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
      flags = flags & ~HashableFlag | (value ? HashableFlag : 0);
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
    set => Info.IsOpenable = value;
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

  public string FullPathWithEndSeparator => PathInfo.ToDirectoryString();

  /// <summary>The media type found in the file's tags; empty when it was not read.</summary>
  public string Description => HashState?.MimeType ?? string.Empty;

  /// <summary>The text of the content hash; empty while the file has none.</summary>
  public string Hash => Group.HasValue ? Group.ToString() : string.Empty;

  /// <summary>The paths of the other hard links of the file, once the search found them.</summary>
  public string[] LinkageList
  {
    get => linkageList;
    set => linkageList = value;
  }

  /// <summary>The number of copies of the file; -1 while it is not known.</summary>
  public int CopyCount
  {
    get => copyCount;
    set => copyCount = value;
  }

  /// <summary>The tags of the file, once they were read.</summary>
  public TagLib.Tag Metadata
  {
    get => metadata;
    set => metadata = value;
  }

  /// <summary>False when the size was capped because the file outgrew the capped record.</summary>
  public bool IsSizeExact => !(Info is CappedFileInfo) || Size < uint.MaxValue;

  public bool IsHashed => Group.HasValue;

  public bool IsSelected
  {
    get => (flags & SelectedFlag) != 0;
    set => flags = flags & ~SelectedFlag | (value ? SelectedFlag : 0);
  }

  public string Name => PathInfo.Name;

  public string EntryName
  {
    get => PathInfo.Name;
    set => PathInfo = ParentDirectory.GetChild(value);
  }

  public string Label => Name;

  public string DisplayName => ToString();

  public string LinkTarget => TargetPath;

  public NativePath Path => NativeFullPath;

  public NativePath ShortPath => NativeFullPath;

  public NativePath RelativePath => NativePath.FromString(PathInfo.ToString().Substring(Math.Min(PathRoot.ToString().Length, PathInfo.ToString().Length)));

  public Category Category => ParentDirectory;

  public Category SourceDirectory => ParentDirectory;

  public Category TargetDirectory => ParentDirectory.ResolvedTarget;

  public Category Container => PathRoot;

  public Category AbsolutePath => PathInfo;

  public Category LinkTargetItem => PathInfo.ResolvedTarget;

  public long ValidLength
  {
    get => Size;
    set => Size = value;
  }

  public long TotalLength => Size;

  public long PathId => SizeOnDisk;

  public uint Flags
  {
    get => (uint) FlagBits;
    set => ApplyFlags((int) value);
  }

  public int Priority
  {
    get => priority;
    set => priority = value;
  }

  public int Revision => 0;

  public uint EntryId => UniqueId;

  public int GroupNumber
  {
    get => groupNumber;
    set => groupNumber = value;
  }

  public uint GroupId => (uint) groupNumber;

  public int NameWidth => Name.Length;

  public bool IsChecked
  {
    get => IsSelected;
    set => IsSelected = value;
  }

  public bool IsSuspended
  {
    get => (flags & SuspendedFlag) != 0;
    set => flags = flags & ~SuspendedFlag | (value ? SuspendedFlag : 0);
  }

  public bool IsFlagged
  {
    get => (flags & FlaggedFlag) != 0;
    set => flags = flags & ~FlaggedFlag | (value ? FlaggedFlag : 0);
  }

  public bool IsPinned
  {
    get => (flags & PinnedFlag) != 0;
    set => flags = flags & ~PinnedFlag | (value ? PinnedFlag : 0);
  }

  public bool IsHighlighted
  {
    get => (flags & HighlightedFlag) != 0;
    set => flags = flags & ~HighlightedFlag | (value ? HighlightedFlag : 0);
  }

  public bool IsGroupRootRow => Depth == 0;

  public bool IsMultipleHardLink => LinkCount > 1;

  public bool HasChildren => false;

  public bool IsFile => !IsDirectory;

  public bool HasInternalStream => false;

  public bool IsEncrypted
  {
    get => HasAttribute(FileAttributes.Encrypted);
    set => SetAttribute(FileAttributes.Encrypted, value);
  }

  public bool IsCompressed
  {
    get => HasAttribute(FileAttributes.Compressed);
    set => SetAttribute(FileAttributes.Compressed, value);
  }

  public bool IsDirectory
  {
    get => HasAttribute(FileAttributes.Directory);
    set => SetAttribute(FileAttributes.Directory, value);
  }

  public bool IsLoaded
  {
    get => Info.Attributes != (FileAttributes) int.MinValue;
    set
    {
      if (!value)
        Info.Attributes = (FileAttributes) int.MinValue;
    }
  }

  public bool IsReadOnly
  {
    get => HasAttribute(FileAttributes.ReadOnly);
    set => SetAttribute(FileAttributes.ReadOnly, value);
  }

  public bool IsSystem
  {
    get => HasAttribute(FileAttributes.System);
    set => SetAttribute(FileAttributes.System, value);
  }

  public bool IsHidden
  {
    get => HasAttribute(FileAttributes.Hidden);
    set => SetAttribute(FileAttributes.Hidden, value);
  }

  public bool IsSealed
  {
    get => IsReady;
    set => IsReady = value;
  }

  public bool IsModified
  {
    get => IsPending;
    set => IsPending = value;
  }

  public bool Exists
  {
    get => ExistsOnDisk;
    set => IsDirty = !value;
  }

  public bool IsDeleted => !ExistsOnDisk;

  public bool IsVirtual => IsPlaceholder;

  private bool HasAttribute(FileAttributes attribute)
  {
    return Info.Attributes != (FileAttributes) int.MinValue && (Info.Attributes & attribute) != 0;
  }

  private void SetAttribute(FileAttributes attribute, bool value)
  {
    var attributes = Info.Attributes == (FileAttributes) int.MinValue ? 0 : Info.Attributes;
    Info.Attributes = value ? attributes | attribute : attributes & ~attribute;
  }

  public bool IsSameContentAs(ChangeEntry other)
  {
    return other != null && Group.HasValue && Group == other.Group;
  }

  public bool IsExcluded => !IsIncluded;

  public bool IsSameGroup(ChangeEntry other)
  {
    return other != null && other.GroupId == GroupId;
  }

  public bool IsSameLinkAs(ChangeEntry other)
  {
    return other != null && (SharesInode(other) || HasSameSymlinkTarget(other));
  }

  public bool IsParentOf(ChangeEntry other)
  {
    return other != null && other.ParentDirectory.Equals(PathInfo);
  }

  public bool IsChildOf(ChangeEntry other)
  {
    return other != null && ParentDirectory.Equals(other.AbsolutePath);
  }

  public bool CanMoveTo(ChangeEntry other)
  {
    return other != null && ParentRoot.Equals(other.ParentRoot);
  }

  public bool CanCopyTo(ChangeEntry other)
  {
    return other != null && !ReferenceEquals(this, other);
  }

  public uint GetEntryId()
  {
    return UniqueId;
  }

  public void Release()
  {
    hashState = null;
  }

  public void Attach(ChangeEntry other)
  {
    CopyStateFrom(other);
  }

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
    return !IsSymlink ? NativePath.ToPathString(NativeFullPath) : $"{NativeFullPath} [symlink-to '{TargetPath}']";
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
    var meter = IoMeter.StartNew();
    try
    {
      Info.Load(this, forceRefresh, handle);
      Interlocked.Add(ref TotalLoadTicks, meter.Stop());
    }
    catch (Exception)
    {
      IsDirty = true;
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
      return NativePath.Compare(NativePath.FromString(TargetPath), other.NativeFullPath) == 0;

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

  public void SetModifiedTime(DateTime lastWriteTimeUtc)
  {
    Info.SetModifiedTime(lastWriteTimeUtc);
  }

  public void ApplyFlags(int flagBits)
  {
    if (flagBits == 0 && flags == UnsetFlags)
      return;

    IsIncluded     = (flagBits & IncludedFlag) != 0;
    IsHashable     = (flagBits & HashableFlag) != 0;
    IsLinkResolved = (flagBits & LinkResolvedFlag) != 0;
  }

  public void SetInfoFlags(int infoFlags)
  {
    Info.SetFlags(infoFlags);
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
          FileIdentity.Equal(other.Identity, identity))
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
