/// <summary>
/// The short operator text that the filter row shows before a filter value.
/// </summary>
internal static class RowTextFormatter
{
    public static bool IsBlank(ValueKind kind)
    {
        return kind == ValueKind.None;
    }

    public static string GetOperatorText(ValueKind kind)
    {
        switch (kind)
        {
            case ValueKind.Equal:
                return "=";
            case ValueKind.NotEqual:
                return "\u2260";
            case ValueKind.Greater:
                return "\u2265";
            case ValueKind.Less:
                return "\u2264";
            default:
                return string.Empty;
        }
    }
}
