using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// The model behind the main window: the result groups, the selected entries, the options of the
/// view and the commands that check, mark, open, rename and delete entries. The form keeps one in
/// its AppSettings member.
/// </summary>
internal sealed class AppSettings
{
    private IList<ChangeEntry> selectedItems = new List<ChangeEntry>();

    public AppSettings()
    {
        ExternalTools.Load();
    }

    /// <summary>The store of the result groups.</summary>
    public RecentItems RecentItems { get; } = new RecentItems();

    public ExternalToolStore ExternalTools { get; } = new ExternalToolStore();

    /// <summary>The messages of the current run, for the log window.</summary>
    public LogBuffer LogBuffer { get; } = new LogBuffer();

    public Statistics ItemDataBaseCache { get; } = new Statistics();

    public Statistics DataBase { get; } = new Statistics();

    /// <summary>Basic or Advanced mode.</summary>
    public ToggleState ActiveTool { get; set; }

    public GroupingMode Grouping { get; set; }

    /// <summary>True when entries have changed and the grid rows must be redrawn.</summary>
    public bool IsDirty { get; set; }

    public bool HasPendingChanges => IsDirty;

    public bool PreviewEnabled { get; set; }

    /// <summary>The first option check box under the grid, kept in the settings file.</summary>
    public bool AllowSave
    {
        get => UserSettings.AllowSave;
        set => UserSettings.AllowSave = value;
    }

    /// <summary>
    /// The second option check box under the grid, kept in the settings file: while it is off,
    /// hidden files stay out of the visible groups.
    /// </summary>
    public bool ShowHidden
    {
        get => UserSettings.ShowHidden;
        set
        {
            UserSettings.ShowHidden = value;
            IsDirty = true;
        }
    }

    /// <summary>True when some entry is hidden.</summary>
    public bool HasHiddenItems => GetAllGroups().Any(g => g.Any(e => e.IsHidden));

    /// <summary>True when there are results.</summary>
    public bool HasResults => GetAllGroups().Count > 0;

    /// <summary>The column and direction the results are sorted by.</summary>
    public (ColumnKind, SortOrder) Sorting
    {
        get => sortOrder;
        set
        {
            sortOrder = value;
            EntryGroup.SortGroups(RecentItems.Groups, value.Item1, value.Item2);
            IsDirty = true;
        }
    }

    private (ColumnKind, SortOrder) sortOrder = (ColumnKind.Size, SortOrder.Descending);

    /// <summary>The entries of the selected grid rows, in grid order.</summary>
    public IList<ChangeEntry> SelectedItems
    {
        get => selectedItems;
        set => selectedItems = value ?? new List<ChangeEntry>();
    }

    public IList<ChangeEntry> SelectedEntries => SelectedItems;

    /// <summary>The first selected entry, or null.</summary>
    public ChangeEntry CurrentEntry => SelectedItems.FirstOrDefault();

    /// <summary>All entries of all groups.</summary>
    public IList<ChangeEntry> AllEntries => GetAllGroups().SelectMany(g => g).ToList();

    public List<EntryGroup> GetAllGroups()
    {
        return RecentItems.Groups;
    }

    /// <summary>
    /// The groups, in the sort order chosen (a new result is sorted the first time it is read), without
    /// the hidden files unless ShowHidden is on.
    /// </summary>
    public List<EntryGroup> GetVisibleGroups()
    {
        if (RecentItems.HasChanged)
        {
            RecentItems.HasChanged = false;
            EntryGroup.SortGroups(RecentItems.Groups, sortOrder.Item1, sortOrder.Item2);
        }

        if (ShowHidden || !HasHiddenItems)
        {
            return RecentItems.Groups;
        }

        return RecentItems.Groups.Select(g => EntryGroup.CreateView(g, g.Where(e => !e.IsHidden))).Where(g => g.Count > 0).ToList();
    }

    public void SetChecked(bool isChecked, ChangeEntry item)
    {
        item.IsChecked = isChecked;
        IsDirty = true;
    }

    public void SetGroupChecked(EntryGroup group, bool isChecked)
    {
        foreach (ChangeEntry item in group)
        {
            item.IsChecked = isChecked;
        }

        IsDirty = true;
    }

    /// <summary>Checks every entry that the predicate accepts.</summary>
    public void SelectWhere(Func<ChangeEntry, bool> predicate)
    {
        foreach (ChangeEntry item in VisibleEntries.Where(predicate))
        {
            item.IsChecked = true;
        }

        IsDirty = true;
    }

    /// <summary>Marks every entry that the predicate accepts.</summary>
    public void MarkWhere(Func<ChangeEntry, bool> predicate)
    {
        foreach (ChangeEntry item in VisibleEntries.Where(predicate))
        {
            item.IsMarked = true;
        }

        IsDirty = true;
    }

    public void SelectAll() => SelectWhere(e => true);

    public void MarkAll() => MarkWhere(e => true);

    public void UnselectAll()
    {
        foreach (ChangeEntry item in AllEntries)
        {
            item.IsChecked = false;
        }

        IsDirty = true;
    }

    /// <summary>Unchecks every entry.</summary>
    public void ResetSelection(bool refresh)
    {
        UnselectAll();
    }

    public void UnmarkAll()
    {
        foreach (ChangeEntry item in AllEntries)
        {
            item.IsMarked = false;
        }

        IsDirty = true;
    }

    public void InvertMarks()
    {
        foreach (ChangeEntry item in VisibleEntries)
        {
            item.IsMarked = !item.IsMarked;
        }

        IsDirty = true;
    }

    /// <summary>Pins or unpins the entry (Ctrl+Space and the glyph of a flagged row).</summary>
    public void SetFlag(ChangeEntry item, bool flagged)
    {
        item.IsPinned = flagged;
        IsDirty = true;
    }

    /// <summary>The entry whose check box was clicked last, where a Shift+click range starts.</summary>
    private ChangeEntry lastClicked;

    /// <summary>
    /// The check box of a row was clicked: the entry gets the state; with extend, so do the entries
    /// between it and the entry clicked before (in grid order).
    /// </summary>
    public void CheckMarkClicked(bool isChecked, ChangeEntry item, EntryGroup group, bool extend)
    {
        List<ChangeEntry> entries = VisibleEntries.ToList();
        int from = lastClicked == null ? -1 : entries.IndexOf(lastClicked);
        int to = entries.IndexOf(item);
        if (extend && from >= 0 && to >= 0)
        {
            SetChecked(entries.Skip(Math.Min(from, to)).Take(Math.Abs(to - from) + 1), isChecked);
        }
        else
        {
            SetChecked(new[] { item }, isChecked);
        }

        lastClicked = item;
    }

    /// <summary>Unchecks every group whose files are all checked, so none is deleted whole.</summary>
    public void UnselectGroups() => SetChecked(VisibleGroups.Where(g => g.Count > 0 && g.All(e => e.IsChecked)).SelectMany(g => g), false);

    /// <summary>In every group whose files are all checked, unchecks the first, so one copy stays.</summary>
    public void UnselectNone() => SetChecked(VisibleGroups.Where(g => g.Count > 0 && g.All(e => e.IsChecked)).Select(g => g[0]), false);

    /// <summary>Marks the entries in the folder (the top folder of the current entry) and its subfolders.</summary>
    public void MarkCategory(Category category) => SetMarked(VisibleEntries.Where(e => IsInFolder(e, category.ToDirectoryString(), true)), true);

    /// <summary>Marks the entries directly in the folder.</summary>
    public void MarkPath(string path) => SetMarked(VisibleEntries.Where(e => IsInFolder(e, path, false)), true);

    /// <summary>Marks the first entry of every group; MarkSecond..MarkFifth the second..fifth.</summary>
    public void MarkFirst() => MarkNth(0);

    public void MarkSecond() => MarkNth(1);

    public void MarkThird() => MarkNth(2);

    public void MarkFourth() => MarkNth(3);

    public void MarkFifth() => MarkNth(4);

    /// <summary>
    /// Stand-in: the Advanced-mode action on the marked files (F4) rests on a Windows 10 file-system capability
    /// (FileAttributeHelper.IsEnabled) that does not exist here; like the mode item, it reports that it cannot be used.
    /// </summary>
    public void ApplyOptions(bool firstOption, bool secondOption) => MainForm.Instance?.ReportError(Labels.ErrorCannotUse);

    /// <summary>Checks (select) or unchecks every entry but the first of each group.</summary>
    public void SetAllButFirstChecked(bool select) => SetChecked(VisibleGroups.SelectMany(g => g.Skip(1)), select);

    /// <summary>Inverts the check of every entry.</summary>
    public void InvertChecks()
    {
        foreach (ChangeEntry item in VisibleEntries)
        {
            item.IsChecked = !item.IsChecked;
        }

        IsDirty = true;
    }

    /// <summary>Checks (select) or unchecks the entries the criteria accept.</summary>
    public void SetCheckedWhere(Func<ChangeEntry, bool> criteria, bool select) => SetChecked(VisibleEntries.Where(criteria), select);

    /// <summary>Checks or unchecks the entries in the folder and its subfolders.</summary>
    public void SetCategoryChecked(bool select, Category category) => SetChecked(VisibleEntries.Where(e => IsInFolder(e, category.ToDirectoryString(), true)), select);

    /// <summary>Checks or unchecks the entries directly in the folder, not those in its subfolders.</summary>
    public void SetFolderChecked(bool select, string path) => SetChecked(VisibleEntries.Where(e => IsInFolder(e, path, false)), select);

    /// <summary>Checks or unchecks the entries with the extension of the current entry.</summary>
    public void SetExtensionChecked(bool select, string extension) => SetChecked(VisibleEntries.Where(e => string.Equals(e.Extension, extension, StringComparison.OrdinalIgnoreCase)), select);

    /// <summary>Checks or unchecks every entry but the newest (last modified) of each group.</summary>
    public void SetAllButNewestChecked(bool select) => SetChecked(VisibleGroups.SelectMany(g => g.Except(g.OrderByDescending(e => e.ModifiedTime).Take(1))), select);

    /// <summary>Checks or unchecks every entry but the oldest of each group.</summary>
    public void SetAllButOldestChecked(bool select) => SetChecked(VisibleGroups.SelectMany(g => g.Except(g.OrderBy(e => e.ModifiedTime).Take(1))), select);

    /// <summary>Unchecks every entry.</summary>
    public void UncheckVisible() => SetChecked(VisibleEntries, false);

    /// <summary>Checks or unchecks the pinned entries.</summary>
    public void SetPinnedChecked(bool select) => SetChecked(VisibleEntries.Where(e => e.IsPinned), select);

    /// <summary>Checks or unchecks the read-only (locked) entries.</summary>
    public void SetReadOnlyChecked(bool select) => SetChecked(VisibleEntries.Where(e => e.IsReadOnly), select);

    /// <summary>Checks or unchecks the whole groups of the selected rows.</summary>
    public void SetSelectedGroupsChecked(bool select) => SetChecked(VisibleGroups.Where(g => g.Any(SelectedItems.Contains)).SelectMany(g => g), select);

    /// <summary>Checks or unchecks the entries of the selected rows.</summary>
    public void SetSelectedChecked(bool select) => SetChecked(SelectedItems, select);

    /// <summary>Checks (select) or unchecks the entries above or below the selection.</summary>
    public void SetEntriesChecked(ISet<ChangeEntry> entries, bool select) => SetChecked(entries, select);

    /// <summary>Checks (Group), unchecks (Ungroup) or inverts (Toggle) the check of the entries.</summary>
    public void ApplyCheckAction(ISet<ChangeEntry> entries, GroupingAction action)
    {
        foreach (ChangeEntry item in entries)
        {
            item.IsChecked = action == GroupingAction.Toggle ? !item.IsChecked : action == GroupingAction.Group;
        }

        IsDirty = true;
    }

    /// <summary>Pins (flags) or unpins the entries of the selected rows.</summary>
    public void SetSelectedFlags(bool value)
    {
        foreach (ChangeEntry item in SelectedItems)
        {
            SetFlag(item, value);
        }
    }

    private IEnumerable<EntryGroup> VisibleGroups => GetVisibleGroups();

    private IEnumerable<ChangeEntry> VisibleEntries => GetVisibleGroups().SelectMany(g => g);

    private void SetChecked(IEnumerable<ChangeEntry> entries, bool isChecked)
    {
        foreach (ChangeEntry item in entries.ToList())
        {
            item.IsChecked = isChecked;
        }

        IsDirty = true;
    }

    private void SetMarked(IEnumerable<ChangeEntry> entries, bool isMarked)
    {
        foreach (ChangeEntry item in entries.ToList())
        {
            item.IsMarked = isMarked;
        }

        IsDirty = true;
    }

    private void MarkNth(int index) => SetMarked(VisibleGroups.Where(g => g.Count > index).Select(g => g[index]), true);

    /// <summary>True when the entry's file is directly in the folder, or with subfolders also below it.</summary>
    private static bool IsInFolder(ChangeEntry entry, string folder, bool subfolders)
    {
        string root = folder.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        string directory = entry.ParentDirectory.ToDirectoryString();
        StringComparison comparison = System.IO.Path.DirectorySeparatorChar == '/' ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        return subfolders ? directory.StartsWith(root, comparison) : string.Equals(directory, root, comparison);
    }

    /// <summary>
    /// Runs the search of the folders of the last search again (F5, after its confirmation). No caller
    /// passes per-path choices (LoadFromResult, which would, has no caller).
    /// </summary>
    public void SearchAgain(IDictionary<string, PairChoice> overrides, bool remember) => MainForm.Instance?.SearchAgain();

    /// <summary>Hands the file to the desktop, which opens it with its program.</summary>
    public void OpenFile(ChangeEntry entry) => FileOpener.OpenWithDesktop(NativePath.ToPathString(entry.NativeFullPath));

    /// <summary>Hands the folder of the file to the desktop.</summary>
    public void OpenFolder(ChangeEntry entry) => FileOpener.OpenWithDesktop(NativePath.GetDirectoryName(NativePath.ToPathString(entry.NativeFullPath), false));

    /// <summary>Hands the file to the desktop (behind xdg-open Linux has no properties window of its own).</summary>
    public void ShowProperties(ChangeEntry entry) => FileOpener.OpenWithDesktop(NativePath.ToPathString(entry.NativeFullPath));

    /// <summary>Hands the folder shown in the double-clicked cell (the folder or the link target) to the desktop.</summary>
    public void OpenEditWindow(ChangeEntry entry, string text) => FileOpener.OpenWithDesktop(text);

    /// <summary>
    /// Renames the file of the entry on disk and in the list. A name the file cannot take is reported
    /// on the main window and the entry keeps its name.
    /// </summary>
    public void RenameInGroup(EntryGroup group, ChangeEntry entry, string newName)
    {
        if (entry == null || StringUtil.IsNullOrEmpty(newName) || newName == entry.Name)
        {
            return;
        }

        string path = NativePath.ToPathString(entry.NativeFullPath);
        DebouncedWatcher.SuspendWatching(new[] { entry });
        try
        {
            System.IO.File.Move(path, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), newName));
            entry.EntryName = newName;
            IsDirty = true;
        }
        catch (Exception ex)
        {
            ReportFailure(ex, path);
        }
        finally
        {
            DebouncedWatcher.ResumeWatching(new[] { entry });
        }
    }

    /// <summary>The groups before the last remove, and the groups it left; Undo brings the first back while the second is shown.</summary>
    private List<EntryGroup>? undoGroups;

    private List<EntryGroup>? removedGroups;

    /// <summary>True while the list is as the last remove left it, so Undo can bring its rows back.</summary>
    public bool CanUndo => undoGroups != null && removedGroups != null && RecentItems.Groups.Count == removedGroups.Count && removedGroups.All(RecentItems.Groups.Contains);

    /// <summary>Brings back the rows that the last remove took off the list.</summary>
    public void Undo()
    {
        if (!CanUndo)
        {
            return;
        }

        RecentItems.Groups.Clear();
        RecentItems.Groups.AddRange(undoGroups);
        undoGroups = removedGroups = null;
        IsDirty = true;
    }

    /// <summary>Deletes the files of the checked entries that have copies, as the confirmation counts them.</summary>
    public void DeleteChecked() => DeleteEntries(AllEntries.Where(e => e.CopyCount > 1 && e.IsChecked).ToList(), false, AppMode.Current.nuv);

    /// <summary>
    /// Deletes the files of the entries from disk (into the trash with toTrash) or, with isRemove, only
    /// takes the entries off the list. The rows of the files gone leave their groups, and a group with
    /// one file left leaves the list. A file that cannot be deleted is reported on the main window and
    /// stays listed.
    /// </summary>
    public void DeleteEntries(IList<ChangeEntry> entries, bool isRemove, bool toTrash)
    {
        List<EntryGroup> before = RecentItems.Groups.ToList();
        var gone = new HashSet<ChangeEntry>();
        if (isRemove)
        {
            gone.UnionWith(entries);
        }
        else
        {
            DebouncedWatcher.SuspendWatching(entries);
            foreach (ChangeEntry entry in entries)
            {
                string path = NativePath.ToPathString(entry.NativeFullPath);
                try
                {
                    if (toTrash)
                    {
                        FileCleaner.MoveToTrash(path);
                    }
                    else
                    {
                        System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(path);
                    }

                    gone.Add(entry);
                }
                catch (Exception ex)
                {
                    ReportFailure(ex, path);
                }
            }

            DebouncedWatcher.ResumeWatching(entries);
            // The other rows of a deleted file (its paths through links) leave with it.
            var deleted = new HashSet<FileIdentity>(gone.Select(e => e.Identity));
            gone.UnionWith(AllEntries.Where(e => deleted.Contains(e.Identity) && !System.IO.File.Exists(NativePath.ToPathString(e.NativeFullPath))));
        }

        List<EntryGroup> kept = TakeOffList(gone);
        undoGroups = isRemove ? before : null;
        removedGroups = isRemove ? kept : null;
    }

    /// <summary>Takes the entries off the list; a group with one file left leaves it. Returns the groups left.</summary>
    public List<EntryGroup> TakeOffList(ICollection<ChangeEntry> gone)
    {
        List<EntryGroup> kept = RecentItems.Groups.Select(g => g.Any(gone.Contains) ? new EntryGroup(g.Where(e => !gone.Contains(e)), g) : g).Where(g => g.Count > 1).ToList();
        RecentItems.Groups.Clear();
        RecentItems.Groups.AddRange(kept);
        SelectedItems = SelectedItems.Where(e => !gone.Contains(e)).ToList();
        IsDirty = true;
        return kept;
    }

    /// <summary>Runs the tool with the file of the selected row as its last argument.</summary>
    public void RunTool(ExternalTool tool)
    {
        ChangeEntry entry = CurrentEntry;
        if (entry == null)
        {
            return;
        }

        string file = FileOpener.Quote(NativePath.ToPathString(entry.NativeFullPath));
        FileOpener.Run(tool.Path, StringUtil.IsNullOrEmpty(tool.Arguments) ? file : tool.Arguments + " " + file);
    }

    /// <summary>Logs the failure and shows it on the main window.</summary>
    private static void ReportFailure(Exception ex, string path)
    {
        ErrorLogger.LogException(ex, path);
        MainForm.Instance?.ReportError(path + ": " + ex.Message);
    }

    /// <summary>
    /// Copies (or, with moveFiles, moves) the file of each entry to the path paired with it. A moved
    /// file's row leaves the list. A file that fails is reported in the log window; the others go on.
    /// </summary>
    public void Export(List<KeyValuePair<ChangeEntry, string>> targets, bool moveFiles, string targetFolder, bool keepFolders)
    {
        foreach (KeyValuePair<ChangeEntry, string> pair in targets)
        {
            try
            {
                string source = NativePath.ToPathString(pair.Key.NativeFullPath);
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pair.Value));
                if (moveFiles)
                {
                    System.IO.File.Move(source, pair.Value);
                    // A moved file is no longer where the list says: its row leaves the list.
                    foreach (EntryGroup group in RecentItems.Groups)
                    {
                        group.Remove(pair.Key);
                    }
                }
                else
                {
                    System.IO.File.Copy(source, pair.Value, false);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, ex.Message);
                LogBuffer.Add(new LogEntry2(ProcessStep.error, pair.Value + ": " + ex.Message));
            }
        }

        RecentItems.Groups.RemoveAll(group => group.Count == 0);
        IsDirty = true;
    }
}
