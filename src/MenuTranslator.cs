using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Window that asks for the criteria by which entries are selected or marked.
/// </summary>
internal sealed class MenuTranslator : Form, ILocalizable
{
    private TranslationTarget target;

    public MenuTranslator()
    {
        MainForm.ApplyMainStyle(this);
    }

    /// <summary>
    /// Gets whether the entries that match are checked (true) or unchecked (false).
    /// </summary>
    public bool SelectMatches { get; private set; } = true;

    public void SetTarget(TranslationTarget target)
    {
        this.target = target;
    }

    public DialogResult Prompt(IEnumerable<EntryGroup> groups, bool showDetails)
    {
        throw new NotImplementedException("Selecting, marking and options");
    }

    public bool Matches(ChangeEntry entry)
    {
        throw new NotImplementedException("Selecting, marking and options");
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
