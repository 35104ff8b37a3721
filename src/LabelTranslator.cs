using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Window that shows the pairs found by a result and lets a choice be made for each.
/// </summary>
internal sealed class LabelTranslator : Form, ILocalizable
{
    public LabelTranslator(List<EntryPair> values)
    {
        this.values = values;
        ClientSize = new Size(640, 320);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        MainForm.ApplyMainStyle(this);
    }

    private readonly List<EntryPair> values;

    protected override void OnLoad(EventArgs e)
    {
        // One row per pair: the two paths and the choice, from the values of PairChoice.
        var pairsTable = new TableLayoutPanel();
        pairsTable.AutoScroll = true;
        pairsTable.ColumnCount = 3;
        pairsTable.Dock = DockStyle.Fill;
        foreach (EntryPair pair in values)
        {
            var choiceBox = new ComboBox();
            choiceBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (PairChoice choice in Enum.GetValues(typeof(PairChoice)))
            {
                choiceBox.Items.Add(choice);
            }

            choiceBox.SelectedItem = pair.Choice;
            choiceBox.SelectedIndexChanged += (sender, e) => pair.Choice = (PairChoice)choiceBox.SelectedItem;
            pairsTable.Controls.Add(new Label { AutoSize = true, Text = NativePath.ToPathString(pair.First.NativeFullPath) });
            pairsTable.Controls.Add(new Label { AutoSize = true, Text = NativePath.ToPathString(pair.Second.NativeFullPath) });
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
