using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static StartTests;

// Issue "File actions: delete, rename, open, copy, tools, watching": each job run on the results of a
// real search of files the test makes, from the menu items the user clicks.
public class ActionTests
{
    // F8 (removeSelectedItem): the list of files is confirmed, the checked copy is deleted, the
    // other copies stay on disk, and its row leaves the grid.
    [Fact]
    public void DeleteCheckedFileLeavesOtherCopies()
    {
        WithResults((form, files) =>
        {
            Check(form, files[1]);
            var boxes = Answer(DialogResult.Yes);
            Item(form, "removeSelectedItem").PerformClick();

            Assert.Single(boxes);
            Assert.Contains(files[1], boxes[0]);
            Assert.False(File.Exists(files[1]));
            Assert.True(File.Exists(files[0]) && File.Exists(files[2]));
            Pump(() => RowOf(form, files[1]) < 0);
            Assert.True(RowOf(form, files[1]) < 0);
            Assert.True(RowOf(form, files[0]) >= 0 && RowOf(form, files[2]) >= 0);
        });
    }

    // Alt+F8 (removeItem) takes the rows off the list and leaves the files; Ctrl+E (undoItem) brings
    // the rows back.
    [Fact]
    public void RemoveLeavesDiskAndUndoBringsRowsBack()
    {
        WithResults((form, files) =>
        {
            Check(form, files[4]);
            Answer(DialogResult.Yes);
            Item(form, "removeItem").PerformClick();

            Assert.True(File.Exists(files[4]));
            Pump(() => RowOf(form, files[4]) < 0);
            Assert.True(RowOf(form, files[4]) < 0);
            // The group of p.bin/q.bin has one file left, so it leaves the list too.
            Assert.True(RowOf(form, files[3]) < 0);

            // Right-click a row, then Undo in the context menu (its state is set as it opens).
            Select(form, files[0]);
            var menu = Get<ContextMenuStrip>(form, "contextMenu");
            menu.Show(Grid(form), new System.Drawing.Point(40, 40));
            Item(form, "undoItem").PerformClick();
            menu.Close();
            Pump(() => RowOf(form, files[4]) >= 0);
            Assert.True(RowOf(form, files[3]) >= 0 && RowOf(form, files[4]) >= 0);
        });
    }

    // Delete marked (context menu) deletes the files that are marked and checked, as its question
    // counts them; a checked file that is not marked stays.
    [Fact]
    public void DeleteMarkedLeavesCheckedFilesThatAreNotMarked()
    {
        WithResults((form, files) =>
        {
            Check(form, files[1]);
            Check(form, files[4]);
            Model(form).MarkWhere(e => e == Entry(form, files[1]));
            var boxes = Answer(DialogResult.Yes);
            Item(form, "deleteMarkedItem").PerformClick();

            Assert.Single(boxes);
            Assert.False(File.Exists(files[1]));
            Assert.True(File.Exists(files[4]));
            Pump(() => RowOf(form, files[1]) < 0);
            Assert.True(RowOf(form, files[4]) >= 0);
        });
    }

    // Cancel on the question for a group whose files are all checked, and No on the list of files,
    // delete nothing.
    [Fact]
    public void CancelledDeleteDeletesNothing()
    {
        WithResults((form, files) =>
        {
            Check(form, files[3]);
            Check(form, files[4]);
            var boxes = Answer(DialogResult.Cancel);
            Item(form, "removeSelectedItem").PerformClick();
            Assert.Single(boxes);
            Assert.True(File.Exists(files[3]) && File.Exists(files[4]));

            boxes = Answer(DialogResult.Yes, DialogResult.No);
            Item(form, "removeSelectedItem").PerformClick();
            Assert.Equal(2, boxes.Count);
            Assert.True(File.Exists(files[3]) && File.Exists(files[4]));
            Application.DoEvents();
            Assert.True(RowOf(form, files[3]) >= 0 && RowOf(form, files[4]) >= 0);
        });
    }

    // A file that cannot be deleted (a folder now stands at its path) is reported on the window and
    // stays listed; the other checked file is deleted.
    [Fact]
    public void FileThatCannotBeDeletedIsReportedAndStays()
    {
        WithResults((form, files) =>
        {
            Check(form, files[1]);
            Check(form, files[4]);
            File.Delete(files[1]);
            Directory.CreateDirectory(files[1]);
            Answer(DialogResult.Yes);
            Item(form, "removeSelectedItem").PerformClick();

            Assert.Contains(files[1], Get<TextBox>(form, "searchBox").Text);
            Assert.True(Directory.Exists(files[1]));
            Assert.False(File.Exists(files[4]));
            Pump(() => RowOf(form, files[4]) < 0);
            Assert.True(RowOf(form, files[1]) >= 0);
        });
    }

    // The rename item edits the name cell; the new name is the file's name on disk and in the grid.
    [Fact]
    public void RenameChangesDiskAndGrid()
    {
        WithResults((form, files) =>
        {
            var grid = Grid(form);
            int row = RowOf(form, files[2]);
            // A right-click selects the row (SelectRow), then the rename item of the context menu.
            typeof(MainForm).GetMethod("SelectRow", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(form, new object[] { row });
            Item(form, "renameItem").PerformClick();
            Assert.NotNull(grid.EditingControl);
            grid.EditingControl!.Text = "renamed.txt";
            grid.EndEdit();

            string renamed = Path.Combine(Path.GetDirectoryName(files[2])!, "renamed.txt");
            Assert.True(File.Exists(renamed));
            Assert.False(File.Exists(files[2]));
            Assert.Equal(row, RowOf(form, renamed));
            Assert.Equal("renamed.txt", grid[Get<DataGridViewColumn>(form, "ColumnTwo").Index, row].FormattedValue);

            // From the (editable) extension cell the rename item still edits the name.
            grid.CurrentCell = grid[Get<DataGridViewColumn>(form, "ColumnThree").Index, row];
            Item(form, "renameItem").PerformClick();
            Assert.Equal("renamed.txt", grid.EditingControl!.Text);
            grid.EditingControl.Text = "again.txt";
            grid.EndEdit();
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(files[2])!, "again.txt")));
        });
    }

    // Rename in group (a group's header row): the name chosen in the dialog the code opens becomes the
    // name of every file of the group.
    [Fact]
    public void RenameInGroupGivesEveryFileTheChosenName()
    {
        WithResults((form, files) =>
        {
            var header = typeof(MainForm).GetMethod("FindGroupRowIndex", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(form, new object[] { RowOf(form, files[3]) });
            typeof(MainForm).GetMethod("SelectRow", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(form, new object[] { header! });
            OnDialog<ErrorTranslator>(dialog =>
            {
                Flatten(dialog).OfType<ComboBox>().Single().Text = "same.bin";
                dialog.DialogResult = DialogResult.OK;
            });
            Item(form, "batchRenameItem").PerformClick();

            string[] renamed = { Path.Combine(Path.GetDirectoryName(files[3])!, "same.bin"), Path.Combine(Path.GetDirectoryName(files[4])!, "same.bin") };
            Assert.True(File.Exists(renamed[0]) && File.Exists(renamed[1]));
            Assert.False(File.Exists(files[3]) || File.Exists(files[4]));
            Assert.True(RowOf(form, renamed[0]) >= 0 && RowOf(form, renamed[1]) >= 0);
        });
    }

    // Copy ▸ as paths puts the checked files' paths on the clipboard, one a line.
    [Fact]
    public void CopyAsPathsPutsCheckedPathsOnClipboard()
    {
        WithResults((form, files) =>
        {
            Check(form, files[0]);
            Check(form, files[3]);
            Item(form, "copyAltItem").PerformClick();
            string[] lines = Clipboard.GetText().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { files[0], files[3] }.OrderBy(p => p), lines.OrderBy(p => p));
        });
    }

    // Open file hands the path to xdg-open; without xdg-open the failure is reported, not thrown.
    [Fact]
    public void OpenHandsPathToXdgOpenAndReportsMissingHandler()
    {
        string? path = Environment.GetEnvironmentVariable("PATH");
        string bin = Path.Combine(Path.GetTempPath(), "acttest-bin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(bin);
        try
        {
            WithResults((form, files) =>
            {
                Select(form, files[0]);
                Environment.SetEnvironmentVariable("PATH", bin);
                Item(form, "openItem").PerformClick();
                Assert.Contains("xdg-open", Get<TextBox>(form, "searchBox").Text);

                string got = Path.Combine(bin, "got.txt");
                File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + got + "\n");
                Run("/bin/chmod", "+x " + Path.Combine(bin, "xdg-open"));
                Item(form, "openItem").PerformClick();
                Pump(() => File.Exists(got) && File.ReadAllText(got).Length > 0);
                Assert.Equal(files[0], File.ReadAllText(got).Trim());
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(bin, true);
        }
    }

    // Tools ▸ edit: a tool entered in the editor is kept, saved and put in the Tools menu; clicking it
    // runs the program with the selected file as its argument.
    [Fact]
    public void ToolEditedInEditorRunsOnSelectedFile()
    {
        WithResults((form, files) =>
        {
            var store = Model(form).ExternalTools;
            var saved = store.Tools.ToList();
            string dir = Path.GetDirectoryName(Path.GetDirectoryName(files[0]))!;
            string script = Path.Combine(dir, "tool.sh");
            string got = Path.Combine(dir, "got.txt");
            File.WriteAllText(script, "echo \"$1\" > " + got + "\n");
            try
            {
                OnDialog<ControlTranslator>(editor =>
                {
                    var grid = Flatten(editor).OfType<DataGridView>().Single();
                    grid.Rows.Add("Probe tool", "/bin/sh", script);
                    editor.DialogResult = DialogResult.OK;
                });
                Item(form, "toolsSubItem").PerformClick();

                Assert.Contains(store.Tools, t => t.Name == "Probe tool" && t.Path == "/bin/sh");
                var toolItem = Item(form, "toolsItem").DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Probe tool");
                Select(form, files[3]);
                toolItem.PerformClick();
                Pump(() => File.Exists(got) && File.ReadAllText(got).Length > 0);
                Assert.Equal(files[3], File.ReadAllText(got).Trim());
            }
            finally
            {
                store.Tools = saved;
                store.Save();
            }
        });
    }

    // F5 (confirmResetItem, offered while a listed file has hard links) asks, then searches the
    // folders again: a copy made since the first search is listed.
    [Fact]
    public void ReRunSearchesTheFoldersAgain()
    {
        WithResults((form, files) =>
        {
            string added = Path.Combine(Path.GetDirectoryName(files[3])!, "added.bin");
            File.Copy(files[3], added);
            Select(form, files[0]);
            var menu = Get<ContextMenuStrip>(form, "contextMenu");
            menu.Show(Grid(form), new System.Drawing.Point(40, 40));
            var boxes = Answer(DialogResult.Yes);
            Item(form, "confirmResetItem").PerformClick();
            menu.Close();

            Assert.Single(boxes);
            Pump(() => RowOf(form, added) >= 0, 30000);
            Assert.True(RowOf(form, added) >= 0);
        }, files => Run("/bin/ln", files[4] + " " + files[4] + ".link"));
    }

    // ---- helpers ----

    /// <summary>
    /// Makes a folder with two sets of identical files — [0] a/one.txt = [1] b/one.txt = [2] b/two.txt,
    /// [3] a/p.bin = [4] b/q.bin — and a unique file [5], starts the program, searches the folder and
    /// hands the window and the paths to the check; then removes the folder.
    /// </summary>
    private static void WithResults(Action<MainForm, string[]> check, Action<string[]>? beforeSearch = null)
    {
        string dir = Path.Combine(Path.GetTempPath(), "acttest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "a"));
        Directory.CreateDirectory(Path.Combine(dir, "b"));
        string[] files = new[] { "a/one.txt", "b/one.txt", "b/two.txt", "a/p.bin", "b/q.bin", "a/unique.txt" }
            .Select(p => Path.Combine(dir, p)).ToArray();
        for (int i = 0; i < 3; i++)
            File.WriteAllText(files[i], "the same text in three files");
        File.WriteAllText(files[3], "two files share this");
        File.WriteAllText(files[4], "two files share this");
        File.WriteAllText(files[5], "only one");
        beforeSearch?.Invoke(files);
        try
        {
            StartTests.RunProgram(form =>
            {
                form.AddFolders(new[] { dir }, string.Empty, string.Empty);
                Pump(() => RowOf(form, files[4]) >= 0, 30000);
                Assert.Equal(2, Model(form).GetAllGroups().Count);
                check(form, files);
            });
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    /// <summary>Checks the file's entry, as Space on its row does.</summary>
    private static void Check(MainForm form, string path)
    {
        Model(form).SetChecked(true, Entry(form, path));
    }

    /// <summary>Selects the file's row as a click on its name does.</summary>
    private static void Select(MainForm form, string path)
    {
        var grid = Grid(form);
        int row = RowOf(form, path);
        grid.ClearSelection();
        grid.CurrentCell = grid[Get<DataGridViewColumn>(form, "ColumnTwo").Index, row];
        grid.Rows[row].Selected = true;
        Assert.Equal(path, Model(form).CurrentEntry?.NativeFullPath.ToString());
    }

    private static ChangeEntry Entry(MainForm form, string path) =>
        Model(form).AllEntries.Single(e => e.NativeFullPath.ToString() == path);

    /// <summary>The grid row that shows the file, or -1.</summary>
    private static int RowOf(MainForm form, string path)
    {
        var getEntry = typeof(MainForm).GetMethod("GetEntry", BindingFlags.Instance | BindingFlags.NonPublic)!;
        for (int i = 0; i < Grid(form).RowCount; i++)
        {
            if (getEntry.Invoke(form, new object[] { i }) is ChangeEntry entry && entry.NativeFullPath.ToString() == path)
                return i;
        }
        return -1;
    }

    /// <summary>Answers the program's next modal boxes with the results in turn; the list gets the text of each box answered.</summary>
    private static List<string> Answer(params DialogResult[] answers)
    {
        var texts = new List<string>();
        var queue = new Queue<DialogResult>(answers);
        OnDialogs<Form>(box =>
        {
            texts.Add(string.Join("\n", Flatten(box).OfType<Label>().Select(l => l.Text)));
            // The box's option (to the trash) left unchecked: the files are deleted.
            foreach (var option in Flatten(box).OfType<CheckBox>())
                option.Checked = false;
            box.DialogResult = queue.Dequeue();
            return queue.Count > 0;
        });
        return texts;
    }

    private static void OnDialog<T>(Action<T> answer) where T : Form =>
        OnDialogs<T>(box => { answer(box); return false; });

    /// <summary>Hands each modal box of the type that opens to the answer, until it returns false.</summary>
    private static void OnDialogs<T>(Func<T, bool> answer) where T : Form
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        Form? last = null;
        timer.Tick += (s, e) =>
        {
            var box = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Modal && f.Visible && !(f is MainForm) && f != last);
            if (box == null)
                return;
            last = box;
            if (!answer(box))
            {
                timer.Stop();
                timer.Dispose();
            }
        };
        timer.Start();
    }

    private static void Run(string program, string arguments)
    {
        using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            p!.WaitForExit();
    }

    private static ToolStripMenuItem Item(MainForm form, string name) => Get<ToolStripMenuItem>(form, name);
}
