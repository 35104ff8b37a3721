/*
 * Saves and loads a list of external tools as a JSON array of string dictionaries. Save maps each
 * tool's name, path, arguments and kind to keys taken from StringTable, and Load reads those same
 * keys back, so both methods must keep using the same key indices. Portable mode changes where the
 * file is located.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

internal sealed class ExternalToolStore
{
    private const string FileName = "externaltools.cfg";

    private List<ExternalTool> tools = new List<ExternalTool>();

    public List<ExternalTool> Tools
    {
        get
        {
            return tools;
        }
        set
        {
            tools = value;
        }
    }

    public void Save()
    {
        List<object> list = new List<object>();
        foreach (ExternalTool item in Tools)
        {
            Dictionary<string, string> value = new Dictionary<string, string>
            {
                {
                    StringTable.Get(916),
                    item.Name
                },
                {
                    StringTable.Get(712),
                    item.Path
                },
                {
                    StringTable.Get(1735),
                    item.Arguments
                },
                {
                    StringTable.Get(358),
                    item.Kind.ToString()
                }
            };
            list.Add(value);
        }
        string contents = JsonSerializer.Serialize(list);
        NativePath configDir = AppMode.DataFolder;
        if (AppMode.IsPortable())
        {
            configDir = AppLocations.PortableConfigDirectory;
        }
        string path = Path.Combine(NativePath.GetPath(configDir), StringTable.Get(1736));
        // An empty list deletes the file instead of writing "[]", so a later Load finds no file
        // and adds nothing.
        if (Tools.Count > 0)
        {
            File.WriteAllText(path, contents);
        }
        else
        {
            FileCleaner.DeleteFile(path);
        }
    }

    public void Load()
    {
        try
        {
            string path = Path.Combine(NativePath.GetPath(AppMode.DataFolder), StringTable.Get(1736));
            if (AppMode.IsPortable())
            {
                // In portable mode the path comes from an AppLocations.FindExecutable lookup by
                // file name, not from the data folder.
                path = AppLocations.FindExecutable(StringTable.Get(1736), false);
            }
            if (File.Exists(path))
            {
                List<Dictionary<string, string>> list = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(path));
                if (list != null)
                {
                    foreach (Dictionary<string, string> item in list)
                    {
                        // If the kind entry is missing or does not parse, TryParse leaves kind at
                        // default(ToolKind), so the tool is still created.
                        System.Enum.TryParse<ToolKind>(DictionaryExtensions.GetValueOrNull(item, StringTable.Get(358)), out var kind);
                        ExternalTool tool = new ExternalTool(DictionaryExtensions.GetValueOrNull(item, StringTable.Get(916)), DictionaryExtensions.GetValueOrNull(item, StringTable.Get(712)), DictionaryExtensions.GetValueOrNull(item, StringTable.Get(1735)), kind);
                        // Tools are appended without clearing the list first, so calling Load
                        // twice duplicates the entries.
                        Tools.Add(tool);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // A read or parse failure is logged and swallowed, and any tools added before the
            // failure stay in the list.
            ErrorLogger.Log(ex, StringTable.Get(1737));
        }
    }
}
