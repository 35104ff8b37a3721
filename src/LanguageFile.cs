/// <summary>
/// A language name with the package record of its file.
/// </summary>
internal readonly struct LanguageFile<TLang, TInfo>
{
    public LanguageFile(TLang lang, TInfo fileInfo)
    {
        Lang = lang;
        FileInfo = fileInfo;
    }

    public TLang Lang { get; }

    public TInfo FileInfo { get; }
}
