using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static StartTests;

// Issue 8 (J13, J14): save and open result lists, recent lists, export. The File menu is hidden
// without a licence, so the commands are reached by their shortcut keys (Ctrl+S, Ctrl+O), the grid's
// drop handler and the items' own click handlers, as the program runs them.
public class ListTests
{
    // J13: the groups a search found, saved with Ctrl+S, come back after a restart with Ctrl+O: same
    // groups, paths, sizes and check states; the saved and opened file is the first recent list.
    [Fact]
    public void SavedListOpensAfterRestartWithTheSameGroups()
    {
        string dir = NewFolder();
        try
        {
            string list = NewList(".list");
            string[] saved = SearchAndSave(dir, list);

            StartTests.RunProgram(form =>
            {
                AnswerFileDialog(list);
                PressKeys(form, Keys.Control | Keys.O);
                Pump(() => Model(form).GetAllGroups().Count > 0, 20000);

                Assert.Equal(saved, Describe(form));
                Assert.Equal(2 + 5, Grid(form).RowCount);
                Assert.Equal(list, RecentEntries(form).First());
            });
        }
        finally
        {
            Directory.Delete(dir, true);
            DeleteLists();
        }
    }

    // J13: a list file dropped on the grid is opened the same way.
    [Fact]
    public void ListFileDroppedOnTheGridOpens()
    {
        string dir = NewFolder();
        try
        {
            string list = NewList("." + StringTable.Get(2025).TrimStart('.'));
            string[] saved = SearchAndSave(dir, list);

            StartTests.RunProgram(form =>
            {
                Drop(form, list);
                Pump(() => Model(form).GetAllGroups().Count > 0, 20000);

                Assert.Equal(saved, Describe(form));
                Assert.Equal(2 + 5, Grid(form).RowCount);
            });
        }
        finally
        {
            Directory.Delete(dir, true);
            DeleteLists();
        }
    }

    // J13 recent lists: an entry of the recent submenu opens its file; a listed file that no longer
    // exists leaves the submenu when it is rebuilt.
    [Fact]
    public void RecentEntryOpensItsListAndMissingFilesLeaveTheMenu()
    {
        string dir = NewFolder();
        try
        {
            string first = NewList(".list"), second = NewList(".list");
            string[] saved = SearchAndSave(dir, first);
            File.Copy(first, second);

            StartTests.RunProgram(form =>
            {
                foreach (string list in new[] { first, second })
                {
                    AnswerFileDialog(list);
                    PressKeys(form, Keys.Control | Keys.O);
                    Pump(() => Model(form).GetAllGroups().Count > 0, 20000);
                }
                Assert.Equal(new[] { second, first }, RecentEntries(form).Take(2));
                File.Delete(first);

                var recent = Get<ToolStripMenuItem>(form, "recentItem").DropDownItems.Cast<ToolStripItem>().First();
                recent.PerformClick();
                Pump(() => Model(form).GetAllGroups().Count > 0, 20000);

                Assert.Equal(saved, Describe(form));
                Assert.Equal(second, RecentEntries(form).First());
                Assert.DoesNotContain(first, RecentEntries(form));
            });
        }
        finally
        {
            Directory.Delete(dir, true);
            DeleteLists();
        }
    }

    // J13 error path: a file that is not a list is reported and the groups shown stay as they were.
    [Fact]
    public void FileThatIsNotAListIsReportedAndTheGridKeepsItsGroups()
    {
        string dir = NewFolder();
        try
        {
            string list = NewList(".list"), bad = NewList("." + StringTable.Get(2025).TrimStart('.'));
            string[] saved = SearchAndSave(dir, list);
            File.WriteAllText(bad, "no list");

            StartTests.RunProgram(form =>
            {
                AnswerFileDialog(list);
                PressKeys(form, Keys.Control | Keys.O);
                Pump(() => Model(form).GetAllGroups().Count > 0, 20000);
                string? reported = null;
                AnswerNextWindow(window =>
                {
                    // The message box, not the file dialog that may still be closing.
                    if (window.GetType().Name != "MessageBoxForm")
                    {
                        return false;
                    }

                    reported = window.GetType().Name;
                    window.Close();
                    return true;
                });

                Drop(form, bad);
                Pump(() => reported != null, 10000);

                Assert.NotNull(reported);
                Assert.Equal(saved, Describe(form));
                Assert.Equal(2 + 5, Grid(form).RowCount);
            });
        }
        finally
        {
            Directory.Delete(dir, true);
            DeleteLists();
        }
    }

    // J14: the export item (F6 in the context menu) copies every checked file into the folder chosen
    // in the export dialog.
    [Fact]
    public void ExportCopiesEveryCheckedFileToTheChosenFolder()
    {
        string dir = NewFolder();
        try
        {
            File.WriteAllText(Path.Combine(dir, "a1.txt"), "same text");
            File.WriteAllText(Path.Combine(dir, "a2.txt"), "same text");
            File.WriteAllText(Path.Combine(dir, "b1.txt"), "other text");
            File.WriteAllText(Path.Combine(dir, "b2.txt"), "other text");
            string target = Path.Combine(dir, "export");
            StartTests.RunProgram(form =>
            {
                form.AddFolders(new[] { dir }, string.Empty, string.Empty);
                Pump(() => Model(form).GetAllGroups().Count == 2, 60000);
                var group = Model(form).GetAllGroups().Single(g => g[0].Name.StartsWith("a"));
                Model(form).SetGroupChecked(group, true);
                // The export item is enabled while some entry is marked (UpdateMenuState in MainForm.GridCells.cs).
                Model(form).MarkWhere(e => group.Contains(e));
                // A click on a row brings the menus up to date with the checks.
                Grid(form).CurrentCell = Grid(form)[1, 1];
                Pump(() => false, 300);
                AnswerNextWindow(window =>
                {
                    if (!(window is ExportDialog))
                    {
                        return false;
                    }
                    Flatten(window).OfType<TextBox>().Single().Text = target;
                    ((Button)window.AcceptButton).PerformClick();
                    return true;
                });

                Assert.True(Get<ToolStripMenuItem>(form, "exportItem").Enabled);
                Get<ToolStripMenuItem>(form, "exportItem").PerformClick();
            });

            Assert.Equal(new[] { "a1.txt", "a2.txt" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            Assert.All(Directory.GetFiles(target), f => Assert.Equal("same text", File.ReadAllText(f)));
            Assert.True(File.Exists(Path.Combine(dir, "a1.txt")));
        }
        finally
        {
            Directory.Delete(dir, true);
            DeleteLists();
        }
    }

    // Searches the folder (two groups: 2 and 3 copies), checks one file, saves the list with Ctrl+S
    // through the save dialog and returns what the grid showed.
    private static string[] SearchAndSave(string dir, string list)
    {
        File.WriteAllText(Path.Combine(dir, "a1.txt"), "same text");
        File.WriteAllText(Path.Combine(dir, "a2.txt"), "same text");
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.WriteAllBytes(Path.Combine(dir, "sub", "b1.bin"), Enumerable.Repeat((byte)7, 3000).ToArray());
        File.WriteAllBytes(Path.Combine(dir, "b2.bin"), Enumerable.Repeat((byte)7, 3000).ToArray());
        File.WriteAllBytes(Path.Combine(dir, "b3.bin"), Enumerable.Repeat((byte)7, 3000).ToArray());
        string[] saved = Array.Empty<string>();
        StartTests.RunProgram(form =>
        {
            form.AddFolders(new[] { dir }, string.Empty, string.Empty);
            Pump(() => Model(form).GetAllGroups().Count == 2, 60000);
            Model(form).GetAllGroups()[1][1].IsChecked = true;
            Grid(form).Focus();
            Pump(() => false, 300);

            AnswerFileDialog(list);
            PressKeys(form, Keys.Control | Keys.S);

            Assert.True(File.Exists(list));
            Assert.Equal(list, RecentEntries(form).First());
            saved = Describe(form);
        });
        Assert.Equal(5, saved.Length);
        Assert.Single(saved, line => line.EndsWith(" True"));
        return saved;
    }

    // One line per entry: group, path, size and check state.
    private static string[] Describe(MainForm form) =>
        Model(form).GetAllGroups().SelectMany((g, i) => g.Select(e => i + " " + e.FilePath + " " + e.Size + " " + e.IsChecked)).ToArray();

    private static List<string> RecentEntries(MainForm form) =>
        Get<ToolStripMenuItem>(form, "recentItem").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToList();

    // The key as the window gets it from the keyboard (its command-key processing runs the menu shortcuts).
    private static void PressKeys(MainForm form, Keys keys)
    {
        var message = Message.Create(form.Handle, 0x100, (IntPtr)(int)(keys & Keys.KeyCode), IntPtr.Zero);
        typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(form, new object[] { message, keys });
    }

    private static void Drop(MainForm form, string path)
    {
        var drop = new DataObject(DataFormats.FileDrop, new[] { path });
        typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(Grid(form), new object[] { new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
    }

    // Answers the next file dialog (it runs modal on the UI thread) with the path, as a user types it.
    private static void AnswerFileDialog(string path)
    {
        AnswerNextWindow(window =>
        {
            var all = Flatten(window).ToList();
            var name = all.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            var accept = window.AcceptButton as Button;
            if (name == null || accept == null)
            {
                // The dialog's own complaint (e.g. the folder it remembers is gone) is answered.
                if (window.GetType().Name == "MessageBoxForm")
                {
                    window.Close();
                }
                return false;
            }
            name.Text = path;
            accept.PerformClick();
            return true;
        });
    }

    // Runs `answer` on the first window other than the main one, once one is shown.
    private static void AnswerNextWindow(Func<Form, bool> answer)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            foreach (Form window in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!(window is MainForm) && window.Visible && answer(window))
                {
                    timer.Stop();
                    timer.Dispose();
                    return;
                }
            }
        };
        timer.Start();
    }

    private static readonly List<string> lists = new List<string>();

    // The list files go to one small folder that is kept: the file dialogs open the folder of the last
    // file chosen, which must still exist (and be quick to list) when the next dialog opens. Mono's dialog
    // is pointed at it first, as it hangs when accepted while it still draws pictures of another folder.
    private static string NewList(string extension)
    {
        string folder = Path.Combine(Path.GetTempPath(), "DuplicateSearcher.ListTests");
        Directory.CreateDirectory(folder);
        typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig")?.GetMethod("SetValue")?.Invoke(null, new object[] { "FileDialog", "LastFolder", folder });
        string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + extension);
        lists.Add(path);
        return path;
    }

    private static void DeleteLists()
    {
        lists.ForEach(File.Delete);
        lists.Clear();
    }

    private static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "listtest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
