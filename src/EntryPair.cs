/// <summary>
/// A pair of entries of a result, with the choice made for it in LabelTranslator.
/// </summary>
internal sealed class EntryPair
{
    public EntryPair(ChangeEntry first, ChangeEntry ncx)
    {
        First = first;
        this.Second = ncx;
    }

    public ChangeEntry First { get; }

    /// <summary>The entry whose path the choice is kept for.</summary>
    public ChangeEntry Second { get; }

    /// <summary>The choice; 0 keeps the default.</summary>
    public PairChoice Choice { get; set; }
}
