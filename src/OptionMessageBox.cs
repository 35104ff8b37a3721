using System.Windows.Forms;

/// <summary>
/// Message box with two option check boxes, the first with a note under it.
/// </summary>
internal static class OptionMessageBox
{
    public static DialogResult Show(string text, string caption, string firstText, ref bool firstChecked, string? firstNote, string secondText, ref bool secondChecked, string? footer, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        using (var form = new ClassicOptionMessageBox(text, caption, footer, buttons, icon))
        {
            CheckBox first = form.AddOption(firstText, firstChecked, firstNote);
            CheckBox second = form.AddOption(secondText, secondChecked, null);
            DialogResult result = form.ShowDialog();
            firstChecked = first.Checked;
            secondChecked = second.Checked;
            return result;
        }
    }
}
