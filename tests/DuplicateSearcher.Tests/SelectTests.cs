using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static StartTests;

// Issue "Selecting, marking and options": the Select / Unselect / Mark commands run from the menu
// items and keys a user uses, on the results of a real search of files the test makes.
public class SelectTests
{
    // Files: 0 a/one.txt (oldest), 1 b/one.txt (newest), 2 a/sub/one.txt, 3 a/p.bin, 4 b/q.bin (newer).
    private static readonly string[] Names = { "a/one.txt", "b/one.txt", "a/sub/one.txt", "a/p.bin", "b/q.bin" };

    // Ctrl+1 (selectSortItem) checks all but the newest file of each group; Ctrl+Shift+1
    // (unselectSortItem) unchecks the same files.
    [Fact]
    public void AllButNewestIsCheckedAndUnchecked()
    {
        WithResults((form, files) =>
        {
            Item(form, "selectSortItem").PerformClick();
            Assert.Equal(Paths(files, 0, 2, 3), Checked(form));

            Item(form, "unselectSortItem").PerformClick();
            Assert.Empty(Checked(form));
        });
    }

    // With a row of a/ selected: "Select all in a" (selectFolderItem) checks the files directly in
    // a/, "Select all in a and its subfolders" (selectIncludeItem, Ctrl+D) also those in a/sub/,
    // and the unselect twins uncheck the same files.
    [Fact]
    public void FolderCommandsCheckTheFolderWithOrWithoutSubfolders()
    {
        WithResults((form, files) =>
        {
            Select(form, files[0]);
            Item(form, "selectFolderItem").PerformClick();
            Assert.Equal(Paths(files, 0, 3), Checked(form));

            Item(form, "selectIncludeItem").PerformClick();
            Assert.Equal(Paths(files, 0, 2, 3), Checked(form));

            Item(form, "unselectIncludeItem").PerformClick();
            Assert.Empty(Checked(form));
        });
    }

    // Ctrl+A (selectModeItem) checks all but the first file of each group, Ctrl+I inverts, the
    // status bar counts the checked files, and Ctrl+Shift+P (unselectAllItem) unchecks all.
    [Fact]
    public void AllInvertAndNoneFollowInTheStatusBar()
    {
        WithResults((form, files) =>
        {
            var firsts = Model(form).GetAllGroups().Select(g => g[0].NativeFullPath.ToString()).ToList();
            Item(form, "selectModeItem").PerformClick();
            Assert.Equal(files.Except(firsts).OrderBy(f => f), Checked(form));
            var status = Get<ToolStripStatusLabel>(form, "statusLabel");
            Pump(() => status.Text == "3");
            Assert.Equal("3", status.Text);

            Item(form, "selectRefreshItem").PerformClick();
            Assert.Equal(firsts.OrderBy(f => f), Checked(form));

            Item(form, "unselectAllItem").PerformClick();
            Assert.Empty(Checked(form));
            Pump(() => status.Text == "0");
            Assert.Equal("0", status.Text);
        });
    }

    // Space on a file row toggles its check (it used to check only), and the check glyph's rule
    // for a group row: any checked file makes Space uncheck the whole group.
    [Fact]
    public void SpaceTogglesTheRowAndTheGroup()
    {
        WithResults((form, files) =>
        {
            Select(form, files[1]);
            Key(form, Keys.Space);
            Assert.Equal(new[] { files[1] }, Checked(form));
            Key(form, Keys.Space);
            Assert.Empty(Checked(form));

            Model(form).SetChecked(true, Entry(form, files[1]));
            SelectRow(form, FindGroupRow(form, files[1]));
            Key(form, Keys.Space);
            Assert.Empty(Checked(form));
            Key(form, Keys.Space);
            Assert.Equal(Paths(files, 0, 1, 2), Checked(form));
        });
    }

    // Rows above / below the selected row (selectExtraOne / selectExtraTwo) are checked.
    [Fact]
    public void AboveAndBelowTheSelection()
    {
        WithResults((form, files) =>
        {
            var grid = Grid(form);
            int row = RowOf(form, files[3]) < RowOf(form, files[0]) ? RowOf(form, files[0]) : RowOf(form, files[3]);
            var above = Enumerable.Range(1, row - 1).Select(i => EntryAt(form, i)).Where(e => e != null).Select(e => e!.NativeFullPath.ToString()).OrderBy(f => f).ToList();
            SelectRow(form, row);
            Item(form, "selectExtraOne").PerformClick();
            Assert.Equal(above, Checked(form));

            Item(form, "unselectAllItem").PerformClick();
            Item(form, "selectExtraTwo").PerformClick();
            var below = Enumerable.Range(row + 1, grid.RowCount - row - 1).Select(i => EntryAt(form, i)).Where(e => e != null).Select(e => e!.NativeFullPath.ToString()).OrderBy(f => f).ToList();
            Assert.NotEmpty(below);
            Assert.Equal(below, Checked(form));
        });
    }

    // Mark 1 marks the first file of each group and checks none; unmark all clears the marks.
    // Without a key file the Mark menu stays hidden, and Advanced mode stays Basic.
    [Fact]
    public void MarksAreApartFromChecksAndLicensedPartsStayClosed()
    {
        WithResults((form, files) =>
        {
            Item(form, "markOneItem").PerformClick();
            var marked = Model(form).AllEntries.Where(e => e.IsMarked).Select(e => e.NativeFullPath.ToString());
            Assert.Equal(Model(form).GetAllGroups().Select(g => g[0].NativeFullPath.ToString()).OrderBy(f => f), marked.OrderBy(f => f));
            Assert.Empty(Checked(form));
            Item(form, "unmarkAllItem").PerformClick();
            Assert.DoesNotContain(Model(form).AllEntries, e => e.IsMarked);

            Assert.False(KeyFileLoader.IsLoaded);
            Assert.False(Item(form, "themeMenuItem").Visible);
            var boxes = new List<string>();
            OnDialog(box => { boxes.Add(box.Text); box.DialogResult = DialogResult.OK; });
            // The mode drop-down is shown on Windows only; its items run OnScanClicked.
            typeof(MainForm).GetMethod("OnScanClicked", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(form, new object[] { Item(form, "scanRemovableItem"), EventArgs.Empty });
            Assert.Single(boxes);
            Assert.Equal(ToggleState.Basic, form.ActiveTool);
            Assert.True(Item(form, "scanItem").Checked);
        });
    }

    // The option check box under the grid and the size menu go into the settings that are saved
    // on close and set again at the next start.
    [Fact]
    public void OptionsGoIntoTheKeptSettings()
    {
        bool showHidden = UserSettings.ShowHidden;
        int fontIndex = UserSettings.FontIndex;
        try
        {
            StartTests.RunProgram(form =>
            {
                var option = Get<CheckBox>(form, "secondOptionCheck");
                option.Checked = !option.Checked;
                Assert.Equal(option.Checked, UserSettings.ShowHidden);
                Item(form, "unitThreeItem").PerformClick();
                Assert.Equal(2, UserSettings.FontIndex);
            });
            // At the next start the group header rows get a font that fits in the grid's rows.
            StartTests.RunProgram(form => Assert.True(Get<System.Drawing.Font>(form, "boldFont").Height <= Grid(form).RowTemplate.Height));
        }
        finally
        {
            UserSettings.ShowHidden = showHidden;
            UserSettings.FontIndex = fontIndex;
            UserSettings.Save();
        }
    }

    private static void WithResults(Action<MainForm, string[]> check, Action<string>? beforeSearch = null)
    {
        string dir = Path.Combine(Path.GetTempPath(), "seltest-" + Guid.NewGuid().ToString("N"));
        string[] files = Names.Select(p => Path.Combine(dir, p)).ToArray();
        foreach (var file in files)
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        for (int i = 0; i < 3; i++)
            File.WriteAllText(files[i], "the same text in three files");
        File.WriteAllText(files[3], "two files share this");
        File.WriteAllText(files[4], "two files share this");
        var year = new DateTime(2020, 1, 1);
        File.SetLastWriteTime(files[0], year);
        File.SetLastWriteTime(files[1], year.AddYears(3));
        File.SetLastWriteTime(files[2], year.AddYears(1));
        File.SetLastWriteTime(files[3], year);
        File.SetLastWriteTime(files[4], year.AddYears(1));
        beforeSearch?.Invoke(dir);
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

    // A hidden copy (a dot file) stays out of the grid while the second option under the grid is
    // off, and Ctrl+A leaves it unchecked; the option brings it in.
    [Fact]
    public void HiddenFilesShowOnlyWithTheSecondOption()
    {
        bool showHidden = UserSettings.ShowHidden;
        try
        {
            WithResults((form, files) =>
            {
                string hidden = Path.Combine(Path.GetDirectoryName(files[4])!, ".hidden.bin");
                var option = Get<CheckBox>(form, "secondOptionCheck");
                option.Checked = true;
                option.Checked = false;
                Pump(() => RowOf(form, hidden) < 0);
                Assert.True(RowOf(form, hidden) < 0);
                Item(form, "selectModeItem").PerformClick();
                Assert.False(Entry(form, hidden).IsChecked);

                option.Checked = true;
                Pump(() => RowOf(form, hidden) >= 0);
                Assert.True(RowOf(form, hidden) >= 0);
            }, dir => File.WriteAllText(Path.Combine(dir, "b", ".hidden.bin"), "two files share this"));
        }
        finally
        {
            UserSettings.ShowHidden = showHidden;
            UserSettings.Save();
        }
    }

    private static List<string> Paths(string[] files, params int[] indexes) =>
        indexes.Select(i => files[i]).OrderBy(f => f).ToList();

    private static List<string> Checked(MainForm form) =>
        Model(form).AllEntries.Where(e => e.IsChecked).Select(e => e.NativeFullPath.ToString()).OrderBy(f => f).ToList();

    private static void Key(MainForm form, Keys key) =>
        typeof(MainForm).GetMethod("OnGridKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(form, new object[] { Grid(form), new KeyEventArgs(key) });

    private static void Select(MainForm form, string path)
    {
        SelectRow(form, RowOf(form, path));
        Assert.Equal(path, Model(form).CurrentEntry?.NativeFullPath.ToString());
    }

    private static void SelectRow(MainForm form, int row)
    {
        var grid = Grid(form);
        grid.ClearSelection();
        grid.CurrentCell = grid[Get<DataGridViewColumn>(form, "ColumnTwo").Index, row];
        grid.Rows[row].Selected = true;
    }

    private static int FindGroupRow(MainForm form, string path)
    {
        int row = RowOf(form, path);
        while (EntryAt(form, row) != null)
            row--;
        return row;
    }

    private static ChangeEntry Entry(MainForm form, string path) =>
        Model(form).AllEntries.Single(e => e.NativeFullPath.ToString() == path);

    private static ChangeEntry? EntryAt(MainForm form, int row) =>
        typeof(MainForm).GetMethod("GetEntry", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(form, new object[] { row }) as ChangeEntry;

    private static int RowOf(MainForm form, string path)
    {
        for (int i = 0; i < Grid(form).RowCount; i++)
        {
            if (EntryAt(form, i)?.NativeFullPath.ToString() == path)
                return i;
        }
        return -1;
    }

    /// <summary>Hands the next modal box that opens to the answer.</summary>
    private static void OnDialog(Action<Form> answer)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            var box = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Modal && f.Visible && !(f is MainForm));
            if (box == null)
                return;
            timer.Stop();
            timer.Dispose();
            answer(box);
        };
        timer.Start();
    }

    private static ToolStripMenuItem Item(MainForm form, string name) => Get<ToolStripMenuItem>(form, name);
}
