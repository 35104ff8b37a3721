using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A filter that picks one of the values the column holds (for example an extension).
/// </summary>
internal sealed class ListConfigItem : ColumnFilter
{
    private readonly Func<ChangeEntry, string> selector;

    public ListConfigItem(Func<ChangeEntry, string> selector)
        : base(ValueKind.None, ValueKind.None, ValueKind.Equal, ValueKind.NotEqual)
    {
        this.selector = selector;
    }

    /// <summary>
    /// The distinct values of the entries, sorted, for the option box.
    /// </summary>
    public string[] GetOptions(IEnumerable<ChangeEntry> entries)
    {
        return entries.Select(e => selector(e) ?? string.Empty).Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    protected override bool MatchesValue(ChangeEntry fileInfo)
    {
        return Compare(string.Compare(selector(fileInfo) ?? string.Empty, Value.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ? 0 : 1);
    }
}
