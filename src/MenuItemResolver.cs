using System.Windows.Forms;

partial class MainForm
{
    /// <summary>
    /// State of RebuildToolsMenu: finds the mirror of the tools menu and copies items into it.
    /// </summary>
    private sealed class MenuItemResolver
    {
        public MainForm Host = null!;

        public ToolStripMenuItem MenuItem = null!;

        /// <summary>
        /// A mirror item made by CloneMenuItem carries its source item as Tag.
        /// </summary>
        public bool IsMatchingTag(ToolStripMenuItem item)
        {
            return item.Tag == MenuItem;
        }

        public ToolStripItem ResolveItem(ToolStripItem item)
        {
            return Host.CloneMenuItem(item);
        }
    }
}
