using System;
using System.Globalization;

/// <summary>
/// A date filter by day: on, on or after, or on or before the value.
/// </summary>
internal sealed class DateConfigItem : ColumnFilter
{
    private readonly Func<ChangeEntry, DateTime> selector;

    public DateConfigItem(Func<ChangeEntry, DateTime> selector)
        : base(ValueKind.None, ValueKind.None, ValueKind.Equal, ValueKind.Greater, ValueKind.Less)
    {
        this.selector = selector;
    }

    protected override string ValueText => Value is DateTime date ? date.ToString("d", CultureInfo.CurrentCulture) : string.Empty;

    protected override bool MatchesValue(ChangeEntry fileInfo)
    {
        return !(Value is DateTime date) || Compare(selector(fileInfo).ToLocalTime().Date.CompareTo(date.Date));
    }
}
