/// <summary>
/// A folder with the kind of package files kept in it.
/// </summary>
internal readonly struct PathKindPair<TPath, TKind>
{
    public PathKindPair(TPath path, TKind type)
    {
        Path = path;
        Type = type;
    }

    public TPath Path { get; }

    public TKind Type { get; }
}
