using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

/// <summary>
/// The settings kept between runs in an XML file: in the program folder for a portable copy,
/// otherwise in AppMode.DataFolder. They are read once, when this class or AppMode is first used,
/// and written by Save when the main window closes. The file also holds the kept AppMode values.
/// </summary>
internal static class UserSettings
{
    public const string FileName = "settings.xml";

    private static bool loaded;

    static UserSettings()
    {
        EnsureLoaded();
    }

    /// <summary>Name of the chosen language; empty picks one from the system culture.</summary>
    public static string Language { get; set; } = string.Empty;

    /// <summary>Display index of every grid column, comma-separated.</summary>
    public static string ColumnOrder { get; set; } = string.Empty;

    /// <summary>Width of every grid column, comma-separated.</summary>
    public static string ColumnWidths { get; set; } = string.Empty;

    /// <summary>Panel, left and top of the main tool strip when it is not in its first place.</summary>
    public static string ToolbarPlacement { get; set; } = string.Empty;

    public static string ToolStripLayout => ToolbarPlacement;

    public static bool ConfirmActions { get; set; } = true;

    /// <summary>The recent names.</summary>
    public static List<string> PendingNames { get; set; } = new List<string>();

    public static List<string> SearchHistory => PendingNames;

    public static bool Recursive { get; set; } = true;

    public static bool ShowStatusIcon { get; set; } = true;

    public static bool ShowGridToolbar { get; set; } = true;

    public static bool ApplyFirstOption { get; set; }

    public static bool ApplySecondOption { get; set; }

    /// <summary>The two option check boxes under the grid.</summary>
    public static bool AllowSave { get; set; }

    public static bool ShowHidden { get; set; }

    /// <summary>The font size index of the size menu.</summary>
    public static int FontIndex { get; set; }

    /// <summary>The address of the update server; empty keeps the built-in one.</summary>
    public static string UpdateServer { get; set; } = string.Empty;

    /// <summary>The edition of the loaded licence: its kind; empty without one.</summary>
    public static EditionInfo Edition => new EditionInfo { Name = KeyFileLoader.LoadTokenRecord()?.GetKindText() ?? string.Empty };

    internal sealed class EditionInfo
    {
        public string Name { get; set; }
    }

    private static string FilePath
    {
        get
        {
            if (AppMode.IsPortable())
            {
                return AppLocations.FindExecutable(FileName, false);
            }

            return Path.Combine(NativePath.GetPath(AppMode.DataFolder), FileName);
        }
    }

    internal static void EnsureLoaded()
    {
        if (loaded)
        {
            return;
        }

        loaded = true;
        try
        {
            string path = FilePath;
            Directory.CreateDirectory(NativePath.GetPath(AppMode.DataFolder));
            if (File.Exists(path))
            {
                Read(XElement.Load(path));
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.Log(ex, "Unable to read the settings file");
        }
    }

    public static void Save()
    {
        string path = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var root = new XElement("settings",
            new XElement(nameof(Language), Language),
            new XElement(nameof(ColumnOrder), ColumnOrder),
            new XElement(nameof(ColumnWidths), ColumnWidths),
            new XElement(nameof(ToolbarPlacement), ToolbarPlacement),
            new XElement(nameof(ConfirmActions), ConfirmActions),
            new XElement(nameof(PendingNames), PendingNames.Select(n => new XElement("Name", n))),
            new XElement(nameof(Recursive), Recursive),
            new XElement(nameof(ShowStatusIcon), ShowStatusIcon),
            new XElement(nameof(ShowGridToolbar), ShowGridToolbar),
            new XElement(nameof(ApplyFirstOption), ApplyFirstOption),
            new XElement(nameof(ApplySecondOption), ApplySecondOption),
            new XElement(nameof(AllowSave), AllowSave),
            new XElement(nameof(ShowHidden), ShowHidden),
            new XElement(nameof(FontIndex), FontIndex),
            new XElement(nameof(UpdateServer), UpdateServer),
            new XElement(nameof(AppMode.AutoCheck), AppMode.AutoCheck),
            new XElement(nameof(AppMode.RunAsAdministrator), AppMode.RunAsAdministrator),
            new XElement("WindowLayout", AppMode.Window.Layout),
            new XElement(nameof(AppMode.Current.LastUpdateCheck), AppMode.Current.LastUpdateCheck.ToString("o", CultureInfo.InvariantCulture)),
            new XElement(nameof(AppMode.Current.SkippedVersion), AppMode.Current.SkippedVersion),
            new XElement(nameof(AppMode.Current.ChkBxManualMode), AppMode.Current.ChkBxManualMode),
            new XElement(nameof(AppMode.Current.ChkBxRemoveByDoga), AppMode.Current.ChkBxRemoveByDoga),
            new XElement(nameof(AppMode.Current.nuv), AppMode.Current.nuv),
            new XElement(nameof(AppMode.Current.nuw), AppMode.Current.nuw));
        if (AppMode.Window.Bounds.HasValue)
        {
            Rectangle r = AppMode.Window.Bounds.Value;
            root.Add(new XElement("WindowBounds", string.Join(",", new[] { r.X, r.Y, r.Width, r.Height }.Select(i => i.ToString(CultureInfo.InvariantCulture)))));
        }

        if (AppMode.Window.State.HasValue)
        {
            root.Add(new XElement("WindowState", AppMode.Window.State.Value));
        }

        root.Save(path);
    }

    private static void Read(XElement root)
    {
        Language = Text(root, nameof(Language), Language);
        ColumnOrder = Text(root, nameof(ColumnOrder), ColumnOrder);
        ColumnWidths = Text(root, nameof(ColumnWidths), ColumnWidths);
        ToolbarPlacement = Text(root, nameof(ToolbarPlacement), ToolbarPlacement);
        ConfirmActions = Flag(root, nameof(ConfirmActions), ConfirmActions);
        XElement names = root.Element(nameof(PendingNames));
        if (names != null)
        {
            PendingNames = names.Elements("Name").Select(e => e.Value).ToList();
        }

        Recursive = Flag(root, nameof(Recursive), Recursive);
        ShowStatusIcon = Flag(root, nameof(ShowStatusIcon), ShowStatusIcon);
        ShowGridToolbar = Flag(root, nameof(ShowGridToolbar), ShowGridToolbar);
        ApplyFirstOption = Flag(root, nameof(ApplyFirstOption), ApplyFirstOption);
        ApplySecondOption = Flag(root, nameof(ApplySecondOption), ApplySecondOption);
        AllowSave = Flag(root, nameof(AllowSave), AllowSave);
        ShowHidden = Flag(root, nameof(ShowHidden), ShowHidden);
        FontIndex = int.TryParse(Text(root, nameof(FontIndex), string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out int fontIndex) ? fontIndex : FontIndex;
        UpdateServer = Text(root, nameof(UpdateServer), UpdateServer);
        AppMode.AutoCheck = Flag(root, nameof(AppMode.AutoCheck), AppMode.AutoCheck);
        AppMode.RunAsAdministrator = Flag(root, nameof(AppMode.RunAsAdministrator), AppMode.RunAsAdministrator);
        AppMode.Window.Layout = Text(root, "WindowLayout", AppMode.Window.Layout);
        if (DateTime.TryParse(Text(root, nameof(AppMode.Current.LastUpdateCheck), string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime lastCheck))
        {
            AppMode.Current.LastUpdateCheck = lastCheck;
        }

        AppMode.Current.SkippedVersion = Text(root, nameof(AppMode.Current.SkippedVersion), AppMode.Current.SkippedVersion);
        AppMode.Current.ChkBxManualMode = Flag(root, nameof(AppMode.Current.ChkBxManualMode), AppMode.Current.ChkBxManualMode);
        AppMode.Current.ChkBxRemoveByDoga = Flag(root, nameof(AppMode.Current.ChkBxRemoveByDoga), AppMode.Current.ChkBxRemoveByDoga);
        AppMode.Current.nuv = Flag(root, nameof(AppMode.Current.nuv), AppMode.Current.nuv);
        AppMode.Current.nuw = Flag(root, nameof(AppMode.Current.nuw), AppMode.Current.nuw);
        int[] bounds = Text(root, "WindowBounds", string.Empty).Split(',')
            .Select(s => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : -1).ToArray();
        if (bounds.Length == 4 && bounds[2] > 0 && bounds[3] > 0)
        {
            AppMode.Window.Bounds = new Rectangle(bounds[0], bounds[1], bounds[2], bounds[3]);
        }

        if (Enum.TryParse(Text(root, "WindowState", string.Empty), out FormWindowState state))
        {
            AppMode.Window.State = state;
        }
    }

    private static string Text(XElement root, string name, string fallback)
    {
        XElement element = root.Element(name);
        return element != null ? element.Value : fallback;
    }

    private static bool Flag(XElement root, string name, bool fallback)
    {
        return bool.TryParse(Text(root, name, string.Empty), out bool value) ? value : fallback;
    }
}
