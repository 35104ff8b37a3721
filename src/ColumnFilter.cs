using System;

/// <summary>
/// The filter of one grid column: an operator (Kind) and a value that the column's cell of an entry
/// is tested against. A filter without operator or value lets every entry through.
/// </summary>
internal abstract class ColumnFilter : ConfigItem
{
    private readonly ValueKind defaultKind;

    protected ColumnFilter(ValueKind defaultKind, params ValueKind[] allowedKinds)
    {
        this.defaultKind = defaultKind;
        AllowedKinds = allowedKinds;
        Kind = defaultKind;
    }

    public ValueKind[] AllowedKinds { get; }

    public ValueKind Kind { get; set; }

    public object Value { get; set; }

    public object Tag { get; set; }

    /// <summary>
    /// The value as the filter row shows it; empty while the filter hides nothing.
    /// </summary>
    public string Label => IsSet ? ValueText : string.Empty;

    protected virtual string ValueText => StringUtil.ToSafeString(Value);

    /// <summary>
    /// True while the editor panel shows this filter.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// True when the filter hides entries.
    /// </summary>
    public bool IsSet => Kind != ValueKind.None && Value != null && StringUtil.IsNotEmpty(Value.ToString());

    public bool Matches(ChangeEntry fileInfo)
    {
        if (!IsSet || fileInfo == null)
        {
            return true;
        }

        return MatchesValue(fileInfo);
    }

    public void Clear()
    {
        Value = null;
        Kind = defaultKind;
    }

    protected abstract bool MatchesValue(ChangeEntry fileInfo);

    protected bool Compare(int comparison)
    {
        switch (Kind)
        {
            case ValueKind.Equal:
                return comparison == 0;
            case ValueKind.NotEqual:
                return comparison != 0;
            case ValueKind.Greater:
                return comparison >= 0;
            case ValueKind.Less:
                return comparison <= 0;
            default:
                return true;
        }
    }
}
