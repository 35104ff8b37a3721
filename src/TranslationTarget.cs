/// <summary>
/// What the select-by-criteria window (MenuTranslator) is asked for.
/// </summary>
internal enum TranslationTarget
{
    Selection,
    Marks
}
