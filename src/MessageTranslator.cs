/*
 * Shows a modal dialog for entering a name. The OK button is enabled only while the trimmed text
 * is 1–32 characters long and matches ValidNamePattern. The constructor fills the text box, sets
 * the initial OK state, applies translations and then an optional caller label. TextChanged and
 * Validating re-run VerifyInput on every edit and when focus leaves. ProfileName returns the raw
 * text box contents, without the trimming that validation applies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

/// <summary>
/// The name form is used to ask the user for a name of a profile
/// </summary>
internal sealed class MessageTranslator : Form, ILocalizable
{
    /// <summary>
    /// The pattern that a valid profile name must match
    /// </summary>
    private const string ValidNamePattern = "^[\\w !-~]*$";

    /// <summary>
    /// This container is created in InitializeComponent and owns m_errorProvider, so Dispose
    /// releases it.
    /// </summary>
    private IContainer components;
    private Label m_label;
    private TextBox m_textbox;
    private Button m_okBtn;
    private Button m_cancelBtn;
    private ErrorProvider m_errorProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageTranslator"/> class.
    /// </summary>
    /// <param name="profileName">The input profile name.</param>
    /// <param name="labelText">The label text.</param>
    public MessageTranslator(string profileName = "", string labelText = "")
    {
        InitializeComponent();

        MainForm.ApplyMainStyle(this);
        
        m_textbox.Text = profileName;
        // An empty default name may not raise TextChanged, so this explicit call is what disables
        // OK for a blank start.
        m_okBtn.Enabled = VerifyInput();
        if (Localizer.CustomTranslations != null)
            ApplyTranslations(Localizer.CustomTranslations);

        // This runs after ApplyTranslations, so a caller-supplied label wins over the translated
        // text.
        if (!string.IsNullOrWhiteSpace(labelText))
            m_label.Text = labelText;
    }

    /// <summary>
    /// Gets the entered profile name.
    /// </summary>
    public string ProfileName { get { return m_textbox.Text; } }

    /// <summary>
    /// Checks if the input value is valid
    /// </summary>
    /// <returns></returns>
    private bool VerifyInput()
    {
        // Length is checked after trimming, so "  abc  " passes as "abc" even though ProfileName
        // still returns the spaces.
        var text = m_textbox.Text.Trim();
        if (string.IsNullOrWhiteSpace(text) || text.Length > 32)
            return false;

        // The pattern allows word characters, spaces and printable ASCII from '!' to '~'. "Work
        // profile" matches, while a tab character fails.
        return Regex.IsMatch(text, ValidNamePattern);
    }

    /// <summary>
    /// Gets a list of all localizable controls.
    /// </summary>
    /// <returns>A list of all localizable controls.</returns>
    private IEnumerable<Control> GetLocalizableControls()
    {
        return new Control[] {
            this,
            m_okBtn,
            m_cancelBtn,
            m_label
        };
    }

    #region ILocalizable Implementation

    public void ApplyTranslations(Dictionary<string, string> newData)
    {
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

    private void m_textbox_TextChanged(object sender, EventArgs e)
    {
        // OK stays enabled only while the current text passes VerifyInput.
        m_okBtn.Enabled = VerifyInput();
    }

    /// <summary>
    /// The error is cleared first so that a stale icon never remains. Blank text returns without an
    /// error, and OK stays as TextChanged left it, which is disabled. e.Cancel is never set, so
    /// focus can always leave the box.
    /// </summary>
    private void m_textbox_Validating(object sender, CancelEventArgs e)
    {
        m_errorProvider.SetError(m_textbox, string.Empty);
        if (string.IsNullOrWhiteSpace(m_textbox.Text.Trim()))
            return;

        m_okBtn.Enabled = VerifyInput();
        if (!m_okBtn.Enabled)
            m_errorProvider.SetError(m_textbox, Labels.InvalidProfileName);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// MaxLength 32 matches the length limit in VerifyInput.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        this.m_label = new Label();
        this.m_textbox = new TextBox();
        this.m_okBtn = new Button();
        this.m_cancelBtn = new Button();
        this.m_errorProvider = new ErrorProvider(this.components);
        ((ISupportInitialize)this.m_errorProvider).BeginInit();
        this.SuspendLayout();
        // 
        // m_label
        // 
        this.m_label.AutoSize = true;
        this.m_label.Font = new Font(StringTable.Get(2081), 9F, FontStyle.Bold, GraphicsUnit.Point);
        this.m_label.Location = new Point(13, 4);
        this.m_label.Margin = new Padding(4, 0, 4, 0);
        this.m_label.Name = "m_label";
        this.m_label.Padding = new Padding(0, 5, 0, 0);
        this.m_label.Size = new Size(81, 20);
        this.m_label.TabIndex = 0;
        this.m_label.Tag = StringTable.Get(278);
        this.m_label.Text = StringTable.Get(279);
        // 
        // m_textbox
        // 
        this.m_textbox.Location = new Point(13, 32);
        this.m_textbox.Margin = new Padding(4, 3, 29, 3);
        this.m_textbox.MaxLength = 32;
        this.m_textbox.Name = "m_textbox";
        this.m_textbox.Size = new Size(303, 23);
        this.m_textbox.TabIndex = 1;
        this.m_textbox.TextChanged += new EventHandler(this.m_textbox_TextChanged);
        this.m_textbox.Validating += new CancelEventHandler(this.m_textbox_Validating);
        // 
        // m_okBtn
        // 
        this.m_okBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.m_okBtn.DialogResult = DialogResult.OK;
        this.m_okBtn.Location = new Point(13, 64);
        this.m_okBtn.Margin = new Padding(4, 3, 4, 3);
        this.m_okBtn.Name = "m_okBtn";
        this.m_okBtn.Size = new Size(88, 27);
        this.m_okBtn.TabIndex = 2;
        this.m_okBtn.Tag = StringTable.Get(4);
        this.m_okBtn.Text = StringTable.Get(4);
        this.m_okBtn.UseVisualStyleBackColor = true;
        // 
        // m_cancelBtn
        // 
        this.m_cancelBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.m_cancelBtn.DialogResult = DialogResult.Cancel;
        this.m_cancelBtn.Location = new Point(228, 64);
        this.m_cancelBtn.Margin = new Padding(4, 3, 4, 3);
        this.m_cancelBtn.Name = "m_cancelBtn";
        this.m_cancelBtn.Size = new Size(88, 27);
        this.m_cancelBtn.TabIndex = 3;
        this.m_cancelBtn.Tag = StringTable.Get(6);
        this.m_cancelBtn.Text = StringTable.Get(6);
        this.m_cancelBtn.UseVisualStyleBackColor = true;
        // 
        // m_errorProvider
        // 
        this.m_errorProvider.ContainerControl = this;
        // 
        // MessageTranslator
        // 
        this.AcceptButton = this.m_okBtn;
        this.AutoScaleDimensions = new SizeF(7F, 15F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.m_cancelBtn;
        this.ClientSize = new Size(331, 96);
        this.Controls.Add(this.m_label);
        this.Controls.Add(this.m_cancelBtn);
        this.Controls.Add(this.m_textbox);
        this.Controls.Add(this.m_okBtn);
        this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
        this.Margin = new Padding(4, 3, 4, 3);
        this.Name = StringTable.Get(2102);
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        ((ISupportInitialize)this.m_errorProvider).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
