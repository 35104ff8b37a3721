using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Window that edits the list of external tools: one row per tool with its name, its program and the
/// arguments put before the file.
/// </summary>
internal sealed class ControlTranslator : Form, ILocalizable
{
    private readonly DataGridView m_tools;
    private readonly Button m_okBtn;
    private readonly Button m_cancelBtn;

    public ControlTranslator(List<ExternalTool> tools)
    {
        Tools = tools;

        m_tools = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = true,
            AllowUserToDeleteRows = true,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            RowHeadersWidth = 24,
        };
        m_tools.Columns.Add(StringTable.Get(916), StringTable.Get(916));
        m_tools.Columns.Add(StringTable.Get(712), StringTable.Get(712));
        m_tools.Columns.Add(StringTable.Get(1735), StringTable.Get(1735));

        m_okBtn = new Button { DialogResult = DialogResult.OK, Tag = StringTable.Get(4), Text = StringTable.Get(4), Size = new Size(75, 23) };
        m_cancelBtn = new Button { DialogResult = DialogResult.Cancel, Tag = StringTable.Get(6), Text = StringTable.Get(6), Size = new Size(75, 23) };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
        buttons.Controls.Add(m_cancelBtn);
        buttons.Controls.Add(m_okBtn);

        Controls.Add(m_tools);
        Controls.Add(buttons);
        AcceptButton = m_okBtn;
        CancelButton = m_cancelBtn;
        ClientSize = new Size(560, 260);
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        Text = StringTable.Get(492);
        MainForm.ApplyMainStyle(this);
        if (Localizer.CustomTranslations != null)
            ApplyTranslations(Localizer.CustomTranslations);
    }

    /// <summary>
    /// Gets the external tools: those given, and after OK the tools as edited in the window (rows
    /// without a name or a program are left out).
    /// </summary>
    public List<ExternalTool> Tools { get; private set; }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        foreach (ExternalTool tool in Tools)
            m_tools.Rows.Add(tool.Name, tool.Path, tool.Arguments);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        if (DialogResult == DialogResult.OK)
        {
            m_tools.EndEdit();
            var tools = new List<ExternalTool>();
            foreach (DataGridViewRow row in m_tools.Rows)
            {
                string name = row.Cells[0].Value as string;
                string path = row.Cells[1].Value as string;
                if (!row.IsNewRow && StringUtil.HasText(name) && StringUtil.HasText(path))
                    tools.Add(new ExternalTool(name, path, row.Cells[2].Value as string ?? string.Empty, ToolKind.Program));
            }
            Tools = tools;
        }
        base.OnFormClosing(e);
    }

    #region ILocalizable Implementation

    public void ApplyTranslations(Dictionary<string, string> newData)
    {
        foreach (Button button in new[] { m_okBtn, m_cancelBtn })
        {
            // Buttons with no translation for their Tag keep their current text.
            var translation = Localizer.TranslateWith(newData, button.Tag as string, null, null);
            if (translation.IsPresent())
                button.Text = OptionalText.GetValue(translation);
        }
    }

    public void ExportControlTexts(TranslationContext context)
    {
        foreach (Button button in new[] { m_okBtn, m_cancelBtn })
            context.AddText(button.Tag as string, button.Text);
    }

    #endregion
}
