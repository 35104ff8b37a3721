using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Window that shows the pairs found by a result and lets a choice be made for each.
/// </summary>
internal sealed class LabelTranslator : Form, ILocalizable
{
    public LabelTranslator(List<ff> values)
    {
        this.values = values;
        ClientSize = new Size(640, 320);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        MainForm.ApplyMainStyle(this);
    }

    private readonly List<ff> values;

    protected override void OnLoad(EventArgs e)
    {
        // One row per pair: the two paths and the choice, from the values of ll.
        var pairsTable = new TableLayoutPanel();
        pairsTable.AutoScroll = true;
        pairsTable.ColumnCount = 3;
        pairsTable.Dock = DockStyle.Fill;
        foreach (ff pair in values)
        {
            var choiceBox = new ComboBox();
            choiceBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (ll choice in Enum.GetValues(typeof(ll)))
            {
                choiceBox.Items.Add(choice);
            }

            choiceBox.SelectedItem = pair.dyu;
            choiceBox.SelectedIndexChanged += (sender, e) => pair.dyu = (ll)choiceBox.SelectedItem;
            pairsTable.Controls.Add(new Label { AutoSize = true, Text = NativePath.ToPathString(pair.First.NativeFullPath) });
            pairsTable.Controls.Add(new Label { AutoSize = true, Text = NativePath.ToPathString(pair.ncx.NativeFullPath) });
            pairsTable.Controls.Add(choiceBox);
        }

        var okButton = new Button();
        okButton.DialogResult = DialogResult.OK;
        okButton.Size = new Size(88, 27);
        okButton.Text = StringTable.Get(4);

        var cancelButton = new Button();
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Size = new Size(88, 27);
        cancelButton.Text = StringTable.Get(6);

        var buttonPanel = new FlowLayoutPanel();
        buttonPanel.AutoSize = true;
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.FlowDirection = FlowDirection.RightToLeft;
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Controls.Add(okButton);

        Controls.Add(pairsTable);
        Controls.Add(buttonPanel);
        AcceptButton = okButton;
        CancelButton = cancelButton;
        base.OnLoad(e);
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
