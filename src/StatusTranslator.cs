using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// A settings window of the main form. Nothing opens it; the main form only closes it when the
/// font size changes.
/// </summary>
internal sealed class StatusTranslator : Form, ILocalizable
{
    public StatusTranslator()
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
