/// <summary>
/// A pair of entries of a result, with the choice made for it in LabelTranslator.
/// </summary>
internal sealed class ff
{
    public ff(ChangeEntry first, ChangeEntry ncx)
    {
        First = first;
        this.ncx = ncx;
    }

    public ChangeEntry First { get; }

    /// <summary>The entry whose path the choice is kept for.</summary>
    public ChangeEntry ncx { get; }

    /// <summary>The choice; 0 keeps the default.</summary>
    public ll dyu { get; set; }
}
