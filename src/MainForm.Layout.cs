/*
 * Builds the main window in one long setup pass. It creates every control, suspends layout on each
 * container, and sets properties control by control: the virtual-mode results grid and its twelve
 * columns, the row context menu, the floating filter editor, toolbars, menu strip, status strip
 * and timers. It then adds the top-level controls and resumes layout in a matching order. Most
 * behaviour is attached as inline handlers that read and write shared form fields (allowEdit,
 * isEditingCell, cellValueChanged, selectedItem, cachedValues, firstRowByGroupId) and forward work
 * to AppSettings and other MainForm members. Nothing here loads data. The Shown handler restores
 * the saved layout and starts the first scan only after the whole tree exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

internal sealed partial class MainForm : Form, ILocalizable, IThemeable, IShortcutHost
{
    /// <summary>
    /// Sets up the whole window in a fixed order, and each step relies on the one before. First
    /// every component is constructed, so cross references such as a panel's ContextMenuStrip or a
    /// Controls.Add target already exist. Next layout is suspended, then properties and handlers
    /// are applied per control. Last, the top-level controls are added and layout is resumed. The
    /// handlers capture `this`, so they only fire once the form is running; none of them runs
    /// during this method.
    /// </summary>
    private void BuildLayout()
    {
        // The container owns the timers, tooltip and context menus that are created with it below,
        // so they can be disposed together through it rather than one by one.
        components = new Container();
        // Eight cell styles are prepared before the grid exists. The first serves the column
        // headers, the second the default cells and the third the row headers. The fourth to
        // eighth carry per-column padding for ColumnOne, ColumnTwo, ColumnFour, ColumnFive and
        // ColumnNine.
        DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
        DataGridViewCellStyle dataGridViewCellStyle8 = new DataGridViewCellStyle();

        // Used only for a handful of tooltip texts looked up by resource key: the two scan items,
        // unselectResetItem, unselectAllItem and confirmItem.
        ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(MainForm));

        // Every control and menu item is created here, before any property is set. Later code
        // links them (menus to their items, panels to their children), and a link made to a field
        // that is still null would fail or attach nothing.
        this.dataGrid = new DataGridView();
        this.ColumnOne = new DataGridViewTextBoxColumn();
        this.ColumnTwo = new DataGridViewTextBoxColumn();
        this.ColumnThree = new DataGridViewTextBoxColumn();
        this.ColumnFour = new DataGridViewTextBoxColumn();
        this.ColumnFive = new DataGridViewTextBoxColumn();
        this.ColumnSix = new DataGridViewTextBoxColumn();
        this.ColumnSeven = new DataGridViewTextBoxColumn();
        this.ColumnEight = new DataGridViewTextBoxColumn();
        this.ColumnNine = new DataGridViewTextBoxColumn();
        this.ColumnTen = new DataGridViewTextBoxColumn();
        this.ColumnEleven = new DataGridViewTextBoxColumn();
        this.ColumnTwelve = new DataGridViewTextBoxColumn();
        this.contextMenu = new ContextMenuStrip(components);
        this.openItem = new ToolStripMenuItem();
        this.openFolderItem = new ToolStripMenuItem();
        this.renameItem = new ToolStripMenuItem();
        this.batchRenameItem = new ToolStripMenuItem();
        this.extraItemOne = new ToolStripMenuItem();
        this.extraItemTwo = new ToolStripMenuItem();
        this.extraItemThree = new ToolStripMenuItem();
        this.separatorOne = new ToolStripSeparator();
        this.filterModeItem = new ToolStripMenuItem();
        this.filterModeAltItem = new ToolStripMenuItem();
        this.separatorTwo = new ToolStripSeparator();
        this.undoItem = new ToolStripMenuItem();
        this.separatorThree = new ToolStripSeparator();
        this.confirmResetItem = new ToolStripMenuItem();
        this.confirmResetAltItem = new ToolStripMenuItem();
        this.deleteCheckedItem = new ToolStripMenuItem();
        this.deleteMarkedItem = new ToolStripMenuItem();
        this.separatorFour = new ToolStripSeparator();
        this.removeSelectedItem = new ToolStripMenuItem();
        this.removeItem = new ToolStripMenuItem();
        this.exportItem = new ToolStripMenuItem();
        this.applyOptionsItem = new ToolStripMenuItem();
        this.toolsItem = new ToolStripMenuItem();
        this.toolsSubItem = new ToolStripMenuItem();
        this.separatorFive = new ToolStripSeparator();
        this.copyMenu = new ToolStripMenuItem();
        this.copyItem = new ToolStripMenuItem();
        this.copyAltItem = new ToolStripMenuItem();
        this.copyThirdItem = new ToolStripMenuItem();
        this.copyTableItem = new ToolStripMenuItem();
        this.separatorSix = new ToolStripSeparator();
        this.modeItem = new ToolStripMenuItem();
        this.includeMenu = new ToolStripMenuItem();
        this.includeOnlyItem = new ToolStripMenuItem();
        this.toggleHiddenItem = new ToolStripMenuItem();
        this.columnsItem = new ToolStripMenuItem();
        this.displayModeItem = new ToolStripMenuItem();
        this.sortItem = new ToolStripMenuItem();
        this.sortAltItem = new ToolStripMenuItem();
        this.toggleHiddenAltItem = new ToolStripMenuItem();
        this.groupItem = new ToolStripMenuItem();
        this.excludeMenu = new ToolStripMenuItem();
        this.excludeOnlyItem = new ToolStripMenuItem();
        this.refreshItem = new ToolStripMenuItem();
        this.resetItem = new ToolStripMenuItem();
        this.separatorSeven = new ToolStripSeparator();
        this.propertiesItem = new ToolStripMenuItem();
        // Of the four timers created in this method, only refreshTimer is enabled here. The
        // second, delay and estimate timers start stopped, and only their intervals and Tick
        // handlers are set here.
        this.secondTimer = new System.Windows.Forms.Timer(components);
        this.statusStrip = new StatusStrip();
        this.countCaptionLabel = new ToolStripStatusLabel();
        this.countLabel = new ToolStripStatusLabel();
        this.sizeLabel = new ToolStripStatusLabel();
        this.sizeCaptionLabel = new ToolStripStatusLabel();
        this.statusLabel = new ToolStripStatusLabel();
        this.selectedLabel = new ToolStripStatusLabel();
        this.groupCaptionLabel = new ToolStripStatusLabel();
        this.groupLabel = new ToolStripStatusLabel();
        this.progressBar = new ToolStripProgressBar();
        this.hintLabel = new ToolStripStatusLabel();
        this.elapsedCaptionLabel = new ToolStripStatusLabel();
        this.elapsedLabel = new ToolStripStatusLabel();
        this.remainingLabel = new ToolStripStatusLabel();
        this.memoryLabel = new ToolStripStatusLabel();
        this.refreshTimer = new System.Windows.Forms.Timer(components);
        this.secondOptionCheck = new CheckBox();
        this.searchBox = new TextBox();
        this.splitContainer = new SplitContainer();
        this.toolStripContainer = new ToolStripContainer();
        this.placeholderLabel = new Label();
        this.gridPanel = new Panel();
        this.editPanel = new Panel();
        this.editorMenu = new ContextMenuStrip(components);
        this.clearFiltersItem = new ToolStripMenuItem();
        this.editorIcon = new PictureBox();
        this.editorHost = new Panel();
        this.editorLayout = new TableLayoutPanel();
        this.editLabel = new Label();
        this.valueCombo = new ComboBox();
        this.textBox = new TextBox();
        this.sizePanel = new Panel();
        this.sizeLayout = new TableLayoutPanel();
        this.numberBox = new NumericUpDown();
        this.unitCombo = new ComboBox();
        this.datePicker = new DateTimePicker();
        this.optionCombo = new ComboBox();
        this.closeButton = new Button();
        this.okButton = new Button();
        this.mainToolStrip = new ToolStrip();
        this.toolbarButton = new ToolStripButton();
        this.clearSearchButton = new Button();
        this.firstOptionCheck = new CheckBox();
        this.saveDialog = new SaveFileDialog();
        this.openDialog = new OpenFileDialog();
        this.openButton = new ToolStripButton();
        this.toolSeparatorOne = new ToolStripSeparator();
        this.findButton = new ToolStripButton();
        this.pauseButton = new ToolStripButton();
        this.stopButton = new ToolStripButton();
        this.toolSeparatorTwo = new ToolStripSeparator();
        this.updateButton = new ToolStripButton();
        this.toolStrip = new ToolStrip();
        this.toolSeparatorStart = new ToolStripSeparator();
        this.filterButton = new ToolStripButton();
        this.toolSeparatorThree = new ToolStripSeparator();
        this.locationLabel = new ToolStripLabel();
        this.scanDropDown = new ToolStripDropDownButton();
        this.scanItem = new ToolStripMenuItem();
        this.scanRemovableItem = new ToolStripMenuItem();
        this.toolSeparatorFour = new ToolStripSeparator();
        this.actionButton = new ToolStripButton();
        this.toolSeparatorFive = new ToolStripSeparator();
        this.titleButton = new ToolStripButton();
        this.toolTip = new ToolTip(components);
        this.menuStrip = new MenuStrip();
        this.fileMenu = new ToolStripMenuItem();
        this.saveListItem = new ToolStripMenuItem();
        this.openListItem = new ToolStripMenuItem();
        this.fileExtraOne = new ToolStripMenuItem();
        this.fileExtraTwo = new ToolStripMenuItem();
        this.fileExtraThree = new ToolStripMenuItem();
        this.fileSeparatorOne = new ToolStripSeparator();
        this.recentItem = new ToolStripMenuItem();
        this.fileSeparatorTwo = new ToolStripSeparator();
        this.exitItem = new ToolStripMenuItem();
        this.menuSeparatorOne = new ToolStripSeparator();
        this.selectMenu = new ToolStripMenuItem();
        this.selectModeItem = new ToolStripMenuItem();
        this.selectSortItem = new ToolStripMenuItem();
        this.selectSortAltItem = new ToolStripMenuItem();
        this.selectIncludeItem = new ToolStripMenuItem();
        this.selectFolderItem = new ToolStripMenuItem();
        this.selectHiddenItem = new ToolStripMenuItem();
        this.selectGroupItem = new ToolStripMenuItem();
        this.selectColumnsItem = new ToolStripMenuItem();
        this.selectRefreshItem = new ToolStripMenuItem();
        this.selectPinItem = new ToolStripMenuItem();
        this.selectLockItem = new ToolStripMenuItem();
        this.selectViewItem = new ToolStripMenuItem();
        this.selectExtraOne = new ToolStripMenuItem();
        this.selectExtraTwo = new ToolStripMenuItem();
        this.selectAllItem = new ToolStripMenuItem();
        this.unselectMenu = new ToolStripMenuItem();
        this.unselectModeItem = new ToolStripMenuItem();
        this.unselectSortItem = new ToolStripMenuItem();
        this.unselectSortAltItem = new ToolStripMenuItem();
        this.unselectIncludeItem = new ToolStripMenuItem();
        this.unselectFolderItem = new ToolStripMenuItem();
        this.unselectHiddenItem = new ToolStripMenuItem();
        this.unselectGroupItem = new ToolStripMenuItem();
        this.unselectGroupAltItem = new ToolStripMenuItem();
        this.unselectResetItem = new ToolStripMenuItem();
        this.unselectViewItem = new ToolStripMenuItem();
        this.unselectAllItem = new ToolStripMenuItem();
        this.unselectPinItem = new ToolStripMenuItem();
        this.unselectLockItem = new ToolStripMenuItem();
        this.unselectExtraOne = new ToolStripMenuItem();
        this.unselectExtraTwo = new ToolStripMenuItem();
        this.unselectNoneItem = new ToolStripMenuItem();
        this.themeMenuItem = new ToolStripMenuItem();
        this.markAllItem = new ToolStripMenuItem();
        this.unmarkAllItem = new ToolStripMenuItem();
        this.markCategoryItem = new ToolStripMenuItem();
        this.invertMarksItem = new ToolStripMenuItem();
        this.markOneItem = new ToolStripMenuItem();
        this.markTwoItem = new ToolStripMenuItem();
        this.markThreeItem = new ToolStripMenuItem();
        this.markFourItem = new ToolStripMenuItem();
        this.markFiveItem = new ToolStripMenuItem();
        this.translateMarksItem = new ToolStripMenuItem();
        this.helpDropDown = new ToolStripDropDownButton();
        this.menuSeparatorTwo = new ToolStripSeparator();
        this.optionsMenu = new ToolStripMenuItem();
        this.languageMenu = new ToolStripMenuItem();
        this.defaultLanguageItem = new ToolStripMenuItem();
        this.languageSeparator = new ToolStripSeparator();
        this.sizeUnitMenu = new ToolStripMenuItem();
        this.unitOneItem = new ToolStripMenuItem();
        this.unitTwoItem = new ToolStripMenuItem();
        this.unitThreeItem = new ToolStripMenuItem();
        this.confirmItem = new ToolStripMenuItem();
        this.autoOptionItem = new ToolStripMenuItem();
        this.shortcutsItem = new ToolStripMenuItem();
        this.toolsOptionItem = new ToolStripMenuItem();
        this.menuSeparatorThree = new ToolStripSeparator();
        this.aboutMenu = new ToolStripMenuItem();
        this.aboutItem = new ToolStripMenuItem();
        this.installedAppItem = new ToolStripMenuItem();
        this.documentationItem = new ToolStripMenuItem();
        this.supportItem = new ToolStripMenuItem();
        this.checkUpdateItem = new ToolStripMenuItem();
        this.aboutSeparator = new ToolStripSeparator();
        this.updateDialogItem = new ToolStripMenuItem();
        this.debugMenu = new ToolStripMenuItem();
        this.debugItemOne = new ToolStripMenuItem();
        this.debugItemTwo = new ToolStripMenuItem();
        this.bottomPanel = new Panel();
        this.bottomLabel = new Label();
        this.timingLabel = new Label();
        this.optionsPanel = new Panel();
        this.optionsLayout = new TableLayoutPanel();
        this.groupingCombo = new ComboBox();
        this.groupingLabel = new Label();
        this.columnMenu = new ContextMenuStrip(components);
        this.columnMenuItem = new ToolStripMenuItem();
        this.delayTimer = new System.Windows.Forms.Timer(components);
        this.resetMenu = new ContextMenuStrip(components);
        this.resetMenuItem = new ToolStripMenuItem();
        this.resetMenuAltItem = new ToolStripMenuItem();
        this.hintMenu = new ContextMenuStrip(components);
        this.hintMenuItem = new ToolStripMenuItem();
        this.shortcutMenu = new ContextMenuStrip(components);
        this.shortcutOpenItem = new ToolStripMenuItem();
        this.shortcutFilterItem = new ToolStripMenuItem();
        this.shortcutFindItem = new ToolStripMenuItem();
        this.shortcutActionItem = new ToolStripMenuItem();
        this.estimateTimer = new System.Windows.Forms.Timer(components);
        this.emptyMenu = new ContextMenuStrip(components);
        ((ISupportInitialize)this.dataGrid).BeginInit();

        // Each SuspendLayout here is paired with a ResumeLayout at the end of the method. Layout
        // is therefore computed once for the finished tree instead of after every property change
        // and Controls.Add. ISupportInitialize controls get BeginInit/EndInit for the same reason.
        this.contextMenu.SuspendLayout();
        this.statusStrip.SuspendLayout();
        ((ISupportInitialize)this.splitContainer).BeginInit();

        this.splitContainer.Panel1.SuspendLayout();
        this.splitContainer.Panel2.SuspendLayout();
        this.splitContainer.SuspendLayout();

        this.toolStripContainer.ContentPanel.SuspendLayout();
        this.toolStripContainer.LeftToolStripPanel.SuspendLayout();
        this.toolStripContainer.SuspendLayout();

        this.gridPanel.SuspendLayout();
        this.editPanel.SuspendLayout();
        this.editorMenu.SuspendLayout();

        ((ISupportInitialize)this.editorIcon).BeginInit();
        this.editorHost.SuspendLayout();
        this.editorLayout.SuspendLayout();
        this.sizePanel.SuspendLayout();
        this.sizeLayout.SuspendLayout();

        ((ISupportInitialize)this.numberBox).BeginInit();
        this.mainToolStrip.SuspendLayout();

        this.toolStrip.SuspendLayout();
        this.menuStrip.SuspendLayout();

        this.bottomPanel.SuspendLayout();
        this.optionsPanel.SuspendLayout();
        this.optionsLayout.SuspendLayout();

        this.columnMenu.SuspendLayout();
        this.resetMenu.SuspendLayout();
        this.hintMenu.SuspendLayout();
        this.shortcutMenu.SuspendLayout();

        // The form's own layout is suspended last and resumed last, so docking of the top-level
        // controls is worked out only after all children are configured.
        base.SuspendLayout();
        // Dropping files is enabled so the DragOver and DragDrop handlers further down receive
        // file lists.
        this.dataGrid.AllowDrop = true;


        // Rows stand for scanned entries, so users can neither add nor delete them directly, and
        // row heights stay fixed. Column reordering is allowed, and the closing handler saves any
        // DisplayIndex that differs from Index.
        this.dataGrid.AllowUserToAddRows = false;
        this.dataGrid.AllowUserToDeleteRows = false;
        this.dataGrid.AllowUserToOrderColumns = true;
        this.dataGrid.AllowUserToResizeRows = false;

        this.dataGrid.BackgroundColor = Color.Gainsboro;
        this.dataGrid.BorderStyle = BorderStyle.None;
        this.dataGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
        // The grid's built-in clipboard copy is turned off. Copying goes through copyItem (bound
        // to Ctrl+C) and the copy menu handlers instead.
        this.dataGrid.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
        this.dataGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
        dataGridViewCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle.BackColor = SystemColors.Control;
        dataGridViewCellStyle.ForeColor = SystemColors.WindowText;
        dataGridViewCellStyle.SelectionBackColor = SystemColors.Highlight;
        dataGridViewCellStyle.SelectionForeColor = SystemColors.HighlightText;
        dataGridViewCellStyle.WrapMode = DataGridViewTriState.False;
        this.dataGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
        // Header height is fixed at 22 pixels and cannot be dragged. The floating filter editor is
        // positioned just below the header, so a header that changed height would leave it
        // misaligned.
        this.dataGrid.ColumnHeadersHeight = 22;
        this.dataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        // The order of this AddRange fixes each column's Index from 0 (ColumnOne) to 11
        // (ColumnTwelve). Handlers compare against these Index values, and the tooltip handler
        // treats every column with an Index above ColumnTwo's as a plain-text column. Reordering
        // this list changes that behaviour.
        this.dataGrid.Columns.AddRange(new DataGridViewColumn[]
        {
            this.ColumnOne,
            this.ColumnTwo,
            this.ColumnThree,
            this.ColumnFour,
            this.ColumnFive,
            this.ColumnSix,
            this.ColumnSeven,
            this.ColumnEight,
            this.ColumnNine,
            this.ColumnTen,
            this.ColumnEleven,
            this.ColumnTwelve
        });
        dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle2.BackColor = Color.White;
        dataGridViewCellStyle2.Font = new Font(StringTable.Get(1877), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
        dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
        dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
        dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
        dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
        this.dataGrid.DefaultCellStyle = dataGridViewCellStyle2;


        this.dataGrid.Dock = DockStyle.Fill;
        // Editing starts only on F2, and CellBeginEdit also cancels it unless allowEdit is set. In
        // practice only the rename menu item, which sets allowEdit around BeginEdit, opens an
        // editor.
        this.dataGrid.EditMode = DataGridViewEditMode.EditOnF2;
        this.dataGrid.Location = new Point(2, 2);
        this.dataGrid.Name = StringTable.Get(122);
        dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle3.BackColor = SystemColors.Control;
        dataGridViewCellStyle3.ForeColor = SystemColors.WindowText;
        dataGridViewCellStyle3.SelectionBackColor = SystemColors.Highlight;
        dataGridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
        dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
        this.dataGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
        this.dataGrid.RowHeadersVisible = false;
        this.dataGrid.RowHeadersWidth = 51;
        // Every row, including group header rows, uses this 18-pixel template height.
        this.dataGrid.RowTemplate.Height = 18;
        // A click selects the whole row, which SelectionChanged and the context menu treat as
        // selecting the entry or group behind it.
        this.dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

        this.dataGrid.Size = new Size(807, 346);
        // With StandardTab on, Tab leaves the grid instead of stepping from cell to cell.
        this.dataGrid.StandardTab = true;



        this.dataGrid.TabIndex = 5;
        // In virtual mode the grid holds no values of its own. Name text comes from
        // CellValueNeeded, edited names return through CellValuePushed, and CellFormatting fills
        // in the display text for every column from the entry or group at that row.
        this.dataGrid.VirtualMode = true;

        // Cancels every edit unless allowEdit is set, and never lets a group row be edited. When
        // an edit is allowed, the change flag is reset and isEditingCell is raised;
        // CellValuePushed uses that flag to accept the edited name.
        this.dataGrid.CellBeginEdit += delegate (object sender, DataGridViewCellCancelEventArgs e)
        {
            if (!allowEdit || this.IsGroupRow(e.RowIndex))
            {
                e.Cancel = true;
                return;
            }
            this.cellValueChanged = false;
            this.isEditingCell = true;
        };

        this.dataGrid.CellEndEdit += delegate (object sender, DataGridViewCellEventArgs e)
        {
            // Clearing isEditingCell first closes the window in which CellValuePushed accepts a
            // new name, so a value pushed after the editor closes is ignored.
            this.isEditingCell = false;
            if (!this.cellValueChanged || this.dataGrid.VirtualMode)
            {
                return;
            }
            int rowIndex = e.RowIndex;
            if (e.ColumnIndex == this.ColumnTwo.Index)
            {
                string newName = (this.dataGrid[e.ColumnIndex, rowIndex].Value as string);
                this.RenameEntry(rowIndex, newName + String.Empty);
                this.dataGrid.InvalidateColumn(e.ColumnIndex);
                this.dataGrid[e.ColumnIndex, rowIndex].Value = null;
                this.dataGrid.Rows[rowIndex].Selected = true;
                return;
            }
            this.dataGrid[e.ColumnIndex, rowIndex].Value = null;
        };

        // Produces display text for each cell from the entry at the row or, when there is none,
        // from the group at the row. Each matched column returns at once, so at most one branch
        // sets the value for a cell.
        this.dataGrid.CellFormatting += delegate (object sender, DataGridViewCellFormattingEventArgs e)
        {
            // When the filter row is showing, row 0 first gets text built from the name column's
            // filter, made of the kind's enum name and the value. For example, kind Equal with
            // value "abc" gives "Equal abc". Only a non-None kind with a non-empty value produces
            // text, and the branches below can still replace it.
            if (this.FilterRowVisible && e.RowIndex == 0)
            {
                ConfigItem filterItem = this.GetColumnItem(this.ColumnTwo.Index);
                if (filterItem != null && filterItem.Kind != ValueKind.None && filterItem.Value != null)
                {
                    object filterValue = filterItem.Value;
                    if (StringUtil.IsNotEmpty(filterValue.ToString()))
                    {
                        e.Value = filterItem.Kind.ToString() + " " + filterValue?.ToString();
                    }
                }
            }
            // ColumnOne never gets text, for entries, groups or the filter row. Whatever appears
            // there comes from the cell painting path.
            if (e.ColumnIndex == this.ColumnOne.Index)
            {
                e.Value = null;
                return;
            }
            // GetEntry returns null for rows that are not single entries. Those rows fall to the
            // group branch, so one handler serves both entry rows and group header rows.
            ChangeEntry entry = this.GetEntry(e.RowIndex);
            if (entry != null)
            {
                if (e.ColumnIndex == this.ColumnTwo.Index)
                {
                    e.Value = entry.Name;
                    return;
                }
                if (e.ColumnIndex == this.ColumnThree.Index)
                {
                    e.Value = entry.Extension;
                    return;
                }
                if (e.ColumnIndex == this.ColumnFour.Index)
                {
                    e.Value = entry.ParentDirectory.ToString();
                    return;
                }
                if (e.ColumnIndex == this.ColumnSix.Index)
                {
                    // FormatSize receives the exactness flag alongside the size, so approximate
                    // and exact sizes can be shown differently.
                    e.Value = FormatSize(entry.Size, entry.IsSizeExact);
                    return;
                }
                if (e.ColumnIndex == this.ColumnSeven.Index)
                {
                    // Directories show nothing in this column. For files, a negative link count is
                    // shown as "-" and any count of 0 or more is formatted. For example, a file
                    // with LinkCount -1 shows "-" and one with 2 shows FormatCount(2).
                    e.Value = (entry.IsDirectory ? null : ((entry.LinkCount >= 0) ? FormatCount(entry.LinkCount) : "-"));
                    return;
                }
                if (e.ColumnIndex == this.ColumnEight.Index)
                {
                    if (!entry.IsDirectory)
                    {
                        // Same pattern as the link column, but an unknown (negative) copy count
                        // shows "?" rather than "-". Directories stay blank.
                        int copyCount = entry.CopyCount;
                        e.Value = ((copyCount >= 0) ? FormatCount(copyCount) : "?");
                        return;
                    }
                    e.Value = null;
                    return;
                }
                else if (e.ColumnIndex == this.ColumnNine.Index)
                {
                    // A ModifiedTime left at its default value shows a fixed table string instead
                    // of a formatted date.
                    e.Value = (!DateTimeExtensions.IsDefault(entry.ModifiedTime) ? FormatDate(entry.ModifiedTime) : StringTable.Get(2008));
                    return;
                }
                else if (e.ColumnIndex == this.ColumnFive.Index)
                {
                    // ColumnFive is filled only when the parent path contains a symbolic link;
                    // then it shows the resolved target directory. For other entries no value is
                    // set, and CellValueNeeded supplies none for this column, so the cell stays
                    // empty.
                    if (entry.ParentDirectory.ContainsSymlink)
                    {
                        string text = entry.TargetDirectory.ToString();
                        e.Value = text;
                        if (text == StringTable.Get(2009))
                        {
                            e.Value = Labels.mbl;
                            return;
                        }
                    }
                }
                else if (e.ColumnIndex == this.ColumnTen.Index)
                {
                    // Comments are shown on one line: the table's line-break sequence is replaced
                    // with another table string before display.
                    if (entry.Metadata != null && StringUtil.IsNotEmpty(entry.Metadata.Comment))
                    {
                        e.Value = entry.Metadata.Comment.Replace(StringTable.Get(1459), StringTable.Get(2010));
                        return;
                    }
                }
            }
            else
            {
                // Group header rows fill only three columns: name shows the member-count title,
                // size shows the first member's size, and ColumnEleven shows the count. Other
                // columns of a group row get no text here.
                EntryGroup group = this.GetGroup(e.RowIndex);
                if (group != null && group.Count > 0)
                {
                    if (e.ColumnIndex == this.ColumnTwo.Index)
                    {
                        string title = FormatGroupTitle(group.Count);
                        // The extra note is appended only when the group's total size reaches
                        // SizeLimits.HashThreshold and its first member is marked as hashed.
                        // Smaller groups, or groups whose first member is unhashed, get the plain
                        // title.
                        if (group.TotalSize >= SizeLimits.HashThreshold && group[0].IsHashed)
                        {
                            title = title + StringTable.Get(988) + Labels.mjn + ")";
                        }
                        e.Value = title;
                        return;
                    }
                    if (e.ColumnIndex == this.ColumnSix.Index)
                    {
                        e.Value = FormatNumber(group[0].Size);
                        return;
                    }
                    if (e.ColumnIndex == this.ColumnEleven.Index)
                    {
                        e.Value = FormatCount(group.Count);
                        return;
                    }
                }
            }
        };
        // Single and double clicks on cells share one handler. The right-click handler further
        // down also calls it directly for header hits, passing row -1.
        this.dataGrid.CellMouseClick += this.OnGridCellMouseClick;
        this.dataGrid.CellMouseDoubleClick += this.OnGridCellMouseClick;

        // Hovering a name cell opens the floating preview for checked entries and closes it for
        // any other entry. Rows that do not map to an entry are left alone. On Mono the tooltip
        // event is also raised by hand first.
        this.dataGrid.CellMouseEnter += delegate (object sender, DataGridViewCellEventArgs e)
        {
            if (Type.GetType("Mono.Runtime") != null && e.RowIndex >= 0)
            {
                // Mono's DataGridView never asks for cell tooltips (it shows only error texts), so they are asked for here.
                var tipArgs = (DataGridViewCellToolTipTextNeededEventArgs)Activator.CreateInstance(typeof(DataGridViewCellToolTipTextNeededEventArgs), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new object[] { string.Empty, e.RowIndex, e.ColumnIndex }, null);
                typeof(DataGridView).GetMethod("OnCellToolTipTextNeeded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this.dataGrid, new object[] { tipArgs });
                // The text produced by the grid's own tooltip handler is placed on the whole grid
                // through the shared ToolTip, since per-cell tooltips are not shown on that
                // runtime.
                this.toolTip.SetToolTip(this.dataGrid, tipArgs.ToolTipText);
            }
            if (e.ColumnIndex == this.ColumnTwo.Index)
            {
                ChangeEntry entry = this.GetEntry(e.RowIndex);
                if (entry == null)
                {
                    return;
                }
                if (entry.IsChecked)
                {
                    EntryPreview.GetInstance().Owner = this;
                    EntryPreview.GetInstance().ShowEntry(entry, Cursor.Position);
                    return;
                }
                this.ClosePreview(false);
            }
        };

        this.dataGrid.CellMouseLeave += delegate (object sender, DataGridViewCellEventArgs e)
        {
            // Leaving any cell clears the hint text and hides the preview, so neither outlives the
            // pointer.
            this.hintLabel.Text = string.Empty;
            EntryPreview.GetInstance().HidePreview();
        };

        // The hint text is recomputed on every pointer move. Any exception from GetHintText is
        // logged and swallowed, so a bad row never stops mouse handling; the hint then keeps its
        // previous text.
        this.dataGrid.CellMouseMove += delegate (object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                this.hintLabel.Text = this.GetHintText(e);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, StringTable.Get(1993));
            }
        };

        this.dataGrid.CellPainting += delegate (object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Header cells (row index -1) are left to the grid's default painting. Only body rows
            // go through the custom painters.
            if (e.RowIndex < 0)
            {
                return;
            }
            try
            {
                // The filter row has its own painter. All other rows go through PaintCell, and if
                // that throws, the exception is logged and PaintError draws in place of the cell.
                if (this.FilterRowVisible && e.RowIndex == 0)
                {
                    this.PaintFilterCell(e);
                    return;
                }
                this.PaintCell(e);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, StringTable.Get(1988));
                this.PaintError(e, ex);
            }
        };

        // Builds tooltips only for data rows. Columns to the right of the name (by Index) simply
        // echo their formatted text. The name column, and ColumnOne whose Index is lower, get a
        // richer tooltip that is cached per file path.
        this.dataGrid.CellToolTipTextNeeded += delegate (object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            if (!this.IsDataRow(e.RowIndex))
            {
                return;
            }
            if (e.ColumnIndex > this.ColumnTwo.Index)
            {
                e.ToolTipText = StringUtil.ToSafeString(this.dataGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].FormattedValue);
                return;
            }
            ChangeEntry entry = this.GetEntry(e.RowIndex);
            if (entry == null)
            {
                return;
            }
            // A missing cache entry yields a default tuple whose text is null, which fails the
            // emptiness check and forces a rebuild.
            ValueTuple<string, DateTime> cached = DictionaryExtensions.GetValueOrFallback<string, ValueTuple<string, DateTime>>(this.cachedValues, NativePath.ToPathString(entry.NativeFullPath),
                default(ValueTuple<string, DateTime>));
            string cachedText = cached.Item1;
            DateTime cachedTime = cached.Item2;
            // A cached tooltip is reused only while the file's ModifiedTime still matches the one
            // stored with it. A file changed on disk gets a new time and therefore a fresh
            // tooltip.
            if (StringUtil.IsNotEmpty(cachedText) && cachedTime == entry.ModifiedTime)
            {
                e.ToolTipText = cachedText;
                return;
            }
            try
            {
                // For tagged file types the tooltip is the path, then the description if any, then
                // a read-only note if the entry is read-only, then the tags read from the file.
                // The result is trimmed so an empty tag list leaves no trailing blank lines.
                if (TagFile.IsTagged(entry.Extension))
                {
                    string tags = TagFile.ReadTags(entry);
                    string header = NativePath.ToPathString(entry.NativeFullPath) + NewLineText;
                    if (StringUtil.IsNotEmpty(entry.Description))
                    {
                        header = header + "." + StringUtil.FormatText(Labels.meb, entry.Description) + NewLineText;
                    }
                    if (entry.IsReadOnly)
                    {
                        header = header.TrimEnd() + NewLineText + StringTable.Get(1994) + Labels.mcy;
                    }
                    e.ToolTipText = (header + NewLineText + tags).Trim();
                }
                else
                {
                    // Other files get a version description built from their version info and
                    // description, plus the same read-only note.
                    e.ToolTipText = CoreExtensions.DescribeFileVersion(entry.VersionInfo, entry.Description);
                    if (entry.IsReadOnly)
                    {
                        e.ToolTipText = e.ToolTipText + NewLineText + StringTable.Get(1994) + Labels.mcy;
                    }
                }
                // Only a successfully built tooltip is cached. The catch branch shows the bare
                // path without caching it, so the next hover tries again.
                this.cachedValues[NativePath.ToPathString(entry.NativeFullPath)] = new ValueTuple<string, DateTime>(e.ToolTipText, entry.ModifiedTime);
            }
            catch
            {
                e.ToolTipText = NativePath.ToPathString(entry.NativeFullPath);
            }
        };

        // Records that the edit actually changed a value; CellBeginEdit resets it and CellEndEdit
        // reads it.
        this.dataGrid.CellValueChanged += delegate (object sender, DataGridViewCellEventArgs e)
        {
            this.cellValueChanged = true;
        };

        // In virtual mode only the name column takes its value from here, so an edit of the name
        // starts from the entry's current name. All other columns get their text in CellFormatting
        // instead.
        this.dataGrid.CellValueNeeded += delegate (object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex != this.ColumnTwo.Index)
            {
                return;
            }
            ChangeEntry entry = this.GetEntry(e.RowIndex);
            if (entry != null)
            {
                e.Value = entry.Name;
            }
        };

        // Receives the edited name in virtual mode. A null value, or a push outside an edit
        // started through CellBeginEdit, is ignored. Otherwise the row is renamed and the column
        // is repainted so the new name shows.
        this.dataGrid.CellValuePushed += delegate (object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.Value == null || !this.isEditingCell)
            {
                return;
            }
            string newName = e.Value as string;
            int rowIndex = e.RowIndex;
            this.RenameEntry(rowIndex, newName);
            this.dataGrid.InvalidateColumn(e.ColumnIndex);
        };

        // A plain left click on a header sorts. Ctrl+click and any other button are ignored here;
        // Ctrl+double-click is taken by the next handler. The size column sorts descending first,
        // the listed columns ascending, and ColumnOne, ColumnFive, ColumnTen and ColumnTwelve do
        // not sort on click.
        this.dataGrid.ColumnHeaderMouseClick += delegate (object sender, DataGridViewCellMouseEventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control || e.Button != MouseButtons.Left)
            {
                return;
            }
            if (e.ColumnIndex == this.ColumnSix.Index)
            {
                this.SortByColumn(this.ColumnSix, SortOrder.Descending);
                return;
            }
            if (ValueExtensions.ContainsValue(e.ColumnIndex, new int[] { this.ColumnEight.Index, this.ColumnSeven.Index, this.ColumnTwo.Index, this.ColumnThree.Index, this.ColumnFour.Index, this.ColumnNine.Index, this.ColumnEleven.Index }))
            {
                this.SortByColumn(this.dataGrid.Columns[e.ColumnIndex], SortOrder.Ascending);
            }
        };

        // Ctrl+double-click with the left button on any header except size restores the default
        // column order. Ctrl+click is ignored by the single-click handler, so this gesture does
        // not also sort.
        this.dataGrid.ColumnHeaderMouseDoubleClick += delegate (object sender, DataGridViewCellMouseEventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control && e.ColumnIndex != this.ColumnSix.Index && e.Button == MouseButtons.Left)
            {
                this.ResetColumnOrder();
            }
        };

        this.dataGrid.ColumnWidthChanged += delegate (object sender, DataGridViewColumnEventArgs e)
        {
            // The filter editor is laid out against the column positions, so any width change
            // re-runs its layout.
            this.LayoutEditor();
        };

        this.dataGrid.Scroll += delegate (object sender, ScrollEventArgs e)
        {
            // Repaints ColumnOne only when scrolling moves to or away from position 0, the two
            // points where that column's drawing changes.
            if (e.NewValue == 0 || e.OldValue == 0)
            {
                this.dataGrid.InvalidateColumn(this.ColumnOne.Index);
            }
        };

        this.dataGrid.SelectionChanged += delegate (object sender, EventArgs e)
        {
            // selectionUpdating guards against re-entry. UpdateSelection may change the selection
            // itself, which would raise SelectionChanged again; the guard makes that nested event
            // return at once, and the finally block releases it even if UpdateSelection throws.
            if (this.selectionUpdating)
            {
                return;
            }
            this.selectionUpdating = true;
            try
            {
                this.UpdateSelection(false);
            }
            finally
            {
                this.selectionUpdating = false;
            }
        };
        // Handles files and folders dropped on the grid. An empty drop does nothing. If the first
        // path is an existing file with the list extension, the list is loaded. If it is an
        // existing file with the second extension, it is copied into the settings folder. Anything
        // else adds all dropped paths as folders.
        this.dataGrid.DragDrop += delegate (object sender, DragEventArgs e)
        {
            string[] paths = (e.Data?.GetData(DataFormats.FileDrop) as string[]) ?? Array.Empty<string>();
            if (paths.Length < 1)
            {
                return;
            }
            // Only the first dropped path decides the branch. When it is a list or settings file,
            // the remaining paths are ignored.
            string path = StringUtil.Normalize(paths.FirstOrDefault<string>());
            if (path.EndsWith(StringTable.Get(2025), StringComparison.OrdinalIgnoreCase) && File.Exists(path))
            {
                this.LoadList(path);
                return;
            }
            if (path.EndsWith(StringTable.Get(1912), StringComparison.OrdinalIgnoreCase) && File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                // Files over 1,000,000 bytes are refused with a message and not copied.
                if (fileInfo.Length > 1000000L)
                {
                    MessageBox.Show(Labels.mig);
                    return;
                }
                string target = Path.Combine(AppMode.SettingsFolder, Path.GetFileName(path));
                // An existing file of the same name in the settings folder is never overwritten;
                // the drop then does nothing. After a successful copy the menus are rebuilt so the
                // new file can appear in them. A copy failure is only logged.
                if (!File.Exists(target))
                {
                    try
                    {
                        File.Copy(path, target);
                        this.InitializeMenus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log(ex, StringTable.Get(2032));
                    }
                }
            }
            else
            {
                this.AddFolders(paths, string.Empty, string.Empty);
            }
        };
        this.dataGrid.DragOver += delegate (object sender, DragEventArgs e)
        {
            // Only drags carrying a file list are accepted. Other data leaves Effect at none, so
            // the drop cursor is refused.
            if (!(e.Data?.GetData(DataFormats.FileDrop) is string[]))
            {
                return;
            }
            e.Effect = DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move;
        };
        // Draws rows recorded in firstRowByGroupId, after the grid has painted its own content.
        // The dictionary is cleared at the end, so each recorded row is drawn once per recording
        // rather than on every later paint.
        this.dataGrid.Paint += delegate (object sender, PaintEventArgs e)
        {
            if (this.firstRowByGroupId.Count <= 0)
            {
                return;
            }
            // When rows sit above the first data row (the filter row), the first column's cell in
            // row 0 is excluded from the clip, so the row painting does not draw over it.
            if (this.FirstDataRow > 0)
            {
                Rectangle cellDisplayRectangle = this.dataGrid.GetCellDisplayRectangle(this.ColumnOne.Index, 0, false);
                e.Graphics.ExcludeClip(cellDisplayRectangle);
            }
            foreach (KeyValuePair<uint, int> pair in this.firstRowByGroupId)
            {
                this.PaintRow(pair.Value, e.Graphics);
            }
            this.firstRowByGroupId.Clear();
        };
        this.dataGrid.KeyDown += this.OnGridKeyDown;
        // Right-clicks only. A header hit is sent to OnGridCellMouseClick with row -1. A hit on a
        // row above the first data row shows no menu. A data row is selected before the row menu
        // opens. A click below all rows opens the menu without changing the selection.
        this.dataGrid.MouseClick += delegate (object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            DataGridView.HitTestInfo hitTestInfo = this.dataGrid.HitTest(e.X, e.Y);
            if (hitTestInfo.Type == DataGridViewHitTestType.ColumnHeader || (hitTestInfo.RowIndex >= 0 && hitTestInfo.RowIndex < this.FirstDataRow))
            {
                if (hitTestInfo.Type == DataGridViewHitTestType.ColumnHeader)
                {
                    this.OnGridCellMouseClick(sender, new DataGridViewCellMouseEventArgs(hitTestInfo.ColumnIndex, -1, e.X, e.Y, e));
                }
                return;
            }
            if (hitTestInfo.RowIndex >= this.FirstDataRow)
            {
                this.SelectRow(hitTestInfo.RowIndex);
            }
            this.contextMenu.Show(this.dataGrid, e.X, e.Y);
        };
        // ColumnOne is frozen, fixed in width and unsortable, so it stays in place when the grid
        // scrolls sideways. Its width follows its header text, and 16 pixels of right padding is
        // added to its cells.
        this.ColumnOne.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
        dataGridViewCellStyle4.Padding = new Padding(0, 0, 16, 0);
        this.ColumnOne.DefaultCellStyle = dataGridViewCellStyle4;
        this.ColumnOne.FillWeight = 32f;
        this.ColumnOne.Frozen = true;
        this.ColumnOne.HeaderText = StringTable.Get(703);
        this.ColumnOne.MinimumWidth = 50;
        this.ColumnOne.Name = StringTable.Get(483);

        this.ColumnOne.ReadOnly = true;
        this.ColumnOne.Resizable = DataGridViewTriState.False;
        this.ColumnOne.SortMode = DataGridViewColumnSortMode.NotSortable;

        this.ColumnOne.ToolTipText = StringTable.Get(705);

        this.ColumnOne.Width = 50;

        dataGridViewCellStyle5.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle5.Padding = new Padding(24, 0, 0, 0);
        // ColumnTwo is the only column that is not read-only, since names are edited there. Its
        // 24-pixel left padding shifts the name text right within the cell.
        this.ColumnTwo.DefaultCellStyle = dataGridViewCellStyle5;
        this.ColumnTwo.FillWeight = 69.92451f;
        this.ColumnTwo.HeaderText = StringTable.Get(707);
        this.ColumnTwo.MinimumWidth = 6;
        this.ColumnTwo.Name = StringTable.Get(122);

        this.ColumnTwo.Resizable = DataGridViewTriState.True;
        // Programmatic sort mode means clicking the header does not sort by itself. Sorting and
        // the sort glyph come only from SortByColumn in the header click handler. The other
        // sortable columns use the same mode.
        this.ColumnTwo.SortMode = DataGridViewColumnSortMode.Programmatic;

        this.ColumnTwo.Width = 200;

        this.ColumnThree.HeaderText = StringTable.Get(709);
        this.ColumnThree.MinimumWidth = 6;
        this.ColumnThree.Name = StringTable.Get(710);

        this.ColumnThree.SortMode = DataGridViewColumnSortMode.Programmatic;

        this.ColumnThree.ToolTipText = StringTable.Get(711);

        this.ColumnThree.Width = 40;

        dataGridViewCellStyle6.Padding = new Padding(18, 0, 0, 0);
        this.ColumnFour.DefaultCellStyle = dataGridViewCellStyle6;
        this.ColumnFour.FillWeight = 89.77535f;
        this.ColumnFour.HeaderText = StringTable.Get(712);
        this.ColumnFour.MinimumWidth = 6;
        this.ColumnFour.Name = StringTable.Get(713);

        this.ColumnFour.ReadOnly = true;

        this.ColumnFour.SortMode = DataGridViewColumnSortMode.Programmatic;

        this.ColumnFour.Width = 200;

        dataGridViewCellStyle7.Padding = new Padding(18, 0, 0, 0);
        this.ColumnFive.DefaultCellStyle = dataGridViewCellStyle7;
        this.ColumnFive.HeaderText = StringTable.Get(714);
        this.ColumnFive.MinimumWidth = 6;
        this.ColumnFive.Name = StringTable.Get(715);

        this.ColumnFive.ReadOnly = true;
        this.ColumnFive.SortMode = DataGridViewColumnSortMode.NotSortable;

        this.ColumnFive.ToolTipText = StringTable.Get(716);
        // ColumnFive (symlink target) starts hidden. Its visibility is also passed to the mark
        // translator dialog.
        this.ColumnFive.Visible = false;

        this.ColumnFive.Width = 200;


        this.ColumnSix.FillWeight = 101.744f;
        this.ColumnSix.HeaderText = StringTable.Get(718);
        this.ColumnSix.MinimumWidth = 6;
        this.ColumnSix.Name = StringTable.Get(719);

        this.ColumnSix.ReadOnly = true;

        this.ColumnSix.SortMode = DataGridViewColumnSortMode.Programmatic;
        this.ColumnSix.ToolTipText = StringTable.Get(720);

        this.ColumnSix.Width = 125;


        this.ColumnSeven.HeaderText = StringTable.Get(722);
        this.ColumnSeven.MinimumWidth = 25;
        this.ColumnSeven.Name = StringTable.Get(723);

        this.ColumnSeven.ReadOnly = true;

        this.ColumnSeven.SortMode = DataGridViewColumnSortMode.Programmatic;
        this.ColumnSeven.ToolTipText = StringTable.Get(724);

        this.ColumnSeven.Width = 50;


        this.ColumnEight.HeaderText = StringTable.Get(726);
        this.ColumnEight.MinimumWidth = 25;
        this.ColumnEight.Name = StringTable.Get(727);

        this.ColumnEight.ReadOnly = true;

        this.ColumnEight.SortMode = DataGridViewColumnSortMode.Programmatic;
        this.ColumnEight.ToolTipText = StringTable.Get(728);

        this.ColumnEight.Width = 50;

        dataGridViewCellStyle8.Padding = new Padding(0, 0, 4, 0);

        this.ColumnNine.DefaultCellStyle = dataGridViewCellStyle8;
        this.ColumnNine.FillWeight = 132.0424f;
        this.ColumnNine.HeaderText = StringTable.Get(729);
        this.ColumnNine.MinimumWidth = 6;
        this.ColumnNine.Name = StringTable.Get(730);

        this.ColumnNine.ReadOnly = true;

        this.ColumnNine.SortMode = DataGridViewColumnSortMode.Programmatic;
        this.ColumnNine.ToolTipText = StringTable.Get(731);

        this.ColumnNine.Width = 125;


        this.ColumnTen.HeaderText = StringTable.Get(733);
        this.ColumnTen.MinimumWidth = 6;
        this.ColumnTen.Name = StringTable.Get(734);

        this.ColumnTen.ReadOnly = true;
        this.ColumnTen.ToolTipText = StringTable.Get(735);
        // ColumnTen starts hidden like ColumnFive. Its cells get comment text from CellFormatting
        // once it is shown.
        this.ColumnTen.Visible = false;

        this.ColumnTen.Width = 125;


        this.ColumnEleven.HeaderText = StringTable.Get(15);
        this.ColumnEleven.MinimumWidth = 15;
        this.ColumnEleven.Name = StringTable.Get(332);

        this.ColumnEleven.ReadOnly = true;

        this.ColumnEleven.Width = 50;


        this.ColumnTwelve.HeaderText = StringTable.Get(2038);
        this.ColumnTwelve.MinimumWidth = 15;
        this.ColumnTwelve.Name = StringTable.Get(2020);

        this.ColumnTwelve.ReadOnly = true;

        this.ColumnTwelve.Width = 125;


        this.contextMenu.ImageScalingSize = new Size(20, 20);
        // Besides giving each item its text, the Tag values act as command identifiers. The form's
        // KeyDown handler finds a shortcut's target by comparing the binding's command tag with
        // the Tag of items in shortcutMenu and then in this menu, in list order.
        this.contextMenu.Items.AddRange(new ToolStripItem[]
        {
            this.openItem,
            this.openFolderItem,
            this.renameItem,
            this.batchRenameItem,
            this.extraItemOne,
            this.extraItemTwo,
            this.extraItemThree,
            this.separatorOne,
            this.filterModeItem,
            this.filterModeAltItem,
            this.separatorTwo,
            this.undoItem,
            this.separatorThree,
            this.confirmResetItem,
            this.confirmResetAltItem,
            this.deleteCheckedItem,
            this.deleteMarkedItem,
            this.separatorFour,
            this.removeSelectedItem,
            this.removeItem,
            this.exportItem,
            this.applyOptionsItem,
            this.toolsItem,
            this.separatorFive,
            this.copyMenu,
            this.separatorSix,
            this.modeItem,
            this.includeMenu,
            this.toggleHiddenItem,
            this.columnsItem,
            this.displayModeItem,
            this.sortItem,
            this.sortAltItem,
            this.toggleHiddenAltItem,
            this.groupItem,
            this.excludeMenu,
            this.refreshItem,
            this.resetItem,
            this.separatorSeven,
            this.propertiesItem
        });

        this.contextMenu.Name = StringTable.Get(122);

        this.contextMenu.Size = new Size(419, 904);

        // Refreshes the menu each time it opens. With fewer than two grid rows, opening is
        // cancelled, but the items are still updated and the filter menus rebuilt. No selected row
        // also cancels. For a data row, the open and open-folder items get icons for the current
        // entry. Rows above the first data row cancel the menu.
        this.contextMenu.Opening += delegate (object sender, CancelEventArgs e)
        {
            if (this.dataGrid.RowCount < 2)
            {
                e.Cancel = true;
            }
            this.UpdateContextMenu();
            this.RebuildFilterMenus();
            DataGridViewRow row = this.SelectedRow;
            if (row == null)
            {
                e.Cancel = true;
                return;
            }
            if (this.IsDataRow(row.Index))
            {
                ChangeEntry entry = this.AppSettings.CurrentEntry;
                try
                {
                    // The file-type icon is wrapped in a DisposableIcon so its handle is released
                    // when the using block ends; the bitmap made from it is kept separately.
                    using (DisposableIcon fileIcon = this.GetFileIcon(entry?.Extension))
                    {
                        if (fileIcon.Icon != null)
                        {
                            // The previous image is disposed before a new one is assigned. Each
                            // opening creates fresh bitmaps, and undisposed ones would keep
                            // accumulating GDI handles.
                            this.openItem.Image?.Dispose();
                            this.openItem.Image = fileIcon.Icon.ToBitmap();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log(ex, StringTable.Get(1995));
                }
                try
                {
                    Icon folderIcon = IconFactory.GetIcon(StringUtil.ToSafeString(entry?.ParentDirectory), false);
                    if (folderIcon != null)
                    {
                        this.openFolderItem.Image?.Dispose();
                        this.openFolderItem.Image = folderIcon.ToBitmap();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log(ex, StringTable.Get(1995));
                }
            }
            else if (row.Index < this.FirstDataRow)
            {
                e.Cancel = true;
            }
        };

        this.openItem.Name = "";

        this.openItem.Size = new Size(418, 26);
        this.openItem.Tag = StringTable.Get(647);
        this.openItem.Text = StringTable.Get(648);
        // Acts on AppSettings.CurrentEntry, not on the clicked row. With no current entry the
        // click does nothing.
        this.openItem.Click += delegate (object sender, EventArgs e)
        {
            ChangeEntry entry = this.AppSettings.CurrentEntry;
            if (entry == null)
            {
                return;
            }
            this.AppSettings.OpenFile(entry);
        };
        this.openFolderItem.Name = "";

        this.openFolderItem.Size = new Size(418, 26);
        this.openFolderItem.Tag = StringTable.Get(649);
        this.openFolderItem.Text = StringTable.Get(650);
        this.openFolderItem.Click += delegate (object sender, EventArgs e)
        {
            ChangeEntry entry = this.AppSettings.CurrentEntry;
            if (entry != null)
            {
                this.AppSettings.OpenFolder(entry);
            }
        };
        this.renameItem.Image = ImageResources.RenameItem;
        this.renameItem.Name = "";

        this.renameItem.Size = new Size(418, 26);
        this.renameItem.Tag = StringTable.Get(651);
        this.renameItem.ShortcutKeys = Keys.F2;
        this.renameItem.Text = StringTable.Get(652);
        // Moves the current cell to the name column of the current row and starts an edit with
        // allowEdit briefly set. This is the path that gets past the guard in CellBeginEdit;
        // allowEdit is reset immediately, so later F2 presses or clicks are still refused.
        this.renameItem.Click += delegate (object sender, EventArgs e)
        {
            allowEdit = true;
            this.dataGrid.CurrentCell = this.dataGrid[this.ColumnTwo.Index, this.dataGrid.CurrentCell.RowIndex];
            this.dataGrid.BeginEdit(false);
            allowEdit = false;
        };
        this.batchRenameItem.Name = "";
        this.batchRenameItem.ShortcutKeyDisplayString = string.Empty;

        this.batchRenameItem.Size = new Size(418, 26);
        this.batchRenameItem.Tag = StringTable.Get(653);
        this.batchRenameItem.Text = StringTable.Get(654);
        this.batchRenameItem.ToolTipText = StringTable.Get(656);
        // Works only on a selected group row. The members' names are collected and offered in a
        // dialog. On OK with a chosen name, that name is applied either to every member or only to
        // selected members, depending on the dialog's primary option. Members that already have
        // the name are skipped.
        this.batchRenameItem.Click += delegate (object sender, EventArgs e)
        {
            DataGridViewRow row = this.SelectedRow;
            if (row == null || !this.IsGroupRow(row.Index))
            {
                return;
            }
            EntryGroup group = this.GetRowGroup(row);
            if (group == null)
            {
                return;
            }
            List<string> names = new List<string>(group.Count);
            names.AddRange(
                from entry in @group
                select entry.Name);
            using (ErrorTranslator dialog = new ErrorTranslator(names))
            {
                if (dialog.ShowDialog() == DialogResult.OK && StringUtil.IsNotEmpty(dialog.SelectedFileName))
                {
                    string newName = dialog.SelectedFileName;
                    bool applyToAll = dialog.PrimaryOptionSelected;
                    // For example, with members "a", "b" and "c", only "b" selected, newName "c"
                    // and the primary option off, only "b" is renamed; "c" is skipped because it
                    // already has the name.
                    foreach (ChangeEntry entry in from member in @group
                                                  where (applyToAll || member.IsSelected) && member.Name != newName
                                                  select member)
                    {
                        this.AppSettings.RenameInGroup(group, entry, newName);
                    }
                    this.dataGrid.InvalidateColumn(this.ColumnTwo.Index);
                }
            }
        };
        this.extraItemOne.Name = "";
        this.extraItemOne.Size = new Size(418, 26);
        this.extraItemOne.Tag = StringTable.Get(493);

        this.extraItemOne.Text = StringTable.Get(493);
        // Three items share one click handler, with the clicked item arriving as the sender.
        // extraItemThree uses the same Tag and Text table entries as refreshItem.
        this.extraItemOne.Click += this.OnCheckSelectedClicked;
        this.extraItemTwo.Name = "";
        this.extraItemTwo.Size = new Size(418, 26);
        this.extraItemTwo.Tag = StringTable.Get(544);

        this.extraItemTwo.Text = StringTable.Get(544);
        this.extraItemTwo.Click += this.OnCheckSelectedClicked;
        this.extraItemThree.Name = "";
        this.extraItemThree.Size = new Size(418, 26);
        this.extraItemThree.Tag = StringTable.Get(526);

        this.extraItemThree.Text = StringTable.Get(527);
        this.extraItemThree.Click += this.OnCheckSelectedClicked;

        this.separatorOne.Name = "";
        this.separatorOne.Size = new Size(415, 6);
        this.filterModeItem.Image = ImageResources.FilterModeItem;
        this.filterModeItem.Name = "";

        this.filterModeItem.Size = new Size(418, 26);
        this.filterModeItem.Tag = StringTable.Get(657);
        this.filterModeItem.Text = StringTable.Get(658);
        // Both collapse/expand items share one handler.
        this.filterModeItem.Click += this.OnCollapseOrExpandAllClicked;
        this.filterModeAltItem.Image = ImageResources.FilterModeAltItem;
        this.filterModeAltItem.Name = "";

        this.filterModeAltItem.Size = new Size(418, 26);
        this.filterModeAltItem.Tag = StringTable.Get(659);
        this.filterModeAltItem.Text = StringTable.Get(660);
        this.filterModeAltItem.Click += this.OnCollapseOrExpandAllClicked;

        this.separatorTwo.Name = "";
        this.separatorTwo.Size = new Size(415, 6);
        this.undoItem.Image = ImageResources.UndoItem;
        this.undoItem.Name = "";

        // Undo is bound to Ctrl+E, not Ctrl+Z.
        this.undoItem.ShortcutKeys = (Keys.Control | Keys.E);

        this.undoItem.Size = new Size(418, 26);
        this.undoItem.Tag = StringTable.Get(661);
        this.undoItem.Text = StringTable.Get(662);
        this.undoItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.Undo();
        };
        this.separatorThree.Name = "";
        this.separatorThree.Size = new Size(415, 6);
        this.confirmResetItem.Image = ImageResources.ConfirmResetItem;
        this.confirmResetItem.ImageTransparentColor = Color.Lime;
        this.confirmResetItem.Name = "";

        this.confirmResetItem.ShortcutKeys = Keys.F5;

        this.confirmResetItem.Size = new Size(418, 26);
        this.confirmResetItem.Tag = StringTable.Get(663);
        this.confirmResetItem.Text = StringTable.Get(664);
        // Both items run OnSearchAgainClicked. confirmResetItem carries F5.
        this.confirmResetItem.Click += this.OnSearchAgainClicked;
        this.confirmResetAltItem.Image = ImageResources.ConfirmResetAltItem;
        this.confirmResetAltItem.Name = "";

        this.confirmResetAltItem.Size = new Size(418, 26);
        this.confirmResetAltItem.Tag = StringTable.Get(665);
        this.confirmResetAltItem.Text = StringTable.Get(666);
        this.confirmResetAltItem.Click += this.OnSearchAgainClicked;
        this.deleteCheckedItem.Image = ImageResources.DeleteCheckedItem;

        this.deleteCheckedItem.ImageTransparentColor = Color.Lime;
        this.deleteCheckedItem.Name = "";

        this.deleteCheckedItem.ShortcutKeys = (Keys.Shift | Keys.F5);

        this.deleteCheckedItem.Size = new Size(418, 26);
        this.deleteCheckedItem.Tag = StringTable.Get(667);
        this.deleteCheckedItem.Text = StringTable.Get(668);
        // Counts checked visible entries whose CopyCount is above 1; if there are none, nothing
        // happens. Edits are committed after counting and before asking. Any answer other than No
        // deletes through AppSettings.DeleteChecked, and a failure there is logged rather than
        // shown.
        this.deleteCheckedItem.Click += delegate (object sender, EventArgs e)
        {
            int count = this.VisibleEntries.Count((ChangeEntry entry) => entry.CopyCount > 1 && entry.IsChecked);
            if (count == 0)
            {
                return;
            }
            this.CommitEdits();
            DialogResult dialogResult = MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Labels.mdb, count), Labels.mpl, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (DialogResult.No == dialogResult)
            {
                return;
            }
            try
            {
                this.AppSettings.DeleteChecked();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, StringTable.Get(2002));
            }
        };

        this.deleteMarkedItem.Image = ImageResources.DeleteMarkedItem;
        this.deleteMarkedItem.Name = "";
        this.deleteMarkedItem.Size = new Size(418, 26);
        this.deleteMarkedItem.Tag = StringTable.Get(669);
        this.deleteMarkedItem.Text = StringTable.Get(670);
        // Unlike the item above, pending edits are committed before counting. Only visible entries
        // that are both marked and checked are counted and, after a Yes, passed as a list to
        // DeleteEntries together with the current mode setting.
        this.deleteMarkedItem.Click += delegate (object sender, EventArgs e)
        {
            this.CommitEdits();
            int count = this.VisibleEntries.Count((ChangeEntry entry) => entry.IsMarked && entry.IsChecked);
            if (count == 0)
            {
                return;
            }
            DialogResult dialogResult = MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Labels.mdc, count), Labels.mpm, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (DialogResult.No == dialogResult)
            {
                return;
            }
            this.AppSettings.DeleteEntries(this.VisibleEntries.Where((ChangeEntry entry) => entry.IsMarked && entry.IsChecked).ToList(), false, AppMode.Current.nuv);
        };
        this.separatorFour.Name = "";
        this.separatorFour.Size = new Size(415, 6);
        this.removeSelectedItem.Image = ImageResources.RemoveSelectedItem;
        this.removeSelectedItem.ImageTransparentColor = Color.Lime;
        this.removeSelectedItem.Name = "";

        this.removeSelectedItem.ShortcutKeys = Keys.F8;

        this.removeSelectedItem.Size = new Size(418, 26);
        this.removeSelectedItem.Tag = StringTable.Get(425);
        this.removeSelectedItem.Text = StringTable.Get(425);
        // Both remove items share OnRemoveSelectedClicked; only the shortcut differs (F8 and
        // Alt+F8).
        this.removeSelectedItem.Click += this.OnRemoveSelectedClicked;
        this.removeItem.Image = ImageResources.RemoveItem;
        this.removeItem.ImageTransparentColor = Color.Lime;
        this.removeItem.Name = "";

        this.removeItem.ShortcutKeys = (Keys.Alt | Keys.F8);

        this.removeItem.Size = new Size(418, 26);
        this.removeItem.Tag = StringTable.Get(428);
        this.removeItem.Text = StringTable.Get(1958);
        this.removeItem.Click += this.OnRemoveSelectedClicked;
        this.exportItem.Image = ImageResources.ExportItem;
        this.exportItem.ImageTransparentColor = Color.Lime;
        this.exportItem.Name = "";

        this.exportItem.ShortcutKeys = Keys.F6;

        this.exportItem.Size = new Size(418, 26);
        this.exportItem.Tag = StringTable.Get(671);
        this.exportItem.Text = StringTable.Get(672);
        // Collects selected files from every group for export and gathers the root folder of every
        // entry, selected or not. The selection is de-duplicated by link target. The roots, in
        // OrderByIdentity order, go to the dialog. An empty selection, or a dialog that returns no
        // targets, ends without exporting.
        this.exportItem.Click += delegate (object sender, EventArgs e)
        {
            this.CommitEdits();
            List<ChangeEntry> selected = new List<ChangeEntry>();
            Dictionary<string, ChangeEntry> byTarget = new Dictionary<string, ChangeEntry>(this.VisibleEntries.Count);
            HashSet<string> roots = new HashSet<string>();
            foreach (EntryGroup group in this.GetGroups())
            {
                foreach (ChangeEntry entry in group)
                {
                    roots.Add(entry.ParentRoot.ToString());
                    if (entry.IsSelected && !entry.IsDirectory)
                    {
                        // Entries sharing a LinkTargetItem key count once. If a later entry with
                        // the same key lives under a symlinked parent, it is skipped. Otherwise it
                        // replaces the earlier one. For example, an entry at key K under a
                        // symlinked parent is skipped when K was already seen, while a plain-path
                        // entry at K takes the earlier entry's place.
                        string key = entry.LinkTargetItem.ToString();
                        if (DictionaryExtensions.ContainsKeySafe(byTarget, key))
                        {
                            if (entry.ParentDirectory.ContainsSymlink)
                            {
                                continue;
                            }
                            selected.Remove(byTarget[key]);
                        }
                        selected.Add(entry);
                        byTarget[key] = entry;
                    }
                }
            }
            if (selected.Count <= 0)
            {
                return;
            }
            using (ExportDialog dialog = new ExportDialog(selected, EnumerableExtensions.OrderByIdentity<string>(roots).ToArray<string>()))
            {
                dialog.Font = this.Font;
                List<KeyValuePair<ChangeEntry, string>> targets = dialog.ShowAndGetTargets();
                if (targets == null || targets.Count <= 0)
                {
                    return;
                }
                this.AppSettings.Export(targets, dialog.MoveFiles, dialog.TargetFolder, dialog.KeepFolders);
            }
        };
        this.applyOptionsItem.ForeColor = Color.Blue;
        this.applyOptionsItem.Image = ImageResources.ApplyOptionsItem;
        this.applyOptionsItem.Name = "";

        this.applyOptionsItem.ShortcutKeys = Keys.F4;

        this.applyOptionsItem.Size = new Size(418, 26);
        this.applyOptionsItem.Tag = StringTable.Get(432);
        this.applyOptionsItem.Text = StringTable.Get(432);
        // Starts from the stored option values and shows a confirmation. On OS version 6.2 or
        // later it offers two check options; on older versions it offers only the first, so the
        // second keeps its stored value. Only a Yes stores the choices in UserSettings and applies
        // them.
        this.applyOptionsItem.Click += delegate (object sender, EventArgs e)
        {
            bool firstOption = UserSettings.ApplyFirstOption;
            bool secondOption = UserSettings.ApplySecondOption;

            string message = String.Format(CultureInfo.CurrentCulture, Labels.mib, this.statusLabel.Text);
            DialogResult dialogResult;
            if (Environment.OSVersion.Version >= new Version(6, 2))
            {
                dialogResult = OptionMessageBox.Show(
                message,
                Labels.mkq,
                Labels.mku,
                ref secondOption,
                Labels.mkv,
                Labels.mic,
                ref firstOption,
                StringUtil.FormatNamed(Labels.mid, StringTable.Get(1593), UserSettings.Edition.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            else
            {
                dialogResult = ClassicOptionMessageBox.Show(message, Labels.mkq, Labels.mic, ref firstOption, StringUtil.FormatNamed(Labels.mid, StringTable.Get(1593), UserSettings.Edition.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            if (DialogResult.Yes == dialogResult)
            {
                UserSettings.ApplyFirstOption = firstOption;
                UserSettings.ApplySecondOption = secondOption;

                this.AppSettings.ApplyOptions(firstOption, secondOption);
            }
        };

        // The tools entry holds one sub-item, which uses the same OnToolsClicked handler as
        // toolsOptionItem in the options menu.
        this.toolsItem.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.toolsSubItem
        });
        this.toolsItem.Name = "";

        this.toolsItem.Size = new Size(418, 26);
        this.toolsItem.Tag = StringTable.Get(673);
        this.toolsItem.Text = StringTable.Get(674);
        this.toolsSubItem.Name = "";
        this.toolsSubItem.Size = new Size(313, 22);

        this.toolsSubItem.Tag = StringTable.Get(491);
        this.toolsSubItem.Text = StringTable.Get(492);
        this.toolsSubItem.Click += this.OnToolsClicked;
        this.separatorFive.Name = "";
        this.separatorFive.Size = new Size(415, 6);

        // The first three copy items share OnCopyClicked and differ by sender. The table copy
        // below has its own handler.
        this.copyMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.copyItem,
            this.copyAltItem,
            this.copyThirdItem,
            this.copyTableItem
        });
        this.copyMenu.Image = ImageResources.CopyMenu;
        this.copyMenu.ImageTransparentColor = Color.Lime;
        this.copyMenu.Name = "";

        this.copyMenu.Size = new Size(418, 26);
        this.copyMenu.Tag = StringTable.Get(675);
        this.copyMenu.Text = StringTable.Get(676);
        this.copyItem.Image = ImageResources.CopyMenu;
        this.copyItem.ImageTransparentColor = Color.Lime;
        this.copyItem.Name = "";

        this.copyItem.ShortcutKeys = (Keys.Control | Keys.C);

        this.copyItem.Size = new Size(375, 22);
        this.copyItem.Tag = StringTable.Get(677);
        this.copyItem.Text = StringTable.Get(678);
        this.copyItem.ToolTipText = StringTable.Get(2039);
        this.copyItem.Click += this.OnCopyClicked;
        this.copyAltItem.Image = ImageResources.CopyAltItem;
        this.copyAltItem.ImageTransparentColor = Color.Lime;
        this.copyAltItem.Name = "";

        this.copyAltItem.ShortcutKeys = (Keys.Control | Keys.Alt | Keys.C);

        this.copyAltItem.Size = new Size(375, 22);
        this.copyAltItem.Tag = StringTable.Get(681);
        this.copyAltItem.Text = StringTable.Get(682);
        this.copyAltItem.ToolTipText = StringTable.Get(684);
        this.copyAltItem.Click += this.OnCopyClicked;
        this.copyThirdItem.Image = ImageResources.CopyThirdItem;
        this.copyThirdItem.ImageTransparentColor = Color.Lime;
        this.copyThirdItem.Name = "";

        this.copyThirdItem.Size = new Size(375, 22);
        this.copyThirdItem.Tag = StringTable.Get(685);
        this.copyThirdItem.Text = StringTable.Get(686);
        this.copyThirdItem.ToolTipText = StringTable.Get(688);
        this.copyThirdItem.Click += this.OnCopyClicked;
        this.copyTableItem.Name = "";

        this.copyTableItem.Size = new Size(375, 22);
        this.copyTableItem.Tag = StringTable.Get(689);
        this.copyTableItem.Text = StringTable.Get(690);
        // Copies the selected entries as semicolon-separated text. The first line holds the
        // visible headers, and each selected entry row adds one line of visible formatted cells.
        // ColumnOne is skipped via Skip(1), and group rows are skipped because GetEntry returns
        // null for them. The text is placed on the clipboard as Unicode.
        this.copyTableItem.Click += delegate (object sender, EventArgs e)
        {
            List<StringBuilder> list = new List<StringBuilder>();
            StringBuilder stringBuilder = new StringBuilder(256);
            foreach (DataGridViewColumn column in this.dataGrid.Columns.OfType<DataGridViewColumn>().Skip(1))
            {
                if (column.Visible)
                {
                    stringBuilder.Append(column.HeaderText);
                    stringBuilder.Append(";");
                }
            }
            list.Add(stringBuilder);
            foreach (DataGridViewRow row in this.dataGrid.Rows.OfType<DataGridViewRow>())
            {
                ChangeEntry entry = this.GetEntry(row.Index);
                if (entry != null && entry.IsSelected)
                {
                    StringBuilder line = new StringBuilder(256);
                    foreach (DataGridViewCell cell in row.Cells.OfType<DataGridViewCell>().Skip(1))
                    {
                        if (cell.Visible)
                        {
                            string text = StringUtil.ToSafeString(cell.FormattedValue);
                            // Multi-line values are flattened: the table's line-break sequence and
                            // any remaining bare "\n" are replaced with the same table string, so
                            // one cell never spans several output lines.
                            if (text.Contains("\n"))
                            {
                                text = text.Replace(StringTable.Get(1459), StringTable.Get(2035)).Replace("\n", StringTable.Get(2035));
                            }
                            // A value containing ";" is quoted and its inner quotes doubled. For
                            // example, a;"b becomes "a;""b", which keeps the separator from
                            // splitting the cell.
                            if (text.Contains(";"))
                            {
                                text = "\"" + text.Replace("\"", "\"\"") + "\"";
                            }
                            line.Append(text);
                            line.Append(";");
                        }
                    }
                    list.Add(line);
                }
            }
            // Every line was built with a trailing ";". Shortening each builder by one drops it,
            // so "Name;Size;" is written as "Name;Size". The capacity sum only sizes the buffer up
            // front.
            stringBuilder = new StringBuilder(list.Sum((StringBuilder line) => line.Length + 1));
            foreach (StringBuilder line in list)
            {
                line.Length--;
                stringBuilder.AppendLine(line.ToString());
            }
            try
            {
                // A clipboard failure is logged and its message shown; nothing is retried.
                Clipboard.SetText(stringBuilder.ToString(), TextDataFormat.UnicodeText);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, StringTable.Get(2037));
                MessageBox.Show(ex.Message);
            }
        };
        this.separatorSix.Name = "";
        this.separatorSix.Size = new Size(415, 6);
        this.modeItem.Image = ImageResources.ModeItem;
        this.modeItem.Name = "";

        this.modeItem.ShortcutKeys = (Keys.Control | Keys.A);

        this.modeItem.Size = new Size(418, 26);
        this.modeItem.Tag = StringTable.Get(496);
        this.modeItem.Text = StringTable.Get(497);
        this.modeItem.Click += this.OnAllButFirstClicked;
        this.includeMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.includeOnlyItem
        });
        this.includeMenu.Image = ImageResources.IncludeMenu;
        this.includeMenu.Name = "";

        this.includeMenu.ShortcutKeys = (Keys.Control | Keys.D);

        this.includeMenu.Size = new Size(418, 26);
        this.includeMenu.Tag = StringTable.Get(514);
        this.includeMenu.Text = StringTable.Get(2040);
        this.includeMenu.Click += this.OnFolderClicked;
        this.includeOnlyItem.Name = "";
        this.includeOnlyItem.Size = new Size(244, 22);

        this.includeOnlyItem.Tag = StringTable.Get(508);
        this.includeOnlyItem.Text = StringTable.Get(2041);

        this.includeOnlyItem.Click += this.OnFolderTreeClicked;
        this.toggleHiddenItem.Image = ImageResources.ToggleHiddenItem;
        this.toggleHiddenItem.Name = "";

        this.toggleHiddenItem.Size = new Size(418, 26);
        // toggleHiddenItem uses a literal "1" as its Tag while the other items use table strings.
        // The KeyDown lookup compares against this exact text.
        this.toggleHiddenItem.Tag = "1";
        this.toggleHiddenItem.Text = StringTable.Get(521);
        this.toggleHiddenItem.Click += this.OnExtensionClicked;
        this.columnsItem.Image = ImageResources.ColumnsItem;
        this.columnsItem.Name = "";

        this.columnsItem.ShortcutKeys = (Keys.Control | Keys.Alt | Keys.F);

        this.columnsItem.Size = new Size(418, 26);
        this.columnsItem.Tag = StringTable.Get(522);
        this.columnsItem.Text = StringTable.Get(523);
        this.columnsItem.Click += this.OnSelectByCriteriaClicked;
        this.displayModeItem.Image = ImageResources.DisplayModeItem;
        this.displayModeItem.Name = "";

        this.displayModeItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.A);

        this.displayModeItem.Size = new Size(418, 26);
        this.displayModeItem.Tag = StringTable.Get(547);
        this.displayModeItem.Text = StringTable.Get(548);
        this.displayModeItem.Click += this.OnAllButFirstClicked;
        this.sortItem.Image = ImageResources.SortItem;
        this.sortItem.Name = "";

        this.sortItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.D1);

        this.sortItem.Size = new Size(418, 26);
        this.sortItem.Tag = StringTable.Get(551);
        this.sortItem.Text = StringTable.Get(2042);
        this.sortItem.Click += this.OnAllButNewestOrOldestClicked;
        this.sortAltItem.Image = ImageResources.SortAltItem;
        this.sortAltItem.Name = "";

        this.sortAltItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.D2);

        this.sortAltItem.Size = new Size(418, 26);
        this.sortAltItem.Tag = StringTable.Get(555);
        this.sortAltItem.Text = StringTable.Get(2043);
        this.sortAltItem.Click += this.OnAllButNewestOrOldestClicked;
        this.toggleHiddenAltItem.Image = ImageResources.ToggleHiddenAltItem;
        this.toggleHiddenAltItem.Name = "";

        this.toggleHiddenAltItem.Size = new Size(418, 26);
        this.toggleHiddenAltItem.Tag = StringTable.Get(200);
        this.toggleHiddenAltItem.Text = StringTable.Get(566);
        this.toggleHiddenAltItem.Click += this.OnExtensionClicked;
        this.groupItem.Image = ImageResources.GroupItem;
        this.groupItem.Name = "";

        this.groupItem.ShortcutKeys = (Keys.Control | Keys.L);

        this.groupItem.Size = new Size(418, 26);
        this.groupItem.Tag = StringTable.Get(567);
        this.groupItem.Text = StringTable.Get(2044);
        this.groupItem.Click += this.OnGroupClicked;
        this.excludeMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.excludeOnlyItem
        });
        this.excludeMenu.Image = ImageResources.ExcludeMenu;
        this.excludeMenu.Name = "";

        this.excludeMenu.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.D);

        this.excludeMenu.Size = new Size(418, 26);
        this.excludeMenu.Tag = StringTable.Get(563);
        this.excludeMenu.Text = StringTable.Get(2045);
        this.excludeMenu.Click += this.OnFolderClicked;
        this.excludeOnlyItem.Name = "";
        this.excludeOnlyItem.Size = new Size(258, 22);

        this.excludeOnlyItem.Tag = StringTable.Get(559);
        this.excludeOnlyItem.Text = StringTable.Get(2046);

        this.excludeOnlyItem.Click += this.OnFolderTreeClicked;
        this.refreshItem.Image = ImageResources.RefreshItem;
        this.refreshItem.Name = "";

        this.refreshItem.ShortcutKeys = (Keys.Control | Keys.I);

        this.refreshItem.Size = new Size(418, 26);
        // refreshItem has the same Tag and Text table entries as extraItemThree. Because
        // extraItemThree comes earlier in this menu, a shortcut bound to that tag reaches
        // extraItemThree first in the KeyDown lookup. Both items still show the same label.
        this.refreshItem.Tag = StringTable.Get(526);
        this.refreshItem.Text = StringTable.Get(527);

        this.refreshItem.Click += this.OnInvertChecksClicked;
        this.resetItem.Name = "";
        this.resetItem.ShortcutKeys = (Keys.Alt | Keys.D1);

        this.resetItem.Size = new Size(418, 26);
        this.resetItem.Tag = StringTable.Get(575);

        this.resetItem.Text = StringTable.Get(576);
        // resetItem starts hidden. A hidden item remains in the list that the KeyDown lookup
        // searches.
        this.resetItem.Visible = false;

        this.resetItem.Click += this.OnUncheckAllClicked;

        this.separatorSeven.Name = "";
        this.separatorSeven.Size = new Size(415, 6);

        this.propertiesItem.Name = "";
        this.propertiesItem.Size = new Size(418, 26);
        this.propertiesItem.Tag = StringTable.Get(691);
        this.propertiesItem.Text = StringTable.Get(691);
        this.propertiesItem.Click += delegate (object sender, EventArgs e)
        {
            ChangeEntry entry = this.AppSettings.CurrentEntry;
            if (entry != null)
            {
                this.AppSettings.ShowProperties(entry);
            }
        };
        this.secondTimer.Interval = 1000;
        // Runs once a second while enabled and uses loadTimer to measure the real gap since the
        // last tick. A gap under 10 ms, when ticks arrive bunched together, only restarts the
        // stopwatch. Otherwise the gap in milliseconds is shown, status and progress are
        // refreshed, and the elapsed scan time is updated unless the scan is paused.
        this.secondTimer.Tick += delegate (object sender, EventArgs e)
        {
            long elapsedMilliseconds = this.loadTimer.ElapsedMilliseconds;
            if (elapsedMilliseconds < 10L)
            {
                this.loadTimer.Restart();
                return;
            }
            this.timingLabel.Text = elapsedMilliseconds.ToString();
            this.UpdateStatus();
            if (!this.currentScan.Progress.IsPaused)
            {
                // Elapsed time is cut to whole seconds before display. For example, 75.9 seconds
                // is shown as TimeSpan 00:01:15.
                int seconds = (int)this.currentScan.Progress.Clock.Elapsed.TotalSeconds;
                this.elapsedLabel.Text = TimeSpan.FromSeconds(seconds).ToString();
            }
            this.UpdateProgress();
            this.loadTimer.Restart();
        };
        this.statusStrip.ImageScalingSize = new Size(20, 20);
        // The order here is the left-to-right order in the status strip. hintLabel springs to take
        // up the leftover width between the fixed labels.
        this.statusStrip.Items.AddRange(new ToolStripItem[]
        {
            this.countCaptionLabel,
            this.countLabel,
            this.sizeLabel,
            this.sizeCaptionLabel,
            this.statusLabel,
            this.selectedLabel,
            this.groupCaptionLabel,
            this.groupLabel,
            this.progressBar,
            this.hintLabel,
            this.elapsedCaptionLabel,
            this.elapsedLabel,
            this.remainingLabel,
            this.memoryLabel
        });

        this.statusStrip.Location = new Point(2, 589);

        this.statusStrip.Name = StringTable.Get(336);

        this.statusStrip.RenderMode = ToolStripRenderMode.Professional;

        this.statusStrip.Size = new Size(836, 34);
        this.statusStrip.TabIndex = 7;

        this.countCaptionLabel.Name = "";
        this.countCaptionLabel.Size = new Size(33, 29);
        this.countCaptionLabel.Tag = StringTable.Get(15);
        this.countCaptionLabel.Text = StringTable.Get(1410);

        this.countLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
        this.countLabel.BorderStyle = Border3DStyle.SunkenInner;
        this.countLabel.Name = "";

        this.countLabel.Size = new Size(23, 29);
        this.countLabel.Text = StringTable.Get(2047);
        // Clicking and hovering over the count and size labels both go to OnStatusLabelHover.
        this.countLabel.Click += this.OnStatusLabelHover;
        this.countLabel.MouseHover += this.OnStatusLabelHover;

        this.sizeLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
        this.sizeLabel.BorderStyle = Border3DStyle.SunkenInner;
        this.sizeLabel.Name = "";

        this.sizeLabel.Size = new Size(23, 29);
        this.sizeLabel.Text = StringTable.Get(2047);
        this.sizeLabel.Click += this.OnStatusLabelHover;
        this.sizeLabel.MouseHover += this.OnStatusLabelHover;

        this.sizeCaptionLabel.Name = "";
        this.sizeCaptionLabel.Size = new Size(54, 29);
        this.sizeCaptionLabel.Tag = StringTable.Get(697);
        this.sizeCaptionLabel.Text = StringTable.Get(698);

        this.statusLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
        this.statusLabel.BorderStyle = Border3DStyle.SunkenInner;
        this.statusLabel.Name = "";

        this.statusLabel.Size = new Size(23, 29);
        this.statusLabel.Text = StringTable.Get(2047);

        this.selectedLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
        this.selectedLabel.BorderStyle = Border3DStyle.SunkenInner;
        this.selectedLabel.Name = "";

        this.selectedLabel.Size = new Size(23, 29);
        this.selectedLabel.Text = StringTable.Get(2047);

        this.groupCaptionLabel.Name = "";
        this.groupCaptionLabel.Size = new Size(89, 29);
        this.groupCaptionLabel.Tag = StringTable.Get(699);
        this.groupCaptionLabel.Text = StringTable.Get(700);

        this.groupLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
        this.groupLabel.BorderStyle = Border3DStyle.SunkenInner;
        this.groupLabel.Name = "";

        this.groupLabel.Size = new Size(23, 29);
        this.groupLabel.Text = StringTable.Get(2047);
        // A click and a hover both call ShowGroupHint, with 20000 on click and 6000 on hover.
        this.groupLabel.Click += delegate (object sender, EventArgs e)
        {
            this.ShowGroupHint(20000);
        };
        this.groupLabel.MouseHover += delegate (object sender, EventArgs e)
        {
            this.ShowGroupHint(6000);
        };

        this.progressBar.AutoSize = false;
        // The progress bar runs from 0 to 1000 and starts hidden. Its visibility changes go to
        // OnProgressVisibleChanged, which SizeChanged also calls with null arguments.
        this.progressBar.Maximum = 1000;

        this.progressBar.Name = StringTable.Get(341);
        this.progressBar.Size = new Size(201, 28);
        this.progressBar.Visible = false;

        this.progressBar.VisibleChanged += this.OnProgressVisibleChanged;

        this.hintLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
        this.hintLabel.BorderStyle = Border3DStyle.SunkenOuter;

        this.hintLabel.ForeColor = Color.DarkBlue;
        this.hintLabel.Name = "";

        this.hintLabel.Size = new Size(396, 29);
        this.hintLabel.Spring = true;

        this.hintLabel.TextAlign = ContentAlignment.MiddleLeft;
        // hintLabel and memoryLabel share OnHintLabelClicked.
        this.hintLabel.Click += this.OnHintLabelClicked;

        this.elapsedCaptionLabel.Name = "";
        this.elapsedCaptionLabel.Size = new Size(83, 29);
        this.elapsedCaptionLabel.Tag = StringTable.Get(701);
        this.elapsedCaptionLabel.Text = StringTable.Get(702);

        this.elapsedLabel.AutoSize = false;
        this.elapsedLabel.Name = "";

        this.elapsedLabel.Size = new Size(51, 29);
        this.elapsedLabel.Text = StringTable.Get(2048);

        this.remainingLabel.Name = "";
        this.remainingLabel.Size = new Size(13, 29);
        this.remainingLabel.Text = "0";
        this.remainingLabel.Visible = false;

        this.memoryLabel.AccessibleName = StringTable.Get(2049);
        this.memoryLabel.Name = "";

        this.memoryLabel.Size = new Size(19, 29);
        this.memoryLabel.Text = StringTable.Get(2047);

        this.memoryLabel.TextAlign = ContentAlignment.MiddleRight;
        this.memoryLabel.Visible = false;
        this.memoryLabel.Click += this.OnHintLabelClicked;

        this.refreshTimer.Enabled = true;
        this.refreshTimer.Interval = 500;
        // Runs every 500 ms from the start. Rows are refreshed only when AppSettings is dirty and
        // the grid has rows. The memory label is rewritten only while it is visible and only when
        // the generation-0 collection count has changed since its last update. The window title is
        // reassigned on every tick from windowTitle.
        this.refreshTimer.Tick += delegate (object sender, EventArgs e)
        {
            if (this.AppSettings.IsDirty && this.dataGrid.RowCount > 0)
            {
                this.RefreshRows();
            }
            if (this.memoryLabel.Visible)
            {
                int collectionCount = GC.CollectionCount(0);
                if (collectionCount != this.lastCollectionCount)
                {
                    // Shows the collection counts for generations 2, 1 and 0 and the managed heap
                    // size in KB. For example, 52,428,800 bytes shows as 51200.
                    // lastCollectionCount records the generation-0 count just shown.
                    this.memoryLabel.Text = string.Format(CultureInfo.InvariantCulture, StringTable.Get(1987), GC.CollectionCount(2), GC.CollectionCount(1), collectionCount, GC.GetTotalMemory(false) / 1024L);
                    this.lastCollectionCount = collectionCount;
                }
            }
            base.Text = this.windowTitle;
        };

        // Both option checkboxes start disabled and share OnOptionChanged. They are anchored to
        // the bottom-left of the options panel.
        this.secondOptionCheck.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

        this.secondOptionCheck.AutoSize = true;
        this.secondOptionCheck.Enabled = false;
        this.secondOptionCheck.FlatStyle = FlatStyle.Flat;

        this.secondOptionCheck.Location = new Point(3, 73);
        this.secondOptionCheck.Name = "kaz";
        this.secondOptionCheck.Size = new Size(292, 17);

        this.secondOptionCheck.TabIndex = 8;

        this.secondOptionCheck.Tag = StringTable.Get(740);
        this.secondOptionCheck.Text = StringTable.Get(741);
        this.toolTip.SetToolTip(this.secondOptionCheck, StringTable.Get(2050));

        this.secondOptionCheck.UseVisualStyleBackColor = true;
        this.secondOptionCheck.CheckedChanged += this.OnOptionChanged;

        this.searchBox.BackColor = SystemColors.Window;
        this.searchBox.Dock = DockStyle.Fill;
        this.searchBox.Location = new Point(0, 0);

        // The search box is a read-only, multi-line message area in the lower split pane. Its
        // visibility is driven by reportedMessages, not by its own text.
        this.searchBox.Multiline = true;
        this.searchBox.Name = StringTable.Get(742);

        this.searchBox.ReadOnly = true;
        this.searchBox.ScrollBars = ScrollBars.Vertical;

        this.searchBox.Size = new Size(836, 57);
        this.searchBox.TabIndex = 9;

        // The lower pane is shown only while reportedMessages has entries. When it is about to
        // reappear after being collapsed, the splitter is first moved so the pane opens about 50
        // pixels tall. For example, a container height of 437 puts the splitter at 387.
        this.searchBox.TextChanged += delegate (object sender, EventArgs e)
        {
            bool noNames = this.reportedMessages.Count == 0;
            if (this.splitContainer.Panel2Collapsed && !noNames)
            {
                this.splitContainer.SplitterDistance = Math.Max(0, this.splitContainer.Height - 50);
            }
            this.splitContainer.Panel2Collapsed = noNames;
        };

        this.splitContainer.Dock = DockStyle.Fill;
        // The upper panel keeps its size when the container resizes. To keep the lower pane at the
        // user's height instead, the SizeChanged handler recomputes the splitter distance from
        // bottomPanelHeight.
        this.splitContainer.FixedPanel = FixedPanel.Panel1;
        this.splitContainer.Location = new Point(2, 58);

        this.splitContainer.Name = StringTable.Get(743);

        this.splitContainer.Orientation = Orientation.Horizontal;

        this.splitContainer.Panel1.Controls.Add(this.toolStripContainer);

        this.splitContainer.Panel1MinSize = 300;

        this.splitContainer.Panel2.Controls.Add(this.clearSearchButton);
        this.splitContainer.Panel2.Controls.Add(this.searchBox);

        this.splitContainer.Panel2MinSize = 40;
        this.splitContainer.Size = new Size(836, 437);

        this.splitContainer.SplitterDistance = 375;
        this.splitContainer.SplitterWidth = 5;
        this.splitContainer.TabIndex = 10;

        // Remembers the lower pane's height after a user drag, but only while that pane is
        // visible. SizeChanged uses the stored height to restore it.
        this.splitContainer.SplitterMoved += delegate (object sender, SplitterEventArgs e)
        {
            if (!this.splitContainer.Panel2Collapsed)
            {
                this.bottomPanelHeight = this.splitContainer.Panel2.Height;
            }
        };

        this.toolStripContainer.BottomToolStripPanel.RenderMode = ToolStripRenderMode.System;

        // The single-letter Tags mark the four tool strip panels (B, L, R, T). On closing, the
        // main toolbar's parent Tag is written into the saved toolbar placement, so these letters
        // identify the panel it was docked in.
        this.toolStripContainer.BottomToolStripPanel.Tag = "B";
        this.toolStripContainer.ContentPanel.Controls.Add(this.placeholderLabel);
        this.toolStripContainer.ContentPanel.Controls.Add(this.gridPanel);

        this.toolStripContainer.ContentPanel.Size = new Size(811, 350);

        this.toolStripContainer.Dock = DockStyle.Fill;
        this.toolStripContainer.LeftToolStripPanel.Controls.Add(this.mainToolStrip);
        this.toolStripContainer.LeftToolStripPanel.RenderMode = ToolStripRenderMode.System;

        this.toolStripContainer.LeftToolStripPanel.Tag = "L";
        this.toolStripContainer.Location = new Point(0, 0);

        this.toolStripContainer.Name = StringTable.Get(746);

        this.toolStripContainer.RightToolStripPanel.RenderMode = ToolStripRenderMode.System;

        this.toolStripContainer.RightToolStripPanel.Tag = "R";
        this.toolStripContainer.Size = new Size(836, 375);

        this.toolStripContainer.TabIndex = 7;

        this.toolStripContainer.TopToolStripPanel.RenderMode = ToolStripRenderMode.System;

        this.toolStripContainer.TopToolStripPanel.Tag = "T";
        this.placeholderLabel.AutoSize = true;

        this.placeholderLabel.Location = new Point(22, 30);
        this.placeholderLabel.Name = StringTable.Get(749);

        this.placeholderLabel.Size = new Size(35, 13);
        this.placeholderLabel.TabIndex = 6;

        this.placeholderLabel.Text = StringTable.Get(2051);
        this.placeholderLabel.Visible = false;

        // editPanel is added before the grid, which puts it above the grid in z-order. It floats
        // over the grid's top rows and starts hidden until a filter is edited.
        this.gridPanel.Controls.Add(this.editPanel);
        this.gridPanel.Controls.Add(this.dataGrid);
        this.gridPanel.Dock = DockStyle.Fill;
        this.gridPanel.Location = new Point(0, 0);

        this.gridPanel.Name = StringTable.Get(750);
        this.gridPanel.Padding = new Padding(2);

        this.gridPanel.Size = new Size(811, 350);
        this.gridPanel.TabIndex = 8;

        this.editPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);

        this.editPanel.BackColor = SystemColors.Control;

        this.editPanel.ContextMenuStrip = this.editorMenu;
        this.editPanel.Controls.Add(this.editorIcon);
        this.editPanel.Controls.Add(this.editorHost);

        this.editPanel.Location = new Point(2, 22);
        this.editPanel.Margin = new Padding(3, 0, 3, 3);
        this.editPanel.Name = StringTable.Get(751);

        this.editPanel.Size = new Size(787, 26);
        this.editPanel.TabIndex = 7;

        this.editPanel.Visible = false;

        this.editorMenu.ImageScalingSize = new Size(20, 20);
        this.editorMenu.Items.AddRange(new ToolStripItem[]
        {
            this.clearFiltersItem
        });
        this.editorMenu.Name = StringTable.Get(752);

        this.editorMenu.Size = new Size(153, 30);

        // Clear-filters is enabled only when at least one filter is active at the moment the menu
        // opens.
        this.editorMenu.Opening += delegate (object sender, CancelEventArgs e)
        {
            this.clearFiltersItem.Enabled = this.GetActiveFilters().Any<ConfigItem>();
        };

        this.clearFiltersItem.Image = ImageResources.ClearFiltersItem;
        this.clearFiltersItem.Name = "";

        this.clearFiltersItem.Size = new Size(152, 26);
        this.clearFiltersItem.Tag = StringTable.Get(736);
        this.clearFiltersItem.Text = StringTable.Get(737);
        // Hides the editor first, then resets every column filter. Text filters go back to Equal
        // with no value and all others to None. Filters are applied once after the loop rather
        // than once per filter.
        this.clearFiltersItem.Click += delegate (object sender, EventArgs e)
        {
            this.OnHideClick(sender, e);
            foreach (ConfigItem item in this.columnFilters.GetAll())
            {
                item.Value = null;
                item.Kind = ((item is TextConfigItem) ? ValueKind.Equal : ValueKind.None);
            }
            this.ApplyFilters();
        };

        this.editorIcon.ContextMenuStrip = this.editorMenu;
        this.editorIcon.Image = ImageResources.FilterButton;

        this.editorIcon.Location = new Point(8, 0);
        this.editorIcon.Name = StringTable.Get(755);

        this.editorIcon.Padding = new Padding(0, 1, 0, 0);

        this.editorIcon.Size = new Size(26, 26);

        this.editorIcon.TabIndex = 4;
        this.editorIcon.TabStop = false;

        // A left click on the filter icon shows the editor menu at the pointer, the same menu a
        // right-click brings up.
        this.editorIcon.Click += delegate (object sender, EventArgs e)
        {
            ToolStripDropDown toolStripDropDown = this.editorIcon.ContextMenuStrip as ToolStripDropDown;
            if (toolStripDropDown == null)
            {
                return;
            }
            toolStripDropDown.Show(Cursor.Position);
        };

        this.editorHost.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        this.editorHost.BackColor = Color.Transparent;

        this.editorHost.Controls.Add(this.editorLayout);

        this.editorHost.Location = new Point(63, 0);
        this.editorHost.Margin = new Padding(3, 0, 3, 3);
        this.editorHost.Name = StringTable.Get(756);

        this.editorHost.Size = new Size(694, 26);
        this.editorHost.TabIndex = 0;

        this.editorLayout.BackColor = Color.Transparent;

        // The eight columns hold, in order: label, kind combo, text box, size panel, option combo,
        // date picker, OK button and close button. The last column has a fixed width of 220 and
        // the rest autosize. Controls are added below by explicit column, so their call order does
        // not match their column order.
        this.editorLayout.ColumnCount = 8;
        this.editorLayout.ColumnStyles.Add(new ColumnStyle());
        this.editorLayout.ColumnStyles.Add(new ColumnStyle());
        this.editorLayout.ColumnStyles.Add(new ColumnStyle());
        this.editorLayout.ColumnStyles.Add(new ColumnStyle());
        this.editorLayout.ColumnStyles.Add(new ColumnStyle());
        this.editorLayout.ColumnStyles.Add(new ColumnStyle());
        this.editorLayout.ColumnStyles.Add(new ColumnStyle());
        this.editorLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 220f));

        this.editorLayout.ContextMenuStrip = this.editorMenu;
        this.editorLayout.Controls.Add(this.editLabel, 0, 0);
        this.editorLayout.Controls.Add(this.valueCombo, 1, 0);
        this.editorLayout.Controls.Add(this.textBox, 2, 0);
        this.editorLayout.Controls.Add(this.sizePanel, 3, 0);
        this.editorLayout.Controls.Add(this.datePicker, 5, 0);
        this.editorLayout.Controls.Add(this.optionCombo, 4, 0);
        this.editorLayout.Controls.Add(this.closeButton, 7, 0);
        this.editorLayout.Controls.Add(this.okButton, 6, 0);

        this.editorLayout.Dock = DockStyle.Fill;
        this.editorLayout.Location = new Point(0, 0);
        this.editorLayout.Margin = new Padding(25, 0, 3, 3);
        this.editorLayout.Name = StringTable.Get(757);

        this.editorLayout.RowCount = 1;
        this.editorLayout.RowStyles.Add(new RowStyle());

        this.editorLayout.Size = new Size(694, 26);
        this.editorLayout.TabIndex = 0;

        this.editLabel.AutoSize = true;
        this.editLabel.Location = new Point(25, 1);
        this.editLabel.Margin = new Padding(25, 1, 10, 0);
        this.editLabel.Name = StringTable.Get(758);

        this.editLabel.Padding = new Padding(0, 4, 0, 0);
        this.editLabel.Size = new Size(42, 17);
        this.editLabel.TabIndex = 0;

        this.editLabel.Tag = StringTable.Get(2052);
        this.editLabel.Text = StringTable.Get(2052);
        this.editLabel.TextAlign = ContentAlignment.MiddleLeft;

        this.valueCombo.DropDownStyle = ComboBoxStyle.DropDownList;

        this.valueCombo.FormattingEnabled = true;
        this.valueCombo.Location = new Point(80, 2);
        this.valueCombo.Margin = new Padding(3, 2, 3, 3);
        this.valueCombo.Name = StringTable.Get(760);

        this.valueCombo.Size = new Size(50, 21);
        this.valueCombo.TabIndex = 3;

        // Maps the selected display text back to a ValueKind by comparing it with
        // ValueKindText.Describe of each allowed kind. No match yields the enum's default value.
        // Filters are re-applied only when the kind actually changes, which also stops the text
        // box's sync of this combo from applying twice.
        this.valueCombo.SelectedIndexChanged += delegate (object sender, EventArgs e)
        {
            if (this.selectedItem == null)
            {
                return;
            }
            ValueKind kind = this.selectedItem.AllowedKinds.FirstOrDefault((ValueKind allowed) => ValueKindText.Describe(allowed) == StringUtil.ToSafeString(this.valueCombo.SelectedItem));
            if (this.selectedItem.Kind != kind)
            {
                this.selectedItem.Kind = kind;
                this.ApplyFilters();
            }
        };
        this.textBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);

        this.textBox.BorderStyle = BorderStyle.FixedSingle;

        this.textBox.Location = new Point(136, 2);
        this.textBox.Margin = new Padding(3, 2, 3, 3);
        this.textBox.MinimumSize = new Size(2, 21);
        this.textBox.Name = StringTable.Get(761);

        this.textBox.Size = new Size(50, 20);
        this.textBox.TabIndex = 1;

        this.textBox.Tag = StringTable.Get(2053);
        this.textBox.Text = StringTable.Get(2054);
        // Writes the typed text into the selected filter only when it differs from the stored
        // value, so loading the editor from an existing filter does not re-run filtering. Typing
        // into a filter whose kind is None switches it to Equal and syncs the kind combo; since
        // the kind already matches, the combo's handler then applies nothing extra.
        this.textBox.TextChanged += delegate (object sender, EventArgs e)
        {
            if (this.selectedItem == null)
            {
                return;
            }
            if (StringUtil.ToSafeString(this.selectedItem.Value) != this.textBox.Text)
            {
                this.selectedItem.Value = this.textBox.Text;
                if (StringUtil.IsNotEmpty(this.textBox.Text) && this.selectedItem.Kind == ValueKind.None)
                {
                    this.selectedItem.Kind = ValueKind.Equal;
                    this.valueCombo.SelectedItem = ValueKindText.Describe(this.selectedItem.Kind);
                }
                this.ApplyFilters();
            }
        };
        this.sizePanel.AutoSize = true;
        this.sizePanel.Controls.Add(this.sizeLayout);
        this.sizePanel.Location = new Point(189, 0);

        this.sizePanel.Margin = new Padding(0);
        this.sizePanel.Name = StringTable.Get(764);

        this.sizePanel.Size = new Size(145, 26);
        this.sizePanel.TabIndex = 3;

        this.sizeLayout.AutoSize = true;
        this.sizeLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;

        this.sizeLayout.ColumnCount = 2;
        this.sizeLayout.ColumnStyles.Add(new ColumnStyle());
        this.sizeLayout.ColumnStyles.Add(new ColumnStyle());
        this.sizeLayout.Controls.Add(this.numberBox, 0, 0);
        this.sizeLayout.Controls.Add(this.unitCombo, 1, 0);
        this.sizeLayout.Location = new Point(0, 0);

        this.sizeLayout.Margin = new Padding(0);
        this.sizeLayout.Name = StringTable.Get(765);

        this.sizeLayout.RowCount = 1;
        this.sizeLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));

        this.sizeLayout.Size = new Size(145, 26);
        this.sizeLayout.TabIndex = 0;

        this.numberBox.BorderStyle = BorderStyle.FixedSingle;
        this.numberBox.DecimalPlaces = 3;
        this.numberBox.Location = new Point(2, 2);
        this.numberBox.Margin = new Padding(2, 2, 2, 0);
        this.numberBox.Maximum = new decimal(new int[]
        {
            1215752192,
            23,
            0,
            0
        });
        this.numberBox.Name = StringTable.Get(766);

        this.numberBox.Size = new Size(85, 20);
        this.numberBox.TabIndex = 1;
        this.numberBox.ThousandsSeparator = true;

        // Converts the number and unit into bytes and stores them as the filter value. Units map
        // to 1, 1024, 1048576 and 1073741824 bytes, and an index past the end is clamped to the
        // last. For example, 1.5 with unit index 1 stores 1536. The cast to long drops fractional
        // bytes, so 1.0005 KB (1024.512) stores 1024.
        this.numberBox.ValueChanged += delegate (object sender, EventArgs e)
        {
            if (this.selectedItem == null || this.unitCombo.SelectedIndex < 0)
            {
                return;
            }
            decimal bytes = this.numberBox.Value;
            int[] unitSizes = new int[]
            {
                1,
                1024,
                1048576,
                1073741824
            };
            bytes *= unitSizes[Math.Min(this.unitCombo.SelectedIndex, unitSizes.Length - 1)];
            decimal? storedBytes = this.selectedItem.Value as long?;
            // Filters are re-applied only when the byte value changes. When the unit combo
            // rewrites the number from the stored bytes, for example 3145728 shown as 3 in unit
            // index 2, this recomputes 3145728, finds it equal and does nothing.
            if (storedBytes != bytes)
            {
                this.selectedItem.Value = (long)bytes;
                this.ApplyFilters();
            }
        };

        this.unitCombo.DropDownStyle = ComboBoxStyle.DropDownList;

        this.unitCombo.FormattingEnabled = true;
        this.unitCombo.Items.AddRange(new object[]
        {
            "B",
            StringTable.Get(10),
            StringTable.Get(11),
            StringTable.Get(12)
        });
        this.unitCombo.Location = new Point(92, 2);
        this.unitCombo.Margin = new Padding(3, 2, 3, 3);
        this.unitCombo.Name = StringTable.Get(767);

        this.unitCombo.Size = new Size(50, 21);
        this.unitCombo.TabIndex = 2;

        this.unitCombo.Tag = StringTable.Get(2055);
        // Changing the unit re-expresses the stored byte value in the new unit instead of changing
        // the filter. Bytes show no decimals and larger units show three. A missing value counts
        // as 0.
        this.unitCombo.SelectedIndexChanged += delegate (object sender, EventArgs e)
        {
            if (this.selectedItem == null || this.unitCombo.SelectedIndex < 0)
            {
                return;
            }
            int[] unitSizes = new int[]
            {
                1,
                1024,
                1048576,
                1073741824
            };
            decimal unitSize = unitSizes[Math.Min(this.unitCombo.SelectedIndex, unitSizes.Length - 1)];
            long storedBytes = (this.selectedItem.Value as long?) ?? 0L;
            this.numberBox.DecimalPlaces = ((unitSize == 1m) ? 0 : 3);
            this.numberBox.Value = storedBytes / unitSize;
        };
        this.datePicker.CustomFormat = StringTable.Get(2056);
        this.datePicker.Format = DateTimePickerFormat.Custom;

        this.datePicker.Location = new Point(413, 3);
        this.datePicker.MinDate = new DateTime(1980, 1, 1, 0, 0, 0, 0);
        this.datePicker.Name = StringTable.Get(770);

        this.datePicker.Size = new Size(138, 20);
        this.datePicker.TabIndex = 1;

        // Each date change is stored and re-applied immediately. Dates before MinDate cannot be
        // chosen.
        this.datePicker.ValueChanged += delegate (object sender, EventArgs e)
        {
            if (this.selectedItem == null)
            {
                return;
            }
            this.selectedItem.Value = this.datePicker.Value;
            this.ApplyFilters();
        };
        this.optionCombo.DropDownStyle = ComboBoxStyle.DropDownList;

        this.optionCombo.FormattingEnabled = true;
        this.optionCombo.Location = new Point(337, 2);
        this.optionCombo.Margin = new Padding(3, 2, 3, 3);
        this.optionCombo.Name = StringTable.Get(771);

        this.optionCombo.Size = new Size(70, 21);
        this.optionCombo.TabIndex = 1;

        // List-type filters hand selection changes to OnEditorTextChanged, the handler that also
        // receives typed text through TextUpdate. Other filters store the selected text as the
        // value and re-apply. A cleared selection (index -1) is ignored.
        this.optionCombo.SelectedIndexChanged += delegate (object sender, EventArgs e)
        {
            if (this.selectedItem == null || this.optionCombo.SelectedIndex < 0)
            {
                return;
            }
            if (this.selectedItem is ListConfigItem)
            {
                this.OnEditorTextChanged(sender, e);
                return;
            }
            string s = StringUtil.ToSafeString(this.optionCombo.SelectedItem);
            this.selectedItem.Value = s;
            this.ApplyFilters();
        };
        this.optionCombo.TextUpdate += this.OnEditorTextChanged;

        this.closeButton.AutoSize = true;
        this.closeButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.closeButton.FlatStyle = FlatStyle.Flat;
        this.closeButton.Image = ImageResources.CloseButton;

        this.closeButton.ImageAlign = ContentAlignment.TopLeft;

        this.closeButton.Location = new Point(594, 2);
        this.closeButton.Margin = new Padding(4, 2, 4, 3);
        this.closeButton.Name = StringTable.Get(772);

        this.closeButton.Size = new Size(79, 25);
        this.closeButton.TabIndex = 4;

        this.closeButton.Tag = StringTable.Get(738);
        this.closeButton.Text = StringTable.Get(739);

        this.closeButton.TextImageRelation = TextImageRelation.ImageBeforeText;
        this.closeButton.UseVisualStyleBackColor = true;

        // Keeps the other editor controls at least as tall as the close button whenever its
        // autosized height changes. The text box is kept 2 pixels shorter, and the OK button takes
        // the same height exactly.
        this.closeButton.SizeChanged += delegate (object sender, EventArgs e)
        {
            this.okButton.Height = this.closeButton.Height;
            this.textBox.MinimumSize = new Size(this.textBox.MinimumSize.Width, this.closeButton.Height - 2);
            this.valueCombo.MinimumSize = new Size(0, this.closeButton.Height);
            this.datePicker.MinimumSize = new Size(0, this.closeButton.Height);
            this.numberBox.MinimumSize = new Size(0, this.closeButton.Height);
        };
        // Clears only the filter being edited, re-applies the remaining filters, refreshes the
        // filter status and hides the editor.
        this.closeButton.Click += delegate (object sender, EventArgs e)
        {
            if (this.selectedItem == null)
            {
                return;
            }
            this.selectedItem.Clear();
            this.ApplyFilters();
            this.UpdateFilterStatus();
            this.HideEditor();
        };

        this.okButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;

        this.okButton.FlatStyle = FlatStyle.Flat;
        this.okButton.Image = ImageResources.OkButton;

        this.okButton.Location = new Point(558, 2);
        this.okButton.Margin = new Padding(4, 2, 4, 3);
        this.okButton.Name = StringTable.Get(774);

        this.okButton.Size = new Size(28, 23);
        this.okButton.TabIndex = 5;

        this.toolTip.SetToolTip(this.okButton, StringTable.Get(4));
        this.okButton.UseVisualStyleBackColor = true;
        // The OK button hides the editor without changing the filter, since every edit above was
        // already applied as it was made. Clear-filters calls the same handler first.
        this.okButton.Click += this.OnHideClick;
        // The main toolbar stacks vertically in the left tool strip panel. On closing, any
        // position other than the left panel at top 3, left 0 is saved as a custom placement.
        this.mainToolStrip.Dock = DockStyle.None;
        this.mainToolStrip.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;

        this.mainToolStrip.ImageScalingSize = new Size(20, 20);
        this.mainToolStrip.Items.AddRange(new ToolStripItem[]
        {
            this.toolbarButton
        });

        this.mainToolStrip.Location = new Point(0, 4);
        this.mainToolStrip.Name = StringTable.Get(775);

        this.mainToolStrip.RenderMode = ToolStripRenderMode.Professional;

        this.mainToolStrip.Size = new Size(25, 38);
        this.mainToolStrip.TabIndex = 6;
        this.toolbarButton.BackColor = SystemColors.Control;

        this.toolbarButton.CheckOnClick = true;
        this.toolbarButton.DisplayStyle = ToolStripItemDisplayStyle.Image;

        this.toolbarButton.Image = ImageResources.ToolbarButton;
        this.toolbarButton.ImageTransparentColor = Color.Magenta;

        this.toolbarButton.Name = StringTable.Get(776);
        this.toolbarButton.Size = new Size(23, 24);

        this.toolbarButton.Tag = StringTable.Get(692);
        this.toolbarButton.Text = StringTable.Get(693);

        // The button's checked state switches its image and AppSettings.PreviewEnabled together,
        // so the icon always matches the preview setting.
        this.toolbarButton.CheckedChanged += delegate (object sender, EventArgs e)
        {
            bool isChecked = this.toolbarButton.Checked;
            this.toolbarButton.Image = (isChecked ? ImageResources.ToolbarButtonChecked : ImageResources.ToolbarButton);
            this.AppSettings.PreviewEnabled = isChecked;
        };
        this.clearSearchButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
        this.clearSearchButton.Image = ImageResources.ClearSearchButton;

        this.clearSearchButton.Location = new Point(801, 2);
        this.clearSearchButton.Name = StringTable.Get(779);

        this.clearSearchButton.Size = new Size(14, 14);
        this.clearSearchButton.TabIndex = 10;
        this.clearSearchButton.UseVisualStyleBackColor = true;

        // Clears the collected messages before clearing the text. The TextChanged handler
        // therefore sees an empty list and collapses the pane, and the explicit collapse
        // afterwards makes sure it is closed.
        this.clearSearchButton.Click += delegate (object sender, EventArgs e)
        {
            this.reportedMessages.Clear();
            this.searchBox.Text = string.Empty;
            this.splitContainer.Panel2Collapsed = true;
        };

        this.firstOptionCheck.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

        this.firstOptionCheck.AutoSize = true;
        this.firstOptionCheck.Enabled = false;
        this.firstOptionCheck.FlatStyle = FlatStyle.Flat;

        this.firstOptionCheck.Location = new Point(3, 50);
        this.firstOptionCheck.Name = StringTable.Get(780);

        this.firstOptionCheck.Size = new Size(188, 17);
        this.firstOptionCheck.TabIndex = 11;

        this.firstOptionCheck.Tag = StringTable.Get(742);
        this.firstOptionCheck.Text = StringTable.Get(743);
        this.toolTip.SetToolTip(this.firstOptionCheck, StringTable.Get(2057));

        this.firstOptionCheck.UseVisualStyleBackColor = true;
        this.firstOptionCheck.CheckedChanged += this.OnOptionChanged;

        this.saveDialog.DefaultExt = StringTable.Get(2058);
        this.saveDialog.Filter = StringTable.Get(2059) + "|*";
        this.openDialog.Filter = StringTable.Get(2060) + "|*";

        this.openButton.Image = ImageResources.OpenButton;
        this.openButton.ImageTransparentColor = Color.White;

        this.openButton.Name = StringTable.Get(123);
        this.openButton.Size = new Size(102, 24);

        this.openButton.Tag = StringTable.Get(626);
        this.openButton.Text = StringTable.Get(627);
        this.openButton.Click += this.OnOpenClicked;
        this.toolSeparatorOne.Name = StringTable.Get(788);

        this.toolSeparatorOne.Size = new Size(6, 27);
        this.findButton.Image = ImageResources.FindButton;

        this.findButton.ImageTransparentColor = Color.Magenta;
        this.findButton.Name = StringTable.Get(2037);

        this.findButton.Size = new Size(97, 24);
        this.findButton.Tag = StringTable.Get(641);
        this.findButton.Text = StringTable.Get(642);
        this.findButton.ToolTipText = StringTable.Get(644);
        this.findButton.Click += this.OnFindClicked;
        // Appends the Ctrl+F shortcut text, for example "(Ctrl+F)", to the tooltip on first hover.
        // The Contains check keeps later hovers from appending it again. An empty tooltip is left
        // as is.
        this.findButton.MouseEnter += delegate (object sender, EventArgs e)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Keys));
            string shortcutText = "(" + converter.ConvertToString(Keys.Control | Keys.F) + ")";
            if (StringUtil.IsNotEmpty(this.findButton.ToolTipText) && !this.findButton.ToolTipText.Contains(shortcutText))
            {
                this.findButton.ToolTipText += " " + shortcutText;
            }
        };
        // Pause and stop start hidden and are shown elsewhere while a job runs.
        this.pauseButton.Visible = false;
        this.pauseButton.Click += this.OnPauseClick;
        this.stopButton.Visible = false;
        this.stopButton.Click += this.OnStopClick;
        this.toolSeparatorTwo.Name = StringTable.Get(88);

        this.toolSeparatorTwo.Size = new Size(6, 27);
        this.updateButton.Alignment = ToolStripItemAlignment.Right;

        this.updateButton.Image = ImageResources.UpdateButton;

        this.updateButton.ImageTransparentColor = Color.White;
        this.updateButton.Name = StringTable.Get(107);

        this.updateButton.Size = new Size(165, 24);

        this.updateButton.Tag = StringTable.Get(107);
        this.updateButton.Text = StringTable.Get(2061);

        this.updateButton.TextDirection = ToolStripTextDirection.Horizontal;
        this.updateButton.Click += delegate (object sender, EventArgs e)
        {
            this.ShowReleaseNotes();
        };
        // Only when the button text equals one specific label does the tooltip show the newer
        // version from updateManager. Other texts keep the existing tooltip.
        this.updateButton.TextChanged += delegate (object sender, EventArgs e)
        {
            if (this.updateButton.Text == Labels.mds)
            {
                this.updateButton.ToolTipText = string.Format(CultureInfo.InvariantCulture, Labels.mdu, CoreExtensions.VersionToString(this.updateManager.NewVersion));
            }
        };
        this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;

        this.toolStrip.ImageScalingSize = new Size(20, 20);
        // The order here is the left-to-right order of the top toolbar. updateButton is
        // right-aligned, so it is drawn at the far end despite its position in the list.
        this.toolStrip.Items.AddRange(new ToolStripItem[]
        {
            this.toolSeparatorStart,
            this.openButton,
            this.toolSeparatorOne,
            this.updateButton,
            this.filterButton,
            this.toolSeparatorThree,
            this.locationLabel,
            this.scanDropDown,
            this.toolSeparatorTwo,
            this.findButton,
            this.pauseButton,
            this.stopButton,
            this.toolSeparatorFour,
            this.actionButton,
            this.toolSeparatorFive,
            this.titleButton
        });

        this.toolStrip.Location = new Point(2, 31);
        this.toolStrip.Name = StringTable.Get(792);

        this.toolStrip.RenderMode = ToolStripRenderMode.Professional;

        this.toolStrip.Size = new Size(836, 27);
        this.toolStrip.TabIndex = 13;

        this.toolSeparatorStart.Name = StringTable.Get(415);
        this.toolSeparatorStart.Size = new Size(6, 27);

        this.filterButton.CheckOnClick = true;
        this.filterButton.Image = ImageResources.FilterButton;

        this.filterButton.ImageTransparentColor = Color.Magenta;
        this.filterButton.Name = StringTable.Get(793);

        this.filterButton.Size = new Size(122, 24);
        this.filterButton.Tag = StringTable.Get(630);
        this.filterButton.Text = StringTable.Get(631);

        // Toggling the filter button runs OnFilterToggled. shortcutFilterItem's Click runs the
        // same handler.
        this.filterButton.CheckedChanged += this.OnFilterToggled;
        this.toolSeparatorThree.Name = StringTable.Get(443);

        this.toolSeparatorThree.Size = new Size(6, 27);
        this.locationLabel.Name = StringTable.Get(444);

        this.locationLabel.Size = new Size(97, 24);
        this.locationLabel.Tag = StringTable.Get(633);
        this.locationLabel.Text = StringTable.Get(634);

        this.scanDropDown.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.scanItem,
            this.scanRemovableItem
        });
        this.scanDropDown.ForeColor = Color.Blue;

        this.scanDropDown.Image = ImageResources.ScanDropDown;
        this.scanDropDown.ImageTransparentColor = Color.Magenta;

        this.scanDropDown.Name = StringTable.Get(796);
        this.scanDropDown.Size = new Size(90, 24);

        this.scanDropDown.Tag = StringTable.Get(635);
        this.scanDropDown.Text = StringTable.Get(635);
        this.scanItem.ForeColor = Color.Blue;

        this.scanItem.Image = ImageResources.ScanDropDown;

        this.scanItem.Name = StringTable.Get(797);

        this.scanItem.Size = new Size(124, 22);

        this.scanItem.Tag = StringTable.Get(635);
        this.scanItem.Text = StringTable.Get(635);

        this.scanItem.ToolTipText = componentResourceManager.GetString(StringTable.Get(2062));
        // Both scan entries share OnScanClicked. Their tooltips come from the form's resource file
        // rather than the string table.
        this.scanItem.Click += this.OnScanClicked;
        this.scanRemovableItem.ForeColor = Color.Red;

        this.scanRemovableItem.Image = ImageResources.ScanRemovableItem;

        this.scanRemovableItem.Name = StringTable.Get(798);
        this.scanRemovableItem.Size = new Size(124, 22);

        this.scanRemovableItem.Tag = StringTable.Get(638);
        this.scanRemovableItem.Text = StringTable.Get(638);

        this.scanRemovableItem.ToolTipText = componentResourceManager.GetString(StringTable.Get(2063));
        this.scanRemovableItem.Click += this.OnScanClicked;
        this.toolSeparatorFour.Name = StringTable.Get(1431);

        this.toolSeparatorFour.Size = new Size(6, 27);

        this.actionButton.Image = ImageResources.ActionButton;

        this.actionButton.ImageTransparentColor = Color.Magenta;
        this.actionButton.Name = "";

        this.actionButton.Size = new Size(51, 24);
        this.actionButton.Tag = StringTable.Get(645);
        this.actionButton.Text = StringTable.Get(645);
        this.actionButton.Click += this.OnLogWindowClicked;
        this.toolSeparatorFive.Name = StringTable.Get(1556);

        this.toolSeparatorFive.Size = new Size(6, 27);
        this.titleButton.Image = ImageResources.TitleButton;

        this.titleButton.ImageTransparentColor = Color.Magenta;
        this.titleButton.Name = StringTable.Get(799);

        this.titleButton.Size = new Size(78, 24);
        this.titleButton.Tag = StringTable.Get(411);

        this.titleButton.Text = StringTable.Get(411);
        // The translator window is created once, on the first click, and reused after that. It is
        // placed 10 pixels in from the form's right edge, level with the top of the split
        // container. For example, a form at (100, 50) that is 849 wide, with a 300-wide translator
        // and the container at Y 58, puts it at (639, 108). As an owned form it stays above the
        // main window.
        this.titleButton.Click += delegate (object sender, EventArgs e)
        {
            if (this.titleTranslator == null)
            {
                this.titleTranslator = new TitleTranslator(this.AppSettings);
                this.titleTranslator.Location = new Point(base.Location.X + base.Size.Width - this.titleTranslator.Size.Width - 10, base.Location.Y + this.splitContainer.Location.Y);
                base.AddOwnedForm(this.titleTranslator);
            }
            this.titleTranslator.Show();
        };

        this.toolTip.IsBalloon = true;
        this.toolTip.ShowAlways = true;
        this.menuStrip.ImageScalingSize = new Size(20, 20);
        // menuSeparatorOne and the following items use the Flow layout style, so the strip wraps
        // onto extra lines when it is too narrow. aboutMenu is right-aligned.
        this.menuStrip.Items.AddRange(new ToolStripItem[]
        {
            this.fileMenu,
            this.menuSeparatorOne,
            this.selectMenu,
            this.unselectMenu,
            this.themeMenuItem,
            this.helpDropDown,
            this.menuSeparatorTwo,
            this.optionsMenu,
            this.menuSeparatorThree,
            this.aboutMenu,
            this.debugMenu
        });
        this.menuStrip.LayoutStyle = ToolStripLayoutStyle.Flow;

        this.menuStrip.Location = new Point(2, 0);
        this.menuStrip.Name = StringTable.Get(737);

        this.menuStrip.Padding = new Padding(4, 2, 0, 2);
        this.menuStrip.RenderMode = ToolStripRenderMode.Professional;
        this.menuStrip.Size = new Size(836, 31);
        this.menuStrip.TabIndex = 14;

        this.menuStrip.Text = StringTable.Get(2064);
        this.fileMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.saveListItem,
            this.openListItem,
            this.fileExtraOne,
            this.fileExtraTwo,
            this.fileExtraThree,
            this.fileSeparatorOne,
            this.recentItem,
            this.fileSeparatorTwo,
            this.exitItem
        });

        this.fileMenu.Image = ImageResources.FileMenu;

        this.fileMenu.ImageTransparentColor = Color.Magenta;
        this.fileMenu.Name = StringTable.Get(805);

        this.fileMenu.Size = new Size(57, 24);

        this.fileMenu.Tag = StringTable.Get(445);
        this.fileMenu.Text = StringTable.Get(445);

        // With GlobalState set, each available File item is enabled or disabled by the tertiary
        // feature flag every time the menu opens, and the filter status is refreshed. With no
        // GlobalState, the items keep their current state.
        this.fileMenu.DropDownOpening += delegate (object sender, EventArgs e)
        {
            if (this.GlobalState != null)
            {
                for (int i = 0; i < this.fileMenu.DropDownItems.Count; i++)
                {
                    if (this.fileMenu.DropDownItems[i].Available)
                    {
                        this.fileMenu.DropDownItems[i].Enabled = FeatureFlagExtensions.IsTertiaryFlagSet(this.GlobalState);
                    }
                }
                this.UpdateFilterStatus();
            }
        };

        // Saving a list starts disabled.
        this.saveListItem.Enabled = false;
        this.saveListItem.Image = ImageResources.SaveListItem;
        this.saveListItem.Name = "";

        this.saveListItem.ShortcutKeys = (Keys.Control | Keys.S);

        this.saveListItem.Size = new Size(192, 22);
        this.saveListItem.Tag = StringTable.Get(447);
        this.saveListItem.Text = StringTable.Get(448);
        this.saveListItem.Click += this.OnSaveListClicked;
        this.openListItem.Image = ImageResources.OpenListItem;
        this.openListItem.Name = "";

        this.openListItem.ShortcutKeys = (Keys.Control | Keys.O);

        this.openListItem.Size = new Size(192, 22);
        this.openListItem.Tag = StringTable.Get(449);
        this.openListItem.Text = StringTable.Get(450);
        this.openListItem.Click += this.OnOpenListClicked;
        this.fileExtraOne.Image = ImageResources.FileExtraOne;
        this.fileExtraOne.Name = "";

        this.fileExtraOne.Size = new Size(192, 22);
        this.fileExtraOne.Text = StringTable.Get(2065);
        this.fileExtraOne.Click += delegate (object sender, EventArgs e)
        {
        };
        this.fileExtraTwo.Name = "";
        this.fileExtraTwo.Size = new Size(192, 22);

        this.fileExtraTwo.Text = StringTable.Get(2066);
        this.fileExtraTwo.Click += delegate (object sender, EventArgs e)
        {
        };
        this.fileExtraThree.Name = "";
        this.fileExtraThree.Size = new Size(192, 22);

        this.fileExtraThree.Text = StringTable.Get(2067);
        this.fileExtraThree.Visible = false;
        this.fileExtraThree.Click += delegate (object sender, EventArgs e)
        {
        };
        this.fileSeparatorOne.Name = "";
        this.fileSeparatorOne.Size = new Size(189, 6);
        this.recentItem.Enabled = false;
        this.recentItem.Name = "";

        this.recentItem.Size = new Size(192, 22);
        this.recentItem.Tag = StringTable.Get(451);

        this.recentItem.Text = StringTable.Get(452);
        this.fileSeparatorTwo.Name = "";
        this.fileSeparatorTwo.Size = new Size(189, 6);
        this.exitItem.Name = "";

        this.exitItem.Size = new Size(192, 22);
        this.exitItem.Tag = StringTable.Get(453);

        this.exitItem.Text = StringTable.Get(453);
        this.exitItem.Click += delegate (object sender, EventArgs e)
        {
            base.Close();
        };
        this.menuSeparatorOne.Name = StringTable.Get(1713);
        this.menuSeparatorOne.Size = new Size(6, 23);

        this.selectMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.selectModeItem,
            this.selectSortItem,
            this.selectSortAltItem,
            this.selectIncludeItem,
            this.selectFolderItem,
            this.selectHiddenItem,
            this.selectGroupItem,
            this.selectColumnsItem,
            this.selectRefreshItem,
            this.selectPinItem,
            this.selectLockItem,
            this.selectViewItem,
            this.selectExtraOne,
            this.selectExtraTwo,
            this.selectAllItem
        });
        this.selectMenu.Image = ImageResources.SelectMenu;

        this.selectMenu.ImageTransparentColor = Color.Lime;
        this.selectMenu.Name = StringTable.Get(806);
        this.selectMenu.Size = new Size(70, 24);

        this.selectMenu.Tag = StringTable.Get(493);
        this.selectMenu.Text = StringTable.Get(494);

        this.selectMenu.ToolTipText = StringTable.Get(494);
        // Rebuilds the folder submenu every time the menu opens. The list starts with the current
        // entry's parent chain. For each further selected entry, its parent is added when related
        // to the current parent and not yet present, followed by the parts of its chain not
        // already listed. Each folder becomes an item tagged "+" plus its path and handled by
        // OnFolderClicked.
        this.selectMenu.DropDownOpening += delegate (object sender, EventArgs e)
        {
            ChangeEntry current = this.AppSettings.CurrentEntry;
            if (current == null)
            {
                return;
            }
            this.selectIncludeItem.Text = StringUtil.FormatText(Labels.mmg, current.ParentDirectory);
            this.selectFolderItem.Text = StringUtil.FormatText(Labels.mmj, current.ParentDirectory);
            this.selectFolderItem.Tag = "+" + current.ParentDirectory?.ToString();
            this.selectFolderItem.DropDownItems.Clear();
            if (this.selectFolderItem.Enabled)
            {
                List<Category> list = ParentChainExtensions.EnumerateChain(current.ParentDirectory).ToList<Category>();
                if (this.AppSettings.SelectedEntries.Count > 1)
                {
                    foreach (ChangeEntry other in this.AppSettings.SelectedEntries.Skip(1))
                    {
                        if (Category.IsRelated(current.ParentDirectory, other.ParentDirectory) && !list.Contains(other.ParentDirectory))
                        {
                            list.Add(other.ParentDirectory);
                        }
                        List<Category> collection = ParentChainExtensions.EnumerateChain(other.ParentDirectory).Except(list).ToList<Category>();
                        list.AddRange(collection);
                    }
                }
                // Folders whose text cannot be formatted, or whose item cannot be added, are left
                // out silently. The rest of the submenu is still built.
                foreach (Category category in list)
                {
                    try
                    {
                        ToolStripItem item = this.selectFolderItem.DropDownItems.Add(StringUtil.FormatText(Labels.mmj, category));
                        item.Click += this.OnFolderClicked;
                        item.Tag = "+" + category?.ToString();
                    }
                    catch
                    {
                    }
                }
            }
        };
        this.selectMenu.MouseHover += this.OnMenuHover;

        this.selectModeItem.Image = ImageResources.ModeItem;
        this.selectModeItem.Name = "";

        this.selectModeItem.ShortcutKeys = (Keys.Control | Keys.A);

        this.selectModeItem.Size = new Size(338, 22);
        this.selectModeItem.Tag = StringTable.Get(496);
        this.selectModeItem.Text = StringTable.Get(497);
        this.selectModeItem.ToolTipText = StringTable.Get(499);
        this.selectModeItem.Click += this.OnAllButFirstClicked;
        this.selectSortItem.Image = ImageResources.SelectSortItem;
        this.selectSortItem.Name = "";

        this.selectSortItem.ShortcutKeys = (Keys.Control | Keys.D1);

        this.selectSortItem.Size = new Size(338, 22);
        this.selectSortItem.Tag = StringTable.Get(500);
        this.selectSortItem.Text = StringTable.Get(501);
        this.selectSortItem.ToolTipText = StringTable.Get(2068);
        this.selectSortItem.Click += this.OnAllButNewestOrOldestClicked;
        this.selectSortAltItem.Image = ImageResources.SelectSortAltItem;
        this.selectSortAltItem.Name = "";

        this.selectSortAltItem.ShortcutKeys = (Keys.Control | Keys.D2);

        this.selectSortAltItem.Size = new Size(338, 22);
        this.selectSortAltItem.Tag = StringTable.Get(504);
        this.selectSortAltItem.Text = StringTable.Get(505);
        this.selectSortAltItem.ToolTipText = StringTable.Get(2069);
        this.selectSortAltItem.Click += this.OnAllButNewestOrOldestClicked;
        this.selectIncludeItem.Image = ImageResources.IncludeMenu;
        this.selectIncludeItem.Name = "";

        this.selectIncludeItem.ShortcutKeys = (Keys.Control | Keys.D);

        this.selectIncludeItem.Size = new Size(338, 22);
        this.selectIncludeItem.Tag = StringTable.Get(508);
        this.selectIncludeItem.Text = StringTable.Get(2041);
        this.selectIncludeItem.ToolTipText = StringTable.Get(511);
        this.selectIncludeItem.Click += this.OnFolderTreeClicked;
        this.selectFolderItem.Image = ImageResources.SelectFolderItem;
        this.selectFolderItem.Name = "";

        this.selectFolderItem.Size = new Size(338, 22);
        this.selectFolderItem.Tag = StringTable.Get(514);
        this.selectFolderItem.Text = StringTable.Get(2040);
        this.selectFolderItem.Click += this.OnFolderClicked;
        this.selectHiddenItem.Image = ImageResources.ToggleHiddenItem;
        this.selectHiddenItem.Name = "";

        this.selectHiddenItem.Size = new Size(338, 22);
        this.selectHiddenItem.Tag = "1";
        this.selectHiddenItem.Text = StringTable.Get(521);
        this.selectHiddenItem.Click += this.OnExtensionClicked;
        this.selectGroupItem.Image = ImageResources.SelectGroupItem;
        this.selectGroupItem.Name = "";

        this.selectGroupItem.ShortcutKeys = (Keys.Control | Keys.L);

        this.selectGroupItem.Size = new Size(338, 22);
        this.selectGroupItem.Tag = StringTable.Get(516);
        this.selectGroupItem.Text = StringTable.Get(517);
        this.selectGroupItem.ToolTipText = StringTable.Get(2070);
        this.selectGroupItem.Click += this.OnGroupClicked;
        this.selectColumnsItem.Image = ImageResources.ColumnsItem;
        this.selectColumnsItem.Name = "";

        this.selectColumnsItem.ShortcutKeys = (Keys.Control | Keys.Alt | Keys.F);

        this.selectColumnsItem.Size = new Size(338, 22);
        this.selectColumnsItem.Tag = StringTable.Get(522);
        this.selectColumnsItem.Text = StringTable.Get(523);
        this.selectColumnsItem.ToolTipText = StringTable.Get(525);
        this.selectColumnsItem.Click += this.OnSelectByCriteriaClicked;
        this.selectRefreshItem.Image = ImageResources.RefreshItem;
        this.selectRefreshItem.Name = "";

        this.selectRefreshItem.ShortcutKeys = (Keys.Control | Keys.I);

        this.selectRefreshItem.Size = new Size(338, 22);
        this.selectRefreshItem.Tag = StringTable.Get(526);
        this.selectRefreshItem.Text = StringTable.Get(527);
        this.selectRefreshItem.ToolTipText = StringTable.Get(529);
        this.selectRefreshItem.Click += this.OnInvertChecksClicked;
        this.selectPinItem.Name = "";
        this.selectPinItem.Size = new Size(338, 22);

        this.selectPinItem.Tag = StringTable.Get(530);
        this.selectPinItem.Text = StringTable.Get(531);
        this.selectPinItem.Click += this.OnPinClicked;
        this.selectLockItem.Name = "";
        this.selectLockItem.Size = new Size(338, 22);

        this.selectLockItem.Tag = StringTable.Get(532);
        this.selectLockItem.Text = StringTable.Get(2071);
        this.selectLockItem.Click += this.OnLockClicked;
        this.selectViewItem.Name = "";
        this.selectViewItem.ShortcutKeys = (Keys.Control | Keys.R);
        this.selectViewItem.Size = new Size(338, 22);

        this.selectViewItem.Tag = StringTable.Get(534);
        this.selectViewItem.Text = StringTable.Get(535);

        this.selectViewItem.ToolTipText = StringTable.Get(537);
        this.selectViewItem.Click += this.OnSelectedRowsClicked;
        this.selectExtraOne.Name = "";
        this.selectExtraOne.Size = new Size(338, 22);

        this.selectExtraOne.Tag = StringTable.Get(538);
        this.selectExtraOne.Text = StringTable.Get(539);
        this.selectExtraOne.Visible = false;

        this.selectExtraOne.Click += this.OnRowsAboveOrBelowClicked;
        this.selectExtraTwo.Name = "";
        this.selectExtraTwo.Size = new Size(338, 22);

        this.selectExtraTwo.Tag = StringTable.Get(540);
        this.selectExtraTwo.Text = StringTable.Get(541);
        this.selectExtraTwo.Visible = false;

        this.selectExtraTwo.Click += this.OnRowsAboveOrBelowClicked;
        this.selectAllItem.Name = "";
        this.selectAllItem.Size = new Size(338, 22);

        this.selectAllItem.Tag = StringTable.Get(542);
        this.selectAllItem.Text = StringTable.Get(543);
        this.selectAllItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.SelectAll();
        };
        this.unselectMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.unselectModeItem,
            this.unselectSortItem,
            this.unselectSortAltItem,
            this.unselectIncludeItem,
            this.unselectFolderItem,
            this.unselectHiddenItem,
            this.unselectGroupItem,
            this.unselectGroupAltItem,
            this.unselectResetItem,
            this.unselectViewItem,
            this.unselectAllItem,
            this.unselectPinItem,
            this.unselectLockItem,
            this.unselectExtraOne,
            this.unselectExtraTwo,
            this.unselectNoneItem
        });

        this.unselectMenu.Image = ImageResources.UnselectMenu;

        this.unselectMenu.ImageTransparentColor = Color.Lime;
        this.unselectMenu.Name = StringTable.Get(807);

        this.unselectMenu.Size = new Size(84, 24);

        this.unselectMenu.Tag = StringTable.Get(544);
        this.unselectMenu.Text = StringTable.Get(545);

        // Mirrors the select menu's folder list for unselecting. The only differences are the "-"
        // tag prefix and the text labels, and the items go to the same OnFolderClicked handler.
        this.unselectMenu.DropDownOpening += delegate (object sender, EventArgs e)
        {
            ChangeEntry current = this.AppSettings.CurrentEntry;
            if (current == null)
            {
                return;
            }
            this.unselectIncludeItem.Text = StringUtil.FormatText(Labels.mng, current.ParentDirectory);
            this.unselectFolderItem.Text = StringUtil.FormatText(Labels.mni, current.ParentDirectory);
            this.unselectFolderItem.Tag = "-" + current.ParentDirectory?.ToString();
            this.unselectFolderItem.DropDownItems.Clear();
            if (this.unselectFolderItem.Enabled)
            {
                List<Category> list = ParentChainExtensions.EnumerateChain(current.ParentDirectory).ToList<Category>();
                if (this.AppSettings.SelectedEntries.Count > 1)
                {
                    foreach (ChangeEntry other in this.AppSettings.SelectedEntries.Skip(1))
                    {
                        if (Category.IsRelated(current.ParentDirectory, other.ParentDirectory) && !list.Contains(other.ParentDirectory))
                        {
                            list.Add(other.ParentDirectory);
                        }
                        List<Category> collection = ParentChainExtensions.EnumerateChain(other.ParentDirectory).Except(list).ToList<Category>();
                        list.AddRange(collection);
                    }
                }
                foreach (Category category in list)
                {
                    try
                    {
                        ToolStripItem item = this.unselectFolderItem.DropDownItems.Add(StringUtil.FormatText(Labels.mni, category));
                        item.Click += this.OnFolderClicked;
                        item.Tag = "-" + category?.ToString();
                    }
                    catch
                    {
                    }
                }
            }
        };
        this.unselectMenu.MouseHover += this.OnMenuHover;

        this.unselectModeItem.Image = ImageResources.DisplayModeItem;
        this.unselectModeItem.Name = "";

        this.unselectModeItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.A);

        this.unselectModeItem.Size = new Size(398, 22);
        this.unselectModeItem.Tag = StringTable.Get(547);
        this.unselectModeItem.Text = StringTable.Get(548);
        this.unselectModeItem.ToolTipText = StringTable.Get(550);
        this.unselectModeItem.Click += this.OnAllButFirstClicked;
        this.unselectSortItem.Image = ImageResources.SortItem;
        this.unselectSortItem.Name = "";

        this.unselectSortItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.D1);

        this.unselectSortItem.Size = new Size(398, 22);
        this.unselectSortItem.Tag = StringTable.Get(551);
        this.unselectSortItem.Text = StringTable.Get(552);
        this.unselectSortItem.ToolTipText = StringTable.Get(2072);
        this.unselectSortItem.Click += this.OnAllButNewestOrOldestClicked;
        this.unselectSortAltItem.Image = ImageResources.SortAltItem;
        this.unselectSortAltItem.Name = "";

        this.unselectSortAltItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.D2);

        this.unselectSortAltItem.Size = new Size(398, 22);
        this.unselectSortAltItem.Tag = StringTable.Get(555);
        this.unselectSortAltItem.Text = StringTable.Get(556);
        this.unselectSortAltItem.ToolTipText = StringTable.Get(2073);
        this.unselectSortAltItem.Click += this.OnAllButNewestOrOldestClicked;
        this.unselectIncludeItem.Image = ImageResources.ExcludeMenu;
        this.unselectIncludeItem.Name = "";

        this.unselectIncludeItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.D);

        this.unselectIncludeItem.Size = new Size(398, 22);
        this.unselectIncludeItem.Tag = StringTable.Get(559);
        this.unselectIncludeItem.Text = StringTable.Get(2046);
        this.unselectIncludeItem.ToolTipText = StringTable.Get(562);
        this.unselectIncludeItem.Click += this.OnFolderTreeClicked;
        this.unselectFolderItem.Image = ImageResources.UnselectFolderItem;
        this.unselectFolderItem.Name = "";

        this.unselectFolderItem.Size = new Size(398, 22);
        this.unselectFolderItem.Tag = StringTable.Get(563);
        this.unselectFolderItem.Text = StringTable.Get(2045);
        this.unselectFolderItem.Click += this.OnFolderClicked;
        this.unselectHiddenItem.Image = ImageResources.ToggleHiddenAltItem;
        this.unselectHiddenItem.Name = "";

        this.unselectHiddenItem.Size = new Size(398, 22);
        this.unselectHiddenItem.Tag = StringTable.Get(2);
        this.unselectHiddenItem.Text = StringTable.Get(566);
        this.unselectHiddenItem.Click += this.OnExtensionClicked;
        this.unselectGroupItem.Image = ImageResources.GroupItem;
        this.unselectGroupItem.Name = "";

        this.unselectGroupItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.L);

        this.unselectGroupItem.Size = new Size(398, 22);
        this.unselectGroupItem.Tag = StringTable.Get(567);
        this.unselectGroupItem.Text = StringTable.Get(568);
        this.unselectGroupItem.ToolTipText = StringTable.Get(2074);
        this.unselectGroupItem.Click += this.OnGroupClicked;
        this.unselectGroupAltItem.Image = ImageResources.GroupItem;
        this.unselectGroupAltItem.Name = "";

        this.unselectGroupAltItem.Size = new Size(398, 22);
        this.unselectGroupAltItem.Tag = StringTable.Get(571);
        this.unselectGroupAltItem.Text = StringTable.Get(572);
        this.unselectGroupAltItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.UnselectGroups();
        };
        this.unselectResetItem.Name = "";
        this.unselectResetItem.Size = new Size(398, 22);

        this.unselectResetItem.Tag = StringTable.Get(575);
        this.unselectResetItem.Text = StringTable.Get(576);
        this.unselectResetItem.ToolTipText = componentResourceManager.GetString(StringTable.Get(2075));
        this.unselectResetItem.Click += this.OnUncheckAllClicked;
        this.unselectViewItem.Name = "";
        this.unselectViewItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.R);
        this.unselectViewItem.Size = new Size(398, 22);

        this.unselectViewItem.Tag = StringTable.Get(579);
        this.unselectViewItem.Text = StringTable.Get(580);
        this.unselectViewItem.ToolTipText = StringTable.Get(582);
        this.unselectViewItem.Click += this.OnSelectedRowsClicked;
        this.unselectAllItem.Name = "";
        this.unselectAllItem.ShortcutKeys = (Keys.Control | Keys.Shift | Keys.P);
        this.unselectAllItem.Size = new Size(398, 22);

        this.unselectAllItem.Tag = StringTable.Get(583);

        this.unselectAllItem.Text = StringTable.Get(584);

        this.unselectAllItem.ToolTipText = componentResourceManager.GetString(StringTable.Get(2076));
        this.unselectAllItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.UnselectAll();
        };
        this.unselectPinItem.Name = "";

        this.unselectPinItem.Size = new Size(398, 22);
        this.unselectPinItem.Tag = StringTable.Get(587);

        this.unselectPinItem.Text = StringTable.Get(588);
        this.unselectPinItem.Click += this.OnPinClicked;
        this.unselectLockItem.Name = "";
        this.unselectLockItem.Size = new Size(398, 22);

        this.unselectLockItem.Tag = StringTable.Get(589);
        this.unselectLockItem.Text = StringTable.Get(2077);

        this.unselectLockItem.Click += this.OnLockClicked;
        this.unselectExtraOne.Name = "";
        this.unselectExtraOne.Size = new Size(398, 22);

        this.unselectExtraOne.Tag = StringTable.Get(591);
        this.unselectExtraOne.Text = StringTable.Get(592);
        this.unselectExtraOne.Visible = false;

        this.unselectExtraOne.Click += this.OnRowsAboveOrBelowClicked;
        this.unselectExtraTwo.Name = "";
        this.unselectExtraTwo.Size = new Size(398, 22);

        this.unselectExtraTwo.Tag = StringTable.Get(593);
        this.unselectExtraTwo.Text = StringTable.Get(594);
        this.unselectExtraTwo.Visible = false;

        this.unselectExtraTwo.Click += this.OnRowsAboveOrBelowClicked;
        this.unselectNoneItem.Name = "";
        this.unselectNoneItem.Size = new Size(398, 22);

        this.unselectNoneItem.Tag = StringTable.Get(595);
        this.unselectNoneItem.Text = StringTable.Get(596);
        this.unselectNoneItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.UnselectNone();
        };
        this.themeMenuItem.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.markAllItem,
            this.unmarkAllItem,
            this.markCategoryItem,
            this.invertMarksItem,
            this.markOneItem,
            this.markTwoItem,
            this.markThreeItem,
            this.markFourItem,
            this.markFiveItem,
            this.translateMarksItem
        });
        this.themeMenuItem.Image = ImageResources.ThemeMenuItem;

        this.themeMenuItem.Name = StringTable.Get(797);

        this.themeMenuItem.Size = new Size(191, 24);

        this.themeMenuItem.Tag = StringTable.Get(597);
        this.themeMenuItem.Text = StringTable.Get(598);
        // Without a current entry, the category item is hidden entirely. Otherwise its text and
        // "+" tag follow the entry's parent directory, and its submenu is rebuilt from that
        // parent's chain. Each sub-item's Tag holds the Category object itself rather than a
        // prefixed string.
        this.themeMenuItem.DropDownOpening += delegate (object sender, EventArgs e)
        {
            ChangeEntry current = this.AppSettings.CurrentEntry;
            if (current == null)
            {
                this.markCategoryItem.Available = false;
                return;
            }
            this.markCategoryItem.Available = true;
            string format = Labels.moe;
            this.markCategoryItem.Text = StringUtil.FormatText(format, current.ParentDirectory);
            this.markCategoryItem.Tag = "+" + current.ParentDirectory?.ToString();
            this.markCategoryItem.DropDownItems.Clear();
            if (this.markCategoryItem.Enabled)
            {
                foreach (Category category in ParentChainExtensions.EnumerateChain(current.ParentDirectory).ToList<Category>())
                {
                    try
                    {
                        ToolStripItem item = this.markCategoryItem.DropDownItems.Add(StringUtil.FormatText(format, category));
                        // Marks the path stored on the clicked sub-item. The Category in Tag is
                        // turned into text and cleaned. If that leaves nothing and an entry is
                        // current, the parent of the current entry's parent directory is used
                        // instead.
                        item.Click += delegate (object sender, EventArgs e)
                        {
                            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
                            if (menuItem == null)
                            {
                                return;
                            }
                            string path = StringUtil.ToSafeString(menuItem.Tag);
                            ChangeEntry selected = this.AppSettings.CurrentEntry;
                            path = NativePath.Clean(path);
                            if (StringUtil.IsEmpty(path) && selected != null)
                            {
                                path = NativePath.ToPathString(selected.ParentDirectory.ToDirectoryValue().GetParent());
                            }
                            this.AppSettings.MarkPath(path);
                        };
                        item.Tag = category;
                    }
                    catch
                    {
                    }
                }
            }
        };
        this.markAllItem.Name = "";
        this.markAllItem.Size = new Size(365, 22);

        this.markAllItem.Tag = StringTable.Get(601);
        this.markAllItem.Text = StringTable.Get(602);
        this.markAllItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.MarkAll();
        };
        this.unmarkAllItem.Name = "";
        this.unmarkAllItem.Size = new Size(365, 22);

        this.unmarkAllItem.Tag = StringTable.Get(603);
        this.unmarkAllItem.Text = StringTable.Get(604);
        this.unmarkAllItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.UnmarkAll();
        };
        this.markCategoryItem.Name = "";
        this.markCategoryItem.Size = new Size(365, 22);

        this.markCategoryItem.Tag = StringTable.Get(607);
        this.markCategoryItem.Text = StringTable.Get(2078);

        // The top-level category item marks by the current entry's ParentRoot, not by its parent
        // directory as its submenu items do.
        this.markCategoryItem.Click += delegate (object sender, EventArgs e)
        {
            ChangeEntry current = this.AppSettings.CurrentEntry;
            if (current != null)
            {
                this.AppSettings.MarkCategory(current.ParentRoot);
            }
        };
        this.invertMarksItem.Name = "";
        this.invertMarksItem.Size = new Size(365, 22);

        this.invertMarksItem.Tag = StringTable.Get(605);
        this.invertMarksItem.Text = StringTable.Get(606);
        this.invertMarksItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.InvertMarks();
        };
        this.markOneItem.Name = "";
        this.markOneItem.Size = new Size(365, 22);

        this.markOneItem.Tag = StringTable.Get(611);
        this.markOneItem.Text = StringTable.Get(612);
        this.markOneItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.MarkFirst();
        };
        this.markTwoItem.Name = "";
        this.markTwoItem.Size = new Size(365, 22);

        this.markTwoItem.Tag = StringTable.Get(613);
        this.markTwoItem.Text = StringTable.Get(614);
        this.markTwoItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.MarkSecond();
        };
        this.markThreeItem.Name = "";
        this.markThreeItem.Size = new Size(365, 22);

        this.markThreeItem.Tag = StringTable.Get(615);
        this.markThreeItem.Text = StringTable.Get(616);
        this.markThreeItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.MarkThird();
        };
        this.markFourItem.Name = "";
        this.markFourItem.Size = new Size(365, 22);

        this.markFourItem.Tag = StringTable.Get(617);
        this.markFourItem.Text = StringTable.Get(618);
        this.markFourItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.MarkFourth();
        };
        this.markFiveItem.Name = "";
        this.markFiveItem.Size = new Size(365, 22);

        this.markFiveItem.Tag = StringTable.Get(619);
        this.markFiveItem.Text = StringTable.Get(620);
        this.markFiveItem.Click += delegate (object sender, EventArgs e)
        {
            this.AppSettings.MarkFifth();
        };
        this.translateMarksItem.Name = "";
        this.translateMarksItem.Size = new Size(365, 22);

        this.translateMarksItem.Tag = StringTable.Get(621);
        this.translateMarksItem.Text = StringTable.Get(622);
        // The translator is created once and reused. It is pointed at marks, then shown with the
        // current groups and whether ColumnFive is visible. Only an OK result marks the entries,
        // using the translator's Matches as the predicate.
        this.translateMarksItem.Click += delegate (object sender, EventArgs e)
        {
            if (this._menuTranslator == null)
            {
                this._menuTranslator = new MenuTranslator();
            }
            this._menuTranslator.SetTarget(TranslationTarget.Marks);
            if (this._menuTranslator.Prompt(this.GetGroups(), this.ColumnFive.Visible) != DialogResult.OK)
            {
                return;
            }
            this.AppSettings.MarkWhere(new Func<ChangeEntry, bool>(this._menuTranslator.Matches));
        };
        this.helpDropDown.Image = ImageResources.HelpDropDown;
        this.helpDropDown.ImageTransparentColor = Color.Magenta;
        this.helpDropDown.Name = StringTable.Get(623);

        this.helpDropDown.Size = new Size(98, 24);
        this.helpDropDown.Tag = StringTable.Get(623);
        this.helpDropDown.Text = StringTable.Get(623);
        this.helpDropDown.ToolTipText = StringTable.Get(625);
        this.helpDropDown.MouseHover += this.OnMenuHover;
        this.menuSeparatorTwo.Name = StringTable.Get(808);
        this.menuSeparatorTwo.Size = new Size(6, 23);

        this.optionsMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.languageMenu,
            this.sizeUnitMenu,
            this.confirmItem,
            this.autoOptionItem,
            this.shortcutsItem,
            this.toolsOptionItem
        });
        this.optionsMenu.Image = ImageResources.OptionsMenu;
        this.optionsMenu.ImageTransparentColor = Color.Magenta;
        this.optionsMenu.Name = StringTable.Get(809);

        this.optionsMenu.Size = new Size(81, 24);
        this.optionsMenu.Tag = StringTable.Get(469);
        this.optionsMenu.Text = StringTable.Get(469);

        this.languageMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.defaultLanguageItem,
            this.languageSeparator
        });
        this.languageMenu.Name = StringTable.Get(810);

        this.languageMenu.Size = new Size(313, 22);
        this.languageMenu.Tag = StringTable.Get(1);

        this.languageMenu.Text = StringTable.Get(1);
        this.languageMenu.ToolTipText = StringTable.Get(2079);

        this.defaultLanguageItem.Checked = true;

        this.defaultLanguageItem.CheckState = CheckState.Checked;
        this.defaultLanguageItem.Name = StringTable.Get(811);

        this.defaultLanguageItem.Size = new Size(160, 22);

        this.defaultLanguageItem.Text = StringTable.Get(1850);
        // The default language item starts checked. Language items share OnLanguageClicked, and
        // the closing handler compares selectedLanguageItem against this item by reference.
        this.defaultLanguageItem.Click += this.OnLanguageClicked;
        this.languageSeparator.Name = StringTable.Get(1005);

        this.languageSeparator.Size = new Size(157, 6);

        this.sizeUnitMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.unitOneItem,
            this.unitTwoItem,
            this.unitThreeItem
        });
        this.sizeUnitMenu.Name = StringTable.Get(473);

        this.sizeUnitMenu.Size = new Size(313, 22);
        this.sizeUnitMenu.Tag = StringTable.Get(473);

        this.sizeUnitMenu.Text = StringTable.Get(474);
        this.unitOneItem.Checked = true;

        this.unitOneItem.CheckState = CheckState.Checked;
        this.unitOneItem.Name = StringTable.Get(812);

        this.unitOneItem.Size = new Size(119, 22);
        this.unitOneItem.Tag = StringTable.Get(475);

        this.unitOneItem.Text = StringTable.Get(476);

        // All three unit items share OnFontSizeClicked. The first starts checked.
        this.unitOneItem.Click += this.OnFontSizeClicked;
        this.unitTwoItem.Name = StringTable.Get(813);

        this.unitTwoItem.Size = new Size(119, 22);
        this.unitTwoItem.Tag = StringTable.Get(477);

        this.unitTwoItem.Text = StringTable.Get(478);

        this.unitTwoItem.Click += this.OnFontSizeClicked;
        this.unitThreeItem.Name = StringTable.Get(814);

        this.unitThreeItem.Size = new Size(119, 22);
        this.unitThreeItem.Tag = StringTable.Get(479);

        this.unitThreeItem.Text = StringTable.Get(480);

        this.unitThreeItem.Click += this.OnFontSizeClicked;
        this.confirmItem.Checked = true;

        this.confirmItem.CheckState = CheckState.Checked;
        this.confirmItem.Name = StringTable.Get(815);

        this.confirmItem.Size = new Size(313, 22);
        this.confirmItem.Tag = StringTable.Get(481);

        this.confirmItem.Text = StringTable.Get(482);
        this.confirmItem.ToolTipText = componentResourceManager.GetString(StringTable.Get(2080));
        // confirmItem has no CheckOnClick, so the handler flips Checked itself. Closing saves the
        // final state to UserSettings.ConfirmActions.
        this.confirmItem.Click += delegate (object sender, EventArgs e)
        {
            this.confirmItem.Checked = !this.confirmItem.Checked;
        };

        this.autoOptionItem.Image = ImageResources.AutoOptionItem;

        this.autoOptionItem.Name = StringTable.Get(816);
        this.autoOptionItem.Size = new Size(313, 22);

        this.autoOptionItem.Tag = StringTable.Get(485);
        this.autoOptionItem.Text = StringTable.Get(486);
        // The same manual toggle, also copied into AppMode.AutoCheck right away.
        this.autoOptionItem.Click += delegate (object sender, EventArgs e)
        {
            this.autoOptionItem.Checked = !this.autoOptionItem.Checked;
            AppMode.AutoCheck = this.autoOptionItem.Checked;
        };

        this.shortcutsItem.Name = StringTable.Get(817);

        this.shortcutsItem.Size = new Size(313, 22);
        this.shortcutsItem.Tag = StringTable.Get(489);

        this.shortcutsItem.Text = StringTable.Get(490);

        // Edits key bindings in a dialog. On OK, they are applied and written to a text file, one
        // line per binding: the command tag, a table separator, then the keys in invariant text so
        // the file does not depend on the UI culture. The file goes to the documents folder, or to
        // the user data location in portable mode. Its path is computed once and then reused.
        this.shortcutsItem.Click += delegate (object sender, EventArgs e)
        {
            using FormTranslator dialog = new FormTranslator(this.GetShortcutDefinitions());
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.ApplyShortcuts(dialog.Bindings);
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(Keys));
                IEnumerable<string> lines = dialog.Bindings.Select((KeyBinding binding) => binding.CommandTag + StringTable.Get(2276) + converter.ConvertToInvariantString(binding.Keys));
                NativePath folder = AppMode.DocumentsFolder;
                if (AppMode.IsPortable())
                {
                    folder = AppLocations.UserData;
                }
                if (StringUtil.IsEmpty(this.shortcutsPath))
                {
                    this.shortcutsPath = Path.Combine(NativePath.ToPathString(folder), StringTable.Get(1969));
                }
                File.WriteAllLines(this.shortcutsPath, lines);
            }
        };
        this.toolsOptionItem.Name = StringTable.Get(820);

        this.toolsOptionItem.Size = new Size(313, 22);
        this.toolsOptionItem.Tag = StringTable.Get(491);

        this.toolsOptionItem.Text = StringTable.Get(492);
        this.toolsOptionItem.Click += this.OnToolsClicked;
        this.menuSeparatorThree.Name = StringTable.Get(821);

        this.menuSeparatorThree.Size = new Size(6, 23);

        this.aboutMenu.Alignment = ToolStripItemAlignment.Right;
        this.aboutMenu.DisplayStyle = ToolStripItemDisplayStyle.Text;

        this.aboutMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.aboutItem,
            this.installedAppItem,
            this.documentationItem,
            this.supportItem,
            this.checkUpdateItem,
            this.aboutSeparator,
            this.updateDialogItem
        });
        this.aboutMenu.ImageTransparentColor = Color.Magenta;
        this.aboutMenu.Name = StringTable.Get(822);

        this.aboutMenu.Size = new Size(47, 19);
        this.aboutMenu.Tag = StringTable.Get(454);

        this.aboutMenu.Text = StringTable.Get(454);
        this.aboutItem.Image = ImageResources.AboutItem;

        this.aboutItem.Name = StringTable.Get(823);
        this.aboutItem.Size = new Size(285, 22);

        this.aboutItem.Tag = StringTable.Get(456);
        this.aboutItem.Text = StringTable.Get(457);

        this.aboutItem.ToolTipText = StringTable.Get(459);
        this.aboutItem.Click += this.OnAboutClicked;
        this.installedAppItem.Font = new Font(StringTable.Get(2081), 9f, FontStyle.Underline);
        this.installedAppItem.ForeColor = Color.Blue;

        this.installedAppItem.Image = ImageResources.InstalledAppItem;

        this.installedAppItem.Name = StringTable.Get(824);
        this.installedAppItem.Size = new Size(285, 22);

        this.installedAppItem.Tag = StringTable.Get(460);
        this.installedAppItem.Text = StringTable.Get(461);
        // Opening the installed app and the support request is not wrapped in a try block, unlike
        // the documentation item, which shows any exception message.
        this.installedAppItem.Click += delegate (object sender, EventArgs e)
        {
            UpdateManager.OpenInstalledApp();
        };
        this.documentationItem.Font = new Font(StringTable.Get(2081), 9f, FontStyle.Underline);
        this.documentationItem.ForeColor = Color.Blue;

        this.documentationItem.Image = ImageResources.DocumentationItem;

        this.documentationItem.Name = StringTable.Get(825);
        this.documentationItem.Size = new Size(285, 22);

        this.documentationItem.Tag = StringTable.Get(2082);
        this.documentationItem.Text = StringTable.Get(2083);

        this.documentationItem.Click += delegate (object sender, EventArgs e)
        {
            try
            {
                UpdateManager.OpenDocumentation();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        };
        this.supportItem.Image = ImageResources.SupportItem;

        this.supportItem.Name = StringTable.Get(826);
        this.supportItem.Size = new Size(285, 22);

        this.supportItem.Tag = StringTable.Get(462);
        this.supportItem.Text = StringTable.Get(463);

        this.supportItem.Click += delegate (object sender, EventArgs e)
        {
            UpdateManager.OpenSupportRequest();
        };
        this.checkUpdateItem.Image = ImageResources.CheckUpdateItem;

        this.checkUpdateItem.Name = StringTable.Get(827);
        this.checkUpdateItem.Size = new Size(285, 22);

        this.checkUpdateItem.Tag = StringTable.Get(464);
        this.checkUpdateItem.Text = StringTable.Get(465);

        // When this item is the sender, it is disabled before the update check starts, so repeated
        // clicks cannot start overlapping checks. The item's Tag is passed to CheckForUpdates.
        this.checkUpdateItem.Click += delegate (object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item == null)
            {
                return;
            }
            if (item == this.checkUpdateItem)
            {
                this.checkUpdateItem.Enabled = false;
            }
            this.CheckForUpdates(item.Tag);
        };
        this.aboutSeparator.Name = StringTable.Get(828);

        this.aboutSeparator.Size = new Size(282, 6);
        this.updateDialogItem.Image = ImageResources.UpdateDialogItem;

        this.updateDialogItem.Name = StringTable.Get(829);

        this.updateDialogItem.Size = new Size(285, 22);

        this.updateDialogItem.Tag = StringTable.Get(466);
        this.updateDialogItem.Text = StringTable.Get(467);

        this.updateDialogItem.ToolTipText = StringTable.Get(467);
        this.updateDialogItem.Click += delegate (object sender, EventArgs e)
        {
            // The update dialog is modal and disposed as soon as it closes.
            using (UpdateDialog dialog = new UpdateDialog())
            {
                dialog.ShowDialog();
            }
        };
        this.debugMenu.DropDownItems.AddRange(new ToolStripItem[]
        {
            this.debugItemOne,
            this.debugItemTwo
        });
        this.debugMenu.Name = StringTable.Get(830);

        this.debugMenu.Size = new Size(46, 19);

        this.debugMenu.Text = StringTable.Get(2084);
        // The debug menu is hidden and has no shortcut. Its first item's Ctrl+T works only while
        // the menu is visible.
        this.debugMenu.Visible = false;

        this.debugItemOne.Name = StringTable.Get(832);
        this.debugItemOne.ShortcutKeys = (Keys.Control | Keys.T);

        this.debugItemOne.Size = new Size(133, 22);

        this.debugItemOne.Text = StringTable.Get(2085);
        this.debugItemOne.Click += delegate (object sender, EventArgs e)
        {
        };
        this.debugItemTwo.Name = StringTable.Get(834);

        this.debugItemTwo.Size = new Size(133, 22);

        this.debugItemTwo.Text = StringTable.Get(2086);
        this.debugItemTwo.Click += delegate (object sender, EventArgs e)
        {
        };
        // The bottom panel holds the option controls and two hidden labels. timingLabel receives
        // the tick gap from secondTimer even while it is hidden.
        this.bottomPanel.Controls.Add(this.bottomLabel);
        this.bottomPanel.Controls.Add(this.timingLabel);
        this.bottomPanel.Controls.Add(this.optionsPanel);
        this.bottomPanel.Dock = DockStyle.Bottom;
        this.bottomPanel.Location = new Point(2, 495);
        this.bottomPanel.Name = StringTable.Get(836);
        this.bottomPanel.Size = new Size(836, 94);
        this.bottomPanel.TabIndex = 15;
        this.bottomLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.bottomLabel.AutoSize = true;
        this.bottomLabel.Location = new Point(444, 65);
        this.bottomLabel.Name = StringTable.Get(837);
        this.bottomLabel.Size = new Size(31, 13);
        this.bottomLabel.TabIndex = 14;
        this.bottomLabel.Text = StringTable.Get(2087);
        this.bottomLabel.Visible = false;
        this.timingLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.timingLabel.AutoSize = true;
        this.timingLabel.Location = new Point(281, 52);
        this.timingLabel.Name = StringTable.Get(838);
        this.timingLabel.Size = new Size(117, 13);
        this.timingLabel.TabIndex = 14;
        this.timingLabel.Text = StringTable.Get(2088);
        this.timingLabel.Visible = false;
        this.optionsPanel.AutoSize = true;
        this.optionsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.optionsPanel.Controls.Add(this.optionsLayout);
        this.optionsPanel.Controls.Add(this.firstOptionCheck);
        this.optionsPanel.Controls.Add(this.secondOptionCheck);
        this.optionsPanel.Location = new Point(3, 3);
        this.optionsPanel.Name = StringTable.Get(748);
        this.optionsPanel.Size = new Size(335, 93);
        this.optionsPanel.TabIndex = 13;
        this.optionsLayout.AutoSize = true;
        this.optionsLayout.ColumnCount = 2;
        this.optionsLayout.ColumnStyles.Add(new ColumnStyle());
        this.optionsLayout.ColumnStyles.Add(new ColumnStyle());
        this.optionsLayout.Controls.Add(this.groupingCombo, 1, 0);
        this.optionsLayout.Controls.Add(this.groupingLabel, 0, 0);
        this.optionsLayout.Location = new Point(3, 3);
        this.optionsLayout.Name = StringTable.Get(840);
        this.optionsLayout.RowCount = 1;
        this.optionsLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        this.optionsLayout.Size = new Size(329, 30);
        this.optionsLayout.TabIndex = 0;
        this.groupingCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        this.groupingCombo.FormattingEnabled = true;
        this.groupingCombo.Location = new Point(136, 3);
        this.groupingCombo.Name = StringTable.Get(841);
        this.groupingCombo.Size = new Size(156, 21);
        this.groupingCombo.TabIndex = 1;
        // Changing the grouping rebuilds the groups, so the entries visible before the change are
        // remembered first. Selection is then reset and the grouping switched. If anything was
        // visible, exactly those entries are selected again by membership in the remembered set.
        // The combo's index is cast straight to GroupingMode, so the item order must match the
        // enum order.
        this.groupingCombo.SelectedIndexChanged += delegate (object sender, EventArgs e)
        {
            HashSet<ChangeEntry> all = this.VisibleEntries.ToHashSet<ChangeEntry>();
            this.AppSettings.ResetSelection(false);
            this.AppSettings.Grouping = (GroupingMode)this.groupingCombo.SelectedIndex;
            if (all.Any<ChangeEntry>())
            {
                this.AppSettings.SelectWhere((ChangeEntry entry) => all.Contains(entry));
            }
        };
        this.groupingLabel.AutoSize = true;
        this.groupingLabel.Location = new Point(3, 4);
        this.groupingLabel.Margin = new Padding(3, 4, 3, 0);
        this.groupingLabel.Name = StringTable.Get(842);
        this.groupingLabel.Size = new Size(127, 13);
        this.groupingLabel.TabIndex = 0;
        this.groupingLabel.Tag = StringTable.Get(382);
        this.groupingLabel.Text = StringTable.Get(383);
        this.groupingLabel.TextAlign = ContentAlignment.MiddleLeft;
        this.columnMenu.ImageScalingSize = new Size(20, 20);
        this.columnMenu.Items.AddRange(new ToolStripItem[]
        {
            this.columnMenuItem
        });
        this.columnMenu.Name = StringTable.Get(843);
        this.columnMenu.Size = new Size(146, 26);
        this.columnMenuItem.Name = StringTable.Get(844);

        this.columnMenuItem.Size = new Size(145, 22);

        this.columnMenuItem.Tag = StringTable.Get(2089);
        this.columnMenuItem.Text = StringTable.Get(2090);
        // delayTimer only gets an interval here. No Tick handler is attached in this method.
        this.delayTimer.Interval = 500;
        this.resetMenu.ImageScalingSize = new Size(20, 20);
        this.resetMenu.Items.AddRange(new ToolStripItem[]
        {
            this.resetMenuItem,
            this.resetMenuAltItem
        });
        this.resetMenu.Name = StringTable.Get(847);
        this.resetMenu.Size = new Size(252, 48);

        this.resetMenuItem.Name = StringTable.Get(848);

        this.resetMenuItem.Size = new Size(251, 22);
        this.resetMenuItem.Tag = StringTable.Get(665);

        this.resetMenuItem.Text = StringTable.Get(1963);

        this.resetMenuAltItem.Name = StringTable.Get(849);
        this.resetMenuAltItem.Size = new Size(251, 22);

        this.resetMenuAltItem.Text = StringTable.Get(1964);
        this.hintMenu.ImageScalingSize = new Size(20, 20);
        this.hintMenu.Items.AddRange(new ToolStripItem[]
        {
            this.hintMenuItem
        });
        this.hintMenu.Name = StringTable.Get(851);
        this.hintMenu.Size = new Size(164, 26);

        this.hintMenuItem.Name = StringTable.Get(852);

        this.hintMenuItem.Size = new Size(163, 22);

        this.hintMenuItem.Tag = StringTable.Get(2091);

        this.hintMenuItem.Text = StringTable.Get(2092);
        this.shortcutMenu.ImageScalingSize = new Size(20, 20);

        // shortcutMenu's items reuse the Tags and handlers of the open, filter, find and log
        // toolbar buttons. The KeyDown lookup searches only this menu and the context menu, so
        // these items let key bindings reach toolbar commands.
        this.shortcutMenu.Items.AddRange(new ToolStripItem[]
        {
            this.shortcutOpenItem,
            this.shortcutFilterItem,
            this.shortcutFindItem,
            this.shortcutActionItem
        });
        this.shortcutMenu.Name = StringTable.Get(855);
        this.shortcutMenu.Size = new Size(158, 92);

        this.shortcutOpenItem.Name = StringTable.Get(856);

        this.shortcutOpenItem.Size = new Size(157, 22);
        this.shortcutOpenItem.Tag = StringTable.Get(626);

        this.shortcutOpenItem.Text = StringTable.Get(626);

        this.shortcutOpenItem.Click += this.OnOpenClicked;
        this.shortcutFilterItem.Name = StringTable.Get(857);

        this.shortcutFilterItem.Size = new Size(157, 22);
        this.shortcutFilterItem.Tag = StringTable.Get(630);

        this.shortcutFilterItem.Text = StringTable.Get(630);

        this.shortcutFilterItem.Click += this.OnFilterToggled;
        this.shortcutFindItem.Name = StringTable.Get(858);
        this.shortcutFindItem.Size = new Size(157, 22);

        this.shortcutFindItem.Tag = StringTable.Get(641);
        this.shortcutFindItem.Text = StringTable.Get(641);

        this.shortcutFindItem.Click += this.OnFindClicked;
        this.shortcutActionItem.Name = StringTable.Get(859);

        this.shortcutActionItem.Size = new Size(157, 22);
        this.shortcutActionItem.Tag = StringTable.Get(645);

        this.shortcutActionItem.Text = StringTable.Get(645);

        this.shortcutActionItem.Click += this.OnLogWindowClicked;
        this.estimateTimer.Interval = 10000;
        // Every ten seconds, estimates the time left for the running job, unless there is none or
        // it is paused. It shows "-" until at least 2 units of work are done, while the total is
        // unknown (0 or less), once the work is complete, and during the first 10 seconds after
        // work started.
        this.estimateTimer.Tick += delegate (object sender, EventArgs e)
        {
            Logger progress = this.runningJob?.Progress;
            if (progress == null || progress.IsPaused)
            {
                return;
            }
            if (LongMetric.IsBelow(progress.WorkDone, 2L) || progress.TotalWork <= 0L || LongMetric.IsAtLeast(progress.WorkDone, progress.TotalWork))
            {
                this.remainingLabel.Text = "-";
                return;
            }
            float elapsedMs = progress.Clock.ElapsedMilliseconds - progress.WorkStartMilliseconds;
            if (elapsedMs <= 10000f)
            {
                this.remainingLabel.Text = "-";
                return;
            }
            // The rate is units per second since work started. For example, 400 of 1000 units done
            // after 20,000 ms gives 20 per second, leaving 600 / 20 = 30 seconds. hours is taken
            // from the unrounded seconds.
            double perSecond = 1000.0 * progress.WorkDone.Value / elapsedMs;
            int seconds = (int)((progress.TotalWork - progress.WorkDone.Value) / perSecond);
            int minutes = seconds / 60;
            int hours = seconds / 3600;
            // After a "-", an estimate of 10 seconds or less is not shown; the label stays "-"
            // rather than flashing a near-zero value.
            if (this.remainingLabel.Text == "-" && seconds <= 10)
            {
                return;
            }
            string text;
            // Seconds are shown under 60, rounded with RoundTo(…, 10) from 30. Between 60 and 120
            // the text is one minute plus rounded extra seconds. Under an hour it is minutes,
            // rounded with step 5 from 20 minutes. Under two hours it is one hour plus rounded
            // extra minutes. Beyond that it is whole hours. For example, 150 s gives 2 minutes,
            // and 5000 s gives one hour plus RoundTo(23, 5) minutes.
            if (seconds < 60)
            {
                if (seconds >= 30)
                {
                    seconds = this.RoundTo(seconds, 10);
                }
                text = StringUtil.FormatText((seconds == 1) ? Labels.mjl : Labels.mjm, seconds);
            }
            else if (seconds < 120)
            {
                text = Labels.mjj;
                seconds = this.RoundTo(seconds - 60, 10);
                if (seconds > 0)
                {
                    string format = Labels.mjm;
                    text = text + " " + StringUtil.FormatText(format, seconds);
                }
            }
            else if (seconds < 3600)
            {
                if (minutes >= 20)
                {
                    minutes = this.RoundTo(minutes, 5);
                }
                text = StringUtil.FormatText(Labels.mjk, minutes);
            }
            else if (seconds < 7200)
            {
                text = Labels.mjh;
                minutes = this.RoundTo(minutes - 60, 5);
                if (minutes > 0)
                {
                    string format = Labels.mjk;
                    text = text + " " + StringUtil.FormatText(format, minutes);
                }
            }
            else
            {
                text = StringUtil.FormatText(Labels.mji, hours);
            }
            this.remainingLabel.Text = StringUtil.FormatText(Labels.mjg, "~" + text);
        };
        this.emptyMenu.ImageScalingSize = new Size(20, 20);
        this.emptyMenu.Name = StringTable.Get(861);
        this.emptyMenu.Size = new Size(61, 4);

        // Autoscaling is measured against a 6×13 design font, so control sizes set in pixels
        // throughout this method grow with larger system fonts.
        base.AutoScaleDimensions = new SizeF(6f, 13f);

        base.AutoScaleMode = AutoScaleMode.Font;
        this.BackColor = Color.Chartreuse;
        base.ClientSize = new Size(840, 623);
        // Docking works from the end of the Controls list. The status strip therefore takes the
        // bottom edge first, the bottom panel sits above it, the menu strip takes the top, the
        // toolbar goes below the menu, and the split container fills what is left. Changing the
        // order of these Add calls changes that stacking.
        base.Controls.Add(this.splitContainer);
        base.Controls.Add(this.toolStrip);
        base.Controls.Add(this.menuStrip);
        base.Controls.Add(this.bottomPanel);
        base.Controls.Add(this.statusStrip);
        this.DoubleBuffered = true;
        // KeyPreview lets the form's KeyDown see keys before the focused control does. Without it,
        // the Escape and shortcut handling below would not see keys pressed inside the grid.
        base.KeyPreview = true;
        this.MinimumSize = new Size(849, 599);
        base.Name = StringTable.Get(1540);
        base.Padding = new Padding(2, 0, 2, 0);

        base.StartPosition = FormStartPosition.CenterScreen;
        // Activation and deactivation share one handler.
        base.Activated += this.OnActivationChanged;
        base.Deactivate += this.OnActivationChanged;

        // Stops the watcher and saves window state while the form closes. Any exception is logged
        // and swallowed, so a failed save never blocks closing. Settings are written to
        // UserSettings first, and UserSettings.Save runs only near the end.
        base.FormClosing += delegate (object sender, FormClosingEventArgs e)
        {
            try
            {
                this.currentScan.Watcher.Stop();
                FileAttributeHelper.NativeMethods.Cleanup();
                // The language code is taken from the bracketed part of the selected item's text,
                // or from the first token of its name when the brackets yield nothing. When no
                // item is selected or the default item is selected, a fixed table string is stored
                // instead.
                UserSettings.Language = ((this.selectedLanguageItem != null && !CoreExtensions.IsSameReference(this.selectedLanguageItem, this.defaultLanguageItem)) ? (TextUtilities.ExtractBracketed(this.selectedLanguageItem.Text ?? "") is { Length: > 0 } code ? code : TextUtilities.FirstToken(this.selectedLanguageItem.Name)) : StringTable.Get(1058));
                DataGridViewColumn[] columns = this.dataGrid.Columns.OfType<DataGridViewColumn>().ToArray<DataGridViewColumn>();
                // Column order is saved only when at least one column was moved, as
                // comma-separated invariant DisplayIndex values in Index order. For example,
                // swapping the first two columns saves "1,0,2,3,…". Widths are saved every time.
                if (columns.Any((DataGridViewColumn column) => column.DisplayIndex != column.Index))
                {
                    IEnumerable<string> displayIndexes = from column in columns
                                                 select ValueExtensions.ToInvariantString(column.DisplayIndex);
                    UserSettings.ColumnOrder = string.Join(",", displayIndexes);
                }
                IEnumerable<string> widths = from column in columns
                                              select ValueExtensions.ToInvariantString(column.Width);
                UserSettings.ColumnWidths = string.Join(",", widths);
                UserSettings.ToolbarPlacement = string.Empty;
                // Placement is cleared first and written only when the toolbar is not at its
                // default spot (left panel, top 3, left 0). The saved text combines the parent
                // panel's letter Tag with the left and top offsets.
                if (!this.toolStripContainer.LeftToolStripPanel.Controls.Contains(this.mainToolStrip) || this.mainToolStrip.Top != 3 || this.mainToolStrip.Left != 0)
                {
                    UserSettings.ToolbarPlacement = string.Format(CultureInfo.InvariantCulture, StringTable.Get(2006),
                        this.mainToolStrip.Parent?.Tag, this.mainToolStrip.Left, this.mainToolStrip.Top);
                }
                UserSettings.ConfirmActions = this.confirmItem.Checked;
                UserSettings.PendingNames = this.recentFiles;
                this.UpdateLayoutState();
                UserSettings.Save();
                this.updateManager.SaveGuidData();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex, StringTable.Get(2007));
            }
        };
        // isClosed is set once the window is gone, and activeDocument is released.
        base.FormClosed += delegate (object sender, FormClosedEventArgs e)
        {
            this.isClosed = true;
            this.activeDocument = null;
        };
        // On first show, the File menu's availability follows the license check and the mark
        // menu's visibility follows whether a key file is loaded. The update schedule is checked
        // next, and the runtime check is queued through InvokeSafely. The saved layout is restored
        // before the first scan starts, so the scan fills a grid that already has its saved
        // columns.
        base.Shown += delegate (object sender, EventArgs e)
        {
            bool flag = LicenseValidator.IsValid(KeyFileLoader.LoadTokenRecord());
            this.fileMenu.Available = flag;
            this.themeMenuItem.Visible = KeyFileLoader.IsLoaded;
            this.CheckUpdateSchedule();
            InvokeSafely(new Action(delegate ()
            {
                this.updateManager.CheckWebView2Runtime();
                // The documentation item is hidden once the runtime is available, or once the
                // current date is past a fixed day.
                if (this.updateManager.RuntimeAvailable || DateTime.Today > new DateTime(2024, 5, 14))
                {
                    this.documentationItem.Visible = false;
                }
            }));
            this.RestoreLayout();
            this.StartInitialScan();
        };
        // Handles every size change. Minimizing only records the fact. The first restore after
        // that resumes an unfinished job by replacing runningJob with the result of Resume and
        // starting it. The editor and layout state are then recomputed, the lower pane is kept at
        // its remembered height, and the clear button is pinned near the search box's right edge.
        base.SizeChanged += delegate (object sender, EventArgs e)
        {

            this.OnProgressVisibleChanged(null, null);
            if (base.WindowState == FormWindowState.Minimized)
            {
                this.wasMinimized = true;
            }
            else if (this.wasMinimized)
            {
                this.wasMinimized = false;
                if (this.runningJob != null && !this.runningJob.IsFinished)
                {
                    this.runningJob = this.runningJob.Resume();
                    this.runningJob.Start();
                }
            }
            this.LayoutEditor();
            this.UpdateLayoutState();
            if (!this.splitContainer.Panel2Collapsed)
            {
                // Places the splitter so the lower pane keeps bottomPanelHeight. For example, a
                // height of 437, a stored pane height of 57 and a splitter width of 5 give 375.
                // The value is kept at 0 or more.
                this.splitContainer.SplitterDistance = Math.Max(0, this.splitContainer.Height - this.bottomPanelHeight - this.splitContainer.SplitterWidth);
            }
            // The clear button is pinned 34 pixels left of the search box's right edge and 2
            // pixels from its top.
            this.clearSearchButton.Location = new Point(this.searchBox.Right - 34, 2);
        };
        // Escape only hides the filter editor when it is open, and otherwise does nothing. Other
        // keys look for a binding whose Keys equal the full KeyData, modifiers included. The
        // binding's tag is matched against menu item Tags, and the first enabled match is clicked
        // through clickInvoker with empty event args, when clickInvoker is set.
        base.KeyDown += delegate (object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                if (this.editPanel.Visible)
                {
                    this.HideEditor();
                }
                return;
            }
            KeyBinding binding = this.shortcuts.FirstOrDefault((KeyBinding shortcut) => shortcut.Keys == e.KeyData);
            if (binding != null)
            {
                string tag = binding.CommandTag;
                // When the command tag ends with the table suffix, its last two characters are
                // dropped before the lookup, so a suffixed binding reaches the same item as the
                // plain tag.
                if (tag.EndsWith(StringTable.Get(1975)))
                {
                    tag = tag.Substring(0, tag.Length - 2);
                }
                // shortcutMenu is searched before the context menu, and the first item whose Tag
                // matches wins. Disabled matches are skipped and do not fall through to a later
                // match.
                ToolStripMenuItem item = (from menuItem in this.shortcutMenu.Items.OfType<ToolStripMenuItem>().Concat(this.contextMenu.Items.OfType<ToolStripMenuItem>())
                                                       where StringUtil.ToSafeString(menuItem.Tag) == tag
                                                       select menuItem).FirstOrDefault<ToolStripMenuItem>();
                if (item != null && item.Enabled)
                {
                    clickInvoker?.Invoke(item, new object[]
                    {
                        EventArgs.Empty
                    });
                }
            }
        };

        ((ISupportInitialize)this.dataGrid).EndInit();
        // Layout resumes in roughly the reverse order of the suspends, inner containers before the
        // form. PerformLayout runs on the containers with autosized or docked children so their
        // sizes are settled before the form's own final layout pass.
        this.contextMenu.ResumeLayout(false);
        this.statusStrip.ResumeLayout(false);
        this.statusStrip.PerformLayout();
        this.splitContainer.Panel1.ResumeLayout(false);
        this.splitContainer.Panel2.ResumeLayout(false);
        this.splitContainer.Panel2.PerformLayout();
        ((ISupportInitialize)this.splitContainer).EndInit();
        this.splitContainer.ResumeLayout(false);
        this.toolStripContainer.ContentPanel.ResumeLayout(false);
        this.toolStripContainer.ContentPanel.PerformLayout();
        this.toolStripContainer.LeftToolStripPanel.ResumeLayout(false);
        this.toolStripContainer.LeftToolStripPanel.PerformLayout();
        this.toolStripContainer.ResumeLayout(false);
        this.toolStripContainer.PerformLayout();
        this.gridPanel.ResumeLayout(false);
        this.editPanel.ResumeLayout(false);
        this.editorMenu.ResumeLayout(false);
        ((ISupportInitialize)this.editorIcon).EndInit();
        this.editorHost.ResumeLayout(false);
        this.editorLayout.ResumeLayout(false);
        this.editorLayout.PerformLayout();
        this.sizePanel.ResumeLayout(false);
        this.sizePanel.PerformLayout();
        this.sizeLayout.ResumeLayout(false);
        ((ISupportInitialize)this.numberBox).EndInit();
        this.mainToolStrip.ResumeLayout(false);
        this.mainToolStrip.PerformLayout();
        this.toolStrip.ResumeLayout(false);
        this.toolStrip.PerformLayout();
        this.menuStrip.ResumeLayout(false);
        this.menuStrip.PerformLayout();
        this.bottomPanel.ResumeLayout(false);
        this.bottomPanel.PerformLayout();
        this.optionsPanel.ResumeLayout(false);
        this.optionsPanel.PerformLayout();
        this.optionsLayout.ResumeLayout(false);
        this.optionsLayout.PerformLayout();
        this.columnMenu.ResumeLayout(false);
        this.resetMenu.ResumeLayout(false);
        this.hintMenu.ResumeLayout(false);
        this.shortcutMenu.ResumeLayout(false);
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
