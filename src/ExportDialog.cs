using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Window that asks where and how the checked files are exported.
/// </summary>
internal sealed class ExportDialog : Form, ILocalizable
{
    private readonly List<ChangeEntry>? entries;
    private readonly string[]? roots;
    private readonly TextBox folderBox;
    private readonly Button browseButton;
    private readonly CheckBox moveCheck;
    private readonly CheckBox keepFoldersCheck;
    private readonly Button okButton;
    private readonly Button cancelButton;

    public ExportDialog(List<ChangeEntry>? entries, string[]? roots)
    {
        this.entries = entries;
        this.roots = roots;

        folderBox = new TextBox();
        folderBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        folderBox.Location = new Point(12, 12);
        folderBox.Width = 380;
        folderBox.TextChanged += (sender, e) => okButton!.Enabled = StringUtil.HasText(folderBox.Text);

        browseButton = new Button();
        browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        browseButton.Location = new Point(398, 10);
        browseButton.Size = new Size(30, 24);
        browseButton.Text = "...";
        browseButton.Click += OnBrowseClick;

        // The check boxes have no caption of their own in the string table: the caption is the
        // translation key, which a language file replaces.
        moveCheck = new CheckBox();
        moveCheck.AutoSize = true;
        moveCheck.Location = new Point(12, 44);
        moveCheck.Tag = "moveCheck";
        moveCheck.Text = "moveCheck";

        keepFoldersCheck = new CheckBox();
        keepFoldersCheck.AutoSize = true;
        keepFoldersCheck.Location = new Point(12, 70);
        keepFoldersCheck.Tag = "keepFoldersCheck";
        keepFoldersCheck.Text = "keepFoldersCheck";

        okButton = new Button();
        okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        okButton.DialogResult = DialogResult.OK;
        okButton.Enabled = false;
        okButton.Location = new Point(246, 104);
        okButton.Size = new Size(88, 27);
        okButton.Tag = StringTable.Get(4);
        okButton.Text = StringTable.Get(4);

        cancelButton = new Button();
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(340, 104);
        cancelButton.Size = new Size(88, 27);
        cancelButton.Tag = StringTable.Get(6);
        cancelButton.Text = StringTable.Get(6);

        // The size is set before the controls are added: anchored controls keep their distance to
        // the edges of the size the window has when they are added.
        ClientSize = new Size(440, 140);
        Controls.Add(folderBox);
        Controls.Add(browseButton);
        Controls.Add(moveCheck);
        Controls.Add(keepFoldersCheck);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        AcceptButton = okButton;
        CancelButton = cancelButton;
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        // The window carries the caption of the export command (Tag 671).
        Tag = StringTable.Get(671);
        Text = StringTable.Get(672).Replace("&", string.Empty);
        if (Localizer.CustomTranslations != null)
            ApplyTranslations(Localizer.CustomTranslations);
        MainForm.ApplyMainStyle(this);
    }

    /// <summary>
    /// Gets whether the files are moved instead of copied.
    /// </summary>
    public bool MoveFiles { get; private set; }

    /// <summary>
    /// Gets the folder the files go to.
    /// </summary>
    public string TargetFolder { get; private set; } = string.Empty;

    /// <summary>
    /// Gets whether the files keep their folders below the target folder.
    /// </summary>
    public bool KeepFolders { get; private set; }

    /// <summary>
    /// Shows the window and returns each entry with the path it goes to, or null when cancelled.
    /// </summary>
    public List<KeyValuePair<ChangeEntry, string>>? ShowAndGetTargets()
    {
        if (entries == null || ShowDialog(Owner) != DialogResult.OK)
            return null;

        MoveFiles = moveCheck.Checked;
        KeepFolders = keepFoldersCheck.Checked;
        TargetFolder = Path.GetFullPath(folderBox.Text.Trim());

        var targets = new List<KeyValuePair<ChangeEntry, string>>(entries.Count);
        foreach (ChangeEntry entry in entries)
        {
            string source = NativePath.ToPathString(entry.NativeFullPath);
            string name = Path.GetFileName(source);
            if (KeepFolders)
            {
                // The path below the longest scanned folder that holds the file.
                string? root = (roots ?? Array.Empty<string>())
                    .Where(r => StringUtil.HasText(r) && source.StartsWith(r, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(r => r.Length)
                    .FirstOrDefault();
                if (root != null)
                    name = source.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            targets.Add(new KeyValuePair<ChangeEntry, string>(entry, Path.Combine(TargetFolder, name)));
        }

        return targets;
    }

    private void OnBrowseClick(object sender, EventArgs e)
    {
        using (var dialog = new FolderBrowserDialog())
        {
            dialog.SelectedPath = folderBox.Text;
            if (dialog.ShowDialog(this) == DialogResult.OK)
                folderBox.Text = dialog.SelectedPath;
        }
    }

    private IEnumerable<Control> GetLocalizableControls()
    {
        return new Control[] { this, moveCheck, keepFoldersCheck, okButton, cancelButton };
    }

    #region ILocalizable Implementation

    public void ApplyTranslations(Dictionary<string, string> newData)
    {
        foreach (var control in GetLocalizableControls())
        {
            var translation = Localizer.TranslateWith(newData, control.Tag as string, null, null);
            if (translation.IsPresent())
                control.Text = OptionalText.GetValue(translation).Replace("&", ReferenceEquals(control, this) ? string.Empty : "&");
        }
    }

    public void ExportControlTexts(TranslationContext context)
    {
        // The window's own key is the export command's, whose default text the main form exports.
        foreach (var control in GetLocalizableControls().Skip(1))
            context.AddText(control.Tag as string, control.Text);
    }

    #endregion
}
