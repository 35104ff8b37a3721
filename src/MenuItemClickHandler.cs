using System;

partial class MainForm
{
    /// <summary>
    /// Click handler of one external-tool menu item.
    /// </summary>
    private sealed class MenuItemClickHandler
    {
        public MenuItemResolver Resolver = null!;

        public ExternalTool Tool = null!;

        public void OnClick(object sender, EventArgs e)
        {
            Resolver.Host.RunExternalTool(Tool);
        }
    }
}
