/*
 * Wraps one ChangeEntry with per-file processing state: an optional open stream, a cached full
 * path, header and full hashes, a drive rule and a pinned flag. Most path and flag properties read
 * straight through to the record, while FullPath is converted once and cached. The Stream setter
 * and CloseStream keep FileStreamTracker informed, and ReleaseStreamIfLarge acts on the tracker's
 * open count. CloseStream also clears the cached path and HeaderHash unless told otherwise.
 * Compare orders contexts for scheduling, while equality is by reference.
 */
using System;

using System.IO;

public sealed class FileContext : IDisposable
{
    private Stream stream;

    private string fullPath;

    private FileHash headerHash = FileHash.Empty;

    private FileHash fullHash = FileHash.Empty;

    private FileIdentity identity;

    private Rule drive;

    private readonly ChangeEntry record;

    private bool isPinned;

    public FileContext(ChangeEntry file)
    {
        record = file;
        // Identity starts as the record's identity but can be set independently afterwards.
        Identity = file.Identity;
    }

    public FileIdentity Identity
    {
        get => identity;
        set => identity = value;
    }


    public Rule Drive
    {
        get => drive;
        set => drive = value;
    }


    public ChangeEntry Record => record;


    public long Size => Record.Size;


    public FileHash HeaderHash
    {
        get => headerHash;
        set => headerHash = value;
    }


    public FileHash FullHash
    {
        get => fullHash;
        set => fullHash = value;
    }


    public uint EntryId => Record.EntryId;


    /// <summary>
    /// Computed on first read and cached; CloseStream with clearCachedHash true resets it, so the
    /// next read converts again.
    /// </summary>
    public string FullPath => fullPath ?? (fullPath = NativePath.ToPathString(Record.NativeFullPath));


    public string Extension => Record.Extension;


    public bool IsExtended => Record.HasInternalStream;


    public bool IsSymlink => Record.IsSymlink;


    public bool IsFlagged => Record.IsFlagged;


    public bool IsPinned
    {
        get => isPinned;
        set => isPinned = value;
    }


    /// <summary>
    /// Extended records are cast to RenameEntry here, so an extended record of any other type
    /// throws InvalidCastException.
    /// </summary>
    public string ContainerPath => IsExtended ? ((RenameEntry)Record).BasePath : string.Empty;


    public string EntryPath =>
        IsExtended ? ((RenameEntry)Record).PathPrefix + Record.EntryName : string.Empty;


    public Stream Stream
    {
        get
        {
            if (stream == null) return null;

            // An unreadable stream is closed, which sets the field to null, so callers get null
            // and the cached path and HeaderHash are cleared too.
            if (!stream.CanRead) CloseStream();

            return stream;
        }
        set
        {
            // Assigning the same stream again returns early, so it is neither closed nor
            // registered with the tracker a second time.
            if (ReferenceEquals(stream, value)) return;

            CloseStream();
            stream = value;
            FileStreamTracker.Acquire(stream);
        }
    }


    public void ReleaseStreamIfLarge()
    {
        // Closes only this stream once 102400 or more are tracked open. The path and HeaderHash
        // are kept.
        if (102400 <= FileStreamTracker.OpenCount) CloseStream(false);
    }


    public void CloseStream(bool clearCachedHash = true)
    {
        if (stream != null)
        {
            var oldStream = stream;
            // The field is cleared before closing, so the context never exposes a stream that is
            // being closed.
            stream = null;

            // Only FileStream instances are released from the tracker and handed to StreamCloser's
            // queue; other streams are disposed synchronously here.
            if (oldStream is FileStream)
            {
                FileStreamTracker.Release(oldStream);
                StreamCloser.QueueForClose(oldStream);
            }
            else
            {
                oldStream.Dispose();
            }
        }


        if (!clearCachedHash) return;

        fullPath = null;
        HeaderHash = FileHash.Empty;
    }


    public void Dispose()
    {
        try
        {
            // Any exception from closing is swallowed, so Dispose never throws.
            CloseStream();
        }
        // ReSharper disable once EmptyGeneralCatchClause
        catch
        {
        }
    }


    public override string ToString()
    {
        return StringUtil.ToText(Record);
    }


    /// <summary>
    /// Higher GroupNumber first, then higher HashGroup, then non-extended before extended. Equal extensions or
    /// equal flags give 0. Otherwise the drive with more parallelism comes first, and a missing
    /// drive counts as 1.
    /// </summary>
    public static int Compare(
        FileContext first,
        FileContext second)
    {
        var firstGroup = first.Record.GroupNumber;
        var secondGroup = second.Record.GroupNumber;


        // Example: groups 3 and 5 give 5 - 3 = 2, a positive result, so the context in group 5
        // sorts first.
        if (firstGroup != secondGroup) return secondGroup - firstGroup;


        var firstHashGroup = first.Record.HashGroup;
        var secondHashGroup = second.Record.HashGroup;


        if (firstHashGroup != secondHashGroup) return secondHashGroup - firstHashGroup;


        var firstExtended = first.IsExtended;
        var secondExtended = second.IsExtended;


        if (firstExtended != secondExtended) return first.IsExtended.CompareTo(second.IsExtended);


        if (second.Extension == first.Extension ||
            second.IsFlagged == first.IsFlagged)
            return 0;


        // Prefer higher concurrency drives
        var secondParallelism = second.Drive?.MaxDegreeOfParallelism ?? 1;
        // With second at parallelism 4 and first having no drive, 4.CompareTo(1) returns 1, which
        // puts second first.
        var firstParallelism = first.Drive?.MaxDegreeOfParallelism ?? 1;

        return secondParallelism.CompareTo(firstParallelism);
    }


    public override bool Equals(object obj)
    {
        return ReferenceEquals(this, obj);
    }

    /// <summary>
    /// The hash comes from the record while equality is by reference, so equal contexts always
    /// share a hash.
    /// </summary>
    public override int GetHashCode()
    {
        return Record.GetHashCode();
    }

    public static bool operator ==(FileContext first, FileContext second)
    {
        return ReferenceEquals(first, second);
    }

    public static bool operator !=(FileContext first, FileContext second)
    {
        return !ReferenceEquals(first, second);
    }
}
