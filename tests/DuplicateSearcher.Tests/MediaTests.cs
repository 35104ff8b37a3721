using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static StartTests;

public class MediaTests
{
    // J3: with the media option on, MP3s and JPEGs whose payload is the same and whose tags differ are
    // one group (without it each pair of byte-identical copies is a group of its own); a file with
    // another payload stays apart; hovering the name cell of a tagged file shows its tags.
    [Fact]
    public void MediaModeGroupsFilesThatDifferOnlyInTagsAndTheNameTooltipShowsTags()
    {
        string dir = NewFolder();
        try
        {
            byte[] audio = Frames(200, 1);
            WriteMp3(dir, "a.mp3", audio, "First title", "Artist A", "Album A");
            WriteMp3(dir, "b.mp3", audio, "Another, longer title", "Artist B", "Album B");
            File.Copy(Path.Combine(dir, "a.mp3"), Path.Combine(dir, "a copy.mp3"));
            File.Copy(Path.Combine(dir, "b.mp3"), Path.Combine(dir, "b copy.mp3"));
            WriteMp3(dir, "other.mp3", Frames(200, 2), "First title", "Artist A", "Album A");
            WriteJpegs(dir, "p1.jpg", "p2.jpg");

            var plain = Search(dir, false, null);
            Assert.Equal(2, plain.Count);
            Assert.Contains(new[] { "a copy.mp3", "a.mp3" }, plain);
            Assert.Contains(new[] { "b copy.mp3", "b.mp3" }, plain);

            string tooltip = string.Empty;
            var media = Search(dir, true, form => tooltip = NameToolTip(form, "a.mp3"));
            Assert.Equal(2, media.Count);
            Assert.Contains(new[] { "a copy.mp3", "a.mp3", "b copy.mp3", "b.mp3" }, media);
            Assert.Contains(new[] { "p1.jpg", "p2.jpg" }, media);
            Assert.Contains("First title", tooltip);
            Assert.Contains("Artist A", tooltip);
            Assert.Contains("Album A", tooltip);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // The payload rules in media mode: a payload smaller than half the file is not used (the whole
    // file is compared, so small sounds with big different tags stay apart), and a file TagLib cannot
    // read is compared whole (same-size files that differ stay apart, identical ones are grouped).
    [Fact]
    public void SmallPayloadsAndUnreadableFilesAreComparedWhole()
    {
        string dir = NewFolder();
        try
        {
            byte[] audio = Frames(10, 3);
            WriteMp3(dir, "s1.mp3", audio, new string('x', 20000), "Artist", "Album");
            WriteMp3(dir, "s2.mp3", audio, new string('y', 20000), "Artist", "Album");
            byte[] junk = System.Text.Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("not audio at all ", 400)));
            File.WriteAllBytes(Path.Combine(dir, "j1.mp3"), junk);
            File.WriteAllBytes(Path.Combine(dir, "j1 copy.mp3"), junk);
            junk[junk.Length - 2] = (byte)'!';
            File.WriteAllBytes(Path.Combine(dir, "j2.mp3"), junk);

            var groups = Search(dir, true, form =>
            {
                var entries = Model(form).GetAllGroups().SelectMany(g => g).ToList();
                Assert.All(entries, e => Assert.Equal(e.Size, e.HashState.PayloadLength));
            });
            Assert.Equal(new[] { new[] { "j1 copy.mp3", "j1.mp3" } }, groups);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // The program's own ID3v2 reader on plain tags: the frames of a version 2.2 tag are read one
    // after the other; the date of a version 2.3 tag with an extended header and of a version 2.4
    // tag, as UTF-16 text with either byte-order mark.
    [Fact]
    public void Id3v2TagReadsFramesOfEachVersion()
    {
        var v22 = new Id3v2Tag(new MemoryStream(Tag(2, 0)));
        var reader = new BinaryReader(new MemoryStream(Frame("TT2", Latin1("Title")).Concat(Frame("TP1", Latin1("Artist"))).ToArray()));
        Assert.Equal(Latin1("Title"), ArchiveHeader.ReadHeader(reader, v22).Payload);
        Assert.Equal("TP1", ArchiveHeader.ReadHeader(reader, v22)?.FrameId);

        byte[] extendedHeader = { 0, 0, 0, 6, 0, 0, 0, 0, 0, 0 };
        Assert.Equal("2001", new Id3v2Tag(new MemoryStream(Tag(3, 0x40, extendedHeader, Frame("TDRC", Utf16("2001", false))))).Year);
        Assert.Equal("2002", new Id3v2Tag(new MemoryStream(Tag(4, 0, Frame("TDRC", Utf16("2002", true))))).Year);
    }

    // ---- helpers ----

    // Searches the folder as the program does (AddFolders) with the media option on or off and
    // returns the file names of each group.
    private static List<string[]> Search(string dir, bool mediaMode, Action<MainForm>? check)
    {
        var groups = new List<string[]>();
        bool old = AppMode.Current.ChkBxRemoveByDoga;
        AppMode.Current.ChkBxRemoveByDoga = mediaMode;
        try
        {
            StartTests.RunProgram(form =>
            {
                form.AddFolders(new[] { dir }, string.Empty, string.Empty);
                Pump(() => Get<ScanJob>(form, "runningJob") is { IsFinished: true } && !Get<ToolStripProgressBar>(form, "progressBar").Visible, 60000);
                groups.AddRange(Model(form).GetAllGroups().Select(g => g.Select(e => e.Name).OrderBy(n => n).ToArray()));
                check?.Invoke(form);
            });
        }
        finally
        {
            AppMode.Current.ChkBxRemoveByDoga = old;
        }
        return groups;
    }

    // The tooltip the grid asks for when the mouse rests on the name cell of that file.
    private static string NameToolTip(MainForm form, string name)
    {
        var grid = Get<DataGridView>(form, "dataGrid");
        var column = Get<DataGridViewColumn>(form, "ColumnTwo");
        var getEntry = typeof(MainForm).GetMethod("GetEntry", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(int) }, null)!;
        int row = Enumerable.Range(0, grid.RowCount).First(r => (getEntry.Invoke(form, new object[] { r }) as ChangeEntry)?.Name == name);
        var args = (DataGridViewCellToolTipTextNeededEventArgs)Activator.CreateInstance(typeof(DataGridViewCellToolTipTextNeededEventArgs),
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { string.Empty, row, column.Index }, null)!;
        Assert.Equal(row, args.RowIndex);
        typeof(DataGridView).GetMethod("OnCellToolTipTextNeeded", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(DataGridViewCellToolTipTextNeededEventArgs) }, null)!
            .Invoke(grid, new object[] { args });
        return args.ToolTipText;
    }

    // MPEG-1 layer III frames (128 kbit/s, 44.1 kHz: 417 bytes each) with random contents.
    private static byte[] Frames(int count, int seed)
    {
        var random = new Random(seed);
        var data = new byte[count * 417];
        random.NextBytes(data);
        for (int i = 0; i < data.Length; i += 417)
        {
            data[i] = 0xFF;
            data[i + 1] = 0xFB;
            data[i + 2] = 0x90;
            data[i + 3] = 0x64;
        }
        return data;
    }

    private static void WriteMp3(string dir, string name, byte[] audio, string title, string artist, string album)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, audio);
        using (var file = TagLib.File.Create(path))
        {
            file.Tag.Title = title;
            file.Tag.Performers = new[] { artist };
            file.Tag.Album = album;
            file.Save();
        }
    }

    // Two JPEGs of the same picture, one with EXIF and XMP data, the other with other EXIF data.
    private static void WriteJpegs(string dir, string first, string second)
    {
        string a = Path.Combine(dir, first), b = Path.Combine(dir, second);
        using (var bitmap = new Bitmap(200, 150))
        {
            for (int x = 0; x < 200; x++)
            {
                for (int y = 0; y < 150; y++)
                {
                    bitmap.SetPixel(x, y, Color.FromArgb(x * 7 % 256, y * 5 % 256, x * y % 256));
                }
            }
            bitmap.Save(a, ImageFormat.Jpeg);
        }
        File.Copy(a, b);
        using (var file = (TagLib.Image.File)TagLib.File.Create(a))
        {
            file.GetTag(TagLib.TagTypes.TiffIFD, true);
            file.GetTag(TagLib.TagTypes.XMP, true);
            file.ImageTag.Title = "Picture";
            file.ImageTag.Make = "Camera";
            file.Save();
        }
        using (var file = (TagLib.Image.File)TagLib.File.Create(b))
        {
            file.GetTag(TagLib.TagTypes.TiffIFD, true);
            file.ImageTag.Model = "Other model";
            file.Save();
        }
    }

    // An ID3v2 tag of that version and those flags holding the parts, 20 bytes of padding, then audio.
    private static byte[] Tag(byte version, byte flags, params byte[][] parts)
    {
        byte[] body = parts.SelectMany(p => p).Concat(new byte[20]).ToArray();
        int size = body.Length;
        var header = new byte[] { (byte)'I', (byte)'D', (byte)'3', version, 0, flags, (byte)(size >> 21 & 0x7F), (byte)(size >> 14 & 0x7F), (byte)(size >> 7 & 0x7F), (byte)(size & 0x7F) };
        return header.Concat(body).Concat(Frames(1, 4)).ToArray();
    }

    // A frame: a three-letter name takes the version 2.2 form (3-byte size), a four-letter one the 2.3 form.
    private static byte[] Frame(string name, byte[] data)
    {
        byte[] size = { 0, (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length };
        byte[] head = name.Length == 3 ? size.Skip(1).ToArray() : size.Concat(new byte[2]).ToArray();
        return System.Text.Encoding.ASCII.GetBytes(name).Concat(head).Concat(data).ToArray();
    }

    private static byte[] Latin1(string text) => new byte[] { 0 }.Concat(System.Text.Encoding.GetEncoding(28591).GetBytes(text)).ToArray();

    private static byte[] Utf16(string text, bool bigEndian)
    {
        var encoding = new System.Text.UnicodeEncoding(bigEndian, true);
        return new byte[] { 1 }.Concat(encoding.GetPreamble()).Concat(encoding.GetBytes(text)).ToArray();
    }

    private static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "mediatest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
