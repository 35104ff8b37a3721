using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Find popup: searches the result list for a text.
/// </summary>
internal sealed class ButtonTranslator : Form, ILocalizable
{
    private readonly TextBox searchText;
    private readonly Button findNextButton;

    public ButtonTranslator()
    {
        searchText = new TextBox();
        searchText.Location = new Point(6, 8);
        searchText.Width = 200;
        searchText.TextChanged += (sender, e) => Find(false);
        searchText.KeyDown += OnSearchKeyDown;
        findNextButton = new Button();
        findNextButton.Location = new Point(212, 6);
        findNextButton.AutoSize = true;
        findNextButton.Text = StringTable.Get(642);
        findNextButton.Click += (sender, e) => FindNext();
        Controls.Add(searchText);
        Controls.Add(findNextButton);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        ClientSize = new Size(300, 38);
        Text = StringTable.Get(642);
        MainForm.ApplyMainStyle(this);
    }

    /// <summary>
    /// Selects the next row that matches the search text.
    /// </summary>
    public void FindNext()
    {
        Find(true);
    }

    private void Find(bool next)
    {
        if (!(Owner is MainForm owner) || StringUtil.IsNullOrEmpty(searchText.Text))
        {
            searchText.BackColor = SystemColors.Window;
            return;
        }

        // A text that matches no name is shown on a red background.
        searchText.BackColor = owner.FindRow(searchText.Text, next) ? SystemColors.Window : Color.MistyRose;
    }

    private void OnSearchKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.F3)
        {
            FindNext();
            e.Handled = e.SuppressKeyPress = true;
        }
        else if (e.KeyCode == Keys.Escape)
        {
            Hide();
            e.Handled = e.SuppressKeyPress = true;
        }
    }

    protected override void OnActivated(EventArgs e)
    {
        // The owner fades this window while another one is active.
        Opacity = 1.0;
        searchText.Focus();
        searchText.SelectAll();
        base.OnActivated(e);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The owner keeps this window and shows it again, so closing by the user only hides it.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            Hide();
        }

        base.OnFormClosing(e);
    }

    #region ILocalizable Implementation

    public void ApplyTranslations(Dictionary<string, string> newData)
    {
        // The button shares its text with the toolbar's find button.
        if (newData != null && newData.TryGetValue(StringTable.Get(641), out string text) && StringUtil.IsNotEmpty(text))
        {
            findNextButton.Text = text;
            Text = text;
        }
    }

    public void ExportControlTexts(TranslationContext context)
    {
        // The only text is the toolbar find button's, which MainForm exports.
    }

    #endregion
}
