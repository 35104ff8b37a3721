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

public class LanguageTests
{
    // J15: a language file put in the program folder is listed in Options ▸ Language; choosing it
    // changes a main menu caption and the log window's captions and is back after a restart; the
    // default item brings the default texts back.
    [Fact]
    public void LanguageFileTranslatesMenusAndDialogAndDefaultRestores()
    {
        // The program lists files named Get(1834) in its folder; the keys are the controls' Tags.
        string file = Path.Combine(NativePath.GetPath(AppLocations.ProgramFolder), StringTable.Get(1834));
        File.WriteAllLines(file, new[]
        {
            "; test language",
            StringTable.Get(469) + "=Optionen",
            "btnSaveAs=Speichern unter...",
        });
        // A user's culture: the invariant culture's empty name matches every file name without a [code].
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
        try
        {
            StartTests.RunProgram(form =>
            {
                var options = Get<ToolStripMenuItem>(form, "optionsMenu");
                var languages = Get<ToolStripMenuItem>(form, "languageMenu");
                var item = languages.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Name == StringTable.Get(1834));

                item.PerformClick();
                Assert.Equal("Optionen", options.Text);
                AssertOwnTexts(form);
                using (var log = new HeaderTranslator())
                    Assert.Equal("Speichern unter...", Named<Button>(log, "btnSaveAs").Text);
            });
            // The chosen language is kept on close and comes back at the next start.
            StartTests.RunProgram(form =>
            {
                var options = Get<ToolStripMenuItem>(form, "optionsMenu");
                Assert.Equal("Optionen", options.Text);
                Get<ToolStripMenuItem>(form, "defaultLanguageItem").PerformClick();
                Assert.Equal(StringTable.Get(469), options.Text);
                AssertOwnTexts(form);
                using (var log = new HeaderTranslator())
                    Assert.Equal("Save to file...", Named<Button>(log, "btnSaveAs").Text);
            });
        }
        finally
        {
            File.Delete(file);
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    }

    // Controls that share a translation key but not a text keep their own text.
    private static void AssertOwnTexts(MainForm form)
    {
        Assert.Equal(StringTable.Get(494), Get<ToolStripMenuItem>(form, "selectMenu").Text);
        Assert.Equal(StringTable.Get(545), Get<ToolStripMenuItem>(form, "unselectMenu").Text);
        Assert.Equal(StringTable.Get(1410), Get<ToolStripStatusLabel>(form, "countCaptionLabel").Text);
    }

    // J16: a key given to a command in Options ▸ shortcuts is written to the shortcuts file and is
    // that command's shortcut again after a restart.
    [Fact]
    public void ChangedShortcutIsSavedAndBackAfterRestart()
    {
        string file = Path.Combine(NativePath.GetPath(AppMode.DataFolder), StringTable.Get(1969));
        string? saved = File.Exists(file) ? File.ReadAllText(file) : null;
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        const Keys keys = Keys.Control | Keys.Shift | Keys.K;
        try
        {
            File.Delete(file);
            StartTests.RunProgram(form =>
            {
                // The shortcut window is modal: a timer answers it like a user would.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<FormTranslator>().FirstOrDefault(f => f.Visible);
                    if (dialog == null)
                        return;
                    timer.Stop();
                    var list = Control<ListView>(dialog, null);
                    list.Items[dialog.Bindings.FindIndex(b => b.Id == StringTable.Get(542))].Selected = true;
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)!
                        .Invoke(Control<TextBox>(dialog, null), new object[] { new KeyEventArgs(keys) });
                    Control<Button>(dialog, b => b.DialogResult == DialogResult.OK).PerformClick();
                };
                timer.Start();
                Get<ToolStripMenuItem>(form, "shortcutsItem").PerformClick();
                Assert.Equal(keys, Get<ToolStripMenuItem>(form, "selectAllItem").ShortcutKeys);
            });
            Assert.Contains(File.ReadAllLines(file), l => l.StartsWith(StringTable.Get(542) + StringTable.Get(2276), StringComparison.Ordinal));

            StartTests.RunProgram(form => Assert.Equal(keys, Get<ToolStripMenuItem>(form, "selectAllItem").ShortcutKeys));
        }
        finally
        {
            if (saved != null)
                File.WriteAllText(file, saved);
            else
                File.Delete(file);
        }
    }

    // J17: a folder given to the search that does not exist is logged; the log window lists the entry, and
    // unchecking its level hides it.
    [Fact]
    public void LogWindowListsEntriesAndLevelFilterHidesThem()
    {
        string missing = Path.Combine(Path.GetTempPath(), "dialogs_missing_" + Guid.NewGuid().ToString("N"));
        StartTests.RunProgram(form =>
        {
            var button = Get<ToolStripButton>(form, "actionButton");
            form.AddFolders(new[] { missing }, string.Empty, string.Empty);
            Pump(() => Get<AppSettings>(form, "AppSettings").LogBuffer.Count > 0 && button.Enabled, 10000);
            button.PerformClick();
            var log = Application.OpenForms.OfType<HeaderTranslator>().Single(f => f.Visible);
            try
            {
                var text = Control<TextBox>(log, null);
                Assert.Contains(missing, text.Text);
                Control<CheckBox>(log, c => (string)c.Tag == "Error").Checked = false;
                Assert.DoesNotContain(missing, text.Text);
            }
            finally
            {
                log.Dispose();
            }
        });
    }

    // The language file rules: comments and short lines are skipped, the key loses leading
    // "*+- ", quotes and C escapes are undone in the value, the last duplicate wins, and a key's
    // "|" arguments fill the text's placeholders.
    [Fact]
    public void LanguageFileRulesAndKeyArguments()
    {
        StartTests.RunProgram(form =>
        {
            var d = Localizer.ParseKeyValues(string.Join("\n", new[]
            {
                "; a=comment",
                "// b=comment",
                "c=d",
                "*+- key1 = \"tab\\there\"",
                "key2=\\x0041\\x0042c",
                "key3=first",
                "key3=last {0}-{1}",
            }));
            Assert.False(d.ContainsKey("a") || d.ContainsKey("b") || d.ContainsKey("c"));
            Assert.Equal("tab\there", d["key1"]);
            Assert.Equal("ABc", d["KEY2"]);
            Assert.Equal("last x-y", OptionalText.GetValue(Localizer.TranslateWith(d, "key3|x|y")));
        });
    }

    // The name prompt, as the language texts are gathered from it, opens with an empty name and OK off;
    // a valid name turns OK on.
    [Fact]
    public void NamePromptOffersOkOnlyForAName()
    {
        StartTests.RunProgram(form =>
        {
            using (var prompt = new MessageTranslator("", ""))
            {
                var ok = Control<Button>(prompt, b => b.DialogResult == DialogResult.OK);
                Assert.False(ok.Enabled);
                Control<TextBox>(prompt, null).Text = "Profile 1";
                Assert.True(ok.Enabled);
            }
        });
    }

    private static T Control<T>(Control parent, Func<T, bool>? match) where T : Control =>
        Flatten(parent).OfType<T>().First(c => match == null || match(c));

    private static T Named<T>(Control parent, string name) where T : Control =>
        Flatten(parent).OfType<T>().First(c => c.Name == name);
}
