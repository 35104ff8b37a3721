using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Tool window opened from the toolbar's title button, working on the form's model: it brings back
/// the rows that the last remove took off the list.
/// </summary>
internal sealed class TitleTranslator : Form, ILocalizable
{
    public TitleTranslator(AppSettings? settings)
    {
        this.settings = settings;
        var undoButton = new Button();
        undoButton.AutoSize = true;
        undoButton.Location = new Point(12, 12);
        undoButton.Size = new Size(88, 27);
        undoButton.Text = StringTable.Get(662);
        // Undo does nothing unless the list is as the last remove left it.
        undoButton.Click += (sender, e) => this.settings?.Undo();
        Controls.Add(undoButton);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        Text = StringTable.Get(411);
        MainForm.ApplyMainStyle(this);
        ClientSize = new Size(undoButton.Right + 12, undoButton.Bottom + 12);
    }

    private readonly AppSettings? settings;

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
        // No control of this window carries a translation key.
    }

    public void ExportControlTexts(TranslationContext context)
    {
        // No control of this window carries a translation key.
    }

    #endregion
}
