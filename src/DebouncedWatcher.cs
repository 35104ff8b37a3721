/*
 * Watches folders with file system watchers and turns raw events into delayed, deduplicated
 * notifications. Watch registers an entry and adds a watcher on the first-level folder of its
 * path, plus its drive root and any link targets. OnChanged queues each watcher event with a
 * one-second hold and wakes a background loop started in the constructor. That loop waits out each
 * hold and drops an event when the next queued one repeats the same path and type; it keeps
 * Created events back for pairing and raises Changed, Renamed, DirectoryRenamed or FileMoved.
 * Suspend state is static and shared by every instance, and FileStreamTracker separately counts
 * open file streams and their peak.
 */
using System.Collections.Concurrent;
using Timer = System.Windows.Forms.Timer;

/// <summary>
/// Counts FileStream instances passed to Acquire and Release across threads; any other stream, or
/// null, leaves the count unchanged and just returns its current value.
/// </summary>
public static class FileStreamTracker
{
    private static int openCount;
    /// <summary>
    /// Highest value openCount has reached; Acquire only ever raises it and nothing here lowers it.
    /// </summary>
    private static int peakCount;

    public static int OpenCount => openCount;

    public static int PeakCount => peakCount;

    public static int Acquire(Stream? stream)
    {
        if (stream is not FileStream)
        {
            return openCount;
        }
        int active = Interlocked.Increment(ref openCount);
        // Raises peakCount to active with a compare-and-swap loop: if another thread changed it
        // first, CompareExchange returns that newer value and the loop retries only while active
        // still exceeds it. With peak 3 and active 4 the swap succeeds and observed becomes 4; if
        // another thread had already set 5, seen is 5 and the loop ends.
        int observed = peakCount;
        while (active > observed)
        {
            int seen = Interlocked.CompareExchange(ref peakCount, active, observed);
            observed = seen == observed ? active : seen;
        }
        return active;
    }

    public static int Release(Stream? stream)
    {
        // Only a FileStream argument decrements, so each Release is meant to pair with an Acquire
        // of the same kind of stream.
        return stream is FileStream ? Interlocked.Decrement(ref openCount) : openCount;
    }
}

/// <summary>
/// A queued watcher event together with the UTC time before which WatcherTask must not dispatch it.
/// </summary>
public readonly struct PendingChange
{
    private readonly FileSystemEventArgs args;
    private readonly DateTime processAfter;

    public FileSystemEventArgs Args => args;
    public DateTime ProcessAfter => processAfter;
    /// <summary>
    /// Name can hold subfolders under a recursive watcher; the Deleted case compares only this bare
    /// file name with Created events.
    /// </summary>
    public string FileName => NativePath.GetFileName(Args.Name);
    public WatcherChangeTypes ChangeType => Args.ChangeType;
    public string FullPath => Args.FullPath;

    public PendingChange(FileSystemEventArgs args, int delayMs)
    {
        this.args = args;
        // The hold is fixed at construction, so it counts from when the event arrived, not from
        // when it is dequeued.
        processAfter = DateTime.UtcNow.AddMilliseconds(delayMs);
    }

    public override string ToString()
    {
        return $"FullPath: {Args.FullPath}, \n" +
            $"ChangeType: {Args.ChangeType}, \n" +
            $"ProcessAfter: {ProcessAfter}";
    }
}

public sealed class DirectoryWatcher : FileSystemWatcher
{

}

public sealed class DebouncedWatcher : IDisposable
{
    private EventWaitHandle? Resetter { get => waitHandle; set => waitHandle = value; }
    /// <summary>
    /// Watchers keyed by the exact path they watch; every method that touches the dictionary locks
    /// its sync root first.
    /// </summary>
    private readonly Dictionary<string, DirectoryWatcher> TrackingFilesystemWatchers = new(200);

    public bool IsEnabled { get => isEnabled; private set => isEnabled = value; }
    public bool IsDisposed { get => isDisposed; private set => isDisposed = value; }
    private AbsolutePathBuilder CurrentPathBuilder { get => currentPathBuilder; set => currentPathBuilder = value; }
    /// <summary>
    /// Both separator forms, so GetWatchRootPath splits paths written with either.
    /// </summary>
    private static readonly char[] SplittingChars = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
    /// <summary>
    /// Filled by watcher callbacks and drained only by WatcherTask; Reset swaps in a new queue
    /// instead of clearing this one.
    /// </summary>
    private ConcurrentQueue<PendingChange> PendingChanges = new();
    /// <summary>The Created events taken from the queue in the last seconds (used by the watcher task only).</summary>
    private readonly List<PendingChange> recentlyCreated = new();
    private bool isEnabled = true;
    /// <summary>
    /// Shared by all instances: each ResumeWatching call pushes this deadline forward by
    /// SuspendWindow, and the resume task waits until it has passed.
    /// </summary>
    private static DateTime suspendRequestedUntilUtc;
    private static readonly TimeSpan SuspendWindow = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Entries whose suspension is lifted once the deadline passes; read and changed only under
    /// suspendLock.
    /// </summary>
    private static readonly HashSet<ChangeEntry> suspendingItems = new();
    private static readonly object suspendLock = new();
    /// <summary>
    /// Set when WatcherTask ends because CheckLicense failed; nothing in this class clears it.
    /// </summary>
    public static bool disabled;
    private EventWaitHandle? waitHandle = null;
    /// <summary>
    /// Maps a folder node to the entries registered under it; a link entry appears under both its
    /// own path and its link target.
    /// </summary>
    private ConcurrentDictionary<Category, ChangeList> entriesByFolder = new ConcurrentDictionary<Category, ChangeList>();
    private AbsolutePathBuilder currentPathBuilder;

    public DebouncedWatcher(AbsolutePathBuilder absolutePathBuilder)
    {
        CurrentPathBuilder = absolutePathBuilder;
        Resetter = new EventWaitHandle(false, EventResetMode.ManualReset);
        // The loop starts at once and runs on a pool thread for the instance's whole life; the
        // handle above starts unsignalled.
        _ = Task.Run(WatcherTask);
    }

    /// <summary>
    /// Drops every watcher and all queued and registered state but keeps the instance usable:
    /// WatcherTask goes on reading the new queue, and later Watch calls add watchers again.
    /// </summary>
    public void Reset()
    {
        lock (CoreExtensions.GetSyncRoot(TrackingFilesystemWatchers))
        {
            EnumerableExtensions.ForEach(TrackingFilesystemWatchers, x => { x.Value.Dispose(); });
            TrackingFilesystemWatchers.Clear();
        }
        PendingChanges = new();
        entriesByFolder = new();
        Resetter?.Reset();
    }

    public void Signal()
    {
        Resetter?.Set();
    }

    /// <summary>
    /// True when fullPath is watched exactly or lies below a recursive watcher's path. The
    /// separator test stops a prefix match on a sibling name: with a recursive watcher on C:\a,
    /// C:\a\b matches but C:\ab does not.
    /// </summary>
    private bool IsTrackingPath(string fullPath)
    {
        lock (CoreExtensions.GetSyncRoot(TrackingFilesystemWatchers))
        {
            foreach (KeyValuePair<string, DirectoryWatcher> item in TrackingFilesystemWatchers)
            {
                if (fullPath == item.Key)
                {
                    return true;
                }
                if (item.Value.IncludeSubdirectories && fullPath.Length > item.Key.Length
                    && fullPath.StartsWith(item.Key, StringComparison.OrdinalIgnoreCase))
                {
                    char separator = fullPath[item.Key.Length];
                    if (separator == Path.DirectorySeparatorChar || separator == Path.AltDirectorySeparatorChar)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Registers the entry, then makes sure some watcher covers it; for a renamed file, the check
    /// uses the folder that holds its current path instead of the entry path.
    /// </summary>
    public void Watch(ChangeEntry item)
    {
        Register(item);
        string fullPathString = item.AbsolutePath.ToString();
        try
        {
            if (item.IsFile)
            {
                RenameEntry? itemFile = item as RenameEntry;
                if (itemFile != null)
                {
                    fullPathString = NativePath.GetDirectoryName(itemFile.CurrentFullPath, false);
                }
            }
            if (!IsTrackingPath(fullPathString))
            {
                // An untracked path gets a watcher on its first-level folder under the drive root,
                // recursive when that folder differs from the root, plus a non-recursive watcher
                // on the drive root itself for its direct children.
                string sourceFullPath = item.AbsolutePath.GetRealRoot().ToString();
                string newPath = GetWatchRootPath(fullPathString, sourceFullPath);
                AddFileSystemWatcher(newPath, newPath != sourceFullPath);
                if (newPath != sourceFullPath)
                {
                    AddFileSystemWatcher(sourceFullPath);
                }
            }
            if (item.AbsolutePath.IsLink)
            {
                Category linkedPath = item.AbsolutePath;
                // Walks the chain of linked nodes and watches each symlink node recursively.
                while (linkedPath.LinkedPath is not null)
                {
                    if (DirectoryCheck.IsSymlinkNode(linkedPath))
                    {
                        AddFileSystemWatcher(linkedPath.ToString(), true);
                    }
                    linkedPath = linkedPath.LinkedPath;
                }
                string prefix = item.LinkTargetItem.GetRealRoot().ToString();
                // A target whose root starts with either string-table prefix gets no watcher; any
                // other target is watched at its own first-level root, unless it is already
                // tracked, in which case Watch returns early.
                if (!prefix.StartsWith(StringTable.Get(942))
                    && !prefix.StartsWith(StringTable.Get(997)))
                {
                    string linkTargetFullPath = item.LinkTargetItem.ToString();
                    if (IsTrackingPath(linkTargetFullPath))
                    {
                        return;
                    }
                    string linkTargetDrivePath = item.LinkTargetItem.GetRealRoot().ToString();
                    string linkWatchRootPath = GetWatchRootPath(linkTargetFullPath, linkTargetDrivePath);
                    AddFileSystemWatcher(linkWatchRootPath, linkWatchRootPath != linkTargetDrivePath);
                }
            }
        }
        catch (Exception ex) { ErrorLogger.CatchMethod(ex, StringTable.Get(1347)); }
    }

    /// <summary>
    /// One watcher per distinct path: a path already in the dictionary keeps its existing watcher
    /// and its first IncludeSubdirectories setting.
    /// </summary>
    private void AddFileSystemWatcher(string path, bool includeSubdirectories = false)
    {
        lock (CoreExtensions.GetSyncRoot(TrackingFilesystemWatchers))
        {
            // A watcher shut by its licence gate (or stopped) watches nothing more.
            if (IsDisposed || DictionaryExtensions.ContainsKeySafe(TrackingFilesystemWatchers, path))
            {
                return;
            }
            // The handlers are created once and shared by every watcher, so all events funnel into
            // the same OnChanged.
            if (onChangedCached == null)
            {
                onChangedCached = new FileSystemEventHandler(OnChanged);
                onRenamedCached = new RenamedEventHandler(OnChanged);
            }
            DirectoryWatcher watcher = new()
            {
                Path = path,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite,
                Filter = "*",
                IncludeSubdirectories = includeSubdirectories
            };
            watcher.Changed += onChangedCached;
            watcher.Deleted += onChangedCached;
            watcher.Renamed += onRenamedCached;
            watcher.Created += onChangedCached;
            // Enabling and storing both happen under the lock, so Reset or Dispose always sees and
            // disposes a watcher that has started raising events.
            watcher.EnableRaisingEvents = true;
            TrackingFilesystemWatchers[path] = watcher;
        }
    }

    /// <summary>
    /// Cuts fullPath to its first folder below drivePath. With C:\a\b\c and drive C:\, the first
    /// separator from index 3 is at 4, giving C:\a; with drive C:, the separator at index 2 is
    /// skipped and the next one again gives C:\a. A path with no later separator, or equal to the
    /// drive path, comes back whole.
    /// </summary>
    private static string GetWatchRootPath(string fullPath, string drivePath)
    {
        if (StringUtil.IsEmpty(drivePath))
        {
            drivePath = NativePath.BaseDrive(fullPath);
        }
        string sourcePath = fullPath;
        if (fullPath != drivePath)
        {
            int separatorIndex = fullPath.IndexOfAny(SplittingChars, drivePath.Length);
            if (separatorIndex == drivePath.Length)
            {
                separatorIndex = fullPath.IndexOfAny(SplittingChars, drivePath.Length + 1);
            }
            if (separatorIndex >= 0)
            {
                sourcePath = fullPath.Substring(0, separatorIndex);
            }
        }
        return sourcePath;
    }

    /// <summary>
    /// While paused the event is discarded, not deferred; otherwise it is queued with a one-second
    /// hold and the handle wakes WatcherTask.
    /// </summary>
    private void OnChanged(object sender, FileSystemEventArgs e)
    {
        if (!IsEnabled)
        {
            return;
        }
        PendingChanges.Enqueue(new PendingChange(e, 1000));
        Resetter?.Set();
    }

    private void WaitForChanges()
    {
        try
        {
            // Reset before the check, so an event queued after the check is still signalled.
            Resetter?.Reset();
            if (!PendingChanges.Any())
            {
                // The five-second timeout lets the loop recheck IsDisposed even when no event
                // arrives.
                Resetter?.WaitOne(5 * 1000, false);
            }
        }
        catch (Exception ex) { ErrorLogger.CatchMethod(ex, StringTable.Get(1348)); }
    }

    /// <summary>
    /// Reverses Register: takes the entry out of its own folder list and, for links, its target's
    /// list, dropping any list left empty.
    /// </summary>
    public void Unregister(ChangeEntry item)
    {
        if (entriesByFolder.TryGetValue(item.AbsolutePath, out ChangeList? value))
        {
            value.Remove(item);
            if (value.Count == 0)
            {
                entriesByFolder.TryRemove(item.AbsolutePath, out _);
            }
        }
        if (item.AbsolutePath.IsLink)
        {
            Category linkedPath = item.LinkTargetItem;
            if (entriesByFolder.TryGetValue(linkedPath, out value))
            {
                value.Remove(item);
                if (value.Count == 0)
                {
                    entriesByFolder.TryRemove(linkedPath, out _);
                }
            }
        }
    }

    public void Register(ChangeEntry item)
    {
        // GetOrAdd creates the folder's list on first use.
        entriesByFolder.GetOrAdd(item.AbsolutePath, (_) => new()).Add(item);
        if (item.AbsolutePath.IsLink)
        {
            entriesByFolder.GetOrAdd(item.LinkTargetItem, (_) => new()).Add(item);
        }
    }

    /// <summary>
    /// Returns entries registered under the directory's node whose own path, or for files whose
    /// link target, equals the directory's link name with a trailing separator; an unregistered
    /// folder yields an empty array.
    /// </summary>
    public IList<ChangeEntry> GetPendingFor(NativePath directory)
    {
        string folderPath = NativePath.GetFullNameWithEndSeparator(directory.GetFullName(false));
        Category folder = currentPathBuilder.GetNodeForFullPath(folderPath, true);
        if (entriesByFolder.TryGetValue(folder, out ChangeList? value))
        {
            string linkFolderPath = NativePath.GetFullNameWithEndSeparator(directory.GetFullLinkName());
            return value.Filter(x =>
                StringUtil.EqualsIgnoreCase(x.FullPathWithEndSeparator, linkFolderPath) ||
                x.IsFile && StringUtil.EqualsIgnoreCase(EntryExtensions.GetLinkTarget(x), linkFolderPath));
        }
        else
        {
            return Array.Empty<ChangeEntry>();
        }
    }

    /// <summary>
    /// If OldFullPath throws, the old path is rebuilt: the folder is FullPath minus the file name
    /// of Name, then OldName is appended. C:\d\new.txt with OldName old.txt gives folder C:\d\ and
    /// so C:\d\old.txt; a separator is inserted only when the folder lacks one.
    /// </summary>
    public string GetOldFullPath(RenamedEventArgs e)
    {
        try
        {
            return e.OldFullPath;
        }
        catch (Exception ex)
        {
            ErrorLogger.CatchMethod(ex, StringTable.Get(1349));
            string folderPath = e.FullPath[..^StringUtil.GetFileName(e.Name).Length];
            if (folderPath.Length == 0 || StringUtil.LastChar(folderPath) == Path.DirectorySeparatorChar)
            {
                return folderPath + e.OldName;
            }
            return folderPath + Path.DirectorySeparatorChar + e.OldName;
        }
    }

    /// <summary>
    /// Stores the verifier's result in the static flag and returns it; a false result is logged as
    /// fatal, while an exception is logged and counted as success.
    /// </summary>
    public static bool CheckLicense()
    {
        try
        {
            if (!(isAllOkWithAutoresetEvent = LicenseChecker.Verify()))
            {
                ErrorLogger.Logger.Fatal(StringTable.Get(1350));
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogErrorMessage(StringTable.Get(1351) + ex.Message);
            isAllOkWithAutoresetEvent = true;
        }
        return isAllOkWithAutoresetEvent;
    }

    /// <summary>
    /// Sole consumer of the queue; the license check runs once at start, and the loop runs until
    /// the instance is disposed or that check has failed.
    /// </summary>
    private void WatcherTask()
    {
        bool isAllOk = CheckLicense();
        while (!IsDisposed & isAllOk)
        {
            try
            {
                while (PendingChanges.TryDequeue(out PendingChange item))
                {
                    // Created events are not dispatched on their own; the else branch parks them
                    // in recentlyCreated for the Deleted case to pair with.
                    if (item.ChangeType != WatcherChangeTypes.Created)
                    {
                        DateTime now = DateTime.UtcNow;
                        if (item.ProcessAfter > now)
                        {
                            // Blocks the whole loop until this event's hold ends; events queue in
                            // arrival order with equal holds, so later items have mostly waited
                            // out theirs by then.
                            System.Threading.Thread.Sleep(item.ProcessAfter - now);
                        }
                        // If the next queued event repeats this path and type, this one is dropped
                        // and the later one carries the change. Three Changed events on x.txt 0.1
                        // s apart thus dispatch only the third, about a second after it arrived.
                        if (PendingChanges.TryPeek(out PendingChange nextItem) && nextItem.FullPath == item.FullPath)
                        {
                            if (nextItem.ChangeType == item.ChangeType)
                            {
                                continue;
                            }
                        }
                        FileSystemEventArgs args = item.Args;
                        // Attributes are read after the hold, so they describe the path as it is
                        // now; a path that is now a directory raises DirectoryRenamed for a
                        // rename, and its other events are dropped.
                        FileAttributes attribute = FileAttributeHelper.GetAttributes(args.FullPath, true);
                        if (args.ChangeType != WatcherChangeTypes.Deleted && attribute.HasFlag(FileAttributes.Directory))
                        {
                            if (args.ChangeType == WatcherChangeTypes.Renamed)
                            {
                                DirectoryRenamed?.Invoke(args);
                            }
                            continue;
                        }
                        switch (args.ChangeType)
                        {
                            case WatcherChangeTypes.Deleted:
                                {
                                    // Snapshot of what is still queued, so the lookups below also
                                    // see events that arrived during the hold.
                                    PendingChange[] pending = PendingChanges.ToArray();
                                    // A deletion matching a queued rename's old name and old path
                                    // is the first half of that rename and is skipped; the rename
                                    // is reported when dequeued.
                                    FileSystemEventArgs? rename = pending.Where(change => change.Args.ChangeType == WatcherChangeTypes.Renamed).Select(change => change.Args)
                                        .OfType<RenamedEventArgs>()
                                        .FirstOrDefault(e => string.Equals(args.Name, e.OldName, StringComparison.OrdinalIgnoreCase) &&
                                        args.FullPath.Equals(GetOldFullPath(e), StringComparison.OrdinalIgnoreCase));
                                    if (rename != null)
                                    {
                                        continue;
                                    }
                                    // Otherwise a Created event with the same bare file name,
                                    // still queued or kept in recentlyCreated, is taken as the
                                    // file's new place; FileMoved gets null when none matches, so
                                    // its handlers also receive plain deletions.
                                    FileSystemEventArgs? created = pending.Concat(recentlyCreated).Where(change => change.Args.ChangeType == WatcherChangeTypes.Created &&
                                        item.FileName.Equals(change.FileName, StringComparison.OrdinalIgnoreCase)).Select(change => change.Args).FirstOrDefault();
                                    FileMoved?.Invoke(args, created);
                                    break;
                                }
                            case WatcherChangeTypes.Changed:
                                Changed?.Invoke(args);
                                break;
                            case WatcherChangeTypes.Renamed:
                                Renamed?.Invoke(args);
                                break;
                        }
                    }
                    else
                    {
                        // Mono's watcher may report the new place of a moved file before the old
                        // one is deleted; the Deleted case still finds it here.
                        recentlyCreated.RemoveAll(change => change.ProcessAfter < DateTime.UtcNow.AddSeconds(-5));
                        recentlyCreated.Add(item);
                    }
                }
                WaitForChanges();
            }
            catch (Exception ex) { ErrorLogger.CatchMethod(ex, StringTable.Get(1352)); }
        }
        // Only a failed license check sets the static flag and disposes here; a normal Dispose
        // just ends the loop.
        if (!isAllOk)
        {
            disabled = true;
            Dispose();
        }
    }

    /// <summary>
    /// IsDisposed is set first, so AddFileSystemWatcher refuses new watchers and WatcherTask leaves
    /// its loop; setting the handle wakes a pending wait so the loop notices at once, and nulling
    /// it makes later Signal and OnChanged wake-ups no-ops.
    /// </summary>
    public void Dispose()
    {
        IsDisposed = true;
        lock (CoreExtensions.GetSyncRoot(TrackingFilesystemWatchers))
        {
            EnumerableExtensions.ForEach(TrackingFilesystemWatchers, x => { x.Value.Dispose(); });
            TrackingFilesystemWatchers.Clear();
        }
        if (Resetter != null)
        {
            Resetter.Set();
            Resetter.Dispose();
            Resetter = null;
        }
    }

    public void Stop()
    {
        // Reset first also empties the queue and registries, which Dispose alone leaves in place.
        Reset();
        Dispose();
    }

    /// <summary>
    /// While paused, OnChanged discards events; ResumeAfter is the only method here that turns them
    /// back on.
    /// </summary>
    public void Pause() => IsEnabled = false;

    public void ResumeAfter(TimeSpan timeSpan)
    {
        // The re-enable runs as a continuation after the delay; a later Pause does not cancel one
        // that is already scheduled.
        Task.Delay(timeSpan).ContinueWith(task => IsEnabled = true);
    }

    public event Action<FileSystemEventArgs>? DirectoryRenamed;
    public event Action<FileSystemEventArgs>? Renamed;
    public event Action<FileSystemEventArgs>? Changed;
    public event Action<FileSystemEventArgs, FileSystemEventArgs?>? FileMoved;
    private bool isDisposed;
    private static bool isAllOkWithAutoresetEvent;
    private FileSystemEventHandler? onChangedCached;
    private RenamedEventHandler? onRenamedCached;

    /// <summary>
    /// Marks items suspended and takes them out of the pending-resume set, so a resume task that is
    /// already waiting leaves their flag set.
    /// </summary>
    public static void SuspendWatching(IEnumerable<ChangeEntry> items)
    {
        lock (suspendLock)
        {
            foreach (ChangeEntry item in items)
            {
                if (suspendingItems.Count > 0)
                {
                    suspendingItems.Remove(item);
                }
                item.IsSuspended = true;
            }
        }
    }

    public static void ResumeWatching(IEnumerable<ChangeEntry> items)
    {
        lock (suspendLock)
        {
            // Each call pushes the shared deadline to three seconds from now, so a burst of
            // resumes is lifted together once the calls stop for that long.
            suspendRequestedUntilUtc = DateTime.UtcNow.Add(SuspendWindow);
            IEnumerable<ChangeEntry> suspended = items.Where(entry => entry.IsSuspended);
            HashSetExtensions.AddAll(suspendingItems, suspended);
            if (suspendingItems.Count == 0)
            {
                return;
            }
        }
        // The task keeps waiting while later calls move the deadline; once it passes, every entry
        // in the set is unsuspended and the set emptied.
        Task.Run(async () =>
        {
            while (suspendRequestedUntilUtc > DateTime.UtcNow)
            {
                TimeSpan wait = suspendRequestedUntilUtc - DateTime.UtcNow;
                // The extra five milliseconds make the wake-up land just past the deadline rather
                // than just before it.
                await Task.Delay((int)wait.TotalMilliseconds + 5);
            }
            lock (suspendLock)
            {
                foreach (ChangeEntry item in suspendingItems)
                {
                    item.IsSuspended = false;
                }
                suspendingItems.Clear();
            }
        });
    }
}
