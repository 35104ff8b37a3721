/*
 * Shows a modal dialog that lists report file names in an editable drop-down and offers two radio
 * choices, with OK and Skip buttons. After the dialog closes, the caller reads
 * PrimaryOptionSelected and SelectedFileName. Control texts come from StringTable in
 * InitializeComponent and are then replaced by any custom translations, using each control's Tag
 * as the lookup key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Dialog that asks for a bug report
/// </summary>
internal sealed class ErrorTranslator : Form, ILocalizable
{
    private IContainer components = null;
    private Label m_fileLabel;
    private ComboBox m_bugFiles;
    private Button m_okBtn;
    private GroupBox m_fileGroup;
    private RadioButton m_viewReport;
    private RadioButton m_sendReport;
    private Button m_skipBtn;

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorTranslator"/> class.
    /// </summary>
    /// <param name="fileNames">Filenames of the reports</param>
    public ErrorTranslator(IEnumerable<string> fileNames)
    {
        InitializeComponent();

        MainForm.ApplyMainStyle(this);
        if (Localizer.CustomTranslations != null)
            ApplyTranslations(Localizer.CustomTranslations);

        // A null list leaves the drop-down empty. Blank names and repeated names are skipped, so
        // ["a.log", "", "a.log", "b.log"] yields two items.
        if (fileNames != null)
        {
            foreach (string fileName in fileNames)
                if (!string.IsNullOrWhiteSpace(fileName) && !m_bugFiles.Items.Contains(fileName))
                    m_bugFiles.Items.Add(fileName);

            // Selecting index 0 makes the combo Text, which SelectedFileName returns, equal to the
            // first name. With no items, the Text is whatever the user types.
            if (m_bugFiles.Items.Count > 0)
                m_bugFiles.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the primary option is selected
    /// </summary>
    public bool PrimaryOptionSelected { get { return m_sendReport.Checked; } }

    /// <summary>
    /// Gets the selected report file
    /// </summary>
    public string SelectedFileName { get { return m_bugFiles.Text; } }

    /// <summary>
    /// Gets a list of all localizable controls.
    /// </summary>
    /// <returns>A list of all localizable controls.</returns>
    private IEnumerable<Control> GetLocalizableControls()
    {
        // This one list drives both ApplyTranslations and ExportControlTexts, so a control added
        // here needs a Tag key.
        return new Control[] {
            this,
            m_okBtn,
            m_skipBtn,
            m_fileLabel,
            m_fileGroup,
            m_sendReport,
            m_viewReport
        };
    }

    #region ILocalizable Implementation

    public void ApplyTranslations(Dictionary<string,string> newData)
    {
        foreach (Control control in GetLocalizableControls())
        {
            var translation = Localizer.TranslateWith(newData, control.Tag as string, null, null);
            // When no translation exists for the Tag, the control keeps its StringTable text.
            if (translation.IsPresent())
                control.Text = OptionalText.GetValue(translation);
        }
    }

    /// <summary>
    /// This exports the current Text, which includes any translation already applied, under each
    /// control's Tag.
    /// </summary>
    public void ExportControlTexts(TranslationContext context)
    {
        foreach (var control in GetLocalizableControls())
            context.AddText(control.Tag as string, control.Text);
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// OK closes with DialogResult.OK and Skip with Cancel, and Enter and Escape map to them. The
    /// first radio button starts checked, so PrimaryOptionSelected is true unless the user picks
    /// the other option.
    /// </summary>
    private void InitializeComponent()
    {
        this.m_fileLabel = new Label();
        this.m_bugFiles = new ComboBox();
        this.m_okBtn = new Button();
        this.m_fileGroup = new GroupBox();
        this.m_viewReport = new RadioButton();
        this.m_sendReport = new RadioButton();
        this.m_skipBtn = new Button();
        this.m_fileGroup.SuspendLayout();
        this.SuspendLayout();
        // 
        // m_fileLabel
        // 
        this.m_fileLabel.AutoSize = true;
        this.m_fileLabel.Location = new Point(9, 9);
        this.m_fileLabel.Name = "m_fileLabel";
        this.m_fileLabel.Size = new Size(61, 13);
        this.m_fileLabel.TabIndex = 0;
        this.m_fileLabel.Tag = StringTable.Get(876);
        this.m_fileLabel.Text = StringTable.Get(877);
        // 
        // m_bugFiles
        // 
        this.m_bugFiles.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.m_bugFiles.FlatStyle = FlatStyle.Flat;
        this.m_bugFiles.FormattingEnabled = true;
        this.m_bugFiles.Location = new Point(12, 25);
        this.m_bugFiles.Name = "m_bugFiles";
        this.m_bugFiles.Size = new Size(388, 21);
        this.m_bugFiles.TabIndex = 1;
        // 
        // m_okBtn
        // 
        this.m_okBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.m_okBtn.DialogResult = DialogResult.OK;
        this.m_okBtn.Location = new Point(244, 125);
        this.m_okBtn.Name = "m_okBtn";
        this.m_okBtn.Size = new Size(75, 23);
        this.m_okBtn.TabIndex = 3;
        this.m_okBtn.Tag = StringTable.Get(4);
        this.m_okBtn.Text = StringTable.Get(4);
        this.m_okBtn.UseVisualStyleBackColor = true;
        // 
        // m_fileGroup
        // 
        this.m_fileGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.m_fileGroup.Controls.Add(this.m_viewReport);
        this.m_fileGroup.Controls.Add(this.m_sendReport);
        this.m_fileGroup.FlatStyle = FlatStyle.Flat;
        this.m_fileGroup.Location = new Point(12, 52);
        this.m_fileGroup.Name = "m_fileGroup";
        this.m_fileGroup.Size = new Size(388, 67);
        this.m_fileGroup.TabIndex = 2;
        this.m_fileGroup.TabStop = false;
        this.m_fileGroup.Tag = StringTable.Get(878);
        this.m_fileGroup.Text = StringTable.Get(879);
        // 
        // m_viewReport
        // 
        this.m_viewReport.AutoSize = true;
        this.m_viewReport.FlatStyle = FlatStyle.Flat;
        this.m_viewReport.Location = new Point(6, 42);
        this.m_viewReport.Name = "m_viewReport";
        this.m_viewReport.Size = new Size(110, 17);
        this.m_viewReport.TabIndex = 1;
        this.m_viewReport.Tag = StringTable.Get(882);
        this.m_viewReport.Text = StringTable.Get(883);
        this.m_viewReport.UseVisualStyleBackColor = true;
        // 
        // m_sendReport
        // 
        this.m_sendReport.AutoSize = true;
        this.m_sendReport.Checked = true;
        this.m_sendReport.FlatStyle = FlatStyle.Flat;
        this.m_sendReport.Location = new Point(6, 19);
        this.m_sendReport.Name = "m_sendReport";
        this.m_sendReport.Size = new Size(56, 17);
        this.m_sendReport.TabIndex = 0;
        this.m_sendReport.TabStop = true;
        this.m_sendReport.Tag = StringTable.Get(880);
        this.m_sendReport.Text = StringTable.Get(881);
        this.m_sendReport.UseVisualStyleBackColor = true;
        // 
        // m_skipBtn
        // 
        this.m_skipBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.m_skipBtn.DialogResult = DialogResult.Cancel;
        this.m_skipBtn.Location = new Point(325, 125);
        this.m_skipBtn.Name = "m_skipBtn";
        this.m_skipBtn.Size = new Size(75, 23);
        this.m_skipBtn.TabIndex = 4;
        this.m_skipBtn.Tag = StringTable.Get(6);
        this.m_skipBtn.Text = StringTable.Get(6);
        this.m_skipBtn.UseVisualStyleBackColor = true;
        // 
        // ErrorTranslator
        // 
        this.AcceptButton = this.m_okBtn;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.AutoSize = true;
        this.CancelButton = this.m_skipBtn;
        this.ClientSize = new Size(408, 153);
        this.Controls.Add(this.m_skipBtn);
        this.Controls.Add(this.m_okBtn);
        this.Controls.Add(this.m_fileGroup);
        this.Controls.Add(this.m_bugFiles);
        this.Controls.Add(this.m_fileLabel);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Name = StringTable.Get(2108);
        this.StartPosition = FormStartPosition.CenterParent;
        this.Tag = StringTable.Get(874);
        this.Text = StringTable.Get(875);
        this.m_fileGroup.ResumeLayout(false);
        this.m_fileGroup.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
