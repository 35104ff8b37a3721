using System.Collections.Generic;

/// <summary>
/// The filter items of the grid columns, by column index. The frozen filter row shows them.
/// </summary>
internal sealed class LayoutState
{
    private readonly Dictionary<int, ConfigItem> items = new Dictionary<int, ConfigItem>();

    public ConfigItem this[int columnIndex]
    {
        get
        {
            items.TryGetValue(columnIndex, out ConfigItem item);
            return item;
        }
        set
        {
            items[columnIndex] = value;
        }
    }

    public IEnumerable<ConfigItem> GetAll()
    {
        return items.Values;
    }
}
