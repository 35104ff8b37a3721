/*
 * Shows a modal update prompt with a changelog, a message, an install button and a checkbox for
 * skipping the version. ShowUpdatePrompt is the entry point: it builds the dialog, fills it,
 * decides whether install is allowed, shows it and disposes it. Toggling the checkbox writes
 * AppMode.Current.SkippedVersion immediately, so the choice persists even when the user cancels.
 * The release-notes button opens a product URL and logs any failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Dialog that is shown when the user receives an update
/// </summary>
internal sealed class TooltipTranslator : Form, ILocalizable
{
    private IContainer components = null;
    private RichTextBox m_changelog;
    private Button m_cancelBtn;
    private Button m_installBtn;
    private CheckBox m_skipAlwaysBtn;
    private FlowLayoutPanel m_buttonPanel;
    private Button m_releaseNotesBtn;
    private Label m_typeLabel;
    private Panel m_separatorPanel;
    private Label m_separatorLabel;
    private Panel m_infoPanel;

    /// <summary>
    /// The version associated with the displayed changelog
    /// </summary>
    private string m_version = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="TooltipTranslator"/> class.
    /// </summary>
    public TooltipTranslator(bool langInitOnly = false)
    {
        InitializeComponent();

        // No null check is needed here because ApplyTranslations returns early when given null.
        ApplyTranslations(Localizer.CustomTranslations);
        MainForm.ApplyMainStyle(this);
    }

    /// <summary>
    /// Gets a list of all localizable controls.
    /// </summary>
    /// <returns>A list of localizable controls.</returns>
    private IEnumerable<Control> GetLocalizableControls()
    {
        return new Control[]
        {
            this,
            m_releaseNotesBtn,
            m_installBtn,
            m_cancelBtn,
            m_skipAlwaysBtn,
            m_separatorLabel
        };
    }

    #region ILocalizable Implementation

    public void ApplyTranslations(Dictionary<string, string> newData)
    {
        // Null means there are no custom translations, so the StringTable texts stay in place.
        if (newData == null)
            return;

        foreach (var control in GetLocalizableControls())
        {
            var translation = Localizer.TranslateWith(newData, control.Tag as string, null, null);
            if (translation.IsPresent())
                control.Text = OptionalText.GetValue(translation);
        }
    }

    public void ExportControlTexts(TranslationContext context)
    {
        foreach (var control in GetLocalizableControls())
            context.AddText(control.Tag as string, control.Text);
    }

    #endregion

    /// <summary>
    /// Displays the dialog
    /// </summary>
    /// <param name="changelog">The changelog text to show.</param>
    /// <param name="message">The text shown above the changelog.</param>
    /// <param name="version">The version that has been found.</param>
    /// <param name="updateVersion">The update version, or <value>null</value> if unknown</param>
    /// <returns>DialogResult.Yes if the update should be installed, DialogResult.Cancel otherwise</returns>
    public static DialogResult ShowUpdatePrompt(string changelog, string message, string version, Version updateVersion)
    {
        // Removes only trailing '*' and '.', so "2.1.0*" becomes "2.1.0". This form is compared
        // with and stored in SkippedVersion.
        var trimmedVersion = version.TrimEnd(new char[]{'*', '.'});
        // The using declaration disposes the dialog after ShowDialog returns.
        using var dialog = new TooltipTranslator(false);
        dialog.m_typeLabel.Text = message;
        // m_version must be set before the checkbox below, because setting Checked raises
        // CheckedChanged, which copies m_version into SkippedVersion.
        dialog.m_version = trimmedVersion;

        // The title trims '*' and '.' from both ends and formats with the invariant culture.
        dialog.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, Labels.UpdateTitleFormat, version.Trim(new char[] { '*', '.' }));
        // The box is checked only when the stored skipped version equals the trimmed form. Its
        // handler then writes the same value back.
        dialog.m_skipAlwaysBtn.Checked = AppMode.Current.SkippedVersion == trimmedVersion;
        // Install starts disabled and is enabled only by the version check below.
        dialog.m_installBtn.Enabled = false;
        // An ordinal prefix test decides whether the changelog is loaded as RTF or as plain text.
        if (changelog.StartsWith(StringTable.Get(1453), StringComparison.Ordinal))
            dialog.m_changelog.Rtf = changelog;
        else
            dialog.m_changelog.Text = changelog;

        var exeVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        // Install is enabled only when both versions are known, the update's major version exceeds
        // 1, the Major.Minor values are equal and the version string has no trailing '*'. For
        // example, update 3.2.5 with exe 3.2.1 gives "3.2" == "3.2", which enables install, while
        // "3.2.5*" or an update of 3.3.0 leaves it disabled.
        if (updateVersion != null && exeVersion != null && updateVersion.Major > 1)
            dialog.m_installBtn.Enabled =
                updateVersion.ToString(2) == exeVersion.ToString(2)
                && !version.EndsWith("*", StringComparison.Ordinal);

        // The result is Yes from the install button and Cancel from the cancel button or Escape.
        return dialog.ShowDialog();
    }

    /// <summary>
    /// Gets or sets a value indicating whether to skip this version
    /// </summary>
    private bool SkipAlways { get { return m_skipAlwaysBtn.Checked; } set { m_skipAlwaysBtn.Checked = value; } }

    /// <summary>
    /// Handles the CheckedChanged event of the skip always checkbox.
    /// </summary>
    private void m_skipAlwaysBtn_CheckedChanged(object sender, EventArgs e)
    {
        // Checking overwrites any previously skipped version, and unchecking clears it to empty.
        AppMode.Current.SkippedVersion = m_skipAlwaysBtn.Checked ? m_version : string.Empty;
    }

    /// <summary>
    /// Handles the Click event of the release notes button.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void m_releaseNotesBtn_Click(object sender, EventArgs e)
    {
        try
        {
            // The suffix from StringTable is appended only for English, before the common ending
            // is added.
            string url = UpdateManager.ProductSiteUrl;
            if (Localizer.IsEnglishLanguage())
                url += StringTable.Get(1503);
            
            FileOpener.OpenWithDesktop(url + StringTable.Get(2103));
        }
        catch (Exception ex)
        {
            // The exception is shown, logged and swallowed, so the dialog stays open.
            MessageBox.Show(ex.Message);
            ErrorLogger.Log(ex, StringTable.Get(1481) + UpdateManager.ProductSiteUrl + StringTable.Get(2104));
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The button panel flows right to left, so Cancel sits rightmost, followed by install, the
    /// separator and release notes.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(TooltipTranslator));
        this.m_changelog = new RichTextBox();
        this.m_cancelBtn = new Button();
        this.m_installBtn = new Button();
        this.m_skipAlwaysBtn = new CheckBox();
        this.m_buttonPanel = new FlowLayoutPanel();
        this.m_separatorPanel = new Panel();
        this.m_separatorLabel = new Label();
        this.m_releaseNotesBtn = new Button();
        this.m_typeLabel = new Label();
        this.m_infoPanel = new Panel();
        this.m_buttonPanel.SuspendLayout();
        this.m_separatorPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // m_changelog
        // 
        this.m_changelog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.m_changelog.BackColor = SystemColors.Window;
        this.m_changelog.Location = new Point(12, 52);
        this.m_changelog.Name = "m_changelog";
        this.m_changelog.ReadOnly = true;
        this.m_changelog.Size = new Size(728, 260);
        this.m_changelog.TabIndex = 0;
        this.m_changelog.Text = "";
        // 
        // m_cancelBtn
        // 
        this.m_cancelBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.m_cancelBtn.AutoSize = true;
        this.m_cancelBtn.DialogResult = DialogResult.Cancel;
        this.m_cancelBtn.Location = new Point(650, 3);
        this.m_cancelBtn.Name = "m_cancelBtn";
        this.m_cancelBtn.Size = new Size(75, 23);
        this.m_cancelBtn.TabIndex = 1;
        this.m_cancelBtn.Tag = StringTable.Get(6);
        this.m_cancelBtn.Text = StringTable.Get(6);
        this.m_cancelBtn.UseVisualStyleBackColor = true;
        // 
        // m_installBtn
        // 
        this.m_installBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.m_installBtn.AutoSize = true;
        this.m_installBtn.DialogResult = DialogResult.Yes;
        this.m_installBtn.Location = new Point(491, 3);
        this.m_installBtn.MinimumSize = new Size(75, 0);
        this.m_installBtn.Name = "m_installBtn";
        this.m_installBtn.Size = new Size(153, 23);
        this.m_installBtn.TabIndex = 2;
        this.m_installBtn.Tag = StringTable.Get(898);
        this.m_installBtn.Text = StringTable.Get(899);
        this.m_installBtn.UseVisualStyleBackColor = true;
        // 
        // m_skipAlwaysBtn
        // 
        this.m_skipAlwaysBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.m_skipAlwaysBtn.AutoSize = true;
        this.m_skipAlwaysBtn.Location = new Point(12, 414);
        this.m_skipAlwaysBtn.Name = "m_skipAlwaysBtn";
        this.m_skipAlwaysBtn.Size = new Size(171, 17);
        this.m_skipAlwaysBtn.TabIndex = 3;
        this.m_skipAlwaysBtn.Tag = StringTable.Get(900);
        this.m_skipAlwaysBtn.Text = StringTable.Get(901);
        this.m_skipAlwaysBtn.UseVisualStyleBackColor = true;
        this.m_skipAlwaysBtn.CheckedChanged += new EventHandler(this.m_skipAlwaysBtn_CheckedChanged);
        // 
        // m_buttonPanel
        // 
        this.m_buttonPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.m_buttonPanel.Controls.Add(this.m_cancelBtn);
        this.m_buttonPanel.Controls.Add(this.m_installBtn);
        this.m_buttonPanel.Controls.Add(this.m_separatorPanel);
        this.m_buttonPanel.Controls.Add(this.m_releaseNotesBtn);
        this.m_buttonPanel.FlowDirection = FlowDirection.RightToLeft;
        this.m_buttonPanel.Location = new Point(12, 440);
        this.m_buttonPanel.Name = "m_buttonPanel";
        this.m_buttonPanel.Size = new Size(728, 33);
        this.m_buttonPanel.TabIndex = 4;
        // 
        // m_separatorPanel
        // 
        this.m_separatorPanel.AutoSize = true;
        this.m_separatorPanel.Controls.Add(this.m_separatorLabel);
        this.m_separatorPanel.Location = new Point(463, 3);
        this.m_separatorPanel.Name = "m_separatorPanel";
        this.m_separatorPanel.Size = new Size(22, 18);
        this.m_separatorPanel.TabIndex = 3;
        // 
        // m_separatorLabel
        // 
        this.m_separatorLabel.AutoSize = true;
        this.m_separatorLabel.Location = new Point(3, 5);
        this.m_separatorLabel.Name = "m_separatorLabel";
        this.m_separatorLabel.Size = new Size(16, 13);
        this.m_separatorLabel.TabIndex = 0;
        this.m_separatorLabel.Tag = StringTable.Get(748);
        this.m_separatorLabel.Text = StringTable.Get(748);
        // 
        // m_releaseNotesBtn
        // 
        this.m_releaseNotesBtn.AutoSize = true;
        this.m_releaseNotesBtn.Font = new Font(StringTable.Get(1877), 8.25F, FontStyle.Underline, GraphicsUnit.Point, ((byte)(204)));
        this.m_releaseNotesBtn.ForeColor = Color.Blue;
        this.m_releaseNotesBtn.Location = new Point(317, 3);
        this.m_releaseNotesBtn.MinimumSize = new Size(80, 0);
        this.m_releaseNotesBtn.Name = "m_releaseNotesBtn";
        this.m_releaseNotesBtn.Size = new Size(140, 23);
        this.m_releaseNotesBtn.TabIndex = 4;
        this.m_releaseNotesBtn.Tag = StringTable.Get(896);
        this.m_releaseNotesBtn.Text = StringTable.Get(897);
        this.m_releaseNotesBtn.UseVisualStyleBackColor = true;
        this.m_releaseNotesBtn.Click += new EventHandler(this.m_releaseNotesBtn_Click);
        // 
        // m_typeLabel
        // 
        this.m_typeLabel.AutoSize = true;
        this.m_typeLabel.Location = new Point(13, 13);
        this.m_typeLabel.Name = "m_typeLabel";
        this.m_typeLabel.Size = new Size(28, 13);
        this.m_typeLabel.TabIndex = 5;
        this.m_typeLabel.Text = StringTable.Get(2105);
        // 
        // m_infoPanel
        // 
        this.m_infoPanel.Location = new Point(12, 318);
        this.m_infoPanel.Name = "m_infoPanel";
        this.m_infoPanel.Size = new Size(728, 90);
        this.m_infoPanel.TabIndex = 6;
        // 
        // TooltipTranslator
        // 
        this.AcceptButton = this.m_installBtn;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.m_cancelBtn;
        this.ClientSize = new Size(752, 475);
        this.Controls.Add(this.m_infoPanel);
        this.Controls.Add(this.m_typeLabel);
        this.Controls.Add(this.m_buttonPanel);
        this.Controls.Add(this.m_skipAlwaysBtn);
        this.Controls.Add(this.m_changelog);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Icon = ((Icon)(resources.GetObject(StringTable.Get(2106))));
        this.Name = StringTable.Get(2107);
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = StringTable.Get(2107);
        this.m_buttonPanel.ResumeLayout(false);
        this.m_buttonPanel.PerformLayout();
        this.m_separatorPanel.ResumeLayout(false);
        this.m_separatorPanel.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
