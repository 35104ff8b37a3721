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
    public int ClearIconCaches()
    {
        // The lookup maps are emptied before any icon is disposed, so lookups stop handing out
        // icons that the loop below is about to dispose. Each value in jjo is an instance held in
        // jjq, so those values are disposed through jjq.
        jjo.Clear();
        jjp.Clear();
        lock (CoreExtensions.GetSyncRoot(jjq))
        {
            foreach (var couple in jjq)
            {
                try
                {
                    // A failing Dispose is swallowed so the remaining icons are still disposed,
                    // jjq is still cleared and the count is still returned.
                    couple.Value?.Dispose();
                }
                catch {}
            }

            // The returned value is the number of jjq entries before clearing.
            var result = jjq.Count;
            jjq.Clear();
            return result;
        }
    }

    private bool NeedClearIcons
    {
        get
        {
            // jjq is read first under its own lock; when it alone exceeds the limit, the getter
            // returns without touching jjr.
            var count = 0;
            var lockObj1 = CoreExtensions.GetSyncRoot(jjq);
            var lockTaken1 = false;
            try
            {
                // Passing lockTaken lets the finally release the lock only when it was actually
                // acquired.
                Monitor.Enter(lockObj1, ref lockTaken1);
                count = jjq.Count;
                if (count > _iconCacheMaxEntries)
                {
                    return true;
                }
            }
            finally
            {
                if (lockTaken1)
                {
                    Monitor.Exit(lockObj1);
                }
            }

            // The two locks are taken one after the other and never held together, and each Add
            // method holds only one, so no lock ordering arises. The sum is a snapshot: either
            // count may change between the two reads.
            var lockObj2 = CoreExtensions.GetSyncRoot(jjr);
            var lockTaken2 = false;
            try
            {
                Monitor.Enter(lockObj2, ref lockTaken2);
                count += jjr.Count;
            }
            finally
            {
                if (lockTaken2)
                {
                    Monitor.Exit(lockObj2);
                }
            }

            // Example: 1500 entries in jjq and 600 in jjr give 2100 > 2000, so true; 1400 and 600
            // give exactly 2000, so false.
            return count > _iconCacheMaxEntries;
        }
    }

    #region Fields

    /// <summary>
    /// Bound on the combined entry count of jjq and jjr, compared with &gt;. The check runs before
    /// an add, so the caches settle at 2001 entries, or a few more when calls race.
    /// </summary>
    private const int _iconCacheMaxEntries = 2000;
    private static string? _sizeStringAB;

    private Pen? _arrowPen;
    private Icon? _appIcon;
    private Image? _image;

    private const string APPSETTINGS_SHORTCUTS_CFG = "shortcuts.cfg";

    private const string COLORS_CFG = "1";
    private bool _turboMode;

    private static MainForm? _this;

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
    private PathResolver2? _pathResolver;
    private int _rowCount;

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
    private TitleTranslator? _titleTranslator;
    private ToolTip? _toolTip;
    private ColumnState? _columnState;
    private bool _editable;
    private const int PaddingSize = 3;
    private const int MarginSize = 3;
    private bool _loaded;
    private static MethodInfo? _cachedMethod;
    private EventHandler? _idleHandler;
    private bool _shown;
    private bool _closing;
    private bool _dirty;
    private bool _busy;

    private IContainer? components;
    private DataGridView dataGridView1;
    private System.Windows.Forms.Timer timer1;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel toolStripStatusLabel1;
    private System.Windows.Forms.Timer timer2;
    private CheckBox checkBox1;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem toolStripMenuItem1;
    private ToolStripMenuItem toolStripMenuItem2;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem toolStripMenuItem3;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripMenuItem toolStripMenuItem4;
    private ToolStripMenuItem toolStripMenuItem5;
    private ToolStripMenuItem toolStripMenuItem6;
    private TextBox textBox1;
    private SplitContainer splitContainer1;
    private ToolStripStatusLabel toolStripStatusLabel2;
    private ToolStripStatusLabel toolStripStatusLabel3;
    private ToolStripStatusLabel toolStripStatusLabel4;
    private ToolStripStatusLabel toolStripStatusLabel5;
    private ToolStripStatusLabel toolStripStatusLabel6;
    private ToolStripStatusLabel toolStripStatusLabel7;
    private ToolStripStatusLabel toolStripStatusLabel8;
    private ToolStripStatusLabel toolStripStatusLabel9;
    private ToolStripMenuItem toolStripMenuItem7;
    private ToolStripMenuItem toolStripMenuItem8;
    private ToolStripMenuItem toolStripMenuItem9;
    private ToolStripMenuItem toolStripMenuItem10;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripMenuItem toolStripMenuItem11;
    private CheckBox checkBox2;
    private ToolStripMenuItem toolStripMenuItem12;
    private ToolStripMenuItem toolStripMenuItem13;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripMenuItem toolStripMenuItem14;
    private ToolStripMenuItem toolStripMenuItem15;
    private ToolStripMenuItem toolStripMenuItem16;
    private ToolStrip toolStrip1;
    private ToolStripStatusLabel toolStripStatusLabel10;
    private SaveFileDialog saveFileDialog1;
    private ToolStripSeparator toolStripSeparator5;
    private ToolStripContainer toolStripContainer1;
    private ToolStripMenuItem toolStripMenuItem17;
    private ToolStripMenuItem toolStripMenuItem18;
    private ToolStripMenuItem toolStripMenuItem19;
    private ToolStripProgressBar toolStripProgressBar1;
    private OpenFileDialog openFileDialog1;
    private ToolStripMenuItem toolStripMenuItem20;
    private ToolStripMenuItem toolStripMenuItem21;
    private ToolStripMenuItem toolStripMenuItem22;
    private ToolStripMenuItem toolStripMenuItem23;
    private ToolStripSeparator toolStripSeparator6;
    private ToolStripMenuItem toolStripMenuItem24;
    private ToolStripMenuItem toolStripMenuItem25;
    private ToolStripMenuItem toolStripMenuItem26;
    private ToolStripButton toolStripButton1;
    private ToolStripSeparator toolStripSeparator7;
    private ToolStripButton toolStripButton2;
    private ToolStripSeparator toolStripSeparator8;
    private ToolStripButton toolStripButton3;
    private ToolStrip toolStrip2;
    private ToolTip toolTip1;
    private ToolStripSeparator toolStripSeparator9;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem toolStripMenuItem27;
    private ToolStripMenuItem toolStripMenuItem28;
    private ToolStripMenuItem toolStripMenuItem29;
    private ToolStripMenuItem toolStripMenuItem30;
    private ToolStripMenuItem toolStripMenuItem31;
    private ToolStripMenuItem toolStripMenuItem32;
    private ToolStripMenuItem toolStripMenuItem33;
    private ToolStripMenuItem toolStripMenuItem34;
    private ToolStripMenuItem toolStripMenuItem35;
    private ToolStripSeparator toolStripSeparator10;
    private ToolStripMenuItem toolStripMenuItem36;
    private ToolStripMenuItem toolStripMenuItem37;
    private ToolStripMenuItem toolStripMenuItem38;
    private ToolStripMenuItem toolStripMenuItem39;
    private ToolStripMenuItem toolStripMenuItem40;
    private ToolStripMenuItem toolStripMenuItem41;
    private Panel panel1;
    private ToolStripSeparator toolStripSeparator11;
    private ToolStripMenuItem toolStripMenuItem42;
    private ToolStripSeparator toolStripSeparator12;
    private ToolStripButton toolStripButton4;
    private ToolStripSeparator toolStripSeparator13;
    private ToolStripMenuItem toolStripMenuItem43;
    private ToolStripMenuItem toolStripMenuItem44;
    private ToolStripMenuItem toolStripMenuItem45;
    private ToolStripMenuItem toolStripMenuItem46;
    private ContextMenuStrip contextMenuStrip2;
    private ToolStripMenuItem toolStripMenuItem47;
    private ToolStripMenuItem toolStripMenuItem48;
    private System.Windows.Forms.Timer timer3;
    private ToolStripMenuItem toolStripMenuItem49;
    private ToolStripMenuItem toolStripMenuItem50;
    private ToolStripSeparator toolStripSeparator14;
    private ToolStripMenuItem toolStripMenuItem51;
    private ToolStripMenuItem toolStripMenuItem52;
    private Panel panel2;
    private Panel panel3;
    private TableLayoutPanel tableLayoutPanel1;
    private Label label1;
    private ComboBox comboBox1;
    private TextBox textBox2;
    private Button button1;
    private Panel panel4;
    private ComboBox comboBox2;
    private NumericUpDown numericUpDown1;
    private TableLayoutPanel tableLayoutPanel2;
    private DateTimePicker dateTimePicker1;
    private ComboBox comboBox3;
    private PictureBox pictureBox1;
    private Button button2;
    private ContextMenuStrip contextMenuStrip3;
    private ToolStripMenuItem toolStripMenuItem53;
    private ToolStripButton toolStripButton5;
    private ToolStripSeparator toolStripSeparator15;
    private Panel panel5;
    private Button button3;
    private ToolStripSeparator toolStripSeparator16;
    private ToolStripMenuItem toolStripMenuItem54;
    private Panel panel6;
    private ToolStripMenuItem toolStripMenuItem55;
    private ToolStripDropDownButton toolStripDropDownButton1;
    private ToolStripMenuItem toolStripMenuItem56;
    private ToolStripMenuItem toolStripMenuItem57;
    private ToolStripSeparator toolStripSeparator17;
    private ToolStripMenuItem toolStripMenuItem58;
    private ToolStripMenuItem toolStripMenuItem59;
    private ToolStripMenuItem toolStripMenuItem60;
    private ToolStripMenuItem toolStripMenuItem61;
    private ToolStripMenuItem toolStripMenuItem62;
    private ToolStripMenuItem toolStripMenuItem63;
    private ToolStripMenuItem toolStripMenuItem64;
    private ToolStripMenuItem toolStripMenuItem65;
    private ToolStripMenuItem toolStripMenuItem66;
    private ToolStripMenuItem toolStripMenuItem67;
    private ToolStripMenuItem toolStripMenuItem68;
    private ToolStripMenuItem toolStripMenuItem69;
    private ToolStripMenuItem toolStripMenuItem70;
    private ToolStripMenuItem toolStripMenuItem71;
    private ToolStripMenuItem toolStripMenuItem72;
    private ToolStripMenuItem toolStripMenuItem73;
    private ToolStripMenuItem toolStripMenuItem74;
    private ToolStripMenuItem toolStripMenuItem75;
    private ToolStripMenuItem toolStripMenuItem76;
    private ToolStripMenuItem toolStripMenuItem77;
    private ToolStripMenuItem toolStripMenuItem78;
    private ToolStripMenuItem toolStripMenuItem79;
    private ToolStripMenuItem toolStripMenuItem80;
    private ToolStripMenuItem toolStripMenuItem81;
    private ToolStripMenuItem toolStripMenuItem82;
    private ToolStripMenuItem toolStripMenuItem83;
    private ToolStripMenuItem toolStripMenuItem84;
    private ToolStripMenuItem toolStripMenuItem85;
    private ToolStripDropDownButton toolStripDropDownButton2;
    private ContextMenuStrip contextMenuStrip4;
    private ToolStripMenuItem toolStripMenuItem86;
    private ToolStripMenuItem toolStripMenuItem87;
    private ToolStripMenuItem toolStripMenuItem88;
    private ToolStripLabel toolStripLabel1;
    private ToolStripMenuItem toolStripMenuItem89;
    private ToolStripMenuItem toolStripMenuItem90;
    private ToolStripStatusLabel toolStripStatusLabel11;
    private ToolStripStatusLabel toolStripStatusLabel12;
    private Label label2;
    private ToolStripMenuItem toolStripMenuItem91;
    private Label label3;
    private ToolStripButton toolStripButton6;
    private ToolStripMenuItem toolStripMenuItem92;
    private ToolStripSeparator toolStripSeparator18;
    private ContextMenuStrip contextMenuStrip5;
    private ToolStripMenuItem toolStripMenuItem93;
    private ToolStripMenuItem toolStripMenuItem94;
    private ContextMenuStrip contextMenuStrip6;
    private ToolStripMenuItem toolStripMenuItem95;
    private ToolStripMenuItem toolStripMenuItem96;
    private ToolStripMenuItem toolStripMenuItem97;
    private ToolStripMenuItem toolStripMenuItem98;
    private ToolStripMenuItem toolStripMenuItem99;
    private ToolStripMenuItem toolStripMenuItem100;
    private ToolStripMenuItem toolStripMenuItem101;
    private ToolStripMenuItem toolStripMenuItem102;
    private ToolStripStatusLabel toolStripStatusLabel13;
    private System.Windows.Forms.Timer timer4;
    private ContextMenuStrip contextMenuStrip7;
    private TableLayoutPanel tableLayoutPanel3;
    private ComboBox comboBox4;
    private Label label4;
    private ToolStripMenuItem toolStripMenuItem103;
    private ToolStripMenuItem toolStripMenuItem104;
    private ToolStripMenuItem toolStripMenuItem105;
    private ToolStripMenuItem toolStripMenuItem106;
    private ToolStripMenuItem toolStripMenuItem107;
    private ToolStripMenuItem toolStripMenuItem108;
    private ToolStripMenuItem toolStripMenuItem109;
    private ToolStripMenuItem toolStripMenuItem110;
    private ToolStripMenuItem toolStripMenuItem111;
    private ToolStripMenuItem toolStripMenuItem112;
    private Label label5;
    private ToolStripMenuItem toolStripMenuItem113;
    private ToolStripMenuItem toolStripMenuItem114;
    private ToolStripMenuItem toolStripMenuItem115;
    private ToolStripMenuItem toolStripMenuItem116;
    private ToolStripMenuItem toolStripMenuItem117;
    private ToolStripMenuItem toolStripMenuItem118;
    private ToolStripMenuItem toolStripMenuItem119;
    private ToolStripMenuItem toolStripMenuItem120;
    private ToolStripSeparator toolStripSeparator19;
    private ToolStripButton toolStripButton7;
    private ToolStripSeparator toolStripSeparator20;
    private DataGridViewTextBoxColumn column1;
    private DataGridViewTextBoxColumn column2;
    private DataGridViewTextBoxColumn column3;
    private DataGridViewTextBoxColumn column4;
    private DataGridViewTextBoxColumn column5;
    private DataGridViewTextBoxColumn column6;
    private DataGridViewTextBoxColumn column7;
    private DataGridViewTextBoxColumn column8;
    private DataGridViewTextBoxColumn column9;
    private DataGridViewTextBoxColumn column10;
    private DataGridViewTextBoxColumn column11;
    private DataGridViewTextBoxColumn column12;
    private ToolStripMenuItem toolStripMenuItem121;
    private ToolStripMenuItem toolStripMenuItem122;
    private ToolStripMenuItem toolStripMenuItem123;
    private ToolStripMenuItem toolStripMenuItem124;

    private ConfigItem? _configItem;
    private readonly KeyFileLoader _keyFileLoader;
    private const string AllowSaveKey = "ALLOWSAVE";
    private object? _syncRoot;
    private bool _saveAllowed;
    private System.Windows.Forms.Timer timer5;

    /// <summary>
    /// Hidden keeps the designer from serializing this runtime-only value into designer-generated
    /// code.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public static MainForm? Instance
    {
        get => _this;
        private set => _this = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Font? ContentFont
    {
        get => _contentFont;
        private set => _contentFont = value;
    }

    private static AppMode StaticSettings => AppMode.Default;

    private IList<ChangeEntry> GroupPaths => AppSettings.GroupPaths;

    private Statistics ItemDataBaseCache => AppSettings.ItemDataBaseCache;

    private Statistics DataBase => AppSettings.DataBase;

    private ExternalToolStore ExternalTools => AppSettings.ExternalTools;

    public bool IsColumnVisible => column5.Visible;

    private int CurSelectionFirstDisplayedScrollingRowIndex
    {
        get => dataGridView1.FirstDisplayedScrollingRowIndex;
        set
        {
            // DataGridView throws when the index is out of range or the row cannot be shown; such
            // errors are ignored and the scroll position stays as it was.
            try
            {
                // Scrolling is applied only when there are more rows than the offset; with a
                // single row in manual mode nothing is scrolled.
                if (dataGridView1.RowCount > ListForGroupManualPreferenceModeTag)
                {
                    // In manual mode the value is raised to at least 1, so row 0 is never made the
                    // first displayed row: 0 becomes 1, while 5 stays 5.
                    dataGridView1.FirstDisplayedScrollingRowIndex = Math.Max(value, ListForGroupManualPreferenceModeTag);
                }
            }
            catch (Exception) {}
        }
    }

    private static bool ListForGroupManualPreferenceMode
    {
        get => StaticSettings.ChkBxManualMode;
        set => StaticSettings.ChkBxManualMode = value;
    }

    private static bool ListForGroupManualPreferenceModeVisible => StaticSettings.ChkBxRemoveByDoga;

    /// <summary>
    /// Offset of the first row that scrolling may show: 1 while manual mode is on, 0 otherwise.
    /// </summary>
    private static int ListForGroupManualPreferenceModeTag =>
        ListForGroupManualPreferenceMode ? 1 : 0;

    private static string LanguageCode => Localizer.CurrentLanguageCode;

    /// <summary>
    /// FirstOrDefault yields null when no row is selected.
    /// </summary>
    private DataGridViewRow? SelectedRow => dataGridView1.SelectedRows.OfType<DataGridViewRow>().FirstOrDefault();

    /// <summary>
    /// Builds a new list on each read, a snapshot of the selection at that moment.
    /// </summary>
    private IList<DataGridViewRow> SelectedRows =>
        dataGridView1.SelectedRows.OfType<DataGridViewRow>().ToList();

    private IEnumerable<DataGridViewColumn> VisibleColumns =>
        dataGridView1.Columns.OfType<DataGridViewColumn>()
            .Where(static dgvc => dgvc.Visible);

    private bool GotDataToRemove => AppSettings.IsVisible;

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
    public StatusTranslator? ToolRegistryProperty
    {
        get => _statusTranslator;
        private set => _statusTranslator = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DialogTranslator? ToolOptionsProperty
    {
        get => _dialogTranslator;
        // Unlike the other translator properties, this setter is public, so code outside the form
        // can replace the translator.
        set => _dialogTranslator = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public MenuTranslator? CommandRouterProperty
    {
        get => _menuTranslator;
        private set => _menuTranslator = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ButtonTranslator? ToolRunnerProperty
    {
        get => _buttonTranslator;
        private set => _buttonTranslator = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public HeaderTranslator? ThemeSettingsProperty
    {
        get => _headerTranslator;
        private set => _headerTranslator = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TitleTranslator? ToolCatalogProperty
    {
        get => _titleTranslator;
        private set => _titleTranslator = value;
    }

    private ColumnState? CurrentColumnState
    {
        get => _columnState;
        set => _columnState = value;
    }
    #endregion

    #region Methods

    public static string GetPathName(long itemSize)
    {
        // One-entry cache: it hits only when consecutive calls pass the same size, and any other
        // size replaces the entry.
        if (jji.Key != itemSize)
        {
            var result = FileSizeFormatter.FormatByteSize(itemSize);
            jji.Set(itemSize, result);
            return result;
        }

        return jji.Value ?? string.Empty;
    }

    private static string FetchRowStringC(long folderSizeSum, long fileSize)
    {
        // A hit needs both sizes to match the last call and a non-empty stored string, so the
        // initial state is never served as a result.
        if (jjj == folderSizeSum && jjk == fileSize && StringUtil.IsNeitherNullNorEmpty(_sizeStringAB))
        {
            return _sizeStringAB!;
        }

        // The result is the two formatted sizes joined by "/". Example: (3072, 1024) twice formats
        // once; (3072, 2048) next formats again and replaces the entry.
        var result = FileSizeFormatter.FormatByteSize(folderSizeSum) + "/" +
                     FileSizeFormatter.FormatByteSize(fileSize);
        jjj = folderSizeSum;
        jjk = fileSize;
        _sizeStringAB = result;

        return result;
    }

    private static string FetchRowDateString(DateTime timeSpanString)
    {
        if (jjm.Key != timeSpanString)
        {
            // ToLocalTime treats an Unspecified Kind as UTC and leaves a Local value unchanged.
            // The stored string keeps the culture in effect when it was built until a different
            // date is requested.
            jjm.Set(timeSpanString, timeSpanString.ToLocalTime().ToString(CultureInfo.CurrentCulture));
        }

        return jjm.Value ?? string.Empty;
    }

    private string FetchRowIndexString(int index)
    {
        if (jjn.Key != index)
        {
            // Single entry keyed by index only; the label text is read when the entry is built, so
            // a changed Labels.Row or string-table text shows up only after the index changes.
            jjn.Set(index, Labels.Row + StringTable.Get(1035) + FetchIndexString(index));
        }

        return jjn.Value ?? string.Empty;
    }

    private Brush GetOrCreateBrush(Color color)
    {
        // One brush is created per color and kept; the returned brush is shared with later
        // callers, so disposing it breaks them.
        if (!jjs.TryGetValue(color, out var brush))
        {
            brush = new SolidBrush(color);
            jjs[color] = brush;
        }

        return brush;
    }

    public DisposableIcon GetFileIcon(string? filepath)
    {
        if (filepath == null)
        {
            return new DisposableIcon(null, false);
        }

        // Lowercasing with the current culture makes paths that differ only in letter case share
        // one entry.
        var key = filepath.ToLower();
        if (StringUtil.IsNullOrEmpty(key))
        {
            // Every empty path is looked up and loaded under the same string-table key.
            key = StringTable.Get(1966);
        }

        if (jjo.TryGetValue(key, out var cachedIcon))
        {
            return new DisposableIcon(cachedIcon, false);
        }

        // The limit is checked only after the lookup, so icons already cached keep being served; a
        // full cache stops growing rather than evicting.
        if (NeedClearIcons)
        {
            // Past the limit the icon is loaded for this call only. The wrapper flag is true only
            // for such icons that are held in no cache, while every cached icon is wrapped with
            // false.
            return new DisposableIcon(IconFactory.LoadIconByFilepath(key, out _), true);
        }

        // The loader receives the lowercased key, not the original path.
        var icon = jjo.GetOrAdd(key, m => AddToPrimaryIconCache(IconFactory.LoadIconByFilepath(m, out _)));
        return new DisposableIcon(icon, false);
    }

    /// <summary>
    /// The returned icon may be a different object than the one passed in; callers must use the
    /// return value.
    /// </summary>
    public Icon AddToPrimaryIconCache(Icon icon)
    {
        var memoryStream = new MemoryStream();
        // The icon is saved only to get bytes to hash; the stream is not kept.
        icon.Save(memoryStream);
        memoryStream.Position = 0;
        // Icons are keyed by an XxHash128 of their saved bytes, not by path, so many paths whose
        // icons have identical images resolve to one shared Icon instance.
        var hash = FileHash.Create(XxHash128.Hash(memoryStream.GetBuffer()));
        lock (CoreExtensions.GetSyncRoot(jjq))
        {
            // When identical bytes are already cached, the earlier instance wins and is returned,
            // and the icon passed in is not stored.
            if (jjq.TryGetValue(hash, out var value))
            {
                return value;
            }

            jjq[hash] = icon;
        }

        return icon;
    }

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
        lock (CoreExtensions.GetSyncRoot(jjr))
        {
            if (jjr.TryGetValue(hash, out var value))
            {
                return value;
            }

            jjr[hash] = icon;
        }

        return icon;
    }

    private DisposableIcon GetCategoryIcon(Category key)
    {
        if (jjp.TryGetValue(key, out var cachedIcon))
        {
            return new DisposableIcon(cachedIcon, false);
        }

        // Same rule as GetFileIcon: uncached icons are wrapped with true, cached ones with false.
        if (NeedClearIcons)
        {
            return new DisposableIcon(IconFactory.LoadIconByGuid(key.ToString(), true), true);
        }

        // A null load result passes through AddToSecondaryIconCache as null and is stored in jjp,
        // so that category afterwards returns a null icon from the lookup without loading again.
        var icon = jjp.GetOrAdd(key, k => AddToSecondaryIconCache(IconFactory.LoadIconByGuid(k.ToString(), false)));
        return new DisposableIcon(icon, false);
    }

    private string FetchIndexString(int key)
    {
        // Once made, a string stays in jjt, formatted with the culture current at its first use.
        if (!jjt.TryGetValue(key, out var value))
        {
            value = key.ToString(CultureInfo.CurrentCulture);
            jjt[key] = value;
        }

        return value;
    }

    public string NewLineText => Environment.NewLine;
    #endregion
}
