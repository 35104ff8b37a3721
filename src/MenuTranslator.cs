using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

/// <summary>
/// Window that asks for the criteria by which entries are selected or marked: a name mask with the
/// wildcards * and ?, matched against the file name, or against the full path when it holds a
/// folder separator.
/// </summary>
internal sealed class MenuTranslator : Form, ILocalizable
{
    private TranslationTarget target;

    private readonly TextBox maskBox;

    private Regex pattern;

    private bool matchPath;

    public MenuTranslator()
    {
        maskBox = new TextBox();
        maskBox.Location = new Point(12, 12);
        maskBox.Width = 360;
        maskBox.Text = "*";

        var okButton = new Button();
        okButton.DialogResult = DialogResult.OK;
        okButton.Location = new Point(190, 44);
        okButton.Size = new Size(88, 27);
        okButton.Text = StringTable.Get(4);

        var cancelButton = new Button();
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(284, 44);
        cancelButton.Size = new Size(88, 27);
        cancelButton.Text = StringTable.Get(6);

        Controls.Add(maskBox);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        AcceptButton = okButton;
        CancelButton = cancelButton;
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        MainForm.ApplyMainStyle(this);
        // After the main window's font, which may have scaled the controls.
        ClientSize = new Size(cancelButton.Right + 12, cancelButton.Bottom + 12);
    }

    /// <summary>
    /// Gets whether the entries that match are checked (true) or unchecked (false).
    /// </summary>
    public bool SelectMatches { get; private set; } = true;

    public void SetTarget(TranslationTarget target)
    {
        this.target = target;
    }

    /// <summary>Asks for the mask; on OK, <see cref="Matches" /> tests entries against it.</summary>
    public DialogResult Prompt(IEnumerable<EntryGroup> groups, bool showDetails)
    {
        Text = StringTable.Get(target == TranslationTarget.Marks ? 622 : 523);
        maskBox.SelectAll();
        ActiveControl = maskBox;
        DialogResult result = ShowDialog(MainForm.Instance);
        if (result == DialogResult.OK)
        {
            string mask = maskBox.Text.Trim();
            matchPath = mask.IndexOf(Path.DirectorySeparatorChar) >= 0 || mask.IndexOf(Path.AltDirectorySeparatorChar) >= 0;
            pattern = new Regex("^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        return result;
    }

    public bool Matches(ChangeEntry entry)
    {
        return pattern != null && pattern.IsMatch(matchPath ? NativePath.ToPathString(entry.NativeFullPath) : entry.Name);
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
