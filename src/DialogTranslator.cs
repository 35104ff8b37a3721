using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// A tool-options window of the main form. Nothing opens it; the only caller passes null.
/// </summary>
internal sealed class DialogTranslator : Form, ILocalizable
{
    public DialogTranslator(object? owner)
    {
        MainForm.ApplyMainStyle(this);
    }

    #region ILocalizable Implementation

    public void ApplyTranslations(Dictionary<string, string> newData)
    {
        // No control of this window carries a translation key.
    }

    public void ExportControlTexts(TranslationContext context)
    {
        // No control of this window carries a translation key.
    }

    #endregion
}
