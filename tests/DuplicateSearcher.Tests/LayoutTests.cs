using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using static StartTests;

public class LayoutTests
{
    // J1: what the user set up before closing (window place and size, a column width, the confirm
    // option, the recent list files) is there again at the next start; sizes set while the window
    // is built do not overwrite the kept place, and a recent file that is gone is dropped.
    [Fact]
    public void NextStartShowsTheLayoutOptionsAndRecentListsKeptAtClose()
    {
        string recent = Path.Combine(Path.GetTempPath(), "layout-recent-" + Guid.NewGuid().ToString("N") + ".txt");
        string gone = Path.Combine(Path.GetTempPath(), "layout-gone-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(recent, "x");
        var place = new Rectangle(60, 50, 900, 640);
        try
        {
            UserSettings.PendingNames = new List<string> { recent, gone };
            UserSettings.ConfirmActions = true;
            AppMode.Window.State = FormWindowState.Normal;
            Assert.Equal(0, StartTests.RunProgram(form =>
            {
                form.WindowState = FormWindowState.Normal;
                form.Bounds = place;
                Grid(form).Columns[1].Width = 177;
                Item(form, 481).PerformClick();
                Assert.False(Item(form, 481).Checked);
            }));

            Assert.Equal(0, StartTests.RunProgram(form =>
            {
                Assert.Equal(place.Location, form.Location);
                Assert.Equal(place.Size, form.Size);
                Assert.Equal(177, Grid(form).Columns[1].Width);
                Assert.False(Item(form, 481).Checked);
                var recentItems = Item(form, 451).DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToList();
                Assert.Equal(new[] { recent }, recentItems);
            }));
            Assert.Equal(place, AppMode.Window.Bounds);
            Assert.Equal(new[] { recent }, UserSettings.PendingNames);
        }
        finally
        {
            File.Delete(recent);
            UserSettings.PendingNames = new List<string>();
            UserSettings.ConfirmActions = true;
            UserSettings.ColumnWidths = string.Empty;
            AppMode.Window.Bounds = null;
            UserSettings.Save();
        }
    }

    // A fault in background work reaches the user in the message pane below the grid, which opens;
    // work that ends well leaves a task that ends well.
    [Fact]
    public void FaultInBackgroundWorkIsShownInTheMessagePane()
    {
        StartTests.RunProgram(form =>
        {
            var split = Flatten(form).OfType<SplitContainer>().Single();
            var pane = split.Panel2.Controls.OfType<TextBox>().Single();
            Assert.True(split.Panel2Collapsed);

            Task.Run(() => FaultLoggingTasks.RunWithFaultLogging(() => throw new IOException("layout-disk-gone")));
            for (int i = 0; i < 100 && !pane.Text.Contains("layout-disk-gone"); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }

            Assert.Contains("layout-disk-gone", pane.Text);
            Assert.False(split.Panel2Collapsed);

            var done = Task.Run(() => FaultLoggingTasks.RunWithFaultLogging(() => { }));
            Pump(() => done.IsCompleted);
            Assert.Equal(TaskStatus.RanToCompletion, done.Status);
        });
    }

    private static DataGridView Grid(Form form) => Flatten(form).OfType<DataGridView>().Single();

    private static ToolStripMenuItem Item(Form form, int tagId)
    {
        var menu = Flatten(form).OfType<MenuStrip>().Single();
        return menu.Items.Cast<ToolStripItem>().SelectMany(Items).OfType<ToolStripMenuItem>()
            .First(i => StringTable.Get(tagId).Equals(i.Tag));
    }

    private static IEnumerable<ToolStripItem> Items(ToolStripItem item) =>
        new[] { item }.Concat(item is ToolStripDropDownItem d ? d.DropDownItems.Cast<ToolStripItem>().SelectMany(Items) : Enumerable.Empty<ToolStripItem>());
}
