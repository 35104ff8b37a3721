/// <summary>
/// Remembers the top row and the selected row of the grid, each as a group or an entry, so that
/// they can be found again after the grid is rebuilt. A rebuilt group is matched when it holds the
/// first entry of the remembered one.
/// </summary>
internal sealed class RangeFilter
{
    public EntryGroup TopGroup { get; set; }

    public ChangeEntry TopEntry { get; set; }

    public EntryGroup SelectedGroup { get; set; }

    public ChangeEntry SelectedEntry { get; set; }

    public bool MatchesTopGroup(EntryGroup group)
    {
        return IsSameGroup(TopGroup, group);
    }

    public bool MatchesTopEntry(ChangeEntry entry)
    {
        return entry == TopEntry;
    }

    public bool MatchesSelectedGroup(EntryGroup group)
    {
        return IsSameGroup(SelectedGroup, group);
    }

    public bool MatchesSelectedEntry(ChangeEntry entry)
    {
        return entry == SelectedEntry;
    }

    private static bool IsSameGroup(EntryGroup remembered, EntryGroup group)
    {
        if (remembered == group)
        {
            return true;
        }

        return remembered != null && group != null && remembered.Count > 0 && group.Contains(remembered[0]);
    }
}
