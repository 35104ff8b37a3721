using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Tool window opened from the toolbar's title button, working on the form's model.
/// </summary>
internal sealed class TitleTranslator : Form, ILocalizable
{
    public TitleTranslator(AppSettings? settings)
    {
        this.settings = settings;
        MainForm.ApplyMainStyle(this);
    }

    private readonly AppSettings? settings;

    protected override void OnLoad(EventArgs e)
    {
        throw new NotImplementedException("Results grid, filter row and find");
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
