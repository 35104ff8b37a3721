using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using config = UserSettings;

internal sealed partial class MainForm : Form, ILocalizable, IThemeable, IShortcutHost
{
    private readonly ConcurrentDictionary<string, Icon> iconsByPath = new ConcurrentDictionary<string, Icon>(4, 50);

    private readonly ConcurrentDictionary<Category, Icon> iconsByCategory = new ConcurrentDictionary<Category, Icon>(4, 0);

    private readonly Dictionary<FileHash, Icon> iconsByHash = new Dictionary<FileHash, Icon>(50);

    private readonly Dictionary<FileHash, Icon> categoryIconsByHash = new Dictionary<FileHash, Icon>(50);

    private readonly Dictionary<Color, Brush> brushesByColor = new Dictionary<Color, Brush>(5);

    private readonly Dictionary<int, string> textById = new Dictionary<int, string>(100);

    private readonly Dictionary<string, ValueTuple<string, DateTime>> cachedValues = new Dictionary<string, ValueTuple<string, DateTime>>(500);

    private readonly Bitmap folderBitmap = ImageResources.Folder;

    private readonly Bitmap fileBitmap = ImageResources.File;

    private readonly Bitmap saveBitmap = ImageResources.Save;

    private readonly Bitmap openBitmap = ImageResources.Open;

    private readonly Bitmap refreshBitmap = ImageResources.Refresh;

    private readonly Bitmap helpBitmap = ImageResources.Help;

    private readonly Bitmap searchBitmap = ImageResources.Search;

    private readonly Bitmap settingsBitmap = ImageResources.Settings;

    private readonly Bitmap exitBitmap = ImageResources.Exit;

    private readonly Bitmap copyBitmap = ImageResources.Copy;

    private readonly Bitmap pasteBitmap = ImageResources.Paste;

    private readonly Bitmap lightIcon = ImageResources.Light;

    private readonly Bitmap darkIcon = ImageResources.Dark;

    private readonly HashSet<string> seenNames = new HashSet<string>();

    private readonly HashSet<Category> seenKeys = new HashSet<Category>();

    private Stopwatch loadTimer = new Stopwatch();

    private readonly UpdateManager updateManager = new UpdateManager();

    private Dictionary<DataGridViewColumn, ColumnKind> kindsByColumn = new Dictionary<DataGridViewColumn, ColumnKind>();

    private readonly List<string> recentFiles = new List<string>();

    private readonly List<string> reportedMessages = new List<string>();

    private readonly List<LogEntry> logEntries = new List<LogEntry>(1024);

    private readonly Dictionary<uint, int> firstRowByGroupId = new Dictionary<uint, int>();

    private int[] measuredWidths = Array.Empty<int>();

    private int[] longestLengths = Array.Empty<int>();

    private bool[] columnVisible = Array.Empty<bool>();

    private string shortcutsPath = string.Empty;

    private List<KeyBinding> shortcuts = new List<KeyBinding>();

    private int lastCollectionCount = -1;

    private readonly Dictionary<int, Rectangle> cellRects = new Dictionary<int, Rectangle>();

    private int defaultRowHeight = 28;

    private readonly LayoutState columnFilters = new LayoutState();

    private bool autoScroll = true;

    private readonly StringBuilder textBuilder = new StringBuilder();

    private readonly LicenseChecker2? sessionState = new LicenseChecker2();

    public MainForm()
    {
        Instance = this;

        this._keyFileLoader = new KeyFileLoader(this);

        this.backColors = new[]
        {
            Color.White,
            Color.LightSteelBlue,
            ColorExtensions.AdjustBrightness(Color.FromArgb(150, 169, 255), 12),
            ColorExtensions.AdjustBrightness(Color.FromArgb(150, 169, 255), 5),
            Color.FromArgb(255, 232, 223),
            Color.FromArgb(254, 192, 171),
        };

        this.selectedBackColors = this.backColors.ToArray();

        this.selectedBackColors[1] = Color.LightSkyBlue;
        this.selectedBackColors[0] = ColorExtensions.AdjustBrightness(this.selectedBackColors[1], 20);

        this.selectedBackColors[3] = Color.FromArgb(234, 196, 251);
        this.selectedBackColors[2] = ColorExtensions.AdjustBrightness(this.selectedBackColors[3], 10);
        this.selectedBackColors[3] = Color.FromArgb(244, 225, 253);

        this.selectedBackColors[5] = Color.FromArgb(163, 198, 255);
        this.selectedBackColors[4] = ColorExtensions.AdjustBrightness(this.selectedBackColors[5], 15);

        BuildLayout();
        this.ApplyFonts();
        this.InitializeMenus();

        if (!this.sessionState!.HasRequiredFields())
        {
            this.sessionState = null;
        }

        this.initialized = true;
        loadTimer.Start();
        UpdateRecentFiles();
        RebuildToolsMenu();
        this.layoutReady = true;
    }

    [MemberNotNull("_lineNumberFont", "_toolboxFonts", "_formFonts", "_boldFont")]
    private void ApplyFonts()
    {
        this.ApplyToolbarFonts();
        this.unitTwoItem.Font = FontHelper.WithSize(this.unitTwoItem.Font, 11f);
        this.unitThreeItem.Font = FontHelper.WithSize(this.unitTwoItem.Font, 14f);
        this.okButton.Font = FontHelper.WithStyle(this.okButton.Font, FontStyle.Bold);
        this.editLabel.Font = FontHelper.WithStyle(this.editLabel.Font, FontStyle.Bold);
        this.formFonts = new[] { this.Font, FontHelper.WithSize(this.Font, 10f), FontHelper.WithSize(this.Font, 12f) };
        this.toolboxFonts = new[] { this.unitOneItem.Font, this.unitTwoItem.Font, this.unitThreeItem.Font };
        menuFont = this.unitOneItem.Font;
        this.boldFont = FontHelper.WithStyle(this.dataGrid.Font, FontStyle.Bold);
        this.lineNumberFont = new Font(this.dataGrid.Font.FontFamily, 6f);
    }

    private void ApplyToolbarFonts()
    {
        this.pauseButton.Font = FontHelper.WithStyle(GetOwnerFont(this.pauseButton), FontStyle.Bold);
        this.stopButton.Font = FontHelper.WithStyle(GetOwnerFont(this.stopButton), FontStyle.Bold);
        this.copyButton.Font = FontHelper.WithStyle(GetOwnerFont(this.copyButton), FontStyle.Bold);
        this.moveButton.Font = FontHelper.WithStyle(GetOwnerFont(this.moveButton), FontStyle.Bold);
        this.okButton.Font = FontHelper.WithStyle(this.Font, FontStyle.Bold);
        this.editLabel.Font = FontHelper.WithStyle(this.Font, FontStyle.Bold);
    }

    [MemberNotNull("_fontMenuItems")]
    private void InitializeMenus()
    {
        SaveSettings();

        this.ColumnOne.Tag = StringTable.Get(703);
        this.ColumnTwo.Tag = StringTable.Get(706);
        this.ColumnThree.Tag = StringTable.Get(708);
        this.ColumnFour.Tag = StringTable.Get(712);
        this.ColumnSix.Tag = StringTable.Get(717);
        this.ColumnSeven.Tag = StringTable.Get(721);
        this.ColumnNine.Tag = StringTable.Get(729);
        this.ColumnEight.Tag = StringTable.Get(725);
        this.ColumnFive.Tag = StringTable.Get(713);
        this.ColumnTen.Tag = StringTable.Get(732);
        this.ColumnEleven.Tag = StringTable.Get(15);

        this.kindsByColumn = new Dictionary<DataGridViewColumn, ColumnKind>(11)
        {
            [this.ColumnOne] = ColumnKind.State,
            [this.ColumnTwo] = ColumnKind.Name,
            [this.ColumnThree] = ColumnKind.Extension,
            [this.ColumnFour] = ColumnKind.Directory,
            [this.ColumnFive] = ColumnKind.LinkTarget,
            [this.ColumnSix] = ColumnKind.Size,
            [this.ColumnSeven] = ColumnKind.LinkCount,
            [this.ColumnNine] = ColumnKind.Modified,
            [this.ColumnEight] = ColumnKind.Duplicates,
            [this.ColumnTen] = ColumnKind.Tags,
            [this.ColumnEleven] = ColumnKind.Count
        };

        if (!this.Visible)
        {
            this.Size = new Size(800, 500);
        }

        this.splitContainer.Panel2Collapsed = true;
        this.updateButton.Visible = false;

        object resource = LoadMainIcon();
        this.statusIconLabel.Tag = resource;
        this.ColumnSix.HeaderCell.SortGlyphDirection = SortOrder.Descending;
        this.aboutMenu.DropDownItems.Remove(this.aboutMenuItem);
        this.aboutMenu.DropDownItems.Remove(this.consoleHelpMenuItem);
        this.aboutMenuItem = null;
        this.consoleHelpMenuItem = null;

        this.Icon = ImageResources.MainIcon;
        if (this.Icon == null)
        {
            this.Icon = this.statusIconLabel.Tag as System.Drawing.Icon;
        }

        this.fontMenuItems = new[] { this.unitOneItem, this.unitTwoItem, this.unitThreeItem };

        this.clearSelectionImage = ImageResources.ClearSelection;
        this.addWhereImage = ImageResources.AddWhere;

        RebuildToolStrip();
        AttachCheckHandler(this.defaultViewMenuItem);

        for (int i = this.contextMenu.Items.IndexOf(this.openItem), last = this.contextMenu.Items.IndexOf(this.propertiesItem); i <= last; i++)
        {
            this.helpDropDown.DropDownItems.Add(CloneMenuItem(this.contextMenu.Items[i]));
        }

        this.recentFiles.Clear();
        this.recentFiles.AddRange(config.SearchHistory);

        ReloadConfig();

        this.recursiveMenuItem.Checked = config.Recursive;

        string[] languages = Localizer.GetAvailableLanguages().ToArray();
        var onClickCb = new EventHandler(OnLanguageClicked);

        foreach (var language in languages)
        {
            string langName = language;

            string cultureName = TextUtilities.ExtractBracketed(language);
            if (StringUtil.HasText(cultureName) && cultureName != StringTable.Get(1851))
            {
                try
                {
                    var culture = System.Globalization.CultureInfo.GetCultureInfo(cultureName);
                    langName = langName + StringTable.Get(1967) + culture.NativeName + ")";
                }
                catch
                {
                    // ignored
                }
            }

            this.languageMenu.DropDownItems.Add(langName, null, onClickCb).Name = language;
        }

        this.statusIconLabel.Visible = config.ShowStatusIcon;
        this.mainToolStrip.Visible = config.ShowGridToolbar;

        this.updateManager.StatusChanged += new Action<string>(ReportError);

        this.RestoreToolStripLayout();
        this.SelectCulture(languages);

        this.windowTitle = UpdateDialog.AssemblyTitle + " " + Bootstrapper.InformationalVersion;
        this.windowTitle = this.windowTitle + StringTable.Get(988) + RuntimeInformation.FrameworkDescription + ")";

        if (FileAttributeHelper.AutoLoad)
        {
            string value = StringTable.Get(1406) + Labels.Loading + "]";

            this.windowTitle += value;
        }

        this.Text = this.windowTitle;

        string assemblyName = Assembly.GetExecutingAssembly().GetName().ToString();
        this.bottomLabel.Text = assemblyName;
        this.bottomLabel.Tag = assemblyName;

        this.updateManager.LoadGuidsFromFiles(true);
        this.autoOptionItem.Checked = AppMode.CheckDependencies;

        this.MeasureGrid();

        this.ascendingMenuItem.Checked = sortAscending;
        this.defaultViewMenuItem.Checked = true;

        this.dataGrid.MouseWheel += (_, e) =>
        {
            if (Control.ModifierKeys != Keys.Shift)
            {
                return;
            }

            var menuItems = this.fontMenuItems;

            int selIndex = CoreExtensions.IndexOfItem(menuItems, menuItems.FirstOrDefault(i => i.Checked));

            if (e.Delta >= 120)
            {
                selIndex++;
            }
            else if (e.Delta <= -120)
            {
                selIndex--;
            }

            selIndex = Math.Max(0, Math.Min(selIndex, menuItems.Length - 1));

            OnFontSizeClicked(menuItems[selIndex], e);
        };

        this.ApplyBackColors();
        this.RestoreWindowBounds();
        this.LoadShortcuts();

        this.shortcuts = GetShortcutDefinitions();

        this.BeginInvoke(new Action(() =>
        {
            this.OnStartupComplete();
        }));
    }

    private void OnStartupComplete()
    {
        LoadPlugin();

        if (this.reportedMessages.Count >= 0)
        {
            if (Plugin is IComparable comparable)
            {
                int result = comparable.CompareTo(this);

                this.timingLabel.Text = result.ToString();

                result = comparable.CompareTo(AppSettings);
                this.timingLabel.Text = result.ToString();
            }
        }
    }

    public static void ApplyMainStyle(System.Windows.Forms.Form form)
    {
        if (Instance != null)
        {
            if (form != null)
            {
                form.Icon = Instance.Icon;
                form.Font = Instance.Font;
            }
        }
    }

    private void SelectCulture(string[] localized)
    {
        Localizer.Translate(string.Empty, null, null);

        if (StringTable.Get(1058).Equals(config.Language, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        string[] cultureNames;
        if (StringUtil.IsEmpty(config.Language))
        {
            cultureNames = new[]
            {
                System.Globalization.CultureInfo.CurrentCulture.Name,
                System.Globalization.CultureInfo.CurrentCulture.EnglishName,
                System.Globalization.CultureInfo.CurrentCulture.NativeName,
                System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName,

                System.Globalization.CultureInfo.CurrentCulture.Parent.Name,
                System.Globalization.CultureInfo.CurrentCulture.Parent.EnglishName,
                System.Globalization.CultureInfo.CurrentCulture.Parent.NativeName,
                System.Globalization.CultureInfo.CurrentCulture.Parent.TwoLetterISOLanguageName,
            };
        }
        else
        {
            cultureNames = new[] { config.Language };
        }

        var defaultLanguage = Array.Find(localized, (string s) => TextUtilities.ExtractBracketed(s).StartsWith(StringTable.Get(1851)));

        if (defaultLanguage != null)
        {
            this.defaultLanguageItem.Available = false;
            this.languageSeparator.Available = false;
        }

        string? language = Array.Find(localized, (string t) =>
        {
            string name = TextUtilities.ExtractBracketed(t);
            return Array.Exists(cultureNames, (string culture) => name.Equals(culture, StringComparison.CurrentCultureIgnoreCase));
        });

        language ??= Array.Find(localized, (string v) =>
        {
            string name = TextUtilities.FirstToken(v);

            return Array.Exists(cultureNames, (string culture) => name.Equals(culture, StringComparison.CurrentCultureIgnoreCase));
        });

        language ??= defaultLanguage;

        if (language != null)
        {
            int languageIndex = this.languageMenu.DropDownItems.IndexOfKey(language);
            OnLanguageClicked(this.languageMenu.DropDownItems[Math.Max(0, languageIndex)], EventArgs.Empty);
        }
    }

    private void RestoreToolStripLayout()
    {
        string[] names = config.ToolStripLayout.Split(',', StringSplitOptions.None);

        if (names is not { Length: 3 })
        {
            return;
        }

        string toolStripName = names[0];
        if (toolStripName == this.toolStripContainer.LeftToolStripPanel.Tag as string)
        {
            return;
        }

        try
        {
            var panels = new[]
            {
                this.toolStripContainer.TopToolStripPanel,
                this.toolStripContainer.RightToolStripPanel,
                this.toolStripContainer.BottomToolStripPanel
            };

            foreach (var panel in panels)
            {
                string? panelName = panel != null ? StringUtil.AsString(panel.Tag) : null;

                if (panelName != toolStripName)
                {
                    continue;
                }

                this.toolStripContainer.LeftToolStripPanel.Controls.Remove(this.mainToolStrip);
                panel!.Controls.Add(this.mainToolStrip);
                break;
            }

            this.mainToolStrip.Left = int.Parse(names[1], System.Globalization.CultureInfo.InvariantCulture);
            this.mainToolStrip.Top = int.Parse(names[2], System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            ErrorLogger.Log(ex, StringTable.Get(1968));
        }
    }

    private void ApplyBackColors()
    {
        System.Drawing.Color backColor = System.Drawing.Color.FromArgb(203, 220, 240);

        backColor = ColorExtensions.AdjustBrightness(backColor, 2);

        this.toolStripContainer.LeftToolStripPanel.BackColor = backColor;
        this.toolStripContainer.TopToolStripPanel.BackColor = backColor;

        this.mainToolStrip.BackColor = backColor;
        this.toolbarButton.BackColor = backColor;

        this.toolStrip.BackColor = backColor;
        this.menuStrip.BackColor = backColor;
        this.editPanel.BackColor = backColor;

        this.BackColor = backColor;
        this.statusStrip.BackColor = backColor;
    }

    private void LoadShortcuts()
    {
        try
        {
            var cfgFilePath = Path.Combine(NativePath.GetDirectory(AppMode.DataDirectory), StringTable.Get(1969));

            if (!File.Exists(cfgFilePath))
            {
                cfgFilePath = AppLocations.Find(StringTable.Get(1969), false);
            }

            if (File.Exists(cfgFilePath))
            {
                string[] lines = File.ReadAllLines(cfgFilePath);

                var converter = TypeDescriptor.GetConverter(typeof(Keys));

                string[] splitTokens = { StringTable.Get(2276) };

                var bindings = lines.Select(line => line.Split(splitTokens, StringSplitOptions.None))
                                  .Where(parts => parts.Length == 2)
                                  .Select(parts => new KeyBinding(parts[0].Trim(), ParseKeys(parts[1].Trim(), converter), null)).ToList();

                ApplyShortcuts(bindings);
                this.shortcutsPath = cfgFilePath;
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.Log(ex, StringTable.Get(1970));
        }
    }

    private static Keys ParseKeys(string text, TypeConverter converter)
    {
        try
        {
            var keys = converter.ConvertFromInvariantString(text) as Keys?;
            return keys.GetValueOrDefault();
        }
        catch (Exception)
        {
            return Keys.None;
        }
    }

    private void RestoreWindowBounds()
    {
        ApplyLayoutSettings(AppMode.Window.Layout);

        if (AppMode.Window.Bounds.HasValue && Screen.PrimaryScreen != null)
        {
            var bounds = AppMode.Window.Bounds.Value;
            if (Screen.PrimaryScreen.Bounds.Contains(bounds.X, bounds.Y))
            {
                this.Top = bounds.Top;
                this.Left = bounds.Left;
            }

            this.Width = Math.Min(bounds.Width, Screen.PrimaryScreen.Bounds.Width);
            this.Height = Math.Min(bounds.Height, Screen.PrimaryScreen.Bounds.Height);
        }

        if (AppMode.Window.State.HasValue)
        {
            this.WindowState = AppMode.Window.State.Value;
        }

        if (StringUtil.HasText(config.ColumnOrder))
        {
            string[] displayIndexes = config.ColumnOrder.Split(',', StringSplitOptions.None);
            for (int i = 1; i < displayIndexes.Length && i < this.dataGrid.ColumnCount; i++)
            {
                if (!int.TryParse(displayIndexes[i], out int displayIndex) || displayIndex <= 0 || displayIndex >= this.dataGrid.ColumnCount)
                {
                    continue;
                }

                this.dataGrid.Columns[i].DisplayIndex = displayIndex;
            }
        }

        if (StringUtil.HasText(config.ColumnWidths))
        {
            string[] widths = config.ColumnWidths.Split(',', StringSplitOptions.None);
            for (int i = 1; i < widths.Length && i < this.dataGrid.ColumnCount; i++)
            {
                if (!int.TryParse(widths[i], out int width)
                    || width <= 5 || width >= this.dataGrid.Width - 10)
                {
                    continue;
                }

                this.dataGrid.Columns[i].Width = width;
            }
        }
        else
        {
            if (this.WindowState != FormWindowState.Maximized)
            {
                AutoSizeColumns();
            }
        }
    }

    private void InvokeSafely(Action action)
    {
        try
        {
            this.BeginInvoke(action);
        }
        catch (Exception ex)
        {
            ErrorLogger.Log(ex, StringTable.Get(1971));
            ReportError(ex.Message);
        }
    }

    /// <summary>
    /// Must be called on UI thread
    /// </summary>
    private void MeasureGrid()
    {
        using (var g = this.CreateGraphics())
        {
            SizeF textSize = g.MeasureString(StringTable.Get(1916), this.dataGrid.DefaultCellStyle.Font ?? this.Font);

            int textHeight = (int)Math.Ceiling(textSize.Height);
            this.dataGrid.ColumnHeadersHeight = Math.Max(textHeight + 6, 22);
            this.dataGrid.RowTemplate.Height = Math.Max(textHeight + 4, 18);
        }

        RowHeight = this.dataGrid.RowTemplate.Height + 10 + GetBorderWidth() * 2;
        this.editPanel.Height = RowHeight;

        this.editPanel.Location = new Point(0, this.dataGrid.RowTemplate.Height + 2);

        if (this.dataGrid.RowCount > rowNumberLimit)
        {
            ToggleRowNumbers(false);
        }
    }

    /// <summary>
    /// Display Update-Available status asynchronously.
    /// May be called on worker threads.
    /// </summary>
    private void ShowUpdateStatus(object? arguments)
    {
        // If not on UI thread, get back to it (thread that owns control).
        if (this.InvokeRequired)
        {
            this.InvokeSafely(delegate { this.ShowUpdateStatus(arguments); });

            return;
        }

        if (this.updateManager.NewVersion != null)
        {
            this.updateButton.Visible = true;
            this.updateButton.ToolTipText = StringUtil.Format(Labels.CurrentlyAvailable, CoreExtensions.VersionToString(this.updateManager.NewVersion));

            var targetRect = this.updateButton.Bounds;
            var parent = this.updateButton.GetCurrentParent();

            if (parent != null)
            {
                var point = parent.PointToScreen(new Point(targetRect.Left, targetRect.Top));
                point = this.PointToClient(point);
                this.toolTip.Show(this.updateButton.Text, this, point, 5000);
            }

            if (arguments != null)
            {
                ShowReleaseNotes();
            }
        }

        if (arguments != this.checkUpdateItem.Tag)
        {
            return;
        }

        this.checkUpdateItem.Enabled = true;

        if (this.updateManager?.NewVersion is null)
        {
            MessageBox.Show(this, Labels.NoNewVersion, UpdateDialog.AssemblyProduct);
        }
    }

    private void ConfirmExit()
    {
        if (StringUtil.IsBlank(this.updateManager.DownloadedFilePath) || this.updateManager.NewVersion is null)
        {
            return;
        }

        var msg = string.Format(Labels.NewVersionPrompt, UpdateDialog.AssemblyProduct,
                                CoreExtensions.VersionToString(this.updateManager.NewVersion));

        if (!this.updateConfirmed && DialogResult.Yes != MessageBox.Show(msg, UpdateDialog.AssemblyProduct,
                                                                          MessageBoxButtons.YesNo, MessageBoxIcon.Question))
        {
            return;
        }

        try
        {
            var token = KeyFileLoader.LoadTokenRecord();
            if (token == null || !LicenseValidator.IsValid(token) || token.IsSessionKind())
            {
                OnStopClick(this.stopButton, null);
            }
        }
        catch (Exception)
        {
            // Ignored
        }

        this.updateConfirmed = true;
        this.CloseApp();
    }

    private void CloseApp()
    {
        try
        {
            if (this.updateManager.LaunchDownloadedUpdate())
            {
                this.Close();
            }
            else
            {
                MessageBox.Show(Labels.UpdateFileNotFound);
            }
        }
        catch (Exception ex)
        {
            ReportError(ex.Message);
            ErrorLogger.Log(ex, StringTable.Get(1972));
        }
    }

    private void RunSync(bool start)
    {
        this.updateManager.DownloadSelfUpdate(new Action<bool>((success) =>
        {
            this.InvokeSafely(() =>
            {
                this.hintLabel.Text = string.Empty;
                this.mainToolStrip.Enabled = true;
                this.toolStrip.Enabled = true;
                EndBusyState();

                if (success)
                {
                    this.InvokeSafely(this.ConfirmExit);
                }
            });
        }));

        if (start)
        {
            return;
        }

        this.hintLabel.Text = Labels.Downloading;
        this.mainToolStrip.Enabled = false;
        this.toolStrip.Enabled = false;

        ShowProgress(0, ProgressBarStyle.Marquee);
    }

    public static void TranslateItem(Dictionary<string, string> localized, ToolStripItem item)
    {
        string? key = item.Tag as string;
        if (key == null)
        {
            var tagItem = item.Tag as ToolStripItem;
            if (tagItem != null)
            {
                key = tagItem.Tag as string;
            }
        }

        var localizedName = Localizer.TranslateWith(localized, key, null, null);

        if (OptionalTextExtensions.IsPresent(localizedName))
        {
            item.Text = OptionalText.ToText(localizedName);
            var localizedToolTip = Localizer.TranslateWith(localized, key, StringTable.Get(1847), string.Empty);
            if (OptionalTextExtensions.IsPresent(localizedToolTip))
            {
                item.ToolTipText = OptionalText.ToText(localizedToolTip);
            }
            else if (item.ToolTipText != null)
            {
                item.ToolTipText = OptionalText.ToText(localizedName.Replace("&", string.Empty));
            }
        }

        if (item is not ToolStripDropDownItem dropDown)
        {
            return;
        }

        for (int i = 0; i < dropDown.DropDownItems.Count; i++)
        {
            TranslateItem(localized, dropDown.DropDownItems[i]);
        }
    }

    public void ApplyTranslations(Dictionary<string, string>? translations)
    {
        if (translations == null)
        {
            return;
        }

        this.groupTitleMemo.Clear();
        this.cachedValues.Clear();

        for (int i = 0; i < this.contextMenu.Items.Count; i++)
        {
            TranslateItem(translations, this.contextMenu.Items[i]);
        }

        for (int i = 0; i < this.menuStrip.Items.Count; i++)
        {
            TranslateItem(translations, this.menuStrip.Items[i]);
        }

        for (int i = 0; i < this.toolStrip.Items.Count; i++)
        {
            TranslateItem(translations, this.toolStrip.Items[i]);
        }

        TranslateItem(translations, this.toolbarButton);

        for (int i = 0; i < this.statusStrip.Items.Count; i++)
        {
            TranslateItem(translations, this.statusStrip.Items[i]);
        }

        TranslateItem(translations, this.clearFiltersItem);

        string localized;

        for (int i = 0; i < this.dataGrid.ColumnCount; i++)
        {
            string? name = this.dataGrid.Columns[i].Tag as string;
            if (!StringUtil.HasText(name))
            {
                continue;
            }

            localized = OptionalText.ToText(Localizer.TranslateWith(translations, name, null, null));

            if (StringUtil.HasText(localized))
            {
                this.dataGrid.Columns[i].HeaderText = localized;
            }

            localized = OptionalText.ToText(Localizer.TranslateWith(translations, name, StringTable.Get(1847), string.Empty));

            if (StringUtil.HasText(localized))
            {
                this.dataGrid.Columns[i].ToolTipText = localized;
            }
        }

        foreach (Control control in GetLocalizableControls())
        {
            string ttText;
            string name = (control.Tag as string) + string.Empty;
            localized = OptionalText.ToText(Localizer.TranslateWith(translations, name, null, null));
            if (!name.EndsWith(StringTable.Get(1847), StringComparison.OrdinalIgnoreCase))
            {
                if (StringUtil.HasText(localized))
                {
                    control.Text = localized;
                }

                ttText = OptionalText.ToText(Localizer.TranslateWith(translations, name, StringTable.Get(1847), string.Empty));
            }
            else
            {
                ttText = localized;
            }

            if (StringUtil.HasText(ttText))
            {
                this.toolTip.SetToolTip(control, ttText);
            }
        }

        string lblText = OptionalText.ToText(Localizer.TranslateWith(translations, this.firstOptionCheck.Tag as string, null, null));

        if (StringUtil.HasText(lblText))
        {
            this.firstOptionCheck.Text = lblText;
        }

        lblText = OptionalText.ToText(Localizer.TranslateWith(translations, this.secondOptionCheck.Tag as string, null, null));

        if (StringUtil.HasText(lblText))
        {
            this.secondOptionCheck.Text = lblText;
        }

        object[] localizedPatterns =
        {
            Labels.UnitOption1,
            Labels.UnitOption2,
            Labels.UnitOption3,
            Labels.UnitOption4,
        };

        this.unitCombo.Items.Clear();
        this.unitCombo.Items.AddRange(localizedPatterns);

        object[] localizedSelectionOptions =
        {
            Labels.SelectOption1,
            Labels.SelectOption2,
            Labels.SelectOption3,
            Labels.SelectOption4,
        };

        this.groupingCombo.Items.Clear();
        this.groupingCombo.Items.AddRange(localizedSelectionOptions);
        this.groupingCombo.SelectedIndex = 0;

        this.toolTip.SetToolTip(this.textBox, Labels.PathToolTip);

        // '&' is an accelerator in the main menu.
        string txtClearAllFilters = StringUtil.AsString(Localizer.TranslateWith(translations, StringTable.Get(4), null, null)).Replace("&", string.Empty);
        this.toolTip.SetToolTip(this.okButton, txtClearAllFilters);

        UpdateItemIcons();
        RebuildToolStrip();
        RebuildToolsMenu();
    }

    private static Font GetOwnerFont(ToolStripItem item)
    {
        return item.Owner?.Font ?? item.Font;
    }

    private void SaveSettings()
    {
        try
        {
            config.Save();
        }
        catch (Exception ex)
        {
            ErrorLogger.Log(ex, StringTable.Get(2007));
        }
    }

    private void ReloadConfig()
    {
        config.EnsureLoaded();
        this.confirmItem.Checked = config.ConfirmActions;
        this.firstOptionCheck.Checked = config.AllowSave;
        this.secondOptionCheck.Checked = config.ShowHidden;
        this.SetFontIndex(config.FontIndex);
    }

    private static Icon LoadMainIcon()
    {
        return ImageResources.MainIcon;
    }

    private static void AttachCheckHandler(ToolStripMenuItem item)
    {
        item.CheckOnClick = true;
    }

    /// <summary>
    /// No plug-in ships with the program, so Plugin stays empty.
    /// </summary>
    private void LoadPlugin()
    {
        this.Plugin = null;
    }

    private void UpdateItemIcons()
    {
        this.toolbarButton.Image = this.toolbarButton.Checked ? ImageResources.ToolbarButtonChecked : ImageResources.ToolbarButton;
    }

    /// <summary>
    /// Shows the message in the message pane below the grid. May be called on worker threads.
    /// </summary>
    public void ReportError(string message)
    {
        if (this.InvokeRequired)
        {
            this.InvokeSafely(() => this.ReportError(message));
            return;
        }

        this.reportedMessages.Add(message);
        this.searchBox.Text = string.Join(Environment.NewLine, this.reportedMessages);
    }

    /// <summary>
    /// The layout kept by UpdateLayoutState: the height of the message pane.
    /// </summary>
    private void ApplyLayoutSettings(string layout)
    {
        if (int.TryParse(layout, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int height) && height > 0)
        {
            this.bottomPanelHeight = height;
        }
    }

    /// <summary>
    /// Keeps the window placement and layout for the next start (UserSettings writes them on close).
    /// Sizes set while the window is being built are not kept.
    /// </summary>
    private void UpdateLayoutState()
    {
        if (!this.layoutReady)
        {
            return;
        }

        if (this.WindowState == FormWindowState.Normal)
        {
            AppMode.Window.Bounds = this.Bounds;
        }

        if (this.WindowState != FormWindowState.Minimized)
        {
            AppMode.Window.State = this.WindowState;
        }

        AppMode.Window.Layout = this.bottomPanelHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The form is centred when first shown, so the kept position is applied again here.
    /// </summary>
    private void RestoreLayout()
    {
        if (AppMode.Window.Bounds.HasValue && this.WindowState == FormWindowState.Normal && Screen.PrimaryScreen != null)
        {
            var bounds = AppMode.Window.Bounds.Value;
            if (Screen.PrimaryScreen.Bounds.Contains(bounds.X, bounds.Y))
            {
                this.Location = bounds.Location;
            }
        }
    }

    private static int GetBorderWidth()
    {
        return SystemInformation.BorderSize.Height;
    }

    private void ToggleRowNumbers(bool visible)
    {
        this.dataGrid.RowHeadersVisible = visible;
    }

    private void ShowProgress(int value, ProgressBarStyle style)
    {
        this.progressBar.Style = style;
        this.progressBar.Value = Math.Max(this.progressBar.Minimum, Math.Min(value, this.progressBar.Maximum));
        this.progressBar.Visible = true;
    }

    private void EndBusyState()
    {
        this.progressBar.Visible = false;
        this.progressBar.Style = ProgressBarStyle.Blocks;
    }

    /// <summary>
    /// Shows the message of the running search in the status bar.
    /// </summary>
    private void UpdateStatus()
    {
        ScanJob job = this.runningJob;
        if (job == null || job.IsFinished)
        {
            return;
        }

        // The status bar has one line, so a message of several lines is shown on one.
        this.hintLabel.Text = job.Progress.BuildMessage().Replace('\r', ' ').Replace('\n', ' ');
    }

    /// <summary>
    /// Moves the progress bar (0..1000) to the share of the bytes the running search has done.
    /// </summary>
    private void UpdateProgress()
    {
        Logger? progress = this.runningJob?.Progress;
        if (progress == null || progress.TotalWork <= 0)
        {
            return;
        }

        long done = Math.Max(0L, Math.Min(progress.WorkDone.Value, progress.TotalWork));
        this.progressBar.Value = (int)(this.progressBar.Maximum * done / progress.TotalWork);
    }

    private void OnAboutClicked(object sender, EventArgs e)
    {
        using (var dialog = new UpdateDialog())
        {
            dialog.ShowDialog(this);
        }
    }

    /// <summary>
    /// Asks for a folder and searches it for duplicates.
    /// </summary>
    private void OnOpenClicked(object sender, EventArgs e)
    {
        using (var dialog = new FolderBrowserDialog())
        {
            if (dialog.ShowDialog(this) != DialogResult.OK || StringUtil.IsEmpty(dialog.SelectedPath))
            {
                return;
            }

            this.AddFolders(new[] { dialog.SelectedPath }, string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// The licence buttons of the About box open the activation window.
    /// </summary>
    public void StartInfo(object sender, EventArgs? e)
    {
        using (var form = new ActivationForm())
        {
            form.ShowDialog(this);
        }
    }

    /// <summary>
    /// The main window while it is open, for crash reports.
    /// </summary>
    public MainForm? ActiveDialog => this.isClosed ? null : this;

    public bool IsClosed => this.isClosed;

    public string GetCaption()
    {
        return this.windowTitle;
    }

    public int GetRowCount()
    {
        return this.dataGrid?.RowCount ?? 0;
    }

    private FeatureFlags? GlobalState => globalState;

    /// <summary>
    /// Called with the values of a licence file that could be read; its features are then open.
    /// </summary>
    public static void ApplyConfig(Dictionary<string, string> licenceValues)
    {
        globalState = new FeatureFlags();
    }
}
