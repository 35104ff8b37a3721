/// <summary>
/// The text of a filter operator in the editor's operator box.
/// </summary>
internal static class ValueKindText
{
    public static string Describe(ValueKind kind)
    {
        return RowTextFormatter.GetOperatorText(kind);
    }
}
