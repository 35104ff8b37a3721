using System;

using System.IO;

/// <summary>
/// Holds one scanned file's open stream, a lazily built hash and its ordering data.
/// </summary>
public sealed class FileContext : IDisposable
{
    private Stream stream;

    private string hash;

    private FileHash readPriority = FileHash.Empty;

    private FileHash writePriority = FileHash.Empty;

    private FileIdentity category;

    private Rule drive;

    private readonly ChangeEntry record;

    private bool isPinned;

    public FileContext(ChangeEntry file)
    {
        record = file;
        Category = file.Identity;
    }

    public FileIdentity Category
    {
        get => category;
        set => category = value;
    }


    public Rule Drive
    {
        get => drive;
        set => drive = value;
    }


    public ChangeEntry Record => record;


    public long Size => Record.Size;


    public FileHash ReadPriority
    {
        get => readPriority;
        set => readPriority = value;
    }


    public FileHash WritePriority
    {
        get => writePriority;
        set => writePriority = value;
    }


    public uint Checksum => Record.EntryId;


    /// <summary>
    /// Built on first use and kept until CloseStream clears it.
    /// </summary>
    public string Hash => hash ?? (hash = NativePath.ToPathString(Record.NativeFullPath));


    public string Extension => Record.Extension;


    public bool IsExtended => Record.HasInternalStream;


    public bool IsHidden => Record.IsSymlink;


    public bool IsFlagged => Record.IsFlagged;


    public bool IsPinned
    {
        get => isPinned;
        set => isPinned = value;
    }


    public string ExtendedName => IsExtended ? ((RenameEntry)Record).BasePath : string.Empty;


    public string FullName =>
        IsExtended ? ((RenameEntry)Record).PathPrefix + Record.EntryName : string.Empty;


    public Stream Stream
    {
        get
        {
            if (stream == null) return null;

            // A stream that can no longer read is closed, so null is returned.
            if (!stream.CanRead) CloseStream();

            return stream;
        }
        set
        {
            // Reassigning the current stream must not close it.
            if (ReferenceEquals(stream, value)) return;

            CloseStream();
            stream = value;
            FileStreamTracker.Acquire(stream);
        }
    }


    public void ReleaseStreamIfLarge()
    {
        // Closes only this stream once 102400 or more are tracked open. The hash and ReadPriority
        // are kept.
        if (102400 <= FileStreamTracker.OpenCount) CloseStream(false);
    }


    public void CloseStream(bool clearCachedHash = true)
    {
        if (stream != null)
        {
            var filestream = stream;
            // The field is cleared first, so the getter never hands out a stream that is being
            // closed.
            stream = null;

            // A FileStream is untracked and queued for closing; any other stream is disposed at
            // once.
            if (filestream is FileStream)
            {
                FileStreamTracker.Release(filestream);
                StreamCloser.QueueForClose(filestream);
            }
            else
            {
                filestream.Dispose();
            }
        }


        if (!clearCachedHash) return;

        hash = null;
        ReadPriority = FileHash.Empty;
    }


    public void Dispose()
    {
        try
        {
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
    /// Higher noj first, then higher noi, then non-extended before extended. Equal extensions or
    /// equal flags give 0. Otherwise the drive with more parallelism comes first, and a missing
    /// drive counts as 1.
    /// </summary>
    public static int Compare(
        FileContext first,
        FileContext second)
    {
        var x = first.Record.GroupNumber;
        var y = second.Record.GroupNumber;


        if (x != y) return y - x;


        var i = first.Record.HashGroup;
        var j = second.Record.HashGroup;


        if (i != j) return j - i;


        var xy = first.IsExtended;
        var yy = second.IsExtended;


        if (xy != yy) return first.IsExtended.CompareTo(second.IsExtended);


        if (second.Extension == first.Extension ||
            second.IsFlagged == first.IsFlagged)
            return 0;


        // Prefer higher concurrency drives
        var z = second.Drive?.MaxDegreeOfParallelism ?? 1;
        var t = first.Drive?.MaxDegreeOfParallelism ?? 1;

        return z.CompareTo(t);
    }


    public override bool Equals(object obj)
    {
        return ReferenceEquals(this, obj);
    }

    public override int GetHashCode()
    {
        // Reference-equal contexts share one Record, so the hash agrees with Equals.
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
