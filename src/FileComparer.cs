/*
 * Decides whether two files, or two payload sections of files, hold identical bytes, using stored
 * hashes first and reading content only when those cannot settle it. Compare, CompareLargeFiles
 * and CompareSections check stored full or header hashes, take drive locks from FileLocks, open
 * streams through OpenStream and pass them to CompareFilesByLeastToMostIO. That method reads a
 * small first block and then 4 MiB chunks, and for large files with listed extensions it can first
 * try a sampled pass. When StoreHashes is on, header and full hashes are written back onto the
 * FileContext objects during comparison, so later comparisons can skip reads. Instance buffers, a
 * cache of the last hash-side stream's first block and second chunk, and a one-slot hash pool
 * carry state from one call to the next, while the static RunBenchmarks sets the flags that choose
 * the block-compare path and the default hash.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using DuplicateSearcher.Enums;

public sealed class FileComparer
{
    public const bool TraceEnabled = true;
    public static readonly bool Is32Bit = IntPtr.Size == 4;
    /// <summary>
    /// Set at the end of RunBenchmarks so the timing runs happen once per process; it stays false
    /// without vector hardware acceleration, because RunBenchmarks returns before reaching that
    /// line.
    /// </summary>
    private static bool _benchmarksDone;
    /// <summary>
    /// False until RunBenchmarks measures the vector comparer as faster; while it is false,
    /// BlocksMatch uses the scalar FindFirstDifference path.
    /// </summary>
    private static bool _isVectorSupported;
    /// <summary>
    /// Only TestShaHashingSpeed assigns this in this class, and only to true; once true,
    /// DefaultHashAlgorithm resolves Auto to SHA256 instead of XxHash128.
    /// </summary>
    public static bool PreferSha256 { get; set; }
    public ErrorList<string> ErrorLog = new ErrorList<string>();
    /// <summary>
    /// Only the first block read from the hash-side stream is written into _bufferA, so its
    /// contents remain valid between calls and can be reused when _vectorRentedBufferStreamA
    /// matches the next hash stream.
    /// </summary>
    private readonly byte[] _bufferA = new byte[HUNDRED_AND_TWENTY_EIGHT_KIB];
    /// <summary>
    /// Holds the compare-side first block; StartFullHash seeds the compare file's hash from it
    /// after later chunks have moved to a pooled buffer, so it must not be overwritten in between.
    /// </summary>
    private readonly byte[] _bufferB = new byte[HUNDRED_AND_TWENTY_EIGHT_KIB];
    /// <summary>
    /// Pooled buffer for hash-side chunks. While _vectorRentedBufferStreamB is set, it still holds
    /// that stream's second chunk, and FreeRentedBufferAFromVectorComparison keeps it rented for
    /// the next comparison.
    /// </summary>
    private byte[]? _vectorRentedBufferA;
    /// <summary>
    /// Stream whose first block is in _bufferA, with _vectorRentedBufferCountA bytes; matched by
    /// reference, so a newly created stream object never hits this cache.
    /// </summary>
    private Stream? _vectorRentedBufferStreamA;
    private int _vectorRentedBufferCountA;
    /// <summary>
    /// Stream whose second chunk is in _vectorRentedBufferA, with _vectorRentedBufferCountB bytes.
    /// </summary>
    private Stream? _vectorRentedBufferStreamB;
    private int _vectorRentedBufferCountB;
    /// <summary>
    /// _hashWrapperA does one-shot hashing of whole small files in PopulateHeaderAndSignature;
    /// _hashWrapperB is the one-slot pool used for full hashes built chunk by chunk.
    /// </summary>
    private HashComputer? _hashWrapperA;
    private HashComputer? _hashWrapperB;
    private HashAlg _hashAlg;
    private readonly Logger _progress;
    private readonly FileOptions _fileOptions;
    private readonly ScanStatistics _scanStatistics;
    /// <summary>
    /// Changing the algorithm rebuilds both wrappers, since each captures the algorithm resolved
    /// when it was built; assigning the current value keeps them.
    /// </summary>
    public HashAlg SelectedHashAlgorithm
    {
        get => _hashAlg;
        set
        {
            if (_hashAlg != value)
            {
                _hashAlg = value;
                ResetHashWrappers();
            }
        }
    }
    /// <summary>
    /// Auto gives SHA256 once PreferSha256 is set and XxHash128 otherwise; any explicit choice is
    /// returned unchanged. Wrappers built before PreferSha256 changes keep the algorithm they were
    /// built with.
    /// </summary>
    public HashAlg DefaultHashAlgorithm => _hashAlg == HashAlg.Auto ? (!PreferSha256 ? HashAlg.XxHash128 : HashAlg.SHA256) : _hashAlg;
    /// <summary>The file that is currently being opened or read.</summary>
    public string? CurrentFileName { get; private set; }
    public bool SkipAlternateStreams { get; set; }
    public bool UseChunkedComparison { get; set; }
    /// <summary>
    /// Smaller files never take the sampled comparison; 262144000 is 250 × 1048576 bytes, that is
    /// 250 MiB.
    /// </summary>
    public static int ChunkedMinimumSize { get; set; } = 262144000;
    /// <summary>
    /// Looked up with the lower-cased extension in TryCompareFilesExtremeMode, so with the default
    /// ordinal comparer the entries need to be lower-case as well.
    /// </summary>
    public static HashSet<string> ChunkedExtensions { get; set; } = new HashSet<string>();
    public int Priority { get; set; }
    public AccessSemaphores FileLocks { get; set; } = new AccessSemaphores();
    public bool StoreHashes { get; set; }
    /// <summary>
    /// Yes accepts equal stored full hashes as a match; Auto accepts them only for hashes of length
    /// 32 (see CompareStoredHashes).
    /// </summary>
    public AutoBool QuickCompareMode { get; set; }
    public const int SmallChunkSize = 1024 * 100;
    private const int FOUR_MIB = 1024 * 1024 * 4;
    private const int FOUR_KIB = 1024 * 4;
    private const int SIXTY_FOUR_KIB = 1024 * 64;
    private const int HUNDRED_AND_TWENTY_EIGHT_KIB = 1024 * 128;

    public FileComparer(Logger progress, ScanStatistics scanStatistics)
    {
        _progress = progress;
        _scanStatistics = scanStatistics;
        // Only on Win32NT with a major version below 6 are files opened for random access;
        // elsewhere _fileOptions keeps the enum's zero value, FileOptions.None.
        if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6)
        {
            _fileOptions = FileOptions.RandomAccess;
        }
        ResetHashWrappers();
    }
    /// <summary>
    /// Builds both wrappers for whatever DefaultHashAlgorithm resolves to at this moment.
    /// </summary>
    private void ResetHashWrappers()
    {
        _hashWrapperA = GetHashInstance();
        _hashWrapperB = GetHashInstance();
    }
    /// <summary>
    /// A seekable stream already held by the context is returned as is, so callers can rewind and
    /// reuse it; a non-seekable one is closed and a new one opened. bufferSize reaches only
    /// extended entries. Returns null when the container or the file is missing, and stores any
    /// opened stream on the context.
    /// </summary>
    public Stream? OpenStream(FileContext fileContext, int bufferSize = FOUR_KIB)
    {
        CurrentFileName = null;
        Stream? stream = fileContext.Stream;
        if (stream != null)
        {
            if (stream.CanSeek)
            {
                return stream;
            }
            fileContext.CloseStream(false);
        }
        // Extended entries live inside a container file, which must exist before the entry stream
        // is opened.
        if (fileContext.IsExtended)
        {
            if (!FileCleaner.FileExists(fileContext.ContainerPath))
            {
                return null;
            }
            CurrentFileName = fileContext.FullPath; //Set this as our last file before the "seek"
            fileContext.Stream = FileSystemHelper.OpenExtendedStream(fileContext.ContainerPath, fileContext.EntryPath, bufferSize);
            return fileContext.Stream;
        }
        CurrentFileName = fileContext.FullPath; //Set this as our last file before the "seek"
        fileContext.Stream = GetInputFileStreamForHashing(fileContext.FullPath);
        // For plain files the name is cleared once the open returns; for extended entries it stays
        // set after returning until a caller clears it.
        CurrentFileName = null;
        return fileContext.Stream;
    }
    /// <summary>
    /// Opens read-only with read sharing, adds the open time to HashTimer and counts the file. Only
    /// FileNotFoundException is turned into null; any other open error reaches the caller.
    /// </summary>
    private FileStream? GetInputFileStreamForHashing(string path)
    {
        try
        {
            IoMeter meter = IoMeter.StartNew();
            FileStream fileStream = FileOpener.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read, 16, _fileOptions);
            ErrorLogger.TraceFormat(StringTable.Get(1254), path, meter.Stop());
            _scanStatistics.HashTimer.Add(meter.ElapsedTicks);
            _scanStatistics.FilesOpened.Increment();
            return fileStream;
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }
    /// <summary>
    /// Forgets which streams the cached first block and second chunk came from, so the next
    /// comparison rereads both; called after a read error, when the cached bytes can no longer be
    /// relied on.
    /// </summary>
    private void ResetCachedStreams()
    {
        _vectorRentedBufferStreamA = null;
        _vectorRentedBufferStreamB = null;
        _vectorRentedBufferCountA = 0;
        _vectorRentedBufferCountB = 0;
    }
    /// <summary>
    /// length must be at least 1, because the last byte is tested first as a cheap early exit.
    /// BytesCompared gets 1 on a last-byte miss, the full length when equal, one Vector&lt;byte&gt;
    /// width on a vector-path miss, or the first differing index plus 8 on the scalar path: a
    /// difference at index 100 counts 108.
    /// </summary>
    public bool BlocksMatch(byte[] first, byte[] second, int length)
    {
        if (first[length - 1] != second[length - 1])
        {
            _scanStatistics.BytesCompared.Add(1L);
            return false;
        }
        if (_isVectorSupported)
        {
            bool equal = HashComparers.SpanEqualsLength(first, second, length);
            _scanStatistics.BytesCompared.Add(equal ? length : Vector<byte>.Count);
            return equal;
        }
        int differenceIndex = HashComparers.FindFirstDifference(first, second, length);
        if (differenceIndex < 0)
        {
            _scanStatistics.BytesCompared.Add(length);
            return true;
        }
        _scanStatistics.BytesCompared.Add(differenceIndex + 8);
        return false;
    }
    /// <summary>
    /// Full hashes take precedence over header hashes. Differing hashes of either kind give
    /// ComparisonFailure; equal header hashes never give a match, they only increment a counter and
    /// fall through to UnableToCompare so the caller reads the bytes.
    /// </summary>
    private CompareResult CompareStoredHashes(FileContext first, FileContext second)
    {
        if (second.FullHash.HasValue && first.FullHash.HasValue)
        {
            if (!FileHash.Equals(first.FullHash, second.FullHash))
            {
                _scanStatistics.HashesNotEqualsHits.Increment();
                return CompareResult.ComparisonFailure;
            }
            // Equal hashes are shared by giving second the first's value.
            second.FullHash = first.FullHash;
            // With Auto, equal full hashes are accepted only at length 32, the byte size of a
            // SHA-256 digest (an XxHash128 digest is 16 bytes); extended entries are always
            // accepted. Otherwise UnableToCompare sends the caller on to read both files.
            if (QuickCompareMode == AutoBool.Yes || (QuickCompareMode == AutoBool.Auto && first.FullHash.Length == 32) || first.IsExtended || second.IsExtended)
            {
                _scanStatistics.HashesEqualsHits.Increment();
                return CompareResult.Match;
            }
            return CompareResult.UnableToCompare;
        }
        if (second.HeaderHash.HasValue && first.HeaderHash.HasValue)
        {
            if (!FileHash.Equals(first.HeaderHash, second.HeaderHash))
            {
                _scanStatistics.HashesNotEqualsHits.Increment();
                return CompareResult.ComparisonFailure;
            }
            second.HeaderHash = first.HeaderHash;
            _scanStatistics.Hashes4KEqualsHits.Increment();
        }
        return CompareResult.UnableToCompare;
    }
    /// <summary>
    /// Stores a header hash of the first 4 KiB, or a full hash when the whole file is at most 128
    /// KiB, without comparing anything. Nothing happens for extended entries, symlinks, when
    /// StoreHashes is off, or when a header hash already exists. Errors are logged and added to
    /// ErrorLog, not thrown.
    /// </summary>
    public void ComputeQuickHash(FileContext fileContext)
    {
        if (fileContext.IsExtended || !StoreHashes)
        {
            return;
        }
        if (fileContext.IsSymlink)
        {
            return;
        }
        if (fileContext.HeaderHash.HasValue)
        {
            return;
        }
        // Example: a 100 KiB file gives readSize 102400, the whole file, so a full hash is stored;
        // a 1 MiB file gives 4096 and a header hash.
        int readSize = FOUR_KIB;
        if (fileContext.Size <= HUNDRED_AND_TWENTY_EIGHT_KIB)
        {
            readSize = (int)fileContext.Size;
        }
        // readSize reaches the size only for files of at most 128 KiB, and those that already have
        // a full hash need no read at all.
        if (readSize >= fileContext.Size && fileContext.FullHash.HasValue)
        {
            return;
        }
        // The drive lock covers opening and reading the file.
        Rule.SemaphorePair semaphore = FileLocks.Acquire(fileContext.Drive);
        byte[]? buffer = null;
        try
        {
            Stream? stream;
            try
            {
                if ((stream = OpenStream(fileContext, FOUR_KIB)) == null)
                {
                    // A missing file is marked with IsPinned and not hashed.
                    fileContext.IsPinned = true;
                    return;
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError(exception.Message);
                return;
            }
            // A reused stream may sit at any position, so reading starts again at 0.
            CoreExtensions.SeekTo(stream, 0L);
            buffer = BufferPool.Rent(readSize);
            int bytesRead = GetDataFromFileStream(stream, buffer, readSize);
            // The drive lock is released as soon as the read ends, so hashing runs without holding
            // it.
            semaphore.Dispose();
            // stream.Length, not the recorded size, decides whether the bytes read cover the whole
            // file and so whether a full or a header hash is stored.
            PopulateHeaderAndSignature(fileContext, buffer, bytesRead, stream.Length);
        }
        catch (Exception exception)
        {
            ErrorLogger.LogException(exception, StringTable.Get(1255) + fileContext.FullPath + StringTable.Get(1256));
            AddError(exception.Message);
        }
        finally
        {
            semaphore.Dispose();
            BufferPool.Return(buffer, false);
        }
    }
    /// <summary>
    /// Steps run in this order: extended entries go to CompareLargeFiles; a symlink pointing at the
    /// other file is Pointless; a conclusive stored-hash result is returned; then both files are
    /// opened under a lock on both drives, lengths and alternate streams are checked, and the
    /// content is compared from offset 0.
    /// </summary>
    public CompareResult Compare(FileContext first, FileContext second)
    {
        if (first.IsExtended || second.IsExtended)
        {
            return CompareLargeFiles(first, second);
        }
        CurrentFileName = null;
        if (IsSameLinkedFile(first, second))
        {
            return CompareResult.Pointless;
        }
        ErrorLogger.TraceFormat(StringTable.Get(1257), Thread.CurrentThread.ManagedThreadId, first, second);
        CompareResult hashResult = CompareStoredHashes(first, second);
        if (hashResult.IsConclusive())
        {
            ErrorLogger.TraceFormat(StringTable.Get(1258), Thread.CurrentThread.ManagedThreadId, hashResult);
            return hashResult;
        }
        Rule.SemaphorePair semaphore = FileLocks.AcquirePair(first.Drive, second.Drive);
        try
        {
            Stream? firstStream;
            Stream? secondStream;
            try
            {
                firstStream = OpenStream(first, FOUR_KIB);
                secondStream = OpenStream(second, FOUR_KIB);
                // A missing file on either side counts as a failure rather than an undetermined
                // result.
                if (firstStream == null || secondStream == null)
                {
                    return CompareResult.ComparisonFailure;
                }
            }
            catch (Exception exception)
            {
                ErrorLogger.LogException(exception, StringTable.Get(1259));
                AddError(exception.Message);
                return CompareResult.ComparisonFailure;
            }
            // Different lengths settle the result without reading any content.
            if (firstStream.Length - secondStream.Length != 0L)
            {
                return CompareResult.ComparisonFailure;
            }
            // Alternate data streams are compared before the main content unless
            // SkipAlternateStreams is set.
            if (!SkipAlternateStreams && CompareAlternateStreams(first.FullPath, second.FullPath).IsNotEqual())
            {
                ErrorLogger.TraceFormat(StringTable.Get(1260), Thread.CurrentThread.ManagedThreadId, first, second);
                return CompareResult.ComparisonFailure;
            }
            // OpenStream may hand back a stream left at any position by an earlier read, so both
            // are rewound.
            CoreExtensions.SeekTo(firstStream, 0L);
            CoreExtensions.SeekTo(secondStream, 0L);
            CompareResult result = CompareFilesByLeastToMostIO(first, second, firstStream.Length);
            _scanStatistics.FileComparisonCount.Increment();
            if (result.IsEqual())
            {
                _scanStatistics.FilesCompareIsEqual.Increment();
            }
            ErrorLogger.TraceFormat(StringTable.Get(1261), Thread.CurrentThread.ManagedThreadId, first, second, (int)result);
            return result;
        }
        finally
        {
            semaphore.Dispose();
        }
    }
    /// <summary>
    /// True when either file is a symlink whose normalized target equals the other file's
    /// normalized full path; such a pair shares its data, so a byte comparison would tell nothing.
    /// </summary>
    private static bool IsSameLinkedFile(FileContext first, FileContext second)
    {
        if (first.IsSymlink)
        {
            string target = first.Record.TargetPath;
            if (NativePath.Compare(NativePath.Normalize(target), NativePath.Normalize(second.FullPath)) == 0)
            {
                ErrorLogger.TraceFormat(StringTable.Get(1262), Thread.CurrentThread.ManagedThreadId, first.FullPath, target);
                return true;
            }
        }
        if (second.IsSymlink)
        {
            string target = second.Record.TargetPath;
            if (NativePath.Compare(NativePath.Normalize(target), NativePath.Normalize(first.FullPath)) == 0)
            {
                ErrorLogger.TraceFormat(StringTable.Get(1262), Thread.CurrentThread.ManagedThreadId, second.FullPath, target);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// UnableToCompare when either file reports no stream names; ComparisonFailure when the counts
    /// differ or a name of the first file is missing from the second; Match when each side has at
    /// most one name. Otherwise each named stream is opened by appending its name to the file path
    /// and compared by length and content, and a read error fails the whole check.
    /// </summary>
    private CompareResult CompareAlternateStreams(string firstPath, string secondPath)
    {
        if (SkipAlternateStreams)
        {
            return CompareResult.UnableToCompare;
        }
        IList<string> firstStreams = FileAttributeHelper.GetStreamNames(firstPath);
        IList<string> secondStreams = FileAttributeHelper.GetStreamNames(secondPath);
        if (firstStreams.Count == 0 || secondStreams.Count == 0)
        {
            return CompareResult.UnableToCompare;
        }
        if (firstStreams.Count != secondStreams.Count)
        {
            return CompareResult.ComparisonFailure;
        }
        if (firstStreams.Count <= 1)
        {
            return CompareResult.Match;
        }
        if (firstStreams.Except(secondStreams).Any())
        {
            return CompareResult.ComparisonFailure;
        }
        foreach (string streamName in firstStreams)
        {
            if (StringUtil.IsNullOrEmpty(streamName))
            {
                continue;
            }
            try
            {
                using (FileStream firstStream = FileOpener.Open(firstPath + streamName, FileMode.Open, FileAccess.Read, FileShare.Read, 8, _fileOptions))
                using (FileStream secondStream = FileOpener.Open(secondPath + streamName, FileMode.Open, FileAccess.Read, FileShare.Read, 8, _fileOptions))
                {
                    if (firstStream.Length != secondStream.Length)
                    {
                        return CompareResult.ComparisonFailure;
                    }
                    // Only a definite failure stops the loop; UnableToCompare for one stream lets
                    // the loop go on.
                    if (CompareFilesByMostToLeastIo(firstStream, secondStream, firstStream.Length) == CompareResult.ComparisonFailure)
                    {
                        return CompareResult.ComparisonFailure;
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLogger.LogException(exception, StringTable.Get(1263));
                AddError(exception.Message);
                return CompareResult.ComparisonFailure;
            }
        }
        return CompareResult.Match;
    }
    /// <summary>
    /// Serves extended entries, whose streams may not seek. Both are opened with a 4 MiB buffer,
    /// only seekable streams are rewound, and the length comes from the record's size because
    /// Stream.Length is not available on a non-seekable stream.
    /// </summary>
    public CompareResult CompareLargeFiles(FileContext first, FileContext second)
    {
        CurrentFileName = null;
        CompareResult hashResult = CompareStoredHashes(first, second);
        if (hashResult.IsConclusive())
        {
            return hashResult;
        }
        Rule.SemaphorePair semaphore = FileLocks.AcquirePair(first.Drive, second.Drive);
        try
        {
            Stream? firstStream;
            Stream? secondStream;
            try
            {
                firstStream = OpenStream(first, FOUR_MIB);
                secondStream = OpenStream(second, FOUR_MIB);
                if (firstStream == null || secondStream == null)
                {
                    return CompareResult.ComparisonFailure;
                }
            }
            catch (Exception exception)
            {
                ErrorLogger.LogException(exception, StringTable.Get(1259));
                AddError(exception.Message);
                return CompareResult.ComparisonFailure;
            }
            CurrentFileName = null;
            if (firstStream.CanSeek)
            {
                CoreExtensions.SeekTo(firstStream, 0L);
            }
            if (secondStream.CanSeek)
            {
                CoreExtensions.SeekTo(secondStream, 0L);
            }
            CompareResult result = CompareFilesByLeastToMostIO(first, second, first.Record.Size);
            _scanStatistics.FileComparisonCount.Increment();
            if (result.IsEqual())
            {
                _scanStatistics.FilesCompareIsEqual.Increment();
            }
            return result;
        }
        finally
        {
            semaphore.Dispose();
            // Non-seekable streams are detached from the contexts after use because they cannot be
            // rewound for another comparison; seekable ones stay attached for reuse.
            Stream? stream = first.Stream;
            if (stream != null && !stream.CanSeek)
            {
                first.Stream = null;
            }
            stream = second.Stream;
            if (stream != null && !stream.CanSeek)
            {
                second.Stream = null;
            }
        }
    }
    /// <summary>
    /// Compares only the payload regions that each record's HashState describes, wrapping each
    /// opened stream in a SectionStream that starts at PayloadStart. Stored hashes are checked
    /// before extended entries are routed to CompareSectionsLarge.
    /// </summary>
    public CompareResult CompareSections(FileContext first, FileContext second)
    {
        CurrentFileName = null;
        CompareResult hashResult = CompareStoredHashes(first, second);
        if (hashResult.IsConclusive())
        {
            ErrorLogger.TraceFormat(StringTable.Get(1258), Thread.CurrentThread.ManagedThreadId, hashResult);
            return hashResult;
        }
        if (first.IsExtended || second.IsExtended)
        {
            return CompareSectionsLarge(first, second);
        }
        ErrorLogger.TraceFormat(StringTable.Get(1264), Thread.CurrentThread.ManagedThreadId, first, second);
        Rule.SemaphorePair semaphore = Rule.SemaphorePair.Empty;
        // No lock is taken when a drive is unknown, or when both files share one drive object that
        // allows at least one parallel operation per processor: on an 8-processor machine, a
        // shared drive with MaxDegreeOfParallelism 8 skips the lock.
        if (first.Drive != null && second.Drive != null)
        {
            if (!CoreExtensions.IsSameReference(first.Drive, second.Drive) || first.Drive.MaxDegreeOfParallelism < Environment.ProcessorCount)
            {
                semaphore = FileLocks.AcquirePair(first.Drive, second.Drive);
            }
        }
        try
        {
            IHashState firstState = first.Record.HashState;
            IHashState secondState = second.Record.HashState;
            if (firstState == null || secondState == null)
            {
                return CompareResult.ComparisonFailure;
            }
            long firstLength = firstState.GetPayloadLength();
            long secondLength = secondState.GetPayloadLength();
            // Payload lengths must match exactly; two empty payloads match without either file
            // being opened.
            if (firstLength - secondLength != 0L)
            {
                return CompareResult.ComparisonFailure;
            }
            if (firstLength == 0L)
            {
                return CompareResult.Match;
            }
            SectionStream firstSection;
            SectionStream secondSection;
            try
            {
                firstSection = new SectionStream(OpenStream(first, FOUR_KIB), firstState.PayloadStart, firstLength, false);
                secondSection = new SectionStream(OpenStream(second, FOUR_KIB), secondState.PayloadStart, secondLength, false);
            }
            catch (Exception exception)
            {
                ErrorLogger.LogException(exception, StringTable.Get(1265));
                AddError(exception.Message);
                return CompareResult.ComparisonFailure;
            }
            CurrentFileName = null;
            // New contexts carry the section streams, leaving the callers' contexts holding the
            // underlying file streams.
            FileContext firstContext = new FileContext(first.Record) { Stream = firstSection };
            FileContext secondContext = new FileContext(second.Record) { Stream = secondSection };
            CompareResult result = CompareFilesByLeastToMostIO(firstContext, secondContext, firstLength);
            if (result.IsEqual())
            {
                _scanStatistics.FilesCompareIsEqual.Increment();
            }
            ErrorLogger.TraceFormat(StringTable.Get(1266), Thread.CurrentThread.ManagedThreadId, first, second, (int)result);
            _scanStatistics.FileComparisonCount.Increment();
            return result;
        }
        finally
        {
            semaphore.Dispose();
        }
    }
    /// <summary>
    /// Like CompareSections, but without a stored-hash check or drive lock, and opening with a 16
    /// MiB buffer. Empty payloads still end as Match through the zero-byteCount check in
    /// CompareFilesByLeastToMostIO.
    /// </summary>
    public CompareResult CompareSectionsLarge(FileContext first, FileContext second)
    {
        CurrentFileName = null;
        IHashState firstState = first.Record.HashState;
        IHashState secondState = second.Record.HashState;
        if (firstState == null || secondState == null)
        {
            return CompareResult.ComparisonFailure;
        }
        long firstLength = firstState.GetPayloadLength();
        long secondLength = secondState.GetPayloadLength();
        if (firstLength - secondLength != 0L)
        {
            return CompareResult.ComparisonFailure;
        }
        SectionStream firstSection;
        SectionStream secondSection;
        try
        {
            firstSection = new SectionStream(OpenStream(first, 16 * 1024 * 1024), firstState.PayloadStart, firstLength, false);
            secondSection = new SectionStream(OpenStream(second, 16 * 1024 * 1024), secondState.PayloadStart, secondLength, false);
        }
        catch (Exception exception)
        {
            ErrorLogger.LogException(exception, StringTable.Get(1265));
            AddError(exception.Message);
            return CompareResult.ComparisonFailure;
        }
        CurrentFileName = null;
        FileContext firstContext = new FileContext(first.Record) { Stream = firstSection };
        FileContext secondContext = new FileContext(second.Record) { Stream = secondSection };
        CompareResult result = CompareFilesByLeastToMostIO(firstContext, secondContext, firstLength);
        if (result.IsEqual())
        {
            _scanStatistics.FilesCompareIsEqual.Increment();
        }
        _scanStatistics.FileComparisonCount.Increment();
        return result;
    }
    /// <summary>
    /// Replaces the cached chunk buffer only when it is missing or too small, returning the old one
    /// to the pool; an existing buffer of sufficient size is reused as it is.
    /// </summary>
    private byte[] GetRentedBufferA(int size)
    {
        if (_vectorRentedBufferA == null || _vectorRentedBufferA.Length < size)
        {
            BufferPool.Return(_vectorRentedBufferA, false);
            _vectorRentedBufferA = BufferPool.Rent(size);
        }
        return _vectorRentedBufferA;
    }
    /// <summary>
    /// Returns the chunk buffer to the pool unless _vectorRentedBufferStreamB marks it as holding a
    /// cached second chunk; in that case it stays rented for the next comparison against the same
    /// stream.
    /// </summary>
    private void FreeRentedBufferAFromVectorComparison()
    {
        var localBufferToRelease = _vectorRentedBufferA;
        if (_vectorRentedBufferStreamB == null && localBufferToRelease != null)
        {
            _vectorRentedBufferA = null;
            BufferPool.Return(localBufferToRelease, false);
        }
    }
    /// <summary>
    /// Other stream types leave CurrentFileName unchanged.
    /// </summary>
    private void SetCurrentFileNameFromStream(Stream stream)
    {
        if (stream is FileStream fileStream)
        {
            CurrentFileName = fileStream.Name;
            return;
        }
        if (stream is SectionStream sectionStream)
        {
            CurrentFileName = sectionStream.FileName;
        }
    }
    private HashComputer GetHashInstance() => new(DefaultHashAlgorithm);
    private HashComputer GetHashInstanceFromPool()
    {
        // _hashWrapperB is a one-slot pool. Swap empties the slot so no two users hold the same
        // wrapper, and Reset clears the state left by its previous use.
        HashComputer? hashWrapper = CoreExtensions.Swap(ref _hashWrapperB, null);
        if (hashWrapper != null)
        {
            hashWrapper.Reset();
            return hashWrapper;
        }
        return GetHashInstance();
    }
    private void ReleaseHashWrapperToPool(ref HashComputer? hashWrapper)
    {
        if (hashWrapper == null) { return; }
        //if the pool spot is taken then dispose of this hash otherwise put it back into the pool.
        if (_hashWrapperB == null)
        {
            _hashWrapperB = hashWrapper;
        }
        else
        {
            hashWrapper.Dispose();
        }
        hashWrapper = null;
    }
    /// <summary>
    /// Reads a first block of 4 KiB, or the whole file when small, then chunks of up to 4 MiB,
    /// comparing each pair with BlocksMatch and stopping at the first difference, so files that
    /// differ early cost little I/O. With StoreHashes on and no full hash on the compare file, it
    /// stores header hashes from the first block and builds the compare file's full hash as chunks
    /// match. Both streams must already sit at the start of the data to compare.
    /// </summary>
    private CompareResult CompareFilesByLeastToMostIO(FileContext hashContext, FileContext compareContext, long byteCount)
    {
        if (hashContext.Stream == null || compareContext.Stream == null)
        {
            return CompareResult.UnableToCompare;
        }
        if (byteCount == 0)
        {
            return CompareResult.Match;
        }
        Stream hashFileStream = hashContext.Stream;
        Stream compareFileStream = compareContext.Stream;
        // Saved so that a sampled pass that does not settle the result can move both streams back.
        long oldHashPosition = hashFileStream.CanSeek ? hashFileStream.Position : 0;
        long oldComparePosition = compareFileStream.CanSeek ? compareFileStream.Position : 0;
        if (UseChunkedComparison && hashFileStream.CanSeek && compareFileStream.CanSeek)
        {
            CompareResult result = TryCompareFilesExtremeMode(hashContext, compareContext, byteCount);
            if (result.IsConclusive())
            {
                return result;
            }
            //Return the normal stream positions since the sampled comparison moves them
            CoreExtensions.SeekTo(hashFileStream, oldHashPosition);
            CoreExtensions.SeekTo(compareFileStream, oldComparePosition);
        }
        CurrentFileName = null;
        int bufferSize = FOUR_KIB;
        // Progress starts being reported only while under 75% of byteCount and after more than 200
        // TickCount units; once switched on it stays on to the end. percentModifier turns bytes
        // into percent: 50 MiB read of 200 MiB gives 25.
        double reportLimit = byteCount * .75;
        // Example: a 100 KiB file without storeCompareHash gets a 4096-byte first block and one
        // 98304-byte chunk; with storeCompareHash the first block is all 102400 bytes, so its hash
        // is already a full hash.
        if (byteCount <= SIXTY_FOUR_KIB)
        {
            bufferSize = (int)byteCount;
        }
        // A hash is only gathered for a compare file that has no FullHash yet.
        bool storeCompareHash = StoreHashes && !compareContext.FullHash.HasValue;
        if (storeCompareHash && byteCount <= HUNDRED_AND_TWENTY_EIGHT_KIB)
        {
            bufferSize = (int)byteCount;
        }
        HashComputer? hashWrapper = null;
        byte[] rentedBufferA = _bufferA;
        byte[] rentedBufferB = _bufferB;
        double percentModifier = 100d / byteCount;
        ulong startTime = FileAttributeHelper.TickCount;
        bool isTimeToReportProgress = false;
        long totalPositionRead = 0L;
        long bytesRemaining = byteCount;
        int bytesRead = 0;
        bool fullHashHandled = false;
        try
        {
            //Reuse the first block when the same stream was read with the same size last time
            if (ReferenceEquals(_vectorRentedBufferStreamA, hashContext.Stream) && _vectorRentedBufferCountA == bufferSize && hashFileStream.CanSeek)
            {
                hashFileStream.Position += bufferSize;
                bytesRead = bufferSize;
            }
            else
            {
                bytesRead = GetDataFromFileStream(hashFileStream, rentedBufferA, bufferSize);
                if (hashFileStream.CanSeek)
                {
                    _vectorRentedBufferStreamA = hashContext.Stream;
                    _vectorRentedBufferCountA = bytesRead;
                }
                // The cached second chunk belonged to the previous first block, so it is dropped
                // whenever the first block is read again.
                _vectorRentedBufferStreamB = null;
                _vectorRentedBufferCountB = 0;
            }
            int compareBytesRead = GetDataFromFileStream(compareFileStream, rentedBufferB, bufferSize);
            totalPositionRead = compareBytesRead;
            int commonByteCount = compareBytesRead;
            // Unequal counts mean one stream ended early; a zero count on either side is also
            // logged.
            if (bytesRead != compareBytesRead)
            {
                if (bytesRead == 0 || compareBytesRead == 0)
                {
                    ErrorLogger.LogDebug($"{StringTable.Get(1267)}{bytesRemaining}{StringTable.Get(1268)}{totalPositionRead}");
                }
                return CompareResult.ComparisonFailure;
            }
            bool firstBlockMatches = BlocksMatch(rentedBufferA, rentedBufferB, bytesRead);
            // The hash side gets a header or full hash from its own block. The compare side
            // computes its own only when the blocks differ; when they match it copies the hash
            // side's value, since equal bytes give an equal hash.
            if (storeCompareHash)
            {
                PopulateHeaderAndSignature(hashContext, rentedBufferA, bytesRead, byteCount);
                if (!firstBlockMatches)
                {
                    PopulateHeaderAndSignature(compareContext, rentedBufferB, bytesRead, byteCount);
                }
                else if (hashContext.FullHash.HasValue && bytesRead == byteCount && !compareContext.FullHash.HasValue)
                {
                    compareContext.FullHash = hashContext.FullHash;
                }
                else if (hashContext.HeaderHash.HasValue && !compareContext.HeaderHash.HasValue)
                {
                    compareContext.HeaderHash = hashContext.HeaderHash;
                }
            }
            if (!firstBlockMatches)
            {
                return CompareResult.ComparisonFailure;
            }
            bytesRemaining = byteCount - totalPositionRead;
            //if reading was the complete file size then this is a match
            if (bytesRemaining == 0)
            {
                // The whole file fit in the first block, whose hash was already stored, so the
                // finally block must not append to or finish a hash.
                fullHashHandled = true;
                return CompareResult.Match;
            }
            // Second chunk of up to 4 MiB. Example: for a 6 MiB file 4096 bytes are done, so this
            // chunk is 4 MiB, after which 2 MiB minus 4096 bytes remain.
            int chunkSize = (int)Math.Min(FOUR_MIB, bytesRemaining);
            // chunksRead is 1 on a cache hit and 0 after a fresh read; its parity decides which
            // stream the loop reads first in each pass.
            uint chunksRead = 1u;
            rentedBufferB = BufferPool.RentForLength(Math.Min(FOUR_MIB, bytesRemaining));
            // The compare side is always read fresh, into the pooled buffer.
            int bytesReadMain = GetDataFromFileStream(compareFileStream, rentedBufferB, chunkSize);
            // Cache hit: the hash side's second chunk is still in _vectorRentedBufferA from an
            // earlier comparison against the same stream, so the stream is only moved past it.
            if (_vectorRentedBufferA != null && ReferenceEquals(_vectorRentedBufferStreamB, hashContext.Stream) && _vectorRentedBufferCountB == chunkSize && hashFileStream.CanSeek)
            {
                rentedBufferA = _vectorRentedBufferA;
                hashFileStream.Position += chunkSize;
                bytesRead = chunkSize;
            }
            else
            {
                // A fresh read into the growable buffer, remembered as the cached second chunk
                // when the stream can seek.
                rentedBufferA = GetRentedBufferA(chunkSize);
                bytesRead = GetDataFromFileStream(hashFileStream, rentedBufferA, chunkSize);
                chunksRead = 0u;
                if (hashFileStream.CanSeek)
                {
                    _vectorRentedBufferStreamB = hashContext.Stream;
                    _vectorRentedBufferCountB = bytesRead;
                }
            }
            totalPositionRead += bytesReadMain;
            bytesRemaining = byteCount - totalPositionRead;
            if (bytesRead != bytesReadMain)
            {
                if (bytesRead == 0 || bytesReadMain == 0)
                {
                    ErrorLogger.LogDebug($"{StringTable.Get(1267)}{bytesRemaining}{StringTable.Get(1268)}{totalPositionRead}");
                }
                return CompareResult.ComparisonFailure;
            }
            if (!BlocksMatch(rentedBufferA, rentedBufferB, bytesRead))
            {
                // A mismatch starts a full hash only when this was the last chunk; the finally
                // block then appends this chunk after the first block and stores the compare
                // file's full hash, even though the files differ.
                StartFullHash(bytesRemaining == 0 & storeCompareHash, compareContext, _bufferB, commonByteCount, ref hashWrapper);
                return CompareResult.ComparisonFailure;
            }
            // The hash is seeded with the first block and then given the second chunk. Later
            // chunks are appended in the loop, except the final one, which the finally block
            // appends, so a matching file gets its full hash too.
            StartFullHash(storeCompareHash, compareContext, _bufferB, commonByteCount, ref hashWrapper);
            // This chunk is the last one; the finally block appends it.
            if (bytesRemaining == 0)
            {
                return CompareResult.Match;
            }
            UpdateHash(rentedBufferB, bytesRead, hashWrapper);
            chunkSize = FOUR_MIB;
            while (bytesRemaining > 0)
            {
                // The loop overwrites rentedBufferA, which may be _vectorRentedBufferA, so the
                // cached second chunk is no longer valid from here on.
                _vectorRentedBufferStreamB = null;
                _vectorRentedBufferCountB = 0;
                chunkSize = (int)Math.Min(chunkSize, bytesRemaining);
                if (LoggerExtensions.CancelRequestedOrFalse(_progress))
                {
                    return CompareResult.UnableToCompare;
                }
                // Even passes read the hash side first, odd passes the compare side first; the
                // starting side depends on whether the second chunk came from the cache.
                if ((chunksRead & 1u) == 0u)
                {
                    bytesRead = GetDataFromFileStream(hashFileStream, rentedBufferA, chunkSize);
                    bytesReadMain = GetDataFromFileStream(compareFileStream, rentedBufferB, chunkSize);
                }
                else
                {
                    bytesReadMain = GetDataFromFileStream(compareFileStream, rentedBufferB, chunkSize);
                    bytesRead = GetDataFromFileStream(hashFileStream, rentedBufferA, chunkSize);
                }
                if (bytesRead != bytesReadMain)
                {
                    if (bytesRead == 0 || bytesReadMain == 0)
                    {
                        ErrorLogger.LogDebug($"{StringTable.Get(1267)}{bytesRemaining}{StringTable.Get(1268)}{totalPositionRead}");
                    }
                    return CompareResult.ComparisonFailure;
                }
                // bytesRemaining is updated before the content check, so a differing final chunk
                // still lets the finally block finish the compare file's hash.
                totalPositionRead += bytesRead;
                bytesRemaining = byteCount - totalPositionRead;
                if (!BlocksMatch(rentedBufferA, rentedBufferB, bytesRead))
                {
                    return CompareResult.ComparisonFailure;
                }
                if (bytesRemaining == 0)
                {
                    break;
                }
                // Only chunks before the last are appended here.
                UpdateHash(rentedBufferB, bytesRead, hashWrapper);
                chunksRead++;
                isTimeToReportProgress |= totalPositionRead < reportLimit && FileAttributeHelper.TickCount - startTime > 200ul;
                if (isTimeToReportProgress)
                {
                    _progress?.SetThreadPercent((int)(totalPositionRead * percentModifier));
                }
            }
            return CompareResult.Match;
        }
        catch (Exception exception)
        {
            // A read error drops both block caches and gives UnableToCompare rather than a
            // failure.
            ResetCachedStreams();
            ErrorLogger.LogException(exception, StringTable.Get(1269));
            AddError(exception.Message);
            return CompareResult.UnableToCompare;
        }
        finally
        {
            // Finishes the compare file's full hash once every byte has been read; without a
            // started wrapper CheckAndApplyFullFileHash does nothing. For the 6 MiB example: 4096
            // bytes seeded, 4 MiB appended in the main path, and the final 2 MiB minus 4096 bytes
            // appended here.
            if (bytesRemaining == 0 && StoreHashes && !fullHashHandled)
            {
                CheckAndApplyFullFileHash(compareContext, rentedBufferB, bytesRead, hashWrapper);
            }
            // Only a pooled buffer goes back to the pool; _bufferB belongs to the instance.
            if (_bufferB != rentedBufferB)
            {
                BufferPool.Return(rentedBufferB, false);
            }
            FreeRentedBufferAFromVectorComparison();
            // Puts the wrapper back into the one-slot pool or disposes it, and clears the local.
            ReleaseHashWrapperToPool(ref hashWrapper);
        }
    }
    /// <summary>
    /// Plain streamed comparison used for alternate streams, with no caches, sampling or hashing. A
    /// first block of 4 KiB, or the whole length up to 64 KiB, is followed by 4 MiB blocks. An
    /// early end of data gives UnableToCompare, while differing read counts or bytes give
    /// ComparisonFailure.
    /// </summary>
    private CompareResult CompareFilesByMostToLeastIo(Stream hashFileStream, Stream compareFileStream, long length)
    {
        if (length == 0)
        {
            return CompareResult.Match;
        }
        CurrentFileName = null;
        int bufferSize = FOUR_KIB;
        double reportLimit = length * .75;
        if (length <= SIXTY_FOUR_KIB)
        {
            bufferSize = (int)length;
        }
        // Both buffers are sized for the largest block, min(4 MiB, length), so every later read
        // fits.
        byte[] rentedBufferA = BufferPool.RentForLength(Math.Min(FOUR_MIB, length));
        byte[] rentedBufferB = BufferPool.RentForLength(Math.Min(FOUR_MIB, length));
        long positionRead = 0;
        double percentModifier = 100d / length;
        ulong startTime = FileAttributeHelper.TickCount;
        bool isTimeToReportProgress = false;
        long bytesRemaining = length;
        try
        {
            while (bytesRemaining > 0)
            {
                if (LoggerExtensions.CancelRequestedOrFalse(_progress))
                {
                    return CompareResult.UnableToCompare;
                }
                int hashFileLength;
                int compareFileLength;
                try
                {
                    bufferSize = (int)Math.Min(bufferSize, bytesRemaining);
                    hashFileLength = GetDataFromFileStream(hashFileStream, rentedBufferA, bufferSize);
                    compareFileLength = GetDataFromFileStream(compareFileStream, rentedBufferB, bufferSize);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogException(e, StringTable.Get(1269));
                    AddError(e.Message);
                    return CompareResult.UnableToCompare;
                }
                CurrentFileName = null;
                // positionRead follows the hash side; the two counts are checked equal right
                // after.
                positionRead += hashFileLength;
                if (hashFileLength != compareFileLength)
                {
                    return CompareResult.ComparisonFailure;
                }
                if (hashFileLength == 0)
                {
                    ErrorLogger.LogDebug($"{StringTable.Get(1267)}{bytesRemaining}{StringTable.Get(1268)}{positionRead}");
                    return CompareResult.UnableToCompare;
                }
                if (!BlocksMatch(rentedBufferA, rentedBufferB, hashFileLength))
                {
                    return CompareResult.ComparisonFailure;
                }
                bytesRemaining = length - positionRead;
                if (bytesRemaining == 0)
                {
                    break;
                }
                bufferSize = FOUR_MIB;
                if (!isTimeToReportProgress)
                {
                    isTimeToReportProgress = positionRead < reportLimit && FileAttributeHelper.TickCount - startTime > 200ul;
                }
                if (isTimeToReportProgress)
                {
                    _progress?.SetThreadPercent((int)(positionRead * percentModifier));
                }
            }
            return CompareResult.Match;
        }
        finally
        {
            BufferPool.Return(rentedBufferA, false);
            BufferPool.Return(rentedBufferB, false);
        }
    }
    /// <summary>
    /// Sampling happens only when chunked comparison is on, the file is at least ChunkedMinimumSize
    /// and its extension is listed. Samples sit 104857600 bytes (100 MiB) apart, widened so no more
    /// than about 50 fit: a 10 GiB file gives 102 &gt; 50, so the spacing becomes 10 GiB / 50,
    /// about 205 MiB.
    /// </summary>
    private CompareResult TryCompareFilesExtremeMode(FileContext hashContext, FileContext compareContext, long byteCount)
    {
        if (!UseChunkedComparison || byteCount < ChunkedMinimumSize)
        {
            return CompareResult.UnableToCompare;
        }
        if (!ChunkedExtensions.Contains(hashContext.Record.Extension.ToLowerInvariant()))
        {
            return CompareResult.UnableToCompare;
        }
        long chunkSpacing = 104857600L;
        int maxChunks = 50;
        if (byteCount / chunkSpacing > maxChunks)
        {
            chunkSpacing = byteCount / maxChunks;
        }
        return CompareFilesExtremeMode(hashContext, compareContext, byteCount, chunkSpacing);
    }
    /// <summary>
    /// Compares evenly spaced samples of both files as an early result for very large files
    /// </summary>
    private CompareResult CompareFilesExtremeMode(FileContext hashContext, FileContext compareContext, long byteCount, long chunkSpacing)
    {
        // Both streams must seek, because every sample is reached by seeking from the starting
        // positions.
        if (!hashContext.Stream.CanSeek || !compareContext.Stream.CanSeek)
        {
            return CompareResult.UnableToCompare;
        }
        int currentThreadId = Thread.CurrentThread.ManagedThreadId;
        ErrorLogger.TraceFormat(StringTable.Get(1270), currentThreadId, hashContext, compareContext);
        string sizeText = FileSizeFormatter.FormatByteSize(hashContext.Record.Size);
        _progress?.AddFormatted(Labels.SampledComparison, hashContext.FullPath, compareContext.FullPath, sizeText, null);
        CurrentFileName = null;
        // With fewer than four spacings in the file, the spacing becomes a quarter of the size
        // minus 4 KiB, but at least 4 MiB. Example: 300 MiB (314572800 bytes) gives 3 < 4, so the
        // spacing is 78642176.
        if (byteCount / chunkSpacing < 4L)
        {
            chunkSpacing = Math.Max(FOUR_MIB, (int)(byteCount - FOUR_KIB) / 4);
        }
        double reportLimit = byteCount * 0.75;
        double percentModifier = 100d / byteCount;
        ulong startTime = FileAttributeHelper.TickCount;
        bool isTimeToReportProgress = false;
        long offsetStartHash = hashContext.Stream.Position;
        long offsetStartCompare = compareContext.Stream.Position;
        byte[] bufferHash = BufferPool.Rent(FOUR_MIB);
        byte[] bufferRef = BufferPool.Rent(FOUR_MIB);
        try
        {
            long pos;
            int bufferSize = FOUR_KIB;
            // i runs from 0 to byteCount / spacing + 1, and each offset is clamped to the last 4
            // MiB. For the 300 MiB example with streams at 0: a 4 KiB sample at 0, 4 MiB samples
            // at 78642176, 157284352 and 235926528, then one at 310378496 that ends exactly at the
            // file end and stops the loop.
            for (long lastChunk = byteCount / chunkSpacing + 1L, i = 0L; i <= lastChunk; i++)
            {
                int bytesReadHash;
                int bytesReadRef;
                try
                {
                    long offsetPosition = Math.Min(i * chunkSpacing, byteCount - FOUR_MIB);
                    CoreExtensions.SeekTo(hashContext.Stream, offsetStartHash + offsetPosition);
                    CoreExtensions.SeekTo(compareContext.Stream, offsetStartCompare + offsetPosition);
                    if (LoggerExtensions.CancelRequestedOrFalse(_progress))
                    {
                        return CompareResult.UnableToCompare;
                    }
                    bytesReadHash = GetDataFromFileStream(hashContext.Stream, bufferHash, bufferSize);
                    bytesReadRef = GetDataFromFileStream(compareContext.Stream, bufferRef, bufferSize);
                    pos = offsetStartHash + offsetPosition + bytesReadHash;
                }
                catch (Exception e)
                {
                    ResetCachedStreams();
                    ErrorLogger.LogException(e, StringTable.Get(1269));
                    AddError(e.Message);
                    return CompareResult.UnableToCompare;
                }
                CurrentFileName = null;
                if (bytesReadHash != bytesReadRef)
                {
                    return CompareResult.ComparisonFailure;
                }
                bool headersMatch = true;
                // On the first sample, header hashes are stored for both sides and compared, which
                // also catches a difference against a header hash stored earlier.
                if (i == 0L && StoreHashes)
                {
                    PopulateHeaderAndSignature(hashContext, bufferHash, bytesReadHash, byteCount);
                    PopulateHeaderAndSignature(compareContext, bufferRef, bytesReadHash, byteCount);
                    if (hashContext.HeaderHash.HasValue && compareContext.HeaderHash.HasValue)
                    {
                        headersMatch = FileHash.Equals(hashContext.HeaderHash, compareContext.HeaderHash);
                    }
                }
                if (!headersMatch || !BlocksMatch(bufferHash, bufferRef, bytesReadHash))
                {
                    return CompareResult.ComparisonFailure;
                }
                // The loop ends once a sample reaches the end of the data.
                if (byteCount - pos <= 0L)
                {
                    break;
                }
                // Every sample after the first is 4 MiB.
                bufferSize = FOUR_MIB;
                if (!isTimeToReportProgress)
                {
                    isTimeToReportProgress = pos < reportLimit && FileAttributeHelper.TickCount - startTime > 200ul;
                }
                if (isTimeToReportProgress)
                {
                    _progress?.SetThreadPercent((int)(pos * percentModifier));
                }
            }
            // All samples matching gives PointZeroZeroOne, not Match; the caller returns it only
            // if IsConclusive accepts it, and otherwise rewinds and reads the whole file.
            ErrorLogger.TraceFormat(StringTable.Get(1271), currentThreadId);
            return CompareResult.PointZeroZeroOne;
        }
        finally
        {
            BufferPool.Return(bufferHash, false);
            BufferPool.Return(bufferRef, false);
        }
    }
    /// <summary>
    /// CurrentFileName names the file only while the read runs; BytesHaveBeenRead counts the bytes
    /// actually returned.
    /// </summary>
    private int GetDataFromFileStream(Stream stream, byte[] buffer, int count)
    {
        SetCurrentFileNameFromStream(stream);
        int bytesRead = StreamExtensions.ReadFully(stream, buffer, count);
        CurrentFileName = null;
        _scanStatistics.BytesHaveBeenRead.Add(bytesRead);
        return bytesRead;
    }
    /// <summary>
    /// Takes a wrapper from the pool and seeds it with the first block. When start is false or a
    /// full hash exists, hashWrapper stays null, so the later UpdateHash calls do nothing.
    /// </summary>
    private void StartFullHash(bool start, FileContext fileContext, byte[] data, int count, ref HashComputer? hashWrapper)
    {
        if (!start || fileContext.FullHash.HasValue)
        {
            return;
        }
        hashWrapper = GetHashInstanceFromPool();
        UpdateHash(data, count, hashWrapper);
    }
    private void UpdateHash(byte[] data, int count, HashComputer? hashWrapper)
    {
        if (hashWrapper == null)
        {
            return;
        }
        IoMeter meter = IoMeter.StartNew();
        hashWrapper.Append(data, count);
        _scanStatistics.OpenTimer.Add(meter.ElapsedTicks);
        _scanStatistics.BytesHashed.Add(count);
    }
    /// <summary>
    /// Appends the final block and stores the finished hash; skipped without a wrapper or when a
    /// full hash already exists.
    /// </summary>
    private void CheckAndApplyFullFileHash(FileContext fileContext, byte[] data, int count, HashComputer? hashWrapper)
    {
        if (hashWrapper == null || fileContext.FullHash.HasValue)
        {
            return;
        }
        IoMeter meter = IoMeter.StartNew();
        hashWrapper.Append(data, count);
        fileContext.FullHash = FileHash.Create(hashWrapper.FinishHash());
        _scanStatistics.OpenTimer.Add(meter.ElapsedTicks);
        _scanStatistics.BytesHashed.Add(count);
    }
    /// <summary>
    /// When byteCount covers the whole fileLength, a full hash is stored with the selected
    /// algorithm through _hashWrapperA. Otherwise a missing header hash is stored: always XxHash128
    /// with seed 0 over the first 4096 bytes, whatever algorithm is selected, so data must be at
    /// least 4096 bytes long.
    /// </summary>
    private void PopulateHeaderAndSignature(FileContext fileContext, byte[] data, int byteCount, long fileLength)
    {
        if (fileLength == byteCount)
        {
            if (fileContext.FullHash.HasValue)
            {
                return;
            }
            IoMeter meter = IoMeter.StartNew();
            byte[] chunkHash = _hashWrapperA!.HashBytes(data, 0, byteCount);
            fileContext.FullHash = FileHash.Create(chunkHash);
            _scanStatistics.OpenTimer.Add(meter.ElapsedTicks);
            _scanStatistics.BytesHashed.Add(byteCount);
            return;
        }
        if (!fileContext.HeaderHash.HasValue)
        {
            IoMeter meter = IoMeter.StartNew();
            byte[] xxHash = XxHash128.Hash(new ReadOnlySpan<byte>(data).Slice(0, FOUR_KIB), 0L);
            fileContext.HeaderHash = FileHash.Create(xxHash);
            _scanStatistics.OpenTimer.Add(meter.ElapsedTicks);
            _scanStatistics.BytesHashed.Add(byteCount);
        }
    }
    /// <summary>
    /// Hashes a path directly, outside any FileContext, with Auto resolved through
    /// DefaultHashAlgorithm. A missing file or any error gives FileHash.Empty, and errors are
    /// logged.
    /// </summary>
    public FileHash HashFile(string filename, HashAlg hashAlg)
    {
        try
        {
            using (FileStream? stream = GetInputFileStreamForHashing(filename))
            {
                if (stream == null)
                {
                    return FileHash.Empty;
                }
                if (hashAlg == HashAlg.Auto)
                {
                    hashAlg = DefaultHashAlgorithm;
                }
                using var hash = new HashComputer(hashAlg);
                return FileHash.Create(hash.HashStream(stream));
            }
        }
        catch (Exception exception)
        {
            ErrorLogger.LogException(exception, StringTable.Get(1272));
            return FileHash.Empty;
        }
    }
    /// <summary>
    /// The temporary context is disposed once the hash is computed.
    /// </summary>
    public FileHash HashItem(ChangeEntry entry, HashAlg hashAlg)
    {
        using var fileContext = new FileContext(entry);
        return HashEntry(fileContext, hashAlg);
    }
    /// <summary>
    /// The stream stays attached to the context through OpenStream. A seekable stream is rewound
    /// when not at 0; a non-seekable one is hashed from its current position, and BytesHashed then
    /// uses the context's recorded Size.
    /// </summary>
    public FileHash HashEntry(FileContext fileContext, HashAlg hashAlg = HashAlg.Auto)
    {
        try
        {
            if (hashAlg == HashAlg.Auto)
            {
                hashAlg = DefaultHashAlgorithm;
            }
            using var hash = new HashComputer(hashAlg);
            Stream? stream = OpenStream(fileContext, FOUR_KIB);
            if (stream == null)
            {
                return FileHash.Empty;
            }
            if (stream.CanSeek && stream.Position > 0)
            {
                CoreExtensions.SeekTo(stream, 0L);
            }
            IoMeter meter = IoMeter.StartNew();
            FileHash value = FileHash.Create(hash.HashStream(stream));
            _scanStatistics.BytesHashed.Add(stream.CanSeek ? stream.Length : fileContext.Size);
            _scanStatistics.OpenTimer.Add(meter.ElapsedTicks);
            return value;
        }
        catch (Exception exception)
        {
            ErrorLogger.LogException(exception, StringTable.Get(1272));
            return FileHash.Empty;
        }
    }
    /// <summary>
    /// Hashes only the payload region, PayloadStart for GetPayloadLength bytes, through a temporary
    /// context built from hashState.Source; a null state or any error gives FileHash.Empty.
    /// </summary>
    public FileHash HashSection(IHashState? hashState, HashAlg hashAlg)
    {
        if (hashState == null)
        {
            return FileHash.Empty;
        }
        try
        {
            if (hashAlg == HashAlg.Auto)
            {
                hashAlg = DefaultHashAlgorithm;
            }
            using var hash = new HashComputer(hashAlg);
            using var fileContext = new FileContext(hashState.Source);
            var section = new SectionStream(OpenStream(fileContext, FOUR_KIB), hashState.PayloadStart, hashState.GetPayloadLength(), false);
            IoMeter meter = IoMeter.StartNew();
            FileHash value = FileHash.Create(hash.HashStream(section));
            _scanStatistics.OpenTimer.Add(meter.ElapsedTicks);
            _scanStatistics.BytesHashed.Add(hashState.GetPayloadLength());
            return value;
        }
        catch (Exception exception)
        {
            ErrorLogger.LogException(exception, StringTable.Get(1273));
            return FileHash.Empty;
        }
    }
    private void AddError(string message)
    {
        ErrorLog.Add(message);
    }
    /// <summary>
    /// Runs once, and only with hardware-accelerated vectors; otherwise it returns at once,
    /// _isVectorSupported stays false and PreferSha256 keeps its value because the hash tests never
    /// run. The attribute turns off inlining and JIT optimization for this method.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
    public static void RunBenchmarks()
    {
        if (!Vector.IsHardwareAccelerated || _benchmarksDone)
        {
            return;
        }
        // Both arrays are zero-filled and equal, so each call scans all 65536 bytes. One untimed
        // call of each comparer comes first, then 16000 timed calls of each.
        int length = SIXTY_FOUR_KIB;
        byte[] firstArray = new byte[length];
        byte[] secondArray = new byte[length];
        int firstRemainder = HashComparers.GetAlignmentRemainder(firstArray);
        int secondRemainder = HashComparers.GetAlignmentRemainder(secondArray);
        HashComparers.FindFirstDifference(firstArray, secondArray, length);
        HashComparers.SpanEqualsLength(firstArray, secondArray, length);
        IoMeter scalarMeter = IoMeter.StartNew();
        for (int counter = 0; counter < 16000; counter++)
        {
            HashComparers.FindFirstDifference(firstArray, secondArray, length);
        }
        scalarMeter.Stop();
        IoMeter vectorMeter = IoMeter.StartNew();
        for (int counter = 0; counter < 16000; counter++)
        {
            HashComparers.SpanEqualsLength(firstArray, secondArray, length);
        }
        vectorMeter.Stop();
        double scalarSpeedTestValue = scalarMeter.ElapsedMilliseconds;
        double vectorSpeedTestValue = vectorMeter.ElapsedMilliseconds;
        // Only this first measurement sets the vector flag; the aligned rerun below is logged and
        // changes nothing.
        _isVectorSupported = vectorSpeedTestValue < scalarSpeedTestValue;
        bool isAligned = firstRemainder == 0 && secondRemainder == 0;
        string vectorStatus = isAligned ? StringTable.Get(1275) : StringTable.Get(1274);
        string message = $"{vectorStatus}{StringTable.Get(1035)}{StringTable.Get(976)}{StringTable.Get(1035)}{scalarSpeedTestValue}{StringTable.Get(1276)}"
            + $"{StringTable.Get(978)}{StringTable.Get(1035)}{vectorSpeedTestValue}{StringTable.Get(1277)}"
            + $"{StringTable.Get(1278)}{firstRemainder},{secondRemainder}{StringTable.Get(1279)}{StringTable.Get(1280)}{_isVectorSupported}.";
        ErrorLogger.Logger.Info(message);
        // When either array is unaligned, each one is reallocated up to 10 times in search of an
        // aligned one, and the timings are repeated only if both end up aligned.
        if (!isAligned)
        {
            int attempts = 0;
            while (firstRemainder != 0 && attempts < 10)
            {
                attempts++;
                firstArray = new byte[length];
                firstRemainder = HashComparers.GetAlignmentRemainder(firstArray);
            }
            attempts = 0;
            while (secondRemainder != 0 && attempts < 10)
            {
                attempts++;
                secondArray = new byte[length];
                secondRemainder = HashComparers.GetAlignmentRemainder(secondArray);
            }
            if (firstRemainder == 0 && secondRemainder == 0)
            {
                HashComparers.FindFirstDifference(firstArray, secondArray, length);
                scalarMeter = IoMeter.StartNew();
                for (int counter = 0; counter < 16000; counter++)
                {
                    HashComparers.FindFirstDifference(firstArray, secondArray, length);
                }
                scalarMeter.Stop();
                vectorMeter = IoMeter.StartNew();
                for (int counter = 0; counter < 16000; counter++)
                {
                    HashComparers.SpanEqualsLength(firstArray, secondArray, length);
                }
                vectorMeter.Stop();
                scalarSpeedTestValue = scalarMeter.ElapsedMilliseconds;
                vectorSpeedTestValue = vectorMeter.ElapsedMilliseconds;
                string header = StringTable.Get(1281);
                string scalarText = $"{StringTable.Get(976)}{StringTable.Get(1035)}{scalarSpeedTestValue.ToString(StringTable.Get(1282))}{StringTable.Get(1276)}";
                string vectorText = $"{StringTable.Get(978)}{StringTable.Get(1035)}{vectorSpeedTestValue.ToString(StringTable.Get(1282))}{StringTable.Get(1277)}";
                message = header + scalarText + vectorText + $"{StringTable.Get(1278)}{firstRemainder},{secondRemainder}{StringTable.Get(1283)}";
                ErrorLogger.Logger.Info(message);
            }
        }
        // Random 64 KiB input for the hash timings, which run after the compare timings and before
        // _benchmarksDone is set.
        byte[] bytes = new byte[SIXTY_FOUR_KIB];
        new Random().NextBytes(bytes);
        TestXXHashingSpeed(bytes);
        TestShaHashingSpeed(bytes);
        _benchmarksDone = true;
    }

    /// <summary>
    /// 500 untimed rounds of both algorithms, then 1000 timed hashes of 64 KiB with each. SHA-256
    /// is preferred when its time is under 1.1 times SHA-1's: 105 ms against 100 ms gives 105 &lt;
    /// 110, so PreferSha256 becomes true.
    /// </summary>
    private static void TestShaHashingSpeed(byte[] bytes)
    {
        using var sha1Hasher = SHA1.Create();
        using var sha256Hasher = SHA256.Create();
        {
            int i = 0;
            while (i++ < 500)
            {
                sha1Hasher.ComputeHash(bytes, 0, bytes.Length);
                sha256Hasher.ComputeHash(bytes, 0, bytes.Length);
            }
        }

        IoMeter sha1Meter = IoMeter.StartNew();
        {
            int i = 0;
            while (i++ < 1000)
            {
                sha1Hasher.ComputeHash(bytes, 0, bytes.Length);
            }
        }
        sha1Meter.Stop();
        IoMeter sha256Meter = IoMeter.StartNew();
        {
            int i = 0;
            while (i++ < 1000)
            {
                sha256Hasher.ComputeHash(bytes, 0, bytes.Length);
            }
        }
        sha256Meter.Stop();
        double sha256Speed = sha256Meter.ElapsedMilliseconds;
        double sha1Speed = sha1Meter.ElapsedMilliseconds;
        if (sha256Speed < sha1Speed * 1.1)
        {
            PreferSha256 = true;
        }

        string message = $"{StringTable.Get(1284)}{sha1Speed}{StringTable.Get(1285)}{sha256Speed}{StringTable.Get(1286)}{PreferSha256}";
        ErrorLogger.Logger.Info(message);
    }

    /// <summary>
    /// Times 1000 hashes each of XxHash64, XxHash32 and XxHash128 over the same bytes and only logs
    /// the results; no setting depends on them.
    /// </summary>
    private static void TestXXHashingSpeed(byte[] bytes)
    {
        XxHash32.Hash(bytes);
        {
            int i = 0;
            while (i++ < 500)
            {
                XxHash32.Hash(bytes);
                XxHash128.Hash(bytes);
            }
        }

        IoMeter xxHash64Speed = IoMeter.StartNew();
        {
            int i = 0;
            while (i++ < 1000)
            {
                XxHash64.Hash(bytes);
            }
        }
        xxHash64Speed.Stop();
        IoMeter xxHash32Speed = IoMeter.StartNew();
        {
            int i = 0;
            while (i++ < 1000)
            {
                XxHash32.Hash(bytes);
            }
        }
        xxHash32Speed.Stop();
        IoMeter xxHash128Speed = IoMeter.StartNew();
        {
            int i = 0;
            while (i++ < 1000)
            {
                XxHash128.Hash(bytes);
            }
        }
        xxHash128Speed.Stop();
        double hash64Time = xxHash64Speed.ElapsedMilliseconds;
        double hash32Time = xxHash32Speed.ElapsedMilliseconds;
        double hash128Time = xxHash128Speed.ElapsedMilliseconds;
        string message = $"{StringTable.Get(1287)}{hash128Time}{StringTable.Get(1288)}{hash64Time}{StringTable.Get(1289)}{hash32Time}{StringTable.Get(1290)}";
        ErrorLogger.Logger.Info(message);
    }
}
