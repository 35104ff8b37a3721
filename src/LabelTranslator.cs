using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Window that shows the pairs found by a result and lets a choice be made for each.
/// </summary>
internal sealed class LabelTranslator : Form, ILocalizable
{
    public LabelTranslator(List<ff> values)
    {
        this.values = values;
        MainForm.ApplyMainStyle(this);
    }

    private readonly List<ff> values;

    protected override void OnLoad(EventArgs e)
    {
        throw new NotImplementedException("Duplicate search");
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
