/// <summary>
/// Remembers the top row and the selected row of the grid, each as a group or an entry, so that
/// they can be found again after the grid is rebuilt. A rebuilt group is matched when it holds the
/// first entry of the remembered one.
/// </summary>
internal sealed class RangeFilter
{
    public EntryGroup FirstLine { get; set; }

    public ChangeEntry FirstRecord { get; set; }

    public EntryGroup SecondLine { get; set; }

    public ChangeEntry SecondRecord { get; set; }

    public bool MatchesFirstLine(EntryGroup group)
    {
        return IsSameGroup(FirstLine, group);
    }

    public bool MatchesFirstRecord(ChangeEntry entry)
    {
        return entry == FirstRecord;
    }

    public bool MatchesSecondLine(EntryGroup group)
    {
        return IsSameGroup(SecondLine, group);
    }

    public bool MatchesSecondRecord(ChangeEntry entry)
    {
        return entry == SecondRecord;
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
