using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// How the program runs: its folders, whether it is a portable copy, the window placement and the
/// options kept between runs (static), and the state of this run (the instance AppMode.Current).
/// The kept values are read from and written to the settings file by UserSettings.
/// </summary>
internal sealed class AppMode
{
    static AppMode()
    {
        UserSettings.EnsureLoaded();
    }

    public static AppMode Current { get; } = new AppMode();

    public static AppMode Default => Current;

    public static AppMode Instance => Current;

    public static AppMode Settings => Current;

    /// <summary>The per-user folder of the settings, key and data files.</summary>
    public static NativePath DataFolder => NativePath.FromString(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName));

    public static NativePath AppDataFolder => DataFolder;

    public static NativePath ConfigDirectory => DataFolder;

    public static NativePath DataDirectory => DataFolder;

    public static NativePath DocumentsFolder => DataFolder;

    public static string SettingsFolder => NativePath.GetPath(DataFolder);

    /// <summary>A portable copy has its settings file in the program folder.</summary>
    public static bool IsPortable()
    {
        return File.Exists(AppLocations.FindExecutable(UserSettings.FileName, false));
    }

    public static bool IsPortableCopy() => IsPortable();

    public static string GetGuidFilePath()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.Get(1491));
    }

    public static bool RunAsAdministrator { get; set; }

    public static bool IsProcessElevated() => FileAttributeHelper.IsElevated;

    /// <summary>Whether the update check runs by itself once a day.</summary>
    public static bool AutoCheck { get; set; }

    public static bool CheckDependencies => AutoCheck;

    /// <summary>Placement of the main window, saved while it changes and restored at start.</summary>
    internal static class Window
    {
        public static Rectangle? Bounds { get; set; }

        public static FormWindowState? State { get; set; }

        public static string Layout { get; set; } = string.Empty;
    }

    public string Description { get; } = RuntimeInformation.FrameworkDescription;

    public DateTime LastUpdateCheck { get; set; }

    public string SkippedVersion { get; set; } = string.Empty;

    public string SkipUpdateVersion
    {
        get => SkippedVersion;
        set => SkippedVersion = value;
    }

    public bool IsIntegrityVerified { get; set; }

    public string IntegrityDetails { get; set; }

    public string PendingErrorReport { get; set; }

    public bool ErrorReportSent { get; set; }

    public bool WebView2Checked { get; set; }

    /// <summary>The name of the program assembly, whose public key token the integrity check reads.</summary>
    public IEnumerable<object> LoadedComponents => new object[] { typeof(AppMode).Assembly.GetName() };

    /// <summary>Whether the filter row is shown above the results.</summary>
    public bool ChkBxManualMode { get; set; }

    public bool ChkBxRemoveByDoga { get; set; }

    /// <summary>Remembered answer of the delete confirmation.</summary>
    public bool nuv { get; set; }

    /// <summary>Remembered answer of the re-run confirmation.</summary>
    public bool nuw { get; set; }

    public AppOptionsStore Options { get; } = new AppOptionsStore();
}
