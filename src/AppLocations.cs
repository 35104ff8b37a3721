using System;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Folders of the installation: the program folder (which also holds the settings of a portable
/// copy) and the per-user data folders.
/// </summary>
internal static class AppLocations
{
    /// <summary>The folder of the program files.</summary>
    public static NativePath ProgramFolder => NativePath.FromString(AppDomain.CurrentDomain.BaseDirectory);

    public static NativePath ProgramDirectory => ProgramFolder;

    public static NativePath InstalledDirectory => ProgramFolder;

    /// <summary>The folder of the settings files.</summary>
    public static NativePath ConfigurationDirectory => AppMode.DataFolder;

    /// <summary>The per-user folder for program files the update installs outside the program folder.</summary>
    public static NativePath UserDataFolder => NativePath.FromString(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Application.ProductName));

    /// <summary>Where a portable copy keeps its settings: the program folder.</summary>
    public static NativePath PortableConfigDirectory => ProgramFolder;

    public static NativePath UserData => PortableConfigDirectory;

    /// <summary>The path of the named file in the program folder (with searchPath, also in the folders of PATH), or empty when it is not there. An absolute name stays as it is.</summary>
    public static string FindExecutable(string name, bool searchPath)
    {
        string path = Path.Combine(NativePath.GetPath(ProgramFolder), name);
        if (File.Exists(path) || Directory.Exists(path))
        {
            return path;
        }

        foreach (string folder in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator))
        {
            string candidate = Path.Combine(folder, name);
            if (searchPath && File.Exists(candidate))
            {
                return candidate;
            }
        }

        return string.Empty;
    }

    public static string GetInstalledFile(string name, bool searchPath) => FindExecutable(name, searchPath);

    public static string Find(string name, bool searchPath) => FindExecutable(name, searchPath);

    public static string GetPortablePath(string name, bool searchPath) => FindExecutable(name, searchPath);

    public static string FindInProgramFolder(string name) => FindExecutable(name, false);
}
