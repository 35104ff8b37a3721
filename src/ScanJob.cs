using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DuplicateSearcher.Enums;

/// <summary>
/// One run of the duplicate search on a background thread: the folders are walked into BatchItems,
/// files of the same size are compared by a FileComparer, and every set of identical files becomes
/// one EntryGroup. Progress, pause and stop go through <see cref="Progress" />.
/// </summary>
public sealed class ScanJob
{
    private readonly Logger progress = new Logger();

    private readonly ScanStatistics statistics = new ScanStatistics();

    private readonly IList<string> folders;

    private readonly bool recursive;

    private readonly List<EntryGroup> groups = new List<EntryGroup>();

    private readonly List<string> errors = new List<string>();

    private readonly Dictionary<string, Category> roots = new Dictionary<string, Category>(PathComparer);

    private Thread thread;

    private volatile bool isFinished;

    private string currentFolder = string.Empty;

    private static StringComparer PathComparer => Path.DirectorySeparatorChar == '/' ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;

    public ScanJob(IList<string> folders, bool recursive)
    {
        this.folders = folders;
        this.recursive = recursive;
        progress.Sink = statistics;
        // The clock stands still while the search is paused.
        progress.Paused += () => progress.Clock.Stop();
        progress.Resumed += () => progress.Clock.Start();
    }

    /// <summary>Raised on the search thread when the search has ended, stopped or not.</summary>
    public event Action<ScanJob> Completed;

    public Logger Progress => progress;

    /// <summary>The folders (or files) this search was given.</summary>
    public IList<string> Folders => folders;

    /// <summary>Media mode: audio and picture files are compared by the payload TagLib finds, not by their tags.</summary>
    public bool MediaMode { get; set; }

    public bool IsFinished => isFinished;

    /// <summary>One group per set of identical files, the largest files first.</summary>
    public List<EntryGroup> Groups => groups;

    /// <summary>The files and folders that could not be read, each with the reason.</summary>
    public List<string> Errors => errors;

    public ScanJob Resume()
    {
        return this;
    }

    public void Start()
    {
        if (thread != null)
        {
            return;
        }
        progress.Clock.Restart();
        thread = new Thread(Run) { IsBackground = true, Priority = ThreadPriority.BelowNormal };
        thread.Start();
    }

    private void Run()
    {
        try
        {
            Search();
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, ex.Message);
        }
        finally
        {
            progress.ClearThreads();
            progress.Clock.Stop();
            // The closer of the streams the search opened need not wait for more of them.
            StreamCloser.StopWorker();
            isFinished = true;
            Completed?.Invoke(this);
        }
    }

    private void Search()
    {
        var comparer = new FileComparer(progress, statistics);
        comparer.StoreHashes = true;
        var batch = new PendingBatch();
        progress.AddMessageFactory(() => currentFolder);
        Walk(batch);
        foreach (var root in roots.Keys)
        {
            comparer.FileLocks.AddRule(new List<string> { root }, 1, false);
        }
        if (progress.CancelRequested)
        {
            return;
        }

        // Only files that share their size with another file can have a duplicate; in media mode
        // tagged files of any size, as their payloads may match.
        var candidates = batch.TakeEntries().GroupBy(item => MediaMode && TagFile.IsTagged(Path.GetExtension(item.Name)) ? -1 : item.Size).Where(g => g.Count() > 1).SelectMany(g => g).ToList();
        progress.TotalWork = Math.Max(1L, candidates.Sum(item => item.Size) + candidates.Count);
        progress.WorkStartMilliseconds = progress.Clock.ElapsedMilliseconds;
        var entries = new List<FileEntry>(candidates.Count);
        foreach (var item in candidates)
        {
            if (progress.CancelRequested)
            {
                return;
            }
            var entry = LoadEntry(item);
            if (entry != null)
            {
                entries.Add(entry);
            }
        }

        int groupNumber = 0;
        uint linkNumber = 0;
        foreach (var sameSize in entries.GroupBy(entry => (entry.HasHashState, entry.HasHashState ? entry.HashState.PayloadLength : entry.Size)).OrderByDescending(g => g.Key.Item2))
        {
            if (progress.CancelRequested)
            {
                return;
            }
            var files = SplitByIdentity(sameSize, ref linkNumber);
            if (files.Count < 2)
            {
                progress.WorkDone.Add(sameSize.Sum(entry => entry.Size + 1));
                continue;
            }
            foreach (var identical in CompareFiles(comparer, files))
            {
                var group = new EntryGroup();
                group.GroupNumber = ++groupNumber;
                group.FileHash = identical[0].Links[0].HasHashState ? comparer.HashSection(identical[0].Links[0].HashState, HashAlg.Auto) : identical.Select(f => f.Context.FullHash).Where(h => h.HasValue).DefaultIfEmpty(FileHash.Empty).First();
                foreach (var file in identical.OrderBy(f => f.Links[0].FilePath, PathComparer))
                {
                    foreach (var entry in file.Links)
                    {
                        entry.GroupNumber = group.GroupNumber;
                        entry.Group = group.FileHash;
                        entry.CopyCount = identical.Count;
                        group.Add(entry);
                    }
                }
                groups.Add(group);
            }
        }
        statistics.UniqFilesFound = statistics.FilesFound - groups.Sum(g => g.Count - 1);
    }

    /// <summary>A file on the disk: its entries (more than one for hard and symbolic links) and its context.</summary>
    private sealed class PhysicalFile
    {
        public List<FileEntry> Links = new List<FileEntry>();

        public FileContext Context;
    }

    private static List<PhysicalFile> SplitByIdentity(IEnumerable<FileEntry> sameSize, ref uint linkNumber)
    {
        var files = new List<PhysicalFile>();
        var byIdentity = new Dictionary<(uint, ulong), PhysicalFile>();
        foreach (var entry in sameSize)
        {
            var key = (entry.Info.VolumeSerial, entry.Info.FileIndex);
            if (entry.Info.FileIndex != 0 && byIdentity.TryGetValue(key, out var file))
            {
                // A second path to the same file: a hard link, or a symbolic link to it. Hard
                // links share one information record; all of them count as one file.
                var first = file.Links[0];
                if (!first.IsSymlink && !entry.IsSymlink)
                {
                    entry.Attach(first);
                }
                if (first.InodeNumber == 0)
                {
                    first.InodeNumber = ++linkNumber;
                }
                entry.InodeNumber = first.InodeNumber;
                if (first.IsSymlink && !entry.IsSymlink)
                {
                    file.Links.Insert(0, entry);
                }
                else
                {
                    file.Links.Add(entry);
                }
                continue;
            }
            file = new PhysicalFile();
            file.Links.Add(entry);
            files.Add(file);
            if (entry.Info.FileIndex != 0)
            {
                byIdentity[key] = file;
            }
        }
        foreach (var file in files.Where(f => f.Links.Count > 1))
        {
            var hardLinks = file.Links.Where(entry => !entry.IsSymlink).ToList();
            foreach (var entry in hardLinks)
            {
                entry.LinkageList = hardLinks.Where(other => !ReferenceEquals(other, entry)).Select(other => other.FilePath).ToArray();
            }
        }
        return files;
    }

    /// <summary>Sorts the files of one size into sets of identical files; only sets of two or more are returned.</summary>
    private List<List<PhysicalFile>> CompareFiles(FileComparer comparer, List<PhysicalFile> files)
    {
        var sets = new List<List<PhysicalFile>>();
        try
        {
            foreach (var file in files)
            {
                file.Context = new FileContext(file.Links[0]);
                file.Context.Drive = comparer.FileLocks.GetSemaphoreForItem(file.Links[0].ParentDirectory);
                // The whole-file hashes would tell apart media files that differ only in their tags.
                if (!file.Links[0].HasHashState)
                {
                    comparer.ComputeQuickHash(file.Context);
                }
                file.Context.CloseStream(false);
            }
            // Where more than two files share their first block, each is hashed whole once, so
            // that the comparisons below rule out the different ones by their hashes.
            foreach (var sameStart in files.Where(f => f.Context.HeaderHash.HasValue && !f.Context.FullHash.HasValue).GroupBy(f => f.Context.HeaderHash).Where(g => g.Count() > 2))
            {
                foreach (var file in sameStart)
                {
                    if (progress.CancelRequested)
                    {
                        break;
                    }
                    progress.AddMessage(file.Context.FullPath);
                    file.Context.FullHash = comparer.HashEntry(file.Context);
                    file.Context.CloseStream(false);
                }
            }
            foreach (var file in files)
            {
                if (progress.CancelRequested)
                {
                    break;
                }
                progress.AddMessage(file.Context.FullPath);
                progress.SetThreadPercent(0);
                List<PhysicalFile> match = null;
                foreach (var set in sets)
                {
                    var result = file.Links[0].HasHashState ? comparer.CompareSections(set[0].Context, file.Context) : comparer.Compare(set[0].Context, file.Context);
                    // Only the two files being compared are kept open, however many sets there are.
                    set[0].Context.CloseStream(false);
                    if (result.IsEqual() || result == CompareResult.Pointless)
                    {
                        match = set;
                        break;
                    }
                }
                file.Context.CloseStream(false);
                if (match != null)
                {
                    match.Add(file);
                }
                else
                {
                    sets.Add(new List<PhysicalFile> { file });
                }
                progress.WorkDone.Add(file.Links.Sum(entry => entry.Size + 1));
            }
        }
        finally
        {
            foreach (var file in files)
            {
                file.Context?.CloseStream(false);
            }
            progress.ResetThread();
        }
        return sets.Where(set => set.Count > 1).ToList();
    }

    /// <summary>The entry of the file with its information loaded; null when the file cannot be read.</summary>
    private FileEntry LoadEntry(BatchItem item)
    {
        var entry = new FileEntry(item);
        currentFolder = entry.FilePath;
        entry.LoadInfo(false);
        if (!entry.IsOpened)
        {
            string path = entry.FilePath;
            string reason;
            try
            {
                using (File.OpenRead(path))
                {
                }
                reason = string.Empty;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            Report(path, reason);
            progress.WorkDone.Add(item.Size + 1);
            return null;
        }
        entry.IsIncluded = true;
        if (MediaMode && TagFile.IsTagged(entry.Extension))
        {
            // The payload is found once here; the files are grouped by its length.
            entry.GetOrCreateHashState().GetPayloadLength();
        }
        if ((FileAttributeHelper.GetAttributes(entry.FilePath, true) & FileAttributes.Hidden) != 0)
        {
            entry.IsHidden = true;
        }
        return entry;
    }

    private void Report(string path, string reason)
    {
        string text = StringUtil.IsNullOrEmpty(reason) ? path : path + ": " + reason;
        ErrorLogger.LogWarning(text);
        lock (errors)
        {
            errors.Add(text);
        }
    }

    private void Walk(PendingBatch batch)
    {
        var items = new List<BatchItem>();
        var seenFolders = new HashSet<string>(StringComparer.Ordinal);
        var seenFiles = new HashSet<string>(PathComparer);
        foreach (var folder in folders)
        {
            if (progress.CancelRequested)
            {
                break;
            }
            string path;
            try
            {
                path = Path.GetFullPath(folder);
            }
            catch (Exception ex)
            {
                Report(folder, ex.Message);
                continue;
            }
            if (path.Length > Path.GetPathRoot(path).Length)
            {
                path = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            if (File.Exists(path))
            {
                AddFile(items, seenFiles, GetFolderNode(Path.GetDirectoryName(path)), Path.GetFileName(path), path);
                continue;
            }
            if (!Directory.Exists(path))
            {
                Report(path, string.Empty);
                continue;
            }
            WalkFolder(items, seenFolders, seenFiles, GetFolderNode(path), path);
        }
        batch.Entries = items;
    }

    private void WalkFolder(List<BatchItem> items, HashSet<string> seenFolders, HashSet<string> seenFiles, Category node, string path)
    {
        // A folder reached twice (given twice, nested in another one or through a link) is walked once.
        if (!seenFolders.Add(FolderKey(path)))
        {
            return;
        }
        currentFolder = path;
        statistics.ScannedFolders.Increment();
        string[] names;
        try
        {
            names = Directory.GetFileSystemEntries(path);
        }
        catch (Exception ex)
        {
            Report(path, ex.Message);
            return;
        }
        Array.Sort(names, PathComparer);
        var subFolders = new List<(Category, string)>();
        foreach (var childPath in names)
        {
            if (progress.CancelRequested)
            {
                return;
            }
            string name = Path.GetFileName(childPath);
            var attributes = FileAttributeHelper.GetAttributes(childPath, true);
            bool isLink = (attributes & FileAttributes.ReparsePoint) != 0;
            if ((attributes & FileAttributes.Directory) != 0)
            {
                if (!recursive)
                {
                    continue;
                }
                if (isLink)
                {
                    string target = FileAttributeHelper.GetLinkTarget(childPath);
                    if (StringUtil.IsNullOrEmpty(target))
                    {
                        continue;
                    }
                    subFolders.Add((new SymbolicLinkNode(name, node, GetFolderNode(target)), childPath));
                }
                else
                {
                    subFolders.Add((node.Child(name), childPath));
                }
                continue;
            }
            AddFile(items, seenFiles, node, name, childPath);
        }
        foreach (var (child, childPath) in subFolders)
        {
            WalkFolder(items, seenFolders, seenFiles, child, childPath);
        }
    }

    private void AddFile(List<BatchItem> items, HashSet<string> seenFiles, Category node, string name, string path)
    {
        if (!seenFiles.Add(path))
        {
            return;
        }
        var attributes = FileAttributeHelper.GetAttributes(path, true);
        bool isLink = (attributes & FileAttributes.ReparsePoint) != 0;
        string target = isLink ? FileAttributeHelper.GetLinkTarget(path) : path;
        if (isLink)
        {
            // A link counts with the file it leads to; a broken link or one to a device is left out.
            attributes = StringUtil.IsNullOrEmpty(target) ? FileAttributes.Device : FileAttributeHelper.GetAttributes(target, true);
        }
        if ((attributes & (FileAttributes.Device | FileAttributes.Directory | FileAttributes.ReparsePoint)) != 0 || attributes == 0)
        {
            return;
        }
        long size;
        try
        {
            size = new FileInfo(target).Length;
        }
        catch (Exception ex)
        {
            Report(path, ex.Message);
            return;
        }
        items.Add(new BatchItem(name, node, size, isLink));
        statistics.FilesFound++;
        statistics.FullSizeFoundFiles += size;
    }

    /// <summary>The node of a folder: its drive root and one child per folder name below it.</summary>
    private Category GetFolderNode(string path)
    {
        string rootPath = Path.GetPathRoot(path);
        if (!roots.TryGetValue(rootPath, out var node))
        {
            node = new DriveRoot(rootPath);
            roots[rootPath] = node;
        }
        foreach (var name in path.Substring(rootPath.Length).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
        {
            node = node.Child(name);
        }
        return node;
    }

    /// <summary>What tells folders apart: the device and inode on Unix, the full path elsewhere.</summary>
    private static string FolderKey(string path)
    {
        if (Path.DirectorySeparatorChar == '/' && Mono.Unix.Native.Syscall.stat(path, out var st) == 0)
        {
            return st.st_dev + ":" + st.st_ino;
        }
        return Path.GetFullPath(path).ToUpperInvariant();
    }
}
