/*
 * Part of the main window: control and state fields, properties that forward to AppSettings, the
 * grid and AppMode.Default, and the icon and text caches used when drawing the grid. File icons
 * are looked up by lowercased path in iconsByPath and category icons by Category in
 * iconsByCategory. On a miss the icon is loaded from IconFactory; unless IconCachesFull reports
 * the combined hash caches over the limit, it is then deduplicated by a hash of its saved bytes in
 * iconsByHash or categoryIconsByHash. ClearIconCaches empties all four maps and disposes the
 * deduplicated file icons. Size, date, group-title and count text are kept in small memos so
 * repeated values are not formatted again.
 */
#region Using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

#endregion

internal sealed partial class MainForm : Form, ILocalizable, IThemeable, IShortcutHost
{
    /// <summary>
    /// Icons handed out earlier from iconsByPath are among those disposed here, so a caller that
    /// still holds one after this call holds a disposed icon. Category icons handed out earlier
    /// stay usable because they are not disposed.
    /// </summary>
    public int ClearIconCaches()
    {
        // The lookup maps are emptied before any icon is disposed, so lookups stop handing out
        // icons that the loop below is about to dispose. Each value in iconsByPath is an instance held in
        // iconsByHash, so those values are disposed through iconsByHash. The icons in categoryIconsByHash are IconFactory's cached
        // instances, so categoryIconsByHash is only emptied.
        iconsByPath.Clear();
        iconsByCategory.Clear();
        // This is the same sync root that AddToSecondaryIconCache locks, so a concurrent add
        // either finishes before the clear or runs after it, never halfway through.
        lock (CoreExtensions.GetSyncRoot(categoryIconsByHash))
        {
            categoryIconsByHash.Clear();
        }
        lock (CoreExtensions.GetSyncRoot(iconsByHash))
        {
            foreach (var pair in iconsByHash)
            {
                try
                {
                    // A failing Dispose is swallowed so the remaining icons are still disposed,
                    // iconsByHash is still cleared and the count is still returned.
                    pair.Value?.Dispose();
                }
                catch {}
            }

            // The returned value is the number of iconsByHash entries before clearing.
            var result = iconsByHash.Count;
            iconsByHash.Clear();
            return result;
        }
    }

    /// <summary>
    /// GetFileIcon and GetCategoryIcon read this before adding. When it is true they return a
    /// freshly loaded icon that is stored in no map.
    /// </summary>
    private bool IconCachesFull
    {
        get
        {
            // iconsByHash is read first under its own lock; when it alone exceeds the limit, the getter
            // returns without touching categoryIconsByHash.
            var count = 0;
            var iconsLock = CoreExtensions.GetSyncRoot(iconsByHash);
            var iconsLockTaken = false;
            try
            {
                // The ref flag makes the finally block call Exit only when Enter really took the
                // lock. The early return inside try still passes through finally, so the lock is
                // released on that path too.
                Monitor.Enter(iconsLock, ref iconsLockTaken);
                count = iconsByHash.Count;
                if (count > _iconCacheMaxEntries)
                {
                    return true;
                }
            }
            finally
            {
                if (iconsLockTaken)
                {
                    Monitor.Exit(iconsLock);
                }
            }

            // The two locks are never held at the same time, so the total adds counts read at two
            // different moments. A clear or add that runs between the reads can make the sum
            // differ from the true combined size by those entries.
            var categoryIconsLock = CoreExtensions.GetSyncRoot(categoryIconsByHash);
            var categoryIconsLockTaken = false;
            try
            {
                Monitor.Enter(categoryIconsLock, ref categoryIconsLockTaken);
                count += categoryIconsByHash.Count;
            }
            finally
            {
                if (categoryIconsLockTaken)
                {
                    Monitor.Exit(categoryIconsLock);
                }
            }

            // Example: 1500 entries in iconsByHash and 600 in categoryIconsByHash give 2100 > 2000, so true; 1400 and 600
            // give exactly 2000, so false.
            return count > _iconCacheMaxEntries;
        }
    }

    #region Fields

    /// <summary>
    /// Bound on the combined entry count of iconsByHash and categoryIconsByHash, compared with &gt;. The check runs before
    /// an add, so the caches settle at 2001 entries, or a few more when calls race.
    /// </summary>
    private const int _iconCacheMaxEntries = 2000;
    /// <summary>
    /// Together with lastSizeSum and lastFileSize, this forms a one-entry memo for FormatSizePair.
    /// All three are static, so every MainForm shares them.
    /// </summary>
    private static string? _sizePairText;
    /// <summary>
    /// Static one-entry memo behind GetSizeText, keyed by byte count and shared across instances.
    /// </summary>
    private static readonly LastValueMemo<long, string> sizeTextMemo = new LastValueMemo<long, string>();
    private static long lastSizeSum;
    private static long lastFileSize;
    /// <summary>
    /// Static one-entry memo behind FormatDate, keyed by the DateTime passed in, not by the
    /// converted local time.
    /// </summary>
    private static readonly LastValueMemo<DateTime, string> dateTextMemo = new LastValueMemo<DateTime, string>();
    /// <summary>
    /// This memo is per instance because FormatGroupTitle is an instance method and builds its text
    /// through the instance's FormatCount.
    /// </summary>
    private readonly LastValueMemo<int, string> groupTitleMemo = new LastValueMemo<int, string>();

    private Pen? _arrowPen;
    private Icon? _appIcon;
    private Image? _image;

    private const string APPSETTINGS_SHORTCUTS_CFG = "shortcuts.cfg";

    private const string COLORS_CFG = "1";
    private bool _turboMode;

    /// <summary>
    /// Backing field for Instance. Only code inside MainForm can assign it, through the private
    /// setter.
    /// </summary>
    private static MainForm? _instance;

    private string? _tempWindowMode;
    private bool _initiallyMaximized;
    private bool _focusShortcutsSelection;
    private bool _oppositeVisible;
    private Font? _fontRowDate;
    private Font[]? _fontsRowTitle;
    private Font[]? _fontsRowFolder;
    private Font? _contentFont;
    private Font? _fontSizeNumber;
    private ToolStripMenuItem[]? _insertPathClickHandler;
    private ToolStripMenuItem? _deleteFileMenuItem;
    private IconLoader? _iconLoader;
    private CustomLineCap? _customArrow;
    private int _modeGroupFileMenuCount;
    private int _groupColorCounter;
    private int _iconOpacity;
    private GridPathResolver? _pathResolver;
    private int _rowCount;

    /// <summary>
    /// Each of these arrays holds exactly two colors. The array references are readonly, but the
    /// elements can still be overwritten.
    /// </summary>
    private readonly Color[] _colorBg = new Color[2];
    private readonly Color[] _colorTitle = new Color[2];
    private string? _fileHash = string.Empty;
    private bool _gotMouseDown;

    private const string ExtToolPrefix = "ExtTool_";
    private StatusTranslator? _statusTranslator;
    private DialogTranslator? _dialogTranslator;
    private MenuTranslator? _menuTranslator;
    private ButtonTranslator? _buttonTranslator;
    private HeaderTranslator? _headerTranslator;
    private TitleTranslator? titleTranslator;
    private ToolTip? _toolTip;
    private ColumnState? _columnState;
    private bool allowEdit;
    private const int PaddingSize = 3;
    private const int MarginSize = 3;
    private bool _loaded;
    private static MethodInfo? clickInvoker;
    private EventHandler? _idleHandler;
    private bool _shown;
    private bool _closing;
    private bool _dirty;
    private bool _busy;

    private IContainer? components;
    private DataGridView dataGrid;
    private System.Windows.Forms.Timer secondTimer;
    private StatusStrip statusStrip;
    private ToolStripStatusLabel countCaptionLabel;
    private System.Windows.Forms.Timer refreshTimer;
    private CheckBox secondOptionCheck;
    private ContextMenuStrip contextMenu;
    private ToolStripMenuItem openItem;
    private ToolStripMenuItem openFolderItem;
    private ToolStripSeparator separatorOne;
    private ToolStripMenuItem renameItem;
    private ToolStripSeparator separatorTwo;
    private ToolStripMenuItem batchRenameItem;
    private ToolStripMenuItem extraItemOne;
    private ToolStripMenuItem extraItemTwo;
    private TextBox searchBox;
    private SplitContainer splitContainer;
    private ToolStripStatusLabel countLabel;
    private ToolStripStatusLabel sizeLabel;
    private ToolStripStatusLabel sizeCaptionLabel;
    private ToolStripStatusLabel statusLabel;
    private ToolStripStatusLabel selectedLabel;
    private ToolStripStatusLabel groupCaptionLabel;
    private ToolStripStatusLabel groupLabel;
    private ToolStripStatusLabel hintLabel;
    private ToolStripMenuItem extraItemThree;
    private ToolStripMenuItem filterModeItem;
    private ToolStripMenuItem filterModeAltItem;
    private ToolStripMenuItem undoItem;
    private ToolStripSeparator separatorThree;
    private ToolStripMenuItem confirmResetItem;
    private CheckBox firstOptionCheck;
    private ToolStripMenuItem confirmResetAltItem;
    private ToolStripMenuItem deleteCheckedItem;
    private ToolStripSeparator separatorFour;
    private ToolStripMenuItem deleteMarkedItem;
    private ToolStripMenuItem removeSelectedItem;
    private ToolStripMenuItem removeItem;
    private ToolStrip mainToolStrip;
    private ToolStripStatusLabel elapsedCaptionLabel;
    private SaveFileDialog saveDialog;
    private ToolStripSeparator separatorFive;
    private ToolStripContainer toolStripContainer;
    private ToolStripMenuItem exportItem;
    private ToolStripMenuItem applyOptionsItem;
    private ToolStripMenuItem toolsItem;
    private ToolStripProgressBar progressBar;
    private OpenFileDialog openDialog;
    private ToolStripMenuItem toolsSubItem;
    private ToolStripMenuItem copyMenu;
    private ToolStripMenuItem copyItem;
    private ToolStripMenuItem copyAltItem;
    private ToolStripSeparator separatorSix;
    private ToolStripMenuItem copyThirdItem;
    private ToolStripMenuItem copyTableItem;
    private ToolStripMenuItem modeItem;
    private ToolStripButton toolbarButton;
    private ToolStripSeparator separatorSeven;
    private ToolStripButton openButton;
    private ToolStripSeparator toolSeparatorOne;
    private ToolStripButton findButton;
    private ToolStrip toolStrip;
    private ToolTip toolTip;
    private ToolStripSeparator toolSeparatorTwo;
    private MenuStrip menuStrip;
    private ToolStripMenuItem includeMenu;
    private ToolStripMenuItem includeOnlyItem;
    private ToolStripMenuItem toggleHiddenItem;
    private ToolStripMenuItem columnsItem;
    private ToolStripMenuItem displayModeItem;
    private ToolStripMenuItem sortItem;
    private ToolStripMenuItem sortAltItem;
    private ToolStripMenuItem toggleHiddenAltItem;
    private ToolStripMenuItem groupItem;
    private ToolStripSeparator toolSeparatorStart;
    private ToolStripMenuItem excludeMenu;
    private ToolStripMenuItem excludeOnlyItem;
    private ToolStripMenuItem refreshItem;
    private ToolStripMenuItem resetItem;
    private ToolStripMenuItem propertiesItem;
    private ToolStripMenuItem clearFiltersItem;
    private Panel gridPanel;
    private ToolStripSeparator toolSeparatorThree;
    private ToolStripMenuItem scanItem;
    private ToolStripSeparator toolSeparatorFour;
    private ToolStripButton updateButton;
    private ToolStripSeparator toolSeparatorFive;
    private ToolStripMenuItem scanRemovableItem;
    private ToolStripMenuItem fileMenu;
    private ToolStripMenuItem saveListItem;
    private ToolStripMenuItem openListItem;
    private ContextMenuStrip editorMenu;
    private ToolStripMenuItem fileExtraOne;
    private ToolStripMenuItem fileExtraTwo;
    private System.Windows.Forms.Timer delayTimer;
    private ToolStripMenuItem fileExtraThree;
    private ToolStripMenuItem recentItem;
    private ToolStripSeparator fileSeparatorOne;
    private ToolStripMenuItem exitItem;
    private ToolStripMenuItem selectMenu;
    private Panel editPanel;
    private Panel editorHost;
    private TableLayoutPanel editorLayout;
    private Label placeholderLabel;
    private ComboBox valueCombo;
    private TextBox textBox;
    private Button closeButton;
    private Panel sizePanel;
    private ComboBox unitCombo;
    private NumericUpDown numberBox;
    private TableLayoutPanel sizeLayout;
    private DateTimePicker datePicker;
    private ComboBox optionCombo;
    private PictureBox editorIcon;
    private Button okButton;
    private ContextMenuStrip columnMenu;
    private ToolStripMenuItem selectModeItem;
    private ToolStripButton filterButton;
    private ToolStripSeparator fileSeparatorTwo;
    private Panel bottomPanel;
    private Button clearSearchButton;
    private ToolStripSeparator menuSeparatorOne;
    private ToolStripMenuItem selectSortItem;
    private Panel optionsPanel;
    private ToolStripMenuItem selectSortAltItem;
    private ToolStripDropDownButton scanDropDown;
    private ToolStripMenuItem selectIncludeItem;
    private ToolStripMenuItem selectFolderItem;
    private ToolStripSeparator menuSeparatorTwo;
    private ToolStripMenuItem selectHiddenItem;
    private ToolStripMenuItem selectGroupItem;
    private ToolStripMenuItem selectColumnsItem;
    private ToolStripMenuItem selectRefreshItem;
    private ToolStripMenuItem selectPinItem;
    private ToolStripMenuItem selectLockItem;
    private ToolStripMenuItem selectViewItem;
    private ToolStripMenuItem selectExtraOne;
    private ToolStripMenuItem selectExtraTwo;
    private ToolStripMenuItem selectAllItem;
    private ToolStripMenuItem unselectMenu;
    private ToolStripMenuItem unselectModeItem;
    private ToolStripMenuItem unselectSortItem;
    private ToolStripMenuItem unselectSortAltItem;
    private ToolStripMenuItem unselectIncludeItem;
    private ToolStripMenuItem unselectFolderItem;
    private ToolStripMenuItem unselectHiddenItem;
    private ToolStripMenuItem unselectGroupItem;
    private ToolStripMenuItem unselectGroupAltItem;
    private ToolStripMenuItem unselectResetItem;
    private ToolStripMenuItem unselectViewItem;
    private ToolStripMenuItem unselectAllItem;
    private ToolStripMenuItem unselectPinItem;
    private ToolStripMenuItem unselectLockItem;
    private ToolStripMenuItem unselectExtraOne;
    private ToolStripMenuItem unselectExtraTwo;
    private ToolStripMenuItem unselectNoneItem;
    private ToolStripMenuItem themeMenuItem;
    private ToolStripDropDownButton helpDropDown;
    private ContextMenuStrip resetMenu;
    private ToolStripMenuItem markAllItem;
    private ToolStripMenuItem unmarkAllItem;
    private ToolStripMenuItem markCategoryItem;
    private ToolStripLabel locationLabel;
    private ToolStripMenuItem invertMarksItem;
    private ToolStripMenuItem markOneItem;
    private ToolStripStatusLabel elapsedLabel;
    private ToolStripStatusLabel remainingLabel;
    private Label editLabel;
    private ToolStripMenuItem markTwoItem;
    private Label bottomLabel;
    private ToolStripButton actionButton;
    private ToolStripMenuItem markThreeItem;
    private ToolStripSeparator languageSeparator;
    private ContextMenuStrip hintMenu;
    private ToolStripMenuItem markFourItem;
    private ToolStripMenuItem markFiveItem;
    private ContextMenuStrip shortcutMenu;
    private ToolStripMenuItem translateMarksItem;
    private ToolStripMenuItem optionsMenu;
    private ToolStripMenuItem languageMenu;
    private ToolStripMenuItem defaultLanguageItem;
    private ToolStripMenuItem sizeUnitMenu;
    private ToolStripMenuItem unitOneItem;
    private ToolStripMenuItem unitTwoItem;
    private ToolStripMenuItem unitThreeItem;
    private ToolStripStatusLabel memoryLabel;
    private System.Windows.Forms.Timer estimateTimer;
    private ContextMenuStrip emptyMenu;
    private TableLayoutPanel optionsLayout;
    private ComboBox groupingCombo;
    private Label timingLabel;
    private ToolStripMenuItem confirmItem;
    private ToolStripMenuItem autoOptionItem;
    private ToolStripMenuItem shortcutsItem;
    private ToolStripMenuItem toolsOptionItem;
    private ToolStripMenuItem aboutMenu;
    private ToolStripMenuItem aboutItem;
    private ToolStripMenuItem installedAppItem;
    private ToolStripMenuItem documentationItem;
    private ToolStripMenuItem supportItem;
    private ToolStripMenuItem checkUpdateItem;
    private Label groupingLabel;
    private ToolStripMenuItem updateDialogItem;
    private ToolStripMenuItem debugMenu;
    private ToolStripMenuItem debugItemOne;
    private ToolStripMenuItem debugItemTwo;
    private ToolStripMenuItem columnMenuItem;
    private ToolStripMenuItem resetMenuItem;
    private ToolStripMenuItem resetMenuAltItem;
    private ToolStripMenuItem hintMenuItem;
    private ToolStripSeparator menuSeparatorThree;
    private ToolStripButton titleButton;
    private ToolStripSeparator aboutSeparator;
    private DataGridViewTextBoxColumn ColumnOne;
    private DataGridViewTextBoxColumn ColumnTwo;
    private DataGridViewTextBoxColumn ColumnThree;
    private DataGridViewTextBoxColumn ColumnFour;
    private DataGridViewTextBoxColumn ColumnFive;
    private DataGridViewTextBoxColumn ColumnSix;
    private DataGridViewTextBoxColumn ColumnSeven;
    private DataGridViewTextBoxColumn ColumnEight;
    private DataGridViewTextBoxColumn ColumnNine;
    private DataGridViewTextBoxColumn ColumnTen;
    private DataGridViewTextBoxColumn ColumnEleven;
    private DataGridViewTextBoxColumn ColumnTwelve;
    private ToolStripMenuItem shortcutOpenItem;
    private ToolStripMenuItem shortcutFilterItem;
    private ToolStripMenuItem shortcutFindItem;
    private ToolStripMenuItem shortcutActionItem;

    private ConfigItem? selectedItem;
    private readonly KeyFileLoader _keyFileLoader;
    private const string AllowSaveKey = "ALLOWSAVE";
    private object? _syncRoot;
    private bool _saveAllowed;
    private System.Windows.Forms.Timer timer5;
    private Color[] backColors;
    private Color[] selectedBackColors;
    private Color gridLineColor = Color.Gainsboro;
    private Color headerColor = Color.FromArgb(255, 232, 223);
    private Color highlightColor = Color.Red;
    private bool initialized;
    private bool layoutReady;
    private Font[] formFonts;
    private Font[] toolboxFonts;
    private ToolStripMenuItem[] fontMenuItems;
    private Font menuFont;
    private Font boldFont;
    private Font lineNumberFont;
    private ToolStripButton pauseButton;
    private ToolStripButton stopButton;
    /// <summary>
    /// These fields are constructed at field initialization, before any constructor body runs. The
    /// reference-type fields above that have no initializer stay null until they are assigned.
    /// </summary>
    private ToolStripButton copyButton = new ToolStripButton();
    private ToolStripButton moveButton = new ToolStripButton();
    private ToolStripStatusLabel statusIconLabel = new ToolStripStatusLabel();
    private ToolStripMenuItem? aboutMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem? consoleHelpMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem defaultViewMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem recursiveMenuItem = new ToolStripMenuItem();
    private ToolStripMenuItem ascendingMenuItem = new ToolStripMenuItem();
    private Image? clearSelectionImage;
    private Image? addWhereImage;
    private string windowTitle = string.Empty;
    private bool sortAscending;
    private object? Plugin;
    private const int rowNumberLimit = 100000;
    private bool updateConfirmed;
    private bool wasMinimized;
    private bool isClosed;
    private object? activeDocument;
    private int bottomPanelHeight = 50;
    private static FeatureFlags? globalState;
    private ToolStripMenuItem? selectedLanguageItem;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public static MainForm? Instance
    {
        get => _instance;
        private set => _instance = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Font? ContentFont
    {
        get => _contentFont;
        private set => _contentFont = value;
    }

    /// <summary>
    /// AppMode.Default is evaluated on every access. FilterRowVisible and MediaMode read and write
    /// through it, so that state is not held in a field of the form.
    /// </summary>
    private static AppMode StaticSettings => AppMode.Default;

    /// <summary>
    /// Created once per form and never replaced. GroupPaths, ItemDataBaseCache, DataBase,
    /// ExternalTools, ActiveTool, HasHiddenItems, HasPendingChanges, RecentItemList and
    /// GotDataToRemove all forward to this one instance.
    /// </summary>
    private AppSettings AppSettings { get; } = new AppSettings();

    private IList<ChangeEntry> GroupPaths => AppSettings.AllEntries;

    private Statistics ItemDataBaseCache => AppSettings.ItemDataBaseCache;

    private Statistics DataBase => AppSettings.DataBase;

    private ExternalToolStore ExternalTools => AppSettings.ExternalTools;

    public bool IsLinkTargetColumnVisible => ColumnFive.Visible;

    private int FirstDisplayedRow
    {
        // Returns the index of the first row that is displayed and not frozen. DataGridView
        // reports -1 when no row matches, for example when the grid is empty.
        get => dataGrid.Rows.GetFirstRow(DataGridViewElementStates.Displayed, DataGridViewElementStates.Frozen);
        set
        {
            try
            {
                // The scroll is skipped unless at least one row exists past the filter row.
                // Example: with the filter row shown and RowCount 1, only the filter row exists,
                // so nothing happens.
                if (dataGrid.RowCount > FirstDataRow)
                {
                    // Requests below the first data row are raised to it. Example: with the filter
                    // row shown, value 0 or -1 scrolls to row 1, and value 5 stays 5. Any
                    // exception the grid throws on scrolling is swallowed, so the view simply
                    // stays where it was.
                    dataGrid.FirstDisplayedScrollingRowIndex = Math.Max(value, FirstDataRow);
                }
            }
            catch (Exception) {}
        }
    }

    private bool FilterRowVisible
    {
        get => StaticSettings.ChkBxManualMode;
        set => StaticSettings.ChkBxManualMode = value;
    }

    private static bool MediaMode => StaticSettings.ChkBxRemoveByDoga;

    /// <summary>
    /// When the filter row is shown it occupies index 0, so data rows start at index 1; otherwise
    /// they start at 0.
    /// </summary>
    private int FirstDataRow =>
        FilterRowVisible ? 1 : 0;

    private static string LanguageCode => Localizer.CurrentLanguageCode;

    /// <summary>
    /// Null when no row is selected; otherwise the first row in the order of the SelectedRows
    /// collection.
    /// </summary>
    private DataGridViewRow? SelectedRow => dataGrid.SelectedRows.OfType<DataGridViewRow>().FirstOrDefault();

    /// <summary>
    /// Builds a new list on every access, so the caller gets a snapshot that does not change when
    /// rows are later removed from the grid.
    /// </summary>
    private IList<DataGridViewRow> SelectedRows =>
        dataGrid.SelectedRows.OfType<DataGridViewRow>().ToList();

    /// <summary>
    /// The query is lazy and is re-run on each enumeration, so it reflects column visibility at the
    /// time it is iterated.
    /// </summary>
    private IEnumerable<DataGridViewColumn> VisibleColumns =>
        dataGrid.Columns.OfType<DataGridViewColumn>()
            .Where(static column => column.Visible);

    private bool GotDataToRemove => AppSettings.HasResults;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ToggleState ActiveTool
    {
        get => AppSettings.ActiveTool;
        private set => AppSettings.ActiveTool = value;
    }

    public bool HasHiddenItems => AppSettings.HasHiddenItems;

    public bool HasPendingChanges => AppSettings.HasPendingChanges;

    public RecentItems RecentItemList => AppSettings.RecentItems;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public StatusTranslator? SettingsWindow
    {
        get => _statusTranslator;
        private set => _statusTranslator = value;
    }

    /// <summary>
    /// Unlike the neighbouring window properties, this setter is public, so code outside the form
    /// can replace _dialogTranslator.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DialogTranslator? ToolOptionsWindow
    {
        get => _dialogTranslator;
        set => _dialogTranslator = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public MenuTranslator? CriteriaWindow
    {
        get => _menuTranslator;
        private set => _menuTranslator = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ButtonTranslator? FindWindow
    {
        get => _buttonTranslator;
        private set => _buttonTranslator = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public HeaderTranslator? LogWindow
    {
        get => _headerTranslator;
        private set => _headerTranslator = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TitleTranslator? RestoreWindow
    {
        get => titleTranslator;
        private set => titleTranslator = value;
    }

    private ColumnState? CurrentColumnState
    {
        get => _columnState;
        set => _columnState = value;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Only the most recent size is remembered. Example: calls with 10, 10, 20, 10 format the text
    /// three times, because the second call with 10 reuses the memo and the others do not match its
    /// key.
    /// </summary>
    public static string GetSizeText(long size)
    {
        if (sizeTextMemo.Key != size)
        {
            var result = FileSizeFormatter.FormatByteSize(size);
            sizeTextMemo.Set(size, result);
            return result;
        }

        // If the memo holds no text, an empty string is returned instead of null.
        return sizeTextMemo.Value ?? string.Empty;
    }

    private static string FormatSizePair(long folderSizeSum, long fileSize)
    {
        // The cached text is reused only when both sizes equal the previous call's arguments. A
        // change in either size reformats both parts.
        if (lastSizeSum == folderSizeSum && lastFileSize == fileSize && StringUtil.IsNeitherNullNorEmpty(_sizePairText))
        {
            return _sizePairText!;
        }

        // The result is the folder sum and the file size, each formatted by FileSizeFormatter and
        // joined by a slash, with the sum first.
        var result = FileSizeFormatter.FormatByteSize(folderSizeSum) + "/" +
                     FileSizeFormatter.FormatByteSize(fileSize);
        lastSizeSum = folderSizeSum;
        lastFileSize = fileSize;
        _sizePairText = result;

        return result;
    }

    private static string FormatDate(DateTime date)
    {
        if (dateTextMemo.Key != date)
        {
            // ToLocalTime leaves Local values as they are, converts Utc values, and treats
            // Unspecified values as UTC. The text follows the current culture at the time of
            // formatting, and the memo keeps that text until a different date arrives.
            dateTextMemo.Set(date, date.ToLocalTime().ToString(CultureInfo.CurrentCulture));
        }

        return dateTextMemo.Value ?? string.Empty;
    }

    private string FormatGroupTitle(int count)
    {
        if (groupTitleMemo.Key != count)
        {
            // The title is Labels.Row, then a fixed table string, then the culture-formatted
            // count. Because the count comes from FormatCount, that part also keeps the culture of
            // its first use.
            groupTitleMemo.Set(count, Labels.Row + StringTable.Get(1035) + FormatCount(count));
        }

        return groupTitleMemo.Value ?? string.Empty;
    }

    /// <summary>
    /// Each distinct Color gets one SolidBrush, created on first request and then reused. Callers
    /// therefore must not dispose the returned brush. Color equality also compares how the color
    /// was named, so Color.Red and Color.FromArgb(255, 0, 0) get separate brushes.
    /// </summary>
    private Brush GetOrCreateBrush(Color color)
    {
        if (!brushesByColor.TryGetValue(color, out var brush))
        {
            brush = new SolidBrush(color);
            brushesByColor[color] = brush;
        }

        return brush;
    }

    public DisposableIcon GetFileIcon(string? filepath)
    {
        if (filepath == null)
        {
            // A null path yields a wrapper around no icon and touches none of the caches.
            return new DisposableIcon(null, false);
        }

        // Lowercasing with the current culture makes paths that differ only in letter case share
        // one entry. For example, C:\A.TXT and c:\a.txt map to the same key.
        var key = filepath.ToLower();
        if (StringUtil.IsNullOrEmpty(key))
        {
            // Every empty path is mapped to one fixed key from StringTable, so all of them share a
            // single cache entry and a single shell lookup.
            key = StringTable.Get(1966);
        }

        if (iconsByPath.TryGetValue(key, out var cachedIcon))
        {
            return new DisposableIcon(cachedIcon, false);
        }

        // With the caches over the limit, the icon is loaded for this call only and passed with
        // true, which is the flag used only for icons stored in no map. Each such call loads the
        // icon again.
        if (IconCachesFull)
        {
            return new DisposableIcon(IconFactory.GetShellIcon(key, out _), true);
        }

        // On a miss, the shell icon is loaded for the lowercased key and passed through
        // AddToPrimaryIconCache. As a result, paths whose icons have identical bytes share one
        // Icon instance held in iconsByHash.
        var icon = iconsByPath.GetOrAdd(key, path => AddToPrimaryIconCache(IconFactory.GetShellIcon(path, out _)));
        return new DisposableIcon(icon, false);
    }

    /// <summary>
    /// Callers must use the returned icon rather than the one they passed in. If an icon with the
    /// same bytes is already cached, the argument is disposed and the cached instance is returned.
    /// </summary>
    public Icon AddToPrimaryIconCache(Icon icon)
    {
        var memoryStream = new MemoryStream();
        icon.Save(memoryStream);
        memoryStream.Position = 0;
        // The icon is serialized and hashed before the lock is taken, so the lock covers only the
        // lookup and the insert. Two threads adding the same icon both hash it, and the second one
        // finds the first one's entry.
        var hash = FileHash.Create(XxHash128.Hash(memoryStream.GetBuffer()));
        lock (CoreExtensions.GetSyncRoot(iconsByHash))
        {
            // When identical bytes are already cached, the earlier instance wins and is returned,
            // and the icon passed in is disposed.
            if (iconsByHash.TryGetValue(hash, out var value))
            {
                icon.Dispose();
                return value;
            }

            // The first icon stored for a given hash stays the cached instance until
            // ClearIconCaches removes it.
            iconsByHash[hash] = icon;
        }

        return icon;
    }

    /// <summary>
    /// A null icon is returned as null without hashing, which lets GetCategoryIcon store a failed
    /// load.
    /// </summary>
    public Icon? AddToSecondaryIconCache(Icon? icon)
    {
        if (icon is null)
        {
            return null;
        }

        var memoryStream = new MemoryStream();
        icon.Save(memoryStream);
        memoryStream.Position = 0;
        var hash = FileHash.Create(XxHash128.Hash(memoryStream.GetBuffer()));
        lock (CoreExtensions.GetSyncRoot(categoryIconsByHash))
        {
            // On a hit the cached instance is returned and the argument is left undisposed, unlike
            // in AddToPrimaryIconCache.
            if (categoryIconsByHash.TryGetValue(hash, out var value))
            {
                return value;
            }

            categoryIconsByHash[hash] = icon;
        }

        return icon;
    }

    private DisposableIcon GetCategoryIcon(Category key)
    {
        if (iconsByCategory.TryGetValue(key, out var cachedIcon))
        {
            return new DisposableIcon(cachedIcon, false);
        }

        if (IconCachesFull)
        {
            // With the caches over the limit, the icon is requested with true instead of false and
            // returned with the uncached flag. Nothing is stored, so the next call for the same
            // category loads it again.
            return new DisposableIcon(IconFactory.GetIcon(key.ToString(), true), true);
        }

        // A null load result passes through AddToSecondaryIconCache as null and is stored in iconsByCategory,
        // so that category afterwards returns a null icon from the lookup without loading again.
        var icon = iconsByCategory.GetOrAdd(key, category => AddToSecondaryIconCache(IconFactory.GetIcon(category.ToString(), false)));
        return new DisposableIcon(icon, false);
    }

    /// <summary>
    /// The text is produced with the general format, without digit grouping. For example, 1234
    /// becomes 1234 and -5 becomes -5 using the culture's negative sign.
    /// </summary>
    private string FormatCount(int number)
    {
        // Once made, a string stays in textById, formatted with the culture current at its first use.
        if (!textById.TryGetValue(number, out var value))
        {
            value = number.ToString(CultureInfo.CurrentCulture);
            textById[number] = value;
        }

        return value;
    }

    /// <summary>
    /// Environment.NewLine, which is a carriage return plus line feed on Windows and a single line
    /// feed on Unix-like systems.
    /// </summary>
    public string NewLineText => Environment.NewLine;
    #endregion
}
