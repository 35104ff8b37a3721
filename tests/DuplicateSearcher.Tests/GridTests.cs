using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static StartTests;

public class GridTests
{
    // The search result every test starts from: four groups (2 MB, 300 kB, 5000 B with three files,
    // 1200 B) and one file without a copy; two files carry a 2020 date.
    private static readonly DateTime OldDate = new DateTime(2020, 1, 1, 12, 0, 0, DateTimeKind.Local);

    // J4: a search fills the grid with a header row per group and a row per file whose cells show
    // the file's name, extension, folder, size and date; the header shows the group's file count.
    [Fact]
    public void SearchResultRowsShowEachFilesColumns()
    {
        RunWithResults((form, grid, dir) =>
        {
            Assert.Equal(4 + 9, grid.RowCount);
            int row = RowOf(grid, "photo_copy.jpg");
            Assert.Equal(".jpg", Text(form, grid, row, "ColumnThree"));
            Assert.Equal(Path.Combine(dir, "b"), Text(form, grid, row, "ColumnFour"));
            Assert.Equal(MainForm.GetSizeText(5000), Text(form, grid, row, "ColumnSix"));
            Assert.Contains(4.88.ToString(CultureInfo.CurrentCulture) + " " + Labels.KiB, Text(form, grid, row, "ColumnSix"));
            string old = Path.Combine(dir, "c", "photo.jpg");
            Assert.Equal(File.GetLastWriteTime(old).ToString(CultureInfo.CurrentCulture), Text(form, grid, RowOf(grid, "photo.jpg", 2), "ColumnNine"));
            Assert.Equal("3", Text(form, grid, row - 2, "ColumnEleven"));
            Assert.Equal("", Text(form, grid, row - 2, "ColumnThree"));
            Assert.DoesNotContain(Names(grid), n => n == "unique.txt");
        });
    }

    // J4: a click on the name header sorts the groups and their files by name, a second click
    // reverses the order.
    [Fact]
    public void HeaderClickSortsByNameBothWays()
    {
        RunWithResults((form, grid, dir) =>
        {
            var name = Get<DataGridViewColumn>(form, "ColumnTwo");
            var ascending = new[] { "big.bin", "big_backup.bin", "movie.mp4", "movie.mp4", "notes.txt", "notes_old.txt", "photo.jpg", "photo.jpg", "photo_copy.jpg" };
            ClickHeader(grid, name);
            Pump(() => Names(grid).SequenceEqual(ascending), 5000);
            Assert.Equal(ascending, Names(grid));
            ClickHeader(grid, name);
            Pump(() => Names(grid).SequenceEqual(Enumerable.Reverse(ascending)), 5000);
            Assert.Equal(Enumerable.Reverse(ascending), Names(grid));
            Assert.Equal(SortOrder.Descending, name.HeaderCell.SortGlyphDirection);
        });
    }

    // J4: keypad minus on a group header hides the group's files and plus shows them again; the
    // collapse-all and expand-all items of the row menu do it for every group.
    [Fact]
    public void GroupsCollapseAndExpandOneOrAll()
    {
        RunWithResults((form, grid, dir) =>
        {
            int header = RowOf(grid, "photo_copy.jpg") - 2;
            grid.ClearSelection();
            grid.Rows[header].Selected = true;
            grid.CurrentCell = grid.Rows[header].Cells[1];
            Key(grid, Keys.Subtract);
            Assert.Equal(13 - 3, grid.RowCount);
            Assert.DoesNotContain("photo_copy.jpg", Names(grid));
            Key(grid, Keys.Add);
            Assert.Equal(13, grid.RowCount);

            Get<ToolStripMenuItem>(form, "filterModeItem").PerformClick();
            Assert.Equal(4, grid.RowCount);
            Get<ToolStripMenuItem>(form, "filterModeAltItem").PerformClick();
            Assert.Equal(13, grid.RowCount);
        });
    }

    // J5: the filter button shows the filter row; a click on a column's filter cell opens the editor
    // for it; text typed there hides the files that do not match; the editor's close button clears
    // that filter and the filter menu's clear item clears them all.
    [Fact]
    public void FilterRowHidesRowsThatDoNotMatchUntilCleared()
    {
        RunWithResults((form, grid, dir) =>
        {
            Get<ToolStripButton>(form, "filterButton").PerformClick();
            Assert.Equal(1 + 13, grid.RowCount);
            OpenFilter(form, grid, "ColumnTwo");
            Get<TextBox>(form, "textBox").Text = "photo";
            Assert.Equal(new[] { "photo.jpg", "photo_copy.jpg", "photo.jpg" }, Names(grid));

            Get<Button>(form, "closeButton").PerformClick();
            Assert.False(Get<Panel>(form, "editPanel").Visible);
            Assert.Equal(1 + 13, grid.RowCount);

            OpenFilter(form, grid, "ColumnThree");
            var options = Get<ComboBox>(form, "optionCombo");
            options.SelectedItem = ".txt";
            Assert.Equal(new[] { "notes.txt", "notes_old.txt" }, Names(grid));
            Get<ToolStripMenuItem>(form, "clearFiltersItem").PerformClick();
            Assert.Equal(1 + 13, grid.RowCount);
        });
    }

    // The filter rules: a text with wildcards must match the whole name and "not equal" turns it
    // round; a size is given with a unit (KiB) and filters at least / at most; a date filters by day,
    // on or before / on or after; filters of several columns all apply.
    [Fact]
    public void FilterRulesForTextSizeWithUnitAndDate()
    {
        RunWithResults((form, grid, dir) =>
        {
            Get<ToolStripButton>(form, "filterButton").PerformClick();
            var kinds = Get<ComboBox>(form, "valueCombo");
            OpenFilter(form, grid, "ColumnTwo");
            Get<TextBox>(form, "textBox").Text = "*.bin";
            Assert.Equal(new[] { "big.bin", "big_backup.bin" }, Names(grid));
            Get<TextBox>(form, "textBox").Text = "big";
            Assert.Equal(new[] { "big.bin", "big_backup.bin" }, Names(grid));
            Get<TextBox>(form, "textBox").Text = "*.b";
            Assert.Empty(Names(grid));
            Get<TextBox>(form, "textBox").Text = "*o*";
            kinds.SelectedItem = ValueKindText.Describe(ValueKind.NotEqual);
            Assert.Equal(new[] { "big.bin", "big_backup.bin" }, Names(grid));
            Get<Button>(form, "closeButton").PerformClick();

            OpenFilter(form, grid, "ColumnSix");
            kinds.SelectedItem = ValueKindText.Describe(ValueKind.Greater);
            Get<ComboBox>(form, "unitCombo").SelectedIndex = 1;
            Get<NumericUpDown>(form, "numberBox").Value = 250;
            Assert.Equal(new[] { "big.bin", "big_backup.bin", "movie.mp4", "movie.mp4" }, Names(grid));
            kinds.SelectedItem = ValueKindText.Describe(ValueKind.Less);
            Get<NumericUpDown>(form, "numberBox").Value = 5000m / 1024;
            Assert.Equal(new[] { "photo.jpg", "photo_copy.jpg", "photo.jpg", "notes.txt", "notes_old.txt" }, Names(grid));

            Get<Button>(form, "okButton").PerformClick();
            OpenFilter(form, grid, "ColumnNine");
            kinds.SelectedItem = ValueKindText.Describe(ValueKind.Less);
            Get<DateTimePicker>(form, "datePicker").Value = OldDate.Date;
            Assert.Equal(new[] { "photo.jpg", "notes_old.txt" }, Names(grid));
            kinds.SelectedItem = ValueKindText.Describe(ValueKind.Greater);
            Get<DateTimePicker>(form, "datePicker").Value = OldDate.Date.AddDays(1);
            Assert.Equal(new[] { "photo.jpg", "photo_copy.jpg", "notes.txt" }, Names(grid));
        });
    }

    // J7: Ctrl+F opens the find popup; a typed text selects the first file whose name holds it, F3
    // the next one, and a text no name holds leaves the selection where it is.
    [Fact]
    public void FindSelectsMatchingRowsAndF3GoesToTheNext()
    {
        RunWithResults((form, grid, dir) =>
        {
            grid.CurrentCell = grid.Rows[0].Cells[1];
            Key(grid, Keys.Control | Keys.F);
            var popup = form.OwnedForms.OfType<ButtonTranslator>().Single();
            Assert.True(popup.Visible);
            var text = popup.Controls.OfType<TextBox>().Single();
            text.Text = "MOVIE";
            int first = grid.SelectedRows.Cast<DataGridViewRow>().Single().Index;
            Assert.Equal("movie.mp4", grid.Rows[first].Cells[1].FormattedValue);
            Key(grid, Keys.F3);
            int next = grid.SelectedRows.Cast<DataGridViewRow>().Single().Index;
            Assert.Equal("movie.mp4", grid.Rows[next].Cells[1].FormattedValue);
            Assert.Equal(first + 1, next);
            text.Text = "nothing-like-this";
            Assert.Equal(next, grid.SelectedRows.Cast<DataGridViewRow>().Single().Index);
        });
    }

    // With the filter row shown, a left click on its editor icon (row 0, first column) opens the
    // icon's menu.
    [Fact]
    public void FilterRowIconClickOpensItsMenu()
    {
        RunWithResults((form, grid, dir) =>
        {
            Get<ToolStripButton>(form, "filterButton").PerformClick();
            var icon = Get<PictureBox>(form, "editorIcon");
            var cell = grid.GetCellDisplayRectangle(0, 0, false);
            Cursor.Position = grid.PointToScreen(new System.Drawing.Point(cell.X + icon.Left + icon.Width / 2, cell.Y + icon.Top + icon.Height / 2));
            Invoke(typeof(DataGridView), grid, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(0, 0, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
            var menu = Get<ContextMenuStrip>(form, "editorMenu");
            Assert.True(menu.Visible);
            menu.Close();
        });
    }

    // The toolbar's title button opens its tool window; closed by the user, it opens again on the
    // next click.
    [Fact]
    public void TitleButtonOpensItsWindowAgainAfterClose()
    {
        StartTests.RunProgram(form =>
        {
            var button = Get<ToolStripButton>(form, "titleButton");
            button.PerformClick();
            var window = form.OwnedForms.OfType<TitleTranslator>().Single();
            Assert.True(window.Visible);
            window.Close();
            Assert.False(window.Visible);
            button.PerformClick();
            Assert.True(window.Visible);
        });
    }

    private static void RunWithResults(Action<MainForm, DataGridView, string> check)
    {
        string dir = Path.Combine(Path.GetTempPath(), "gridtest-" + Guid.NewGuid().ToString("N"));
        try
        {
            Write(dir, "a/photo.jpg", 5000, 1);
            Write(dir, "b/photo_copy.jpg", 5000, 1);
            Write(dir, "c/photo.jpg", 5000, 1);
            Write(dir, "a/movie.mp4", 300000, 2);
            Write(dir, "b/movie.mp4", 300000, 2);
            Write(dir, "a/notes.txt", 1200, 3);
            Write(dir, "c/notes_old.txt", 1200, 3);
            Write(dir, "b/big.bin", 2000000, 4);
            Write(dir, "c/big_backup.bin", 2000000, 4);
            Write(dir, "a/unique.txt", 10, 5);
            File.SetLastWriteTime(Path.Combine(dir, "c/photo.jpg"), OldDate);
            File.SetLastWriteTime(Path.Combine(dir, "c/notes_old.txt"), OldDate);
            HideFilterRow();
            StartTests.RunProgram(form =>
            {
                var grid = Get<DataGridView>(form, "dataGrid");
                // Wide enough for every column's filter cell.
                form.WindowState = FormWindowState.Normal;
                form.Size = new System.Drawing.Size(1200, 700);
                var drop = new DataObject(DataFormats.FileDrop, new[] { "a", "b", "c" }.Select(s => Path.Combine(dir, s)).ToArray());
                Invoke(typeof(Control), grid, "OnDragDrop", new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                Pump(() => Names(grid).Count == 9, 60000);
                Assert.Equal(9, Names(grid).Count);
                try
                {
                    check(form, grid, dir);
                }
                finally
                {
                    if (Get<ToolStripButton>(form, "filterButton").Checked)
                        Get<ToolStripButton>(form, "filterButton").PerformClick();
                }
            });
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // The filter row is kept across starts; every test starts without it.
    private static void HideFilterRow() => AppMode.Default.ChkBxManualMode = false;

    // Opens the editor the way a click on the column's filter cell does.
    private static void OpenFilter(MainForm form, DataGridView grid, string column)
    {
        int index = Get<DataGridViewColumn>(form, column).Index;
        grid.Invalidate();
        var cells = Get<Dictionary<int, System.Drawing.Rectangle>>(form, "cellRects");
        cells.Remove(index);
        Pump(() => cells.ContainsKey(index), 3000);
        var cell = cells[index];
        Cursor.Position = grid.PointToScreen(new System.Drawing.Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2));
        Invoke(typeof(DataGridView), grid, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(index, 0, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
        Assert.True(Get<Panel>(form, "editPanel").Visible);
    }

    private static void ClickHeader(DataGridView grid, DataGridViewColumn column) =>
        Invoke(typeof(DataGridView), grid, "OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(column.Index, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));

    private static void Key(DataGridView grid, Keys keys) => Invoke(typeof(Control), grid, "OnKeyDown", new KeyEventArgs(keys));

    // The names of the file rows, top to bottom (group headers and the filter row have none).
    private static List<string> Names(DataGridView grid)
    {
        var names = new List<string>();
        // A shown filter row is row 0 and frozen.
        for (int i = grid.RowCount > 0 && grid.Rows[0].Frozen ? 1 : 0; i < grid.RowCount; i++)
        {
            if (grid.Rows[i].Cells[2].FormattedValue is string ext && ext.Length > 0)
                names.Add((string)grid.Rows[i].Cells[1].FormattedValue);
        }

        return names;
    }

    private static int RowOf(DataGridView grid, string name, int nth = 1)
    {
        for (int i = grid.RowCount > 0 && grid.Rows[0].Frozen ? 1 : 0; i < grid.RowCount; i++)
        {
            if (grid.Rows[i].Cells[2].FormattedValue is string ext && ext.Length > 0 && (string)grid.Rows[i].Cells[1].FormattedValue == name && --nth == 0)
                return i;
        }

        throw new Exception(name + " is not in the grid");
    }

    private static string Text(MainForm form, DataGridView grid, int row, string column) =>
        grid.Rows[row].Cells[Get<DataGridViewColumn>(form, column).Index].FormattedValue as string ?? string.Empty;

    private static void Write(string dir, string name, int length, int seed)
    {
        string path = Path.Combine(dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var data = new byte[length];
        new Random(seed).NextBytes(data);
        File.WriteAllBytes(path, data);
    }

    private static void Invoke(Type type, object target, string method, EventArgs args) =>
        type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null)!.Invoke(target, new object[] { args });
}
