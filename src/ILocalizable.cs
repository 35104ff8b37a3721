using System.Collections.Generic;

/// <summary>
/// A window whose texts can be exported as the default translation and replaced by a translation.
/// </summary>
internal interface ILocalizable
{
    void ApplyTranslations(Dictionary<string, string> newData);

    void ExportControlTexts(TranslationContext context);
}
