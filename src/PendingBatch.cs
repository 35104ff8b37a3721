/// <summary>
/// Holds batch items and rules; TakeEntries atomically swaps in an empty array and returns the
/// prior list, handing each list out once.
/// </summary>
public sealed class PendingBatch
{
    public IList<BatchItem> Entries { get => entries; set => entries = value; }

    public IList<BatchItem> TakeEntries()
    {
        return Interlocked.Exchange<IList<BatchItem>>(ref entries, Array.Empty<BatchItem>());
    }
    private IList<BatchItem> entries = Array.Empty<BatchItem>();
    public Rule[] Rules = Array.Empty<Rule>();
}
