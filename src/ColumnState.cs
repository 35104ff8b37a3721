using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Small owned window that shows the hash and link count of the clicked entry.
/// </summary>
internal sealed class ColumnState : Form
{
    private readonly TextBox m_text;

    public ColumnState()
    {
        m_text = new TextBox();
        m_text.Dock = DockStyle.Fill;
        m_text.Multiline = true;
        m_text.ReadOnly = true;
        m_text.BackColor = SystemColors.Window;
        m_text.ScrollBars = ScrollBars.Vertical;
        Controls.Add(m_text);
        ClientSize = new Size(360, 90);
        FormBorderStyle = FormBorderStyle.SizableToolWindow;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        MainForm.ApplyMainStyle(this);
    }

    /// <summary>
    /// Gets whether the window has been shown once; until then the owner places it at the cursor.
    /// </summary>
    public bool HasDisplayed { get; private set; }

    /// <summary>
    /// Sets the text that is shown.
    /// </summary>
    public string FileHashAndLengthText
    {
        set { m_text.Text = value; }
    }

    protected override void OnShown(System.EventArgs e)
    {
        HasDisplayed = true;
        base.OnShown(e);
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
}
