using System;
using System.Windows.Forms;

internal sealed partial class MainForm : Form, ILocalizable, IThemeable, IShortcutHost
{
    private static class SharedEvents
    {
        public static EventHandler SharedHandler;
    }
}
