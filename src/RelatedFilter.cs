/// <summary>
/// Holds a symbolic link row while the rows of its group are searched for the file it points to.
/// </summary>
internal sealed class RelatedFilter
{
    public ChangeEntry Target { get; set; }

    public bool IsRelatedTo(ChangeEntry entry)
    {
        return entry != null && entry != Target && Equals(entry.AbsolutePath, Target.LinkTargetItem);
    }
}
