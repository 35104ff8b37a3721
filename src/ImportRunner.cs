/*
 * Loads a saved result list from a JSON file into the main window. RunImport first reads and
 * builds every group, and only then clears the grid, replaces the recent list's groups and
 * refreshes the rows. Any exception is logged and shown in a message box. ReadGroups turns each
 * inner array into an EntryGroup, GetFolder shares folder nodes among entries through a path
 * cache, and ParseHash rebuilds each hash from its hex text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;

partial class MainForm
{
    /// <summary>
    /// Reads a saved result list (written by WriteListFile) into the owner's grid. Run on the UI thread through BeginInvoke.
    /// </summary>
    private sealed class ImportRunner
    {
        /// <summary>
        /// Both properties are read only by RunImport; a null FileName fails in File.ReadAllText
        /// and ends in the catch below.
        /// </summary>
        public MainForm Owner { get; set; }

        public string FileName { get; set; }

        public void RunImport()
        {
            try
            {
                // The whole file is parsed before anything is cleared, so bad JSON or a missing
                // property leaves the current list and grid as they were.
                List<EntryGroup> groups = ReadGroups(FileName);
                Owner.ClearAllGridData();
                Owner.RecentItemList.Clear();
                Owner.RecentItemList.Groups.AddRange(groups);
                Owner.AppSettings.IsDirty = true;
                Owner.RefreshRows();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, StringTable.Get(2018));
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The groups of the list file: one array per group, one object per entry.
        /// </summary>
        private static List<EntryGroup> ReadGroups(string path)
        {
            var groups = new List<EntryGroup>();
            // Cache keyed by directory path, so all entries of one folder, and all folders under
            // one parent, share the same Category nodes.
            var folders = new Dictionary<string, Category>();
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                // The root must be an array of arrays; EnumerateArray throws
                // InvalidOperationException on any other kind of element.
                foreach (JsonElement items in document.RootElement.EnumerateArray())
                {
                    var group = new EntryGroup();
                    foreach (JsonElement item in items.EnumerateArray())
                    {
                        string filePath = item.GetProperty(nameof(ChangeEntry.FilePath)).GetString();
                        // The stored path is split into the file name and the node of its
                        // directory; the size comes from the Size property.
                        var entry = new FileEntry(Path.GetFileName(filePath), GetFolder(folders, Path.GetDirectoryName(filePath)), item.GetProperty(nameof(ChangeEntry.Size)).GetInt64());
                        entry.IsSymlink = item.GetProperty(nameof(ChangeEntry.IsSymlink)).GetBoolean();
                        entry.LoadInfo(false);
                        // Every loaded entry is marked included, while the checked, flagged and
                        // hidden states come from the file.
                        entry.IsIncluded = true;
                        entry.IsChecked = item.GetProperty(nameof(ChangeEntry.IsChecked)).GetBoolean();
                        entry.IsFlagged = item.GetProperty(nameof(ChangeEntry.IsFlagged)).GetBoolean();
                        entry.IsHidden = item.GetProperty(nameof(ChangeEntry.IsHidden)).GetBoolean();
                        entry.GroupNumber = item.GetProperty(nameof(ChangeEntry.GroupNumber)).GetInt32();
                        entry.CopyCount = item.GetProperty(nameof(ChangeEntry.CopyCount)).GetInt32();
                        entry.Group = ParseHash(item.GetProperty(nameof(ChangeEntry.Hash)).GetString());
                        group.Add(entry);
                    }

                    // Empty inner arrays are dropped, and each group takes its number and hash
                    // from its first entry.
                    if (group.Count > 0)
                    {
                        group.GroupNumber = group[0].GroupNumber;
                        group.FileHash = group[0].Group;
                        groups.Add(group);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// The node of a folder, shared by the entries of the same folder: its drive root and one child per folder name.
        /// </summary>
        private static Category GetFolder(Dictionary<string, Category> folders, string path)
        {
            // For example, C:\a\b misses the cache, so it recurses to C:\a and then to C:\, whose
            // parent is null; that yields a DriveRoot, then Child("a") and then Child("b"), and
            // each of these is cached.
            if (!folders.TryGetValue(path, out Category node))
            {
                string parent = Path.GetDirectoryName(path);
                node = parent == null ? new DriveRoot(path) : GetFolder(folders, parent).Child(Path.GetFileName(path));
                folders[path] = node;
            }

            return node;
        }

        /// <summary>
        /// The hash from its text (<see cref="FileHash.ToString" />: the algorithm, then the bytes in hex).
        /// </summary>
        private static FileHash ParseHash(string text)
        {
            string hex = StringUtil.TextOrEmpty(text);
            // Keeps the text after the last space, or the whole text when there is none: "ALG
            // 0AFF" gives "0AFF", and null text gives an empty string and FileHash.Empty.
            hex = hex.Substring(hex.LastIndexOf(' ') + 1);
            if (hex.Length == 0)
            {
                return FileHash.Empty;
            }

            // Length / 2 truncates, so with an odd number of digits the last one is ignored: "ABC"
            // gives the single byte 0xAB.
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Parsed with the invariant culture; a non-hex pair throws FormatException, which
                // RunImport catches.
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return FileHash.Create(bytes);
        }
    }
}
