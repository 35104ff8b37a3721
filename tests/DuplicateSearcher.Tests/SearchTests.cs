using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static StartTests;

public class SearchTests
{
    // J2: two folders dropped on the grid are searched; each set of byte-identical files (also in
    // subfolders) becomes one group in the grid, a same-size file that differs and a file of another
    // size stay out.
    [Fact]
    public void DroppedFoldersShowEachSetOfIdenticalFilesAsOneGroup()
    {
        string dir = NewFolder();
        try
        {
            byte[] data = Bytes(300000, 1);
            Write(dir, "a/one.bin", data);
            Write(dir, "b/sub/two.bin", data);
            Write(dir, "b/three.bin", Changed(data, data.Length - 1));
            File.WriteAllText(Path.Combine(dir, "a/small.txt"), "hello");
            File.WriteAllText(Path.Combine(dir, "b/small copy.txt"), "hello");
            File.WriteAllText(Path.Combine(dir, "b/other.txt"), "hello!");
            StartTests.RunProgram(form =>
            {
                var drop = new DataObject(DataFormats.FileDrop, new[] { Path.Combine(dir, "a"), Path.Combine(dir, "b") });
                typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)!
                    .Invoke(Grid(form), new object[] { new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
                var groups = WaitForSearch(form);

                Assert.Equal(2, groups.Count);
                var big = groups.Single(g => g[0].Size == 300000);
                Assert.Equal(new[] { "one.bin", "two.bin" }, big.Select(e => e.Name).OrderBy(n => n));
                Assert.Equal(new[] { Path.Combine(dir, "a"), Path.Combine(dir, "b", "sub") }, big.Select(e => e.Category.ToString()).OrderBy(n => n));
                Assert.True(big.FileHash.HasValue);
                Assert.All(big, e => Assert.Equal(big.FileHash, e.Group));
                var small = groups.Single(g => g[0].Size == 5);
                Assert.Equal(new[] { "small copy.txt", "small.txt" }, small.Select(e => e.Name).OrderBy(n => n));
                Assert.Equal(2 + 4, Grid(form).RowCount);
            });
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // The comparison rules: same size but other bytes; equal first block but a later byte differs (in
    // the last chunk of a small file and in a middle chunk of a file of several 4 MiB chunks); other sizes;
    // empty files; a hard link is the same file (no group on its own, one copy in a group of copies);
    // an unreadable file is skipped and reported in the log.
    [Fact]
    public void OnlyByteIdenticalFilesAreGroupedAndLinksCountAsOneFile()
    {
        string dir = NewFolder();
        try
        {
            byte[] small = Bytes(5000, 3), mid = Bytes(300000, 4), large = Bytes(9000000, 5);
            Write(dir, "s1", small);
            Write(dir, "s2", Changed(small, 0));
            Write(dir, "m1", mid);
            Write(dir, "m2", Changed(mid, mid.Length - 1));
            Write(dir, "l1", large);
            Write(dir, "l2", Changed(large, 5000000));
            Write(dir, "l3", large);
            Write(dir, "e1", new byte[0]);
            Write(dir, "e2", new byte[0]);
            Write(dir, "h1", Bytes(4000, 6));
            Write(dir, "c1", Bytes(6000, 7));
            Write(dir, "c3", Bytes(6000, 7));
            Link(Path.Combine(dir, "h1"), Path.Combine(dir, "h2"));
            Link(Path.Combine(dir, "c1"), Path.Combine(dir, "c2"));
            Write(dir, "u1", Bytes(8000, 8));
            Write(dir, "u2", Bytes(8000, 8));
            // Root reads every file, so the unreadable case only runs for other users.
            bool canLock = Environment.UserName != "root";
            if (canLock)
            {
                Run("chmod", "000", Path.Combine(dir, "u2"));
            }
            StartTests.RunProgram(form =>
            {
                form.AddFolders(new[] { dir }, string.Empty, string.Empty);
                var groups = WaitForSearch(form).Select(g => g.Select(e => e.Name).OrderBy(n => n).ToArray()).ToList();

                Assert.Contains(new[] { "l1", "l3" }, groups);
                Assert.Contains(new[] { "e1", "e2" }, groups);
                Assert.Contains(new[] { "c1", "c2", "c3" }, groups);
                Assert.DoesNotContain(groups, g => g.Contains("s1") || g.Contains("m1") || g.Contains("l2") || g.Contains("h1"));
                Assert.True(Model(form).GetAllGroups().Single(g => g.Any(e => e.Name == "l1")).FileHash.HasValue);
                var copies = Model(form).GetAllGroups().Single(g => g.Any(e => e.Name == "c1"));
                Assert.All(copies, e => Assert.Equal(2, e.CopyCount));
                Assert.True(copies.Single(e => e.Name == "c1").IsSameLinkAs(copies.Single(e => e.Name == "c2")));
                Assert.Equal(2, copies.Single(e => e.Name == "c1").LinkCount);
                Assert.Equal(canLock ? 3 : 4, groups.Count);
                Assert.Equal(canLock ? 1 : 0, Model(form).LogBuffer.Count);
            });
        }
        finally
        {
            Run("chmod", "644", Path.Combine(dir, "u2"));
            Directory.Delete(dir, true);
        }
    }

    // Pause holds a running search (no progress, the clock stands still) and stop ends it early.
    [Fact]
    public void PauseHoldsAndStopEndsARunningSearch()
    {
        string dir = NewFolder();
        try
        {
            byte[] data = Bytes(2000000, 9);
            for (int i = 0; i < 40; i++)
            {
                Write(dir, "f" + i, data);
            }
            StartTests.RunProgram(form =>
            {
                form.AddFolders(new[] { dir }, string.Empty, string.Empty);
                Get<ToolStripButton>(form, "pauseButton").PerformClick();
                var job = Get<ScanJob>(form, "runningJob");
                Pump(() => false, 300);
                long done = job.Progress.WorkDone.Value;
                long clock = job.Progress.Clock.ElapsedMilliseconds;
                Pump(() => false, 1000);
                Assert.False(job.IsFinished);
                Assert.Equal(done, job.Progress.WorkDone.Value);
                Assert.Equal(clock, job.Progress.Clock.ElapsedMilliseconds);

                Get<ToolStripButton>(form, "stopButton").PerformClick();
                Pump(() => job.IsFinished && !Get<ToolStripProgressBar>(form, "progressBar").Visible, 10000);
                Assert.True(job.IsFinished);
                Assert.False(Get<ToolStripProgressBar>(form, "progressBar").Visible);
                Assert.True(job.Progress.WorkDone.Value < job.Progress.TotalWork);
            });
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // What a found file's entry tells and keeps: its drive's longest file name (the volume's, not its
    // cluster size); flags stored from one entry and applied to another (link-resolved with hashable);
    // openable set apart from opened; its folder compared with a path through a null folder.
    [Fact]
    public void FoundEntriesTellTheirDriveAndKeepTheirState()
    {
        string dir = NewFolder();
        try
        {
            byte[] data = Bytes(5000, 10);
            Write(dir, "one", data);
            Write(dir, "two", data);
            StartTests.RunProgram(form =>
            {
                form.AddFolders(new[] { dir }, string.Empty, string.Empty);
                var entries = WaitForSearch(form).Single().Cast<FileEntry>().ToList();
                Assert.All(entries, e => Assert.Equal(255u, e.Category.MaxFileNameLength));

                FileEntry one = entries[0], two = entries[1];
                one.IsHashable = true;
                one.IsLinkResolved = true;
                two.IsHashable = false;
                two.Flags = one.Flags;
                Assert.True(two.IsHashable && two.IsLinkResolved);

                two.IsOpenable = false;
                Assert.False(two.IsOpenable);
                Assert.True(two.IsOpened);

                Category? none = null;
                Assert.True(none != one.FilePath);
            });
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // ---- helpers ----

    private static List<EntryGroup> WaitForSearch(MainForm form)
    {
        Pump(() => Get<ScanJob>(form, "runningJob") is { IsFinished: true } && !Get<ToolStripProgressBar>(form, "progressBar").Visible, 60000);
        return Model(form).GetAllGroups();
    }

    private static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "searchtest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    private static void Write(string dir, string name, byte[] data)
    {
        string path = Path.Combine(dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, data);
    }

    private static byte[] Bytes(int length, int seed)
    {
        var data = new byte[length];
        new Random(seed).NextBytes(data);
        return data;
    }

    private static byte[] Changed(byte[] data, int index)
    {
        var copy = (byte[])data.Clone();
        copy[index] ^= 0xFF;
        return copy;
    }

    private static void Link(string target, string link)
    {
        Run("ln", target, link);
    }

    private static void Run(string program, params string[] args)
    {
        using (var process = System.Diagnostics.Process.Start(program, string.Join(" ", args.Select(a => "\"" + a + "\""))))
        {
            process!.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}
