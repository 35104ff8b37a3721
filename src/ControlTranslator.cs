using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Window that edits the list of external tools.
/// </summary>
internal sealed class ControlTranslator : Form, ILocalizable
{
    public ControlTranslator(List<ExternalTool> tools)
    {
        Tools = tools;
        MainForm.ApplyMainStyle(this);
    }

    /// <summary>
    /// Gets the external tools as edited in the window.
    /// </summary>
    public List<ExternalTool> Tools { get; }

    protected override void OnLoad(EventArgs e)
    {
        throw new NotImplementedException("File actions: delete, rename, open, copy, tools, watching");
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
