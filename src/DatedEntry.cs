/// <summary>
/// A file path with the date of that file.
/// </summary>
internal readonly struct DatedEntry<TKey, TDate>
{
    public DatedEntry(TKey key, TDate date)
    {
        Date = date;
    }

    public TDate Date { get; }
}
