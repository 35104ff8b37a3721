using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// One row of the result grid: the object it shows (a group, an entry or the filter row), the
/// label of its row header and the styles that override the grid defaults.
/// </summary>
internal class LogEntry
{
    private DataGridViewCellStyle rowStyle;
    private readonly Dictionary<int, DataGridViewCellStyle> cellStyles = new Dictionary<int, DataGridViewCellStyle>();
    private readonly List<IconLoader> styles = new List<IconLoader>();

    public LogEntry(object item)
    {
        Item = item;
    }

    public object Item { get; }

    public string Label { get; set; }

    public IList<IconLoader> Styles => styles;

    public void AddStyle(IconLoader style)
    {
        styles.Add(style);
    }

    public DataGridViewCellStyle GetRowStyle()
    {
        if (rowStyle == null)
        {
            rowStyle = new DataGridViewCellStyle();
        }

        return rowStyle;
    }

    public DataGridViewCellStyle GetCellStyle(int columnIndex, bool create)
    {
        if (!cellStyles.TryGetValue(columnIndex, out DataGridViewCellStyle style) && create)
        {
            style = new DataGridViewCellStyle();
            cellStyles[columnIndex] = style;
        }

        return style;
    }
}
