/// <summary>
/// Holds the first row of a group while its rows are tested for being symbolic links, which get a
/// bracket to the row they point to.
/// </summary>
internal sealed class ReferenceFilter
{
    public ChangeEntry Reference { get; set; }

    public bool MatchesReference(ChangeEntry entry)
    {
        return entry != null && entry.IsSymlink;
    }
}
