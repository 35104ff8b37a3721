/*
 * Adapts a ChangeEntry so that files under a linked folder are reached through a base path and a
 * path prefix rather than through the wrapped entry's own location. The constructor draws a fresh
 * id and, when the parent directory is a link, splits that directory into BasePath and PathPrefix.
 * RefreshMetadata and OpenStream then join PathPrefix with EntryName and pass that pair to
 * FileSystemHelper. Size and last-write time come from that stat call, and hash state is created
 * lazily by GetOrCreateHashState. Most other members read or write straight through to the wrapped
 * entry.
 */
using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Wraps one ChangeEntry and forwards most members to it. The id, size, last-write time, file hash
/// and tag info are held here instead. Two wrappers are equal only when they are the same instance.
/// </summary>
public sealed class ArchiveEntry : ChangeEntry, RenameEntry
{
    /// <summary>
    /// Set once by the constructor. Forwarded setters write into this entry, not into the wrapper.
    /// </summary>
    private readonly ChangeEntry file = null;

    /// <summary>
    /// Drawn from FileEntry.NextUniqueId at construction and used by CreateKey and GetHashCode.
    /// GetEntryId does not read it; it asks the wrapped entry instead.
    /// </summary>
    private readonly uint entryId;

    /// <summary>
    /// Stays null until GetOrCreateHashState runs. Until then ReferenceCount, HashGroup,
    /// Description, Node and HasHashState all fall back to defaults.
    /// </summary>
    private TrackTagInfo tagInfo = null;

    /// <summary>
    /// Changed only by RefreshMetadata or the LastWriteTime setter; SetLastWriteTime does not touch
    /// it.
    /// </summary>
    private DateTime lastWriteTime;
    /// <summary>
    /// Backs both Size and CachedLength. Any value above zero makes RefreshMetadata return at once,
    /// so setting CachedLength to a positive number stops later stat calls.
    /// </summary>
    private long size;

    /// <summary>
    /// Read by Hash, IsHashed, Group and IsSameContentAs, which treat it as unset until HasValue is
    /// true.
    /// </summary>
    private FileHash fileHash;

    public uint EntryId
    {
        get { return entryId; }
    }

    public string EntryName
    {
        get { return file.EntryName; }
        set { file.EntryName = value; }
    }

    public string Label
    {
        get { return file.Label; }
    }

    public string DisplayName
    {
        get { return file.DisplayName; }
    }

    public Category ParentDirectory
    {
        get { return file.ParentDirectory; }
        set { file.ParentDirectory = value; }
    }

    public Category SourceDirectory
    {
        get { return file.SourceDirectory; }
    }

    public Category TargetDirectory
    {
        get { return file.TargetDirectory; }
    }

    public Category Container
    {
        get { return file.Container; }
    }

    public NativePath Path
    {
        get { return file.Path; }
    }

    public NativePath RelativePath
    {
        get { return file.RelativePath; }
    }

    public long ValidLength
    {
        get { return file.ValidLength; }
        set { file.ValidLength = value; }
    }

    public long TotalLength
    {
        get { return file.TotalLength; }
    }

    public uint Flags
    {
        get { return file.Flags; }
        set { file.Flags = value; }
    }

    public int Priority
    {
        get { return file.Priority; }
        set { file.Priority = value; }
    }

    public int ReferenceCount
    {
        // Reads 0 and drops writes until GetOrCreateHashState has created the tag info.
        get { return tagInfo == null ? 0 : tagInfo.Priority; }
        set
        {
            if (tagInfo != null)
                tagInfo.Priority = value;
        }
    }

    public int Depth
    {
        get { return 0; }
    }

    public string Extension
    {
        get { return string.Empty; }
    }

    public FileIdentity Key
    {
        // Builds a new FileIdentity on every read from this wrapper's own id and the container's
        // key. Two wrappers of the same file therefore give different keys.
        get { return CreateKey(); }
    }

    public FileIdentity CreateKey()
    {
        return new FileIdentity((ulong)EntryId, Container.Key);
    }

    public DateTime LastWriteTime
    {
        get { return lastWriteTime; }
        set { lastWriteTime = value; }
    }

    public bool IsEncrypted
    {
        get { return file.IsEncrypted; }
        set { file.IsEncrypted = value; }
    }

    public bool IsCompressed
    {
        get { return file.IsCompressed; }
        set { file.IsCompressed = value; }
    }

    public bool IsDirectory
    {
        get { return file.IsDirectory; }
        set { file.IsDirectory = value; }
    }

    public bool IsLoaded
    {
        get { return file.IsLoaded; }
        set { file.IsLoaded = value; }
    }

    public bool IsReadOnly
    {
        get { return file.IsReadOnly; }
        set { file.IsReadOnly = value; }
    }

    public bool IsSystem
    {
        get { return file.IsSystem; }
        set { file.IsSystem = value; }
    }

    public bool IsDeleted
    {
        get { return file.IsDeleted; }
    }

    public bool Exists
    {
        get { return file.Exists; }
        set { file.Exists = value; }
    }

    /// <summary>
    /// Fixed value, and the setter discards its argument; IsSupported below works the same way.
    /// </summary>
    public bool IsTemporary
    {
        get { return false; }
        set { }
    }

    public bool IsHidden
    {
        get { return file.IsHidden; }
        set { file.IsHidden = value; }
    }

    public bool IsSealed
    {
        get { return file.IsSealed; }
        set { file.IsSealed = value; }
    }

    public bool IsSupported
    {
        get { return true; }
        set { }
    }

    public bool IsModified
    {
        get { return file.IsModified; }
        set { file.IsModified = value; }
    }

    public bool IsVirtual
    {
        get { return file.IsVirtual; }
    }

    public bool CanRead
    {
        get { return true; }
    }

    public int Revision
    {
        get { return file.Revision; }
    }

    public long CachedLength
    {
        get { return size; }
        set { size = value; }
    }

    public FileVersionInfo VersionInfo
    {
        get { return file.VersionInfo; }
    }

    /// <summary>
    /// Empty unless the constructor found a link parent. FileSystemHelper receives it as the root
    /// for both stat and open calls.
    /// </summary>
    public string BasePath
    {
        get { return basePath; }
        private set { basePath = value; }
    }

    /// <summary>
    /// Example: BasePath "media" gives "{media}", the same root key that OpenEntry builds.
    /// LinkTarget returns this text.
    /// </summary>
    public string Placeholder
    {
        get { return (Braces[0].ToString() + BasePath + Braces[1].ToString()); }
    }

    public string PathPrefix
    {
        get { return pathPrefix; }
        private set { pathPrefix = value; }
    }

    /// <summary>
    /// IsPlaceholder and HasInternalStream both return this value.
    /// </summary>
    public bool IsValidPath
    {
        get { return FileCleaner.IsLinkPath(BasePath); }
    }

    public int DefaultIndex
    {
        get { return -1; }
    }

    public FileHash FileHash
    {
        get { return fileHash; }
        set { fileHash = value; }
    }

    public IHashState Node
    {
        get { return tagInfo; }
    }

    public bool HasHashState
    {
        get { return tagInfo != null; }
    }

    /// <summary>
    /// Wraps the batch item in a new FileEntry, then runs the ChangeEntry constructor.
    /// </summary>
    public ArchiveEntry(BatchItem file)
        : this(new FileEntry(file))
    {
    }

    /// <summary>
    /// Field initializers run before any constructor body, so InitializePaths starts from empty
    /// strings and leaves them empty for a non-link parent.
    /// </summary>
    private string basePath = string.Empty, pathPrefix = string.Empty;

    /// <summary>
    /// Reads file.ParentDirectory during construction, so the wrapped entry must already have a
    /// parent directory.
    /// </summary>
    public ArchiveEntry(ChangeEntry file)
    {
        this.file = file;
        entryId = FileEntry.NextUniqueId();
        InitializePaths();
    }

    /// <summary>
    /// Assigns only when the parent is a link. If it is called again after the entry moves to a
    /// non-link folder, the old BasePath and PathPrefix stay in place.
    /// </summary>
    public void InitializePaths()
    {
        if (file.ParentDirectory.IsLink)
        {
            (BasePath, PathPrefix) = SplitPaths(file.ParentDirectory);
        }
    }

    /// <summary>
    /// Trim removes every leading and trailing brace, so a top ancestor printed as "{media}" yields
    /// "media". A non-link folder yields two empty strings.
    /// </summary>
    public static (string, string) SplitPaths(Category folder)
    {
        string basePath = string.Empty, pathPrefix = string.Empty;
        if (folder.IsLink) {
            basePath = folder.GetTopAncestor().ToString().Trim(Braces);
            pathPrefix = folder.ToString();
        }
        return (basePath, pathPrefix);
    }

    /// <summary>
    /// Rebuilds the braced root key from basePath, which reverses the trim in SplitPaths, and lets
    /// pathBuilder resolve path under that key.
    /// </summary>
    public static Category OpenEntry(AbsolutePathBuilder pathBuilder, string basePath, string path)
    {
        string rootKey = (Braces[0].ToString() + basePath + Braces[1].ToString());
        return pathBuilder.GetActivePath(rootKey, path);
    }

    public static bool IsBracedName(string name)
    {
        // Only the first character is checked. The && means name[0] is read only after NotEmpty
        // has passed.
        return StringUtil.NotEmpty(name) && name[0] == Braces[0];
    }

    /// <summary>
    /// Once size is positive the method returns without a stat, so a file read once with nonzero
    /// length is not read again. A zero-length file is stat'ed on every call.
    /// </summary>
    public void RefreshMetadata(bool isEntireHash)
    {
        if (size > 0)
            return;
        // No separator is inserted: PathPrefix "music/" and EntryName "a.mp3" give "music/a.mp3".
        string entryPath = PathPrefix + EntryName;
        var stat = FileSystemHelper.GetFileStats(BasePath, entryPath);
        // If no stats come back, nothing changes, including Exists.
        if (null != stat)
        {
            // Each attribute bit is tested on its own. The read-only and system flags and Exists
            // are written into the wrapped entry, while size and time stay on this wrapper.
            System.IO.FileAttributes attrs = (FileAttributes)stat.Attributes;
            IsReadOnly = (attrs & System.IO.FileAttributes.ReadOnly) != 0;
            IsSystem = (attrs & System.IO.FileAttributes.System) != 0;
            Exists = true;
            this.size = stat.ByteLength;
            lastWriteTime = stat.LastWriteTime.DateTime;
        }
    }

    public bool IsParentOf(ChangeEntry other)
    {
        return file.IsParentOf(other);
    }

    public bool IsChildOf(ChangeEntry other)
    {
        return file.IsChildOf(other);
    }

    public bool CanMoveTo(ChangeEntry other)
    {
        return file.CanMoveTo(other);
    }

    public bool CanCopyTo(ChangeEntry other)
    {
        return file.CanCopyTo(other);
    }

    public bool CanLink(ChangeEntry other) { return false; }

    public void SetPriority(int mode) { }

    /// <summary>
    /// Does nothing. The time changes only through the LastWriteTime setter or RefreshMetadata.
    /// </summary>
    public void SetLastWriteTime(DateTime value) { }

    public void SetRevision(int value) { }

    /// <summary>
    /// Returns the wrapped entry's id, which comes from a different source than EntryId.
    /// </summary>
    public uint GetEntryId()
    {
        return file.GetEntryId();
    }

    public void Release()
    {
        file.Release();
    }

    public void Attach(ChangeEntry other)
    {
        file.Attach(other);
    }

    /// <summary>
    /// Creates the tag info on the first call and returns that same instance afterward. Writes to
    /// ReferenceCount and HashGroup made before this call are lost.
    /// </summary>
    public IHashState GetOrCreateHashState()
    {
        return tagInfo ?? (tagInfo = new TrackTagInfo(this));
    }

    public int GetInvalidIndex()
    {
        return -2;
    }

    public Stream OpenStream(int maxLength)
    {
        // Returns null when ValidLength exceeds maxLength, so only files up to maxLength are
        // opened.
        if (ValidLength > maxLength)
            return null;
        // Uses the same path join as RefreshMetadata, and maxLength is also passed through to
        // FileSystemHelper.
        string entryPath = PathPrefix + EntryName;
        return FileSystemHelper.OpenFile(BasePath, entryPath, maxLength);
    }

    public string FullPathWithEndSeparator
    {
        get { return file.FullPathWithEndSeparator; }
    }

    public string Description
    {
        get { return tagInfo == null ? string.Empty : tagInfo.MimeType; }
    }

    public string Hash
    {
        // Empty string while no hash value is set.
        get { return FileHash.HasValue ? FileHash.ToString() : string.Empty; }
    }

    public string[] LinkageList
    {
        get { return file.LinkageList; }
        set { file.LinkageList = value; }
    }

    public int LinkCount
    {
        get { return file.LinkCount; }
    }

    public int CopyCount
    {
        get { return file.CopyCount; }
        set { file.CopyCount = value; }
    }

    /// <summary>
    /// Reads this wrapper's stored time, not the wrapped entry's.
    /// </summary>
    public DateTime ModifiedTime
    {
        get { return LastWriteTime; }
    }

    public TagLib.Tag Metadata
    {
        get { return file.Metadata; }
        set { file.Metadata = value; }
    }

    public bool IsSizeExact
    {
        get { return true; }
    }

    public bool IsHashed
    {
        get { return FileHash.HasValue; }
    }

    public bool IsSelected
    {
        get { return file.IsSelected; }
        set { file.IsSelected = value; }
    }

    public string Name
    {
        get { return file.Name; }
    }

    public string FilePath
    {
        get { return file.FilePath; }
    }

    public string TargetPath
    {
        get { return file.TargetPath; }
    }

    public string LinkTarget
    {
        get { return Placeholder; }
    }

    public string CurrentFullPath
    {
        get { return file.AbsolutePath.ToString(); }
    }

    public NativePath NativeFullPath
    {
        get { return file.NativeFullPath; }
    }

    public NativePath ShortPath
    {
        get { return file.ShortPath; }
    }

    public Category Category
    {
        get { return file.Category; }
    }

    public Category ParentRoot
    {
        get { return file.ParentRoot; }
    }

    public Category AbsolutePath
    {
        get { return file.AbsolutePath; }
    }

    public Category LinkTargetItem
    {
        get { return file.LinkTargetItem; }
    }

    public long Size
    {
        get { return size; }
    }

    public long PathId
    {
        get { return file.PathId; }
    }

    public uint InodeNumber
    {
        get { return file.InodeNumber; }
    }

    public int GroupNumber
    {
        get { return file.GroupNumber; }
        set { file.GroupNumber = value; }
    }

    public uint GroupId
    {
        get { return file.GroupId; }
    }

    /// <summary>
    /// Works like ReferenceCount: it reads 0 and ignores writes until GetOrCreateHashState has run.
    /// </summary>
    public int HashGroup
    {
        get { return tagInfo == null ? 0 : tagInfo.HashGroup; }
        set
        {
            if (tagInfo != null)
                tagInfo.HashGroup = value;
        }
    }

    public int NameWidth
    {
        get { return file.NameWidth; }
    }

    public FileIdentity Identity
    {
        get { return Key; }
    }

    /// <summary>
    /// Alias of FileHash. IsSameContentAs compares against this member on the other entry.
    /// </summary>
    public FileHash Group
    {
        get { return FileHash; }
        set { FileHash = value; }
    }

    public IHashState HashState
    {
        get { return Node; }
    }

    public bool IsSymlink
    {
        get { return file.IsSymlink; }
    }

    public bool IsDirty
    {
        get { return file.IsDirty; }
        set { file.IsDirty = value; }
    }

    public bool IsPlaceholder
    {
        get { return IsValidPath; }
    }

    public bool HasInternalStream
    {
        get { return IsValidPath; }
    }

    public bool IsMarked
    {
        get { return file.IsMarked; }
        set { file.IsMarked = value; }
    }

    public bool IsChecked
    {
        get { return file.IsChecked; }
        set { file.IsChecked = value; }
    }

    public bool IsSuspended
    {
        get { return file.IsSuspended; }
        set { file.IsSuspended = value; }
    }

    public bool IsFlagged
    {
        get { return file.IsFlagged; }
        set { file.IsFlagged = value; }
    }

    public bool IsPinned
    {
        get { return file.IsPinned; }
        set { file.IsPinned = value; }
    }

    public bool IsHighlighted
    {
        get { return file.IsHighlighted; }
        set { file.IsHighlighted = value; }
    }

    public bool IsGroupRootRow
    {
        get { return file.IsGroupRootRow; }
    }

    public bool IsMultipleHardLink
    {
        get { return false; }
    }

    public bool HasChildren
    {
        get { return file.HasChildren; }
    }

    public bool IsFile
    {
        get { return file.IsFile; }
    }

    public bool IsPending
    {
        get { return file.IsPending; }
    }

    public bool IsExcluded
    {
        get { return file.IsExcluded; }
    }

    /// <summary>
    /// GroupId is forwarded from the wrapped entry; a null argument gives false.
    /// </summary>
    public bool IsSameGroup(ChangeEntry other)
    {
        return other != null && other.GroupId == GroupId;
    }

    /// <summary>
    /// HasValue is checked first, so an entry without a hash never matches, not even another
    /// unhashed entry.
    /// </summary>
    public bool IsSameContentAs(ChangeEntry other)
    {
        return other != null && FileHash.HasValue && FileHash == other.Group;
    }

    public bool IsSameLinkAs(ChangeEntry other)
    {
        return file.IsSameLinkAs(other);
    }

    /// <summary>
    /// Unchecked cast: an id above int.MaxValue wraps, so 4294967295 becomes -1. The hash stays
    /// stable because EntryId is readonly.
    /// </summary>
    public override int GetHashCode()
    {
        return (int)(EntryId);
    }

    /// <summary>
    /// Both operands are typed object here, so == compares references. This agrees with
    /// GetHashCode, which is fixed per instance.
    /// </summary>
    public override bool Equals(object obj)
    {
        return this == obj;
    }

    public override string ToString()
    {
        return string.Format("{0}", Path);
    }

    /// <summary>
    /// Index 0 holds the opening brace and index 1 the closing one. Placeholder, SplitPaths,
    /// OpenEntry and IsBracedName all read it.
    /// </summary>
    public static readonly char[] Braces = new char[] { '{', '}' };
}
