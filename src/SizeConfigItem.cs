using System;

/// <summary>
/// A size filter in bytes: equal to, at least or at most the value.
/// </summary>
internal sealed class SizeConfigItem : ColumnFilter
{
    private readonly Func<ChangeEntry, long> selector;

    public SizeConfigItem(Func<ChangeEntry, long> selector)
        : base(ValueKind.None, ValueKind.None, ValueKind.Equal, ValueKind.Greater, ValueKind.Less)
    {
        this.selector = selector;
    }

    protected override string ValueText => Value is long size ? MainForm.GetSizeText(size) : string.Empty;

    protected override bool MatchesValue(ChangeEntry fileInfo)
    {
        return !(Value is long size) || Compare(selector(fileInfo).CompareTo(size));
    }
}
