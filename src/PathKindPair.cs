/// <summary>
/// A folder with the kind of package files kept in it.
/// </summary>
internal readonly struct PathKindPair<TPath, TKind>
{
    public PathKindPair(TPath path, TKind kind)
    {
        Path = path;
        Kind = kind;
    }

    public TPath Path { get; }

    public TKind Kind { get; }
}
