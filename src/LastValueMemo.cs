/// <summary>
/// Keeps the last key and the value made for it, so a value asked for again with the same key
/// is not made again.
/// </summary>
internal sealed class LastValueMemo<TKey, TValue>
{
    public TKey Key { get; private set; }

    public TValue Value { get; private set; }

    public void Set(TKey key, TValue value)
    {
        Key = key;
        Value = value;
    }

    public void Clear()
    {
        Key = default;
        Value = default;
    }
}
