/// <summary>
/// Holds one key binding for a test against excluded ids.
/// </summary>
internal sealed class ItemNameFilter
{
    public KeyBinding Item { get; set; }

    public bool IsDifferentName(string name)
    {
        return Item.Id != name;
    }
}
