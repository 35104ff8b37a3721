using System;
using System.Windows.Forms;

partial class MainForm
{
    /// <summary>
    /// Click handler of one item of the column show/hide menu.
    /// </summary>
    private sealed class ColumnVisibilityToggle
    {
        public DataGridViewColumn Column = null!;

        public ToolStripMenuItem Item = null!;

        public void OnToggle(object sender, EventArgs e)
        {
            Column.Visible = Item.Checked;
        }
    }
}
