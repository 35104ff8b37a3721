/// <summary>
/// What a grid column shows, and so what the results are sorted by when its header is clicked.
/// </summary>
public enum ColumnKind
{
    /// <summary>The check, collapse and link icons.</summary>
    State,
    Name,
    Extension,
    Directory,
    /// <summary>Where the folder of a linked entry points.</summary>
    LinkTarget,
    Size,
    LinkCount,
    Duplicates,
    Modified,
    Tags,
    /// <summary>The number of files of a group.</summary>
    Count
}
