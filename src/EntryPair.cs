/// <summary>
/// A pair of entries of a result, with the choice made for it in LabelTranslator.
/// </summary>
internal sealed class EntryPair
{
    public EntryPair(ChangeEntry first, ChangeEntry second)
    {
        First = first;
        this.Second = second;
    }

    public ChangeEntry First { get; }

    /// <summary>The entry whose path the choice is kept for.</summary>
    public ChangeEntry Second { get; }

    /// <summary>The choice; 0 keeps the default.</summary>
    public PairChoice Choice { get; set; }
}
