using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    // Runs Bootstrapper.Main on its own STA thread as the program does, waits for the main window,
    // hands it to `check` on the UI thread, then closes it and returns Main's exit code.
    internal static int RunProgram(Action<MainForm> check, params string[] args)
    {
        int rc = int.MinValue;
        Exception? failure = null;
        var thread = new Thread(() => rc = Bootstrapper.Main(args));
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();

        MainForm? form = null;
        for (int i = 0; i < 600 && form == null; i++)
        {
            Thread.Sleep(100);
            form = MainForm.Instance is { IsHandleCreated: true, Visible: true } f ? f : null;
        }
        Assert.NotNull(form);
        Thread.Sleep(500);
        form!.Invoke(new Action(() =>
        {
            try { check(form); }
            catch (Exception ex) { failure = ex; }
            form.Close();
        }));
        Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the program did not end after its window closed");
        if (failure != null) throw new Exception("check failed", failure);
        return rc;
    }

    [Fact]
    public void StartOpensMainWindowWithMenusAndGrid()
    {
        int rc = RunProgram(form =>
        {
            var all = form.Controls.Cast<Control>().SelectMany(Flatten).ToList();
            var menu = all.OfType<MenuStrip>().Single();
            Assert.True(menu.Items.Count >= 4);
            Assert.Contains(all.OfType<DataGridView>(), g => g.Visible);
            Assert.Contains(all.OfType<StatusStrip>(), s => s.Visible);
            Assert.NotEmpty(all.OfType<ToolStrip>().Where(t => !(t is MenuStrip) && !(t is StatusStrip)));
        });
        Assert.Equal(0, rc);
    }

    // The shared helpers on plain input: a missing key is no value, a byte count past the int range
    // is read whole, a name of brackets alone has no first word, and the scan's progress line shows
    // the comparison set after the folder walk's text.
    [Fact]
    public void SharedHelpersGiveTheRightResult()
    {
        Assert.Null(new System.Collections.Generic.Dictionary<string, int> { { "a", 1 } }.GetStructOrNull("b"));
        Assert.Equal(5000000000L, OptionalText.FromText("5000000000").ToLongOrFallback(-1));
        Assert.Equal(string.Empty, TextUtilities.FirstToken("[ ]"));
        Assert.Equal("Deutsch", TextUtilities.FirstToken("Deutsch (de)"));

        var progress = new Logger();
        progress.AddMessageFactory(() => "walking");
        progress.AddFormatted("comparing {0}", "a.bin");
        Assert.Contains("comparing a.bin", progress.BuildMessage());
    }

    internal static System.Collections.Generic.IEnumerable<Control> Flatten(Control c) =>
        new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(Flatten));

    // Lets the UI thread run until done() holds or the time is up.
    internal static void Pump(Func<bool> done, int timeoutMs = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!done() && DateTime.UtcNow < until)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    internal static AppSettings Model(MainForm form) => Get<AppSettings>(form, "AppSettings");

    internal static DataGridView Grid(MainForm form) => Get<DataGridView>(form, "dataGrid");

    // A field or property of the form, by name.
    internal static T Get<T>(MainForm form, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        object? value = typeof(MainForm).GetField(name, flags)?.GetValue(form)
            ?? typeof(MainForm).GetProperty(name, flags)?.GetValue(form);
        return (T)value!;
    }
}
