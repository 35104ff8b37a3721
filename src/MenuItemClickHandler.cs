using System;

partial class MainForm
{
    /// <summary>
    /// Click handler of one external-tool menu item.
    /// </summary>
    private sealed class MenuItemClickHandler
    {
        public MenuItemResolver Menu = null!;

        public ExternalTool Record = null!;

        public void OnClick(object sender, EventArgs e)
        {
            Menu.Host.ApplyProfile(Record);
        }
    }
}
