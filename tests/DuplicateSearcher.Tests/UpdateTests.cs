using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using static StartTests;

public class UpdateTests
{
    // J20: with the daily check due, the start asks the update server: the newer version of its changelog is
    // offered on the update button, and the manifest's language and data files are downloaded, checked and saved.
    [Fact]
    public void DailyCheckAtStartOffersTheNewerVersionAndSavesTheManifestFiles()
    {
        Version next = NextVersion();
        string language = "UpdateTest " + CultureInfo.CurrentCulture.TwoLetterISOLanguageName + StringTable.Get(2253);
        string[] saved = new[] { language, "update-test-data.txt" }.Select(n => Path.Combine(NativePath.GetPath(AppMode.DataFolder), n)).ToArray();
        using (var site = new StandIn(next))
        {
            site.AddFile(language, "S1840 = test");
            site.AddFile("update-test-data.txt", "data");
            AppMode.AutoCheck = true;
            AppMode.Current.LastUpdateCheck = DateTime.Now.AddDays(-2);
            try
            {
                Assert.Equal(0, StartTests.RunProgram(form =>
                {
                    var button = Get<ToolStripButton>(form, "updateButton");
                    Pump(() => button.Visible && saved.All(File.Exists));
                    Assert.Contains(CoreExtensions.VersionToString(next), button.ToolTipText);
                }));
                Assert.Equal("data", File.ReadAllText(saved[1]));
            }
            finally
            {
                AppMode.AutoCheck = false;
                foreach (string file in saved)
                {
                    File.Delete(file);
                }
            }
        }
    }

    // The daily check leaves out the version the user chose to skip; a check from the menu still offers it.
    [Fact]
    public void SkippedVersionIsLeftOutByTheDailyCheckOnly()
    {
        Version next = NextVersion();
        string kept = AppMode.Current.SkippedVersion;
        using (new StandIn(next))
        {
            try
            {
                AppMode.Current.SkippedVersion = CoreExtensions.VersionToString(next);
                Assert.Null(Check(null));
                Assert.Equal(next, Check(StringTable.Get(464)));
            }
            finally
            {
                AppMode.Current.SkippedVersion = kept;
            }
        }
    }

    // A manifest file is kept only when its bytes have the size and SHA-1 the manifest gives.
    [Fact]
    public void ManifestFileIsRefusedWhenItsSha1DoesNotMatch()
    {
        byte[] data = Encoding.UTF8.GetBytes("manifest file");
        string sha1 = BitConverter.ToString(SHA1.Create().ComputeHash(data)).Replace("-", string.Empty);
        using (var site = new StandIn(NextVersion()))
        {
            site.AddFile("check.txt", "manifest file");
            Assert.Equal(data, Fetch("check.txt", data.Length, sha1)?.Data);
            Assert.Null(Fetch("check.txt", data.Length, new string('0', 40)));
        }
    }

    // J21: the report the crash box sends on Yes reaches the error-report endpoint, which stores it; its reply
    // comes back to be shown.
    [Fact]
    public void CrashReportReachesTheEndpoint()
    {
        string text = "crash report " + Guid.NewGuid().ToString("N");
        using (var site = new StandIn(NextVersion()))
        {
            string reply = UpdateManager.SendErrorReport(text);
            string stored = Directory.GetFiles(Path.Combine(site.Root, "reports")).Single();
            Assert.Contains(text, File.ReadAllText(stored));
            Assert.Contains(Path.GetFileName(stored), reply);
        }
    }

    // J22: made-up key files (one with a wrong checksum, one with a right checksum over a payload that is not sealed
    // with the program's key) and a made-up activation text are refused: no licence, the File and Mark menus stay
    // closed, and the About box shows the version without licence details.
    [Fact]
    public void MadeUpKeyAndActivationTextAreRefusedAndTheGatedPartsStayClosed()
    {
        string key = Path.Combine(NativePath.GetPath(AppMode.DataFolder), "update-test" + StringTable.Get(1912));
        Directory.CreateDirectory(Path.GetDirectoryName(key)!);
        byte[] payload = new byte[240];
        new Random(1).NextBytes(payload);
        File.WriteAllBytes(key, payload.Concat(BitConverter.GetBytes(12345)).Concat(BitConverter.GetBytes(5)).ToArray());
        string summed = key.Replace("update-test", "update-test-summed");
        File.WriteAllBytes(summed, payload.Concat(BitConverter.GetBytes(UpdateDialog.GetMD5Signature(payload, 0, payload.Length))).Concat(BitConverter.GetBytes(5)).ToArray());
        try
        {
            Assert.Equal(0, StartTests.RunProgram(form =>
            {
                Assert.Null(KeyFileLoader.LoadTokenRecord());
                Assert.False(LicenseChecker.Verify());
                Assert.False(Get<ToolStripMenuItem>(form, "fileMenu").Available);
                Assert.False(Get<ToolStripMenuItem>(form, "themeMenuItem").Available);
                using (var about = new UpdateDialog())
                {
                    Assert.Contains(Bootstrapper.InformationalVersion, Find(about, "lbCopyright").Text);
                    Assert.Equal(string.Empty, Find(about, "txResult").Text);
                }

                using (var activation = new ActivationForm())
                {
                    var input = activation.Controls.OfType<TextBox>().Single();
                    input.Text = StringTable.Get(1908) + " " + Convert.ToBase64String(payload.Concat(new byte[160]).ToArray());
                    Assert.False(activation.Controls.OfType<Button>().Single().Enabled);
                }
            }));
        }
        finally
        {
            File.Delete(key);
            File.Delete(summed);
        }
    }

    // J23: the product-site and support items hand their address to the desktop (xdg-open here); the support
    // address is also put on the clipboard.
    [Fact]
    public void HelpItemsHandTheirAddressToTheDesktop()
    {
        string bin = Path.Combine(Path.GetTempPath(), "update-bin-" + Guid.NewGuid().ToString("N"));
        string log = Path.Combine(bin, "opened.txt");
        Directory.CreateDirectory(bin);
        File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + log + "'\n");
        Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open"))!.WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        try
        {
            Assert.Equal(0, StartTests.RunProgram(form =>
            {
                Get<ToolStripMenuItem>(form, "installedAppItem").PerformClick();
                Get<ToolStripMenuItem>(form, "supportItem").PerformClick();
                Pump(() => File.Exists(log) && File.ReadAllLines(log).Length == 2);
                Assert.Equal(StringTable.Get(1514), Clipboard.GetText());
            }));
            string[] opened = File.ReadAllLines(log);
            Assert.StartsWith(UpdateManager.ProductSiteUrl, opened[0]);
            Assert.NotEqual(opened[0], opened[1]);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(bin, true);
        }
    }

    // A manifest file whose local copy has another size is fetched again and replaces that copy; the record keeps
    // a time given with milliseconds.
    [Fact]
    public async Task ManifestFileReplacesALocalCopyOfAnotherSize()
    {
        byte[] data = Encoding.UTF8.GetBytes("new content");
        string folder = Path.Combine(Path.GetTempPath(), "update-local-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "stale.txt"), "old");
        using (var site = new StandIn(NextVersion()))
        {
            site.AddFile("stale.txt", "new content");
            var record = PackageRecord.FromXml(new XElement("file", new XAttribute("p", "stale.txt"), new XAttribute("size", data.Length), new XAttribute("seen", data.Length),
                new XAttribute("date", BitConverter.ToString(SHA1.Create().ComputeHash(data)).Replace("-", string.Empty)), new XAttribute("mt", "2026-12-18 14:03:09.250")))!;
            Assert.Equal(new DateTime(2026, 12, 18, 14, 3, 9, 250), record.Timestamp);
            var save = typeof(UpdateManager).GetMethod("DownloadAndSaveUpdateFileAsync", BindingFlags.Instance | BindingFlags.NonPublic)!;
            await (Task<string>)save.Invoke(new UpdateManager(), new object[] { record, NativePath.FromString(folder) })!;
            Assert.Equal("new content", File.ReadAllText(Path.Combine(folder, "stale.txt")));
        }

        Directory.Delete(folder, true);
    }

    // J20: when the new version cannot be downloaded (the server has no package), the caller is told so and stops
    // waiting.
    [Fact]
    public void FailedSelfUpdateDownloadEndsTheWait()
    {
        bool? result = null;
        using (new StandIn(NextVersion()))
        using (var done = new ManualResetEventSlim())
        {
            new UpdateManager().DownloadSelfUpdate(ok =>
            {
                result = ok;
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "the download's end was never reported");
        }

        Assert.False(result);
    }

    // The update-server stand-in (stubs/UpdateServer) on a folder of its own; the program's settings point at it.
    private sealed class StandIn : IDisposable
    {
        private readonly Process server;

        private readonly string previous = UserSettings.UpdateServer;

        public StandIn(Version newest)
        {
            Directory.CreateDirectory(Path.Combine(Root, "files"));
            File.WriteAllLines(Path.Combine(Root, "server.conf"), new[]
            {
                "history " + StringTable.Get(1433), "manifest " + StringTable.Get(1434), "file " + StringTable.Get(1435),
                "report " + StringTable.Get(1436), "package " + StringTable.Get(1467), "filename-header " + StringTable.Get(1418),
                "key-suffix " + StringTable.Get(1912),
            });
            File.WriteAllText(Path.Combine(Root, "changelog.txt"), StringTable.Get(1421) + " " + newest + " 2026-12-18\n  a change\n");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Its own process, as a user starts it (the program's encoding provider stalls an HttpListener in its process on Mono).
            server = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(UpdateServer).Assembly.Location}\" --port {port} --root \"{Root}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine();
            UserSettings.UpdateServer = "http://127.0.0.1:" + port + "/";
        }

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "update-site-" + Guid.NewGuid().ToString("N"));

        public void AddFile(string name, string text) => File.WriteAllText(Path.Combine(Root, "files", name), text);

        public void Dispose()
        {
            UserSettings.UpdateServer = previous;
            UserSettings.Save();
            server.Kill();
            server.WaitForExit();
            server.Dispose();
            Directory.Delete(Root, true);
        }
    }

    // The running version with a higher build and a last part above 0 (as the stand-in's changelog writes them).
    private static Version NextVersion()
    {
        Version v = typeof(Bootstrapper).Assembly.GetName().Version!;
        return new Version(v.Major, v.Minor, v.Build + 1, 1);
    }

    private static Version? Check(object? tag)
    {
        var manager = new UpdateManager();
        using (var done = new ManualResetEventSlim())
        {
            manager.RequestHistory(tag, "en", _ => done.Set());
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no answer from the update server");
        }

        return manager.NewVersion;
    }

    private static DownloadResult? Fetch(string name, long size, string sha1)
    {
        var record = PackageRecord.FromXml(new XElement("file", new XAttribute("p", name), new XAttribute("size", size), new XAttribute("date", sha1)));
        var getFile = typeof(UpdateManager).GetMethod("GetFileAsync", BindingFlags.Instance | BindingFlags.NonPublic)!;
        return ((Task<DownloadResult>)getFile.Invoke(new UpdateManager(), new object[] { record! })!).Result;
    }

    // Lets the UI thread run (the answers come back through Invoke) until the condition holds.
    private static void Pump(Func<bool> done)
    {
        for (int i = 0; i < 300 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }

        Assert.True(done(), "timed out");
    }

    private static Control Find(Form form, string name) =>
        Flatten(form).First(c => c.Name == name);
}
