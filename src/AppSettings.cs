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
    private const string SelectingIssue = "Selecting, marking and options";
    private const string FileActionsIssue = "File actions: delete, rename, open, copy, tools, watching";
    private const string ListsIssue = "Save and open lists, export";
    private const string GridIssue = "Results grid, filter row and find";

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

    public bool AllowSave { get; set; }

    public bool ShowHidden { get; set; }

    /// <summary>True when some entry is hidden.</summary>
    public bool HasHiddenItems => GroupPaths.Any(e => e.IsHidden);

    /// <summary>True when there are results.</summary>
    public bool IsVisible => GetAllGroups().Count > 0;

    /// <summary>The column and direction the results are sorted by.</summary>
    public (ColumnKind, SortOrder) obl
    {
        get => throw new NotImplementedException(GridIssue);
        set => throw new NotImplementedException(GridIssue);
    }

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
    public IList<ChangeEntry> GroupPaths => GetAllGroups().SelectMany(g => g).ToList();

    public List<EntryGroup> GetAllGroups()
    {
        return RecentItems.Groups;
    }

    public List<EntryGroup> GetVisibleGroups()
    {
        return RecentItems.Groups;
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
        foreach (ChangeEntry item in GroupPaths.Where(predicate))
        {
            item.IsChecked = true;
        }

        IsDirty = true;
    }

    /// <summary>Marks every entry that the predicate accepts.</summary>
    public void MarkWhere(Func<ChangeEntry, bool> predicate)
    {
        foreach (ChangeEntry item in GroupPaths.Where(predicate))
        {
            item.IsMarked = true;
        }

        IsDirty = true;
    }

    public void SelectAll() => SelectWhere(e => true);

    public void MarkAll() => MarkWhere(e => true);

    public void UnselectAll()
    {
        foreach (ChangeEntry item in GroupPaths)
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
        foreach (ChangeEntry item in GroupPaths)
        {
            item.IsMarked = false;
        }

        IsDirty = true;
    }

    public void InvertMarks()
    {
        foreach (ChangeEntry item in GroupPaths)
        {
            item.IsMarked = !item.IsMarked;
        }

        IsDirty = true;
    }

    public void SetFlag(ChangeEntry item, bool flagged) => throw new NotImplementedException(SelectingIssue);

    public void CheckMarkClicked(bool isChecked, ChangeEntry item, EntryGroup group, bool extend) => throw new NotImplementedException(SelectingIssue);

    public void UnselectGroups() => throw new NotImplementedException(SelectingIssue);

    public void UnselectNone() => throw new NotImplementedException(SelectingIssue);

    public void MarkCategory(Category category) => throw new NotImplementedException(SelectingIssue);

    public void MarkPath(string path) => throw new NotImplementedException(SelectingIssue);

    public void MarkFirst() => throw new NotImplementedException(SelectingIssue);

    public void MarkSecond() => throw new NotImplementedException(SelectingIssue);

    public void MarkThird() => throw new NotImplementedException(SelectingIssue);

    public void MarkFourth() => throw new NotImplementedException(SelectingIssue);

    public void MarkFifth() => throw new NotImplementedException(SelectingIssue);

    public void ApplyOptions(bool firstOption, bool secondOption) => throw new NotImplementedException(SelectingIssue);

    public void hru(bool select) => throw new NotImplementedException(SelectingIssue);

    public void hrx() => throw new NotImplementedException(SelectingIssue);

    public void hsb(object criteria, object options) => throw new NotImplementedException(SelectingIssue);

    public void hsc(bool select, Category category) => throw new NotImplementedException(SelectingIssue);

    public void hsd(bool select, string path) => throw new NotImplementedException(SelectingIssue);

    public void hse(bool select, object value) => throw new NotImplementedException(SelectingIssue);

    public void hsf(bool select) => throw new NotImplementedException(SelectingIssue);

    public void hsg(bool select) => throw new NotImplementedException(SelectingIssue);

    public void hsj() => throw new NotImplementedException(SelectingIssue);

    public void hsk(bool select) => throw new NotImplementedException(SelectingIssue);

    public void hsl(bool select) => throw new NotImplementedException(SelectingIssue);

    public void hsn(bool select) => throw new NotImplementedException(SelectingIssue);

    public void hsq(bool select) => throw new NotImplementedException(SelectingIssue);

    public void hry(ISet<ChangeEntry> entries, bool isEdge) => throw new NotImplementedException(SelectingIssue);

    public void hrz(ISet<ChangeEntry> entries, GroupingAction action) => throw new NotImplementedException(SelectingIssue);

    public void htm(bool value) => throw new NotImplementedException(SelectingIssue);

    public void hty(IDictionary<string, ll> overrides, bool remember) => throw new NotImplementedException("Duplicate search");

    public void OpenFile(ChangeEntry entry) => throw new NotImplementedException(FileActionsIssue);

    public void OpenFolder(ChangeEntry entry) => throw new NotImplementedException(FileActionsIssue);

    public void ShowProperties(ChangeEntry entry) => throw new NotImplementedException(FileActionsIssue);

    public void OpenEditWindow(ChangeEntry entry, string text) => throw new NotImplementedException(FileActionsIssue);

    public void RenameInGroup(EntryGroup group, ChangeEntry entry, string newName) => throw new NotImplementedException(FileActionsIssue);

    public void Undo() => throw new NotImplementedException(FileActionsIssue);

    public void DeleteChecked() => throw new NotImplementedException(FileActionsIssue);

    public void hua(IList<ChangeEntry> entries, bool isRemove, bool remember) => throw new NotImplementedException(FileActionsIssue);

    public void huh(ExternalTool tool) => throw new NotImplementedException(FileActionsIssue);

    public void Export(List<KeyValuePair<ChangeEntry, string>> targets, bool moveFiles, string targetFolder, bool keepFolders) => throw new NotImplementedException(ListsIssue);
}
