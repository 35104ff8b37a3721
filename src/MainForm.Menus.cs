/*
 * Handles the main form's menu and toolbar events and builds its tools and column menus at run
 * time. Most handlers turn grid rows into sets of ChangeEntry objects through SelectedRow,
 * SelectedRows, GetEntry and GetRowGroup, then pass them to AppSettings. RebuildToolsMenu fills
 * toolsItem first and then mirrors that list into a matching help submenu through a shared
 * MenuItemResolver. RecentItemList is read through rented pooled lists inside using blocks, so the
 * rental is returned when the block ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

internal sealed partial class MainForm : Form, ILocalizable, IThemeable, IShortcutHost {
    private void OnFontSizeClicked(object sender, EventArgs e) {
        ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
        // Clicking the size that is already checked returns here, so SetFontIndex runs only when
        // the size changes.
        if (menuItem == null || menuItem.Checked) {
            return;
        }
        // Math.Max turns any negative index into 0, so a menu item not found in fontMenuItems
        // selects index 0.
        int index = Math.Max(CoreExtensions.IndexOfItem<ToolStripMenuItem>(fontMenuItems, menuItem), 0);
        SetFontIndex(index);
    }

    private void OnRowsAboveOrBelowClicked(object sender, EventArgs e) {
        ToolStripItem item = sender as ToolStripItem;
        if (item == null) {
            return;
        }
        DataGridViewRow row = SelectedRow;
        if (row == null) {
            return;
        }
        // Items are told apart by Tag, not by reference. The tags of selectExtraOne and
        // selectExtraTwo mean check, and any other tag, such as an unselect item's, means uncheck.
        bool select = item.Tag == selectExtraOne.Tag || item.Tag == selectExtraTwo.Tag;
        HashSet<ChangeEntry> entries = new HashSet<ChangeEntry>();
        // The default range is the rows from index 1 up to, but not including, the selected row,
        // so row 0 is never part of it. The second item of either menu switches to the rows after
        // the selected one through the last row.
        int start = 1;
        int end = row.Index;
        // For example, with the selected row at index 4 in a 10-row grid, the first item of either
        // menu covers rows 1 to 3 and the second covers rows 5 to 9.
        if (item.Tag == selectExtraTwo.Tag || item.Tag == unselectExtraTwo.Tag) {
            start = row.Index + 1;
            end = dataGrid.RowCount;
        }
        for (int index = start; index < end; index++) {
            // Rows whose GetEntry result is null are skipped, and the HashSet keeps a repeated
            // entry only once.
            ChangeEntry entry = GetEntry(index);
            if (entry != null) {
                entries.Add(entry);
            }
        }
        // An empty range makes no call to SetEntriesChecked.
        if (entries.Count > 0) {
            AppSettings.SetEntriesChecked(entries, select);
        }
    }

    private void OnFilterToggled(object sender, EventArgs e) {
        // The image and the filter row follow the button's new Checked state, and ApplyFilters
        // runs on both check and uncheck.
        filterButton.Image = filterButton.Checked ? ImageResources.FilterButtonChecked : ImageResources.FilterButton;
        FilterRowVisible = filterButton.Checked;
        ApplyFilters();
    }

    private void OnScanClicked(object sender, EventArgs e) {
        ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
        if (menuItem == null) {
            return;
        }
        SetMode(menuItem);
    }

    private void SetMode(ToolStripMenuItem menuItem) {
        // Any item other than scanItem selects Advanced.
        ToggleState state = CoreExtensions.IsSameReference(menuItem, scanItem) ? ToggleState.Basic : ToggleState.Advanced;
        // A missing token record, or one whose flag is not set, counts as having no key.
        bool hasKey = KeyFileLoader.LoadTokenRecord()?.HasFlagSet() ?? false;
        // Without a key the message is shown and the mode stays Basic.
        if (state == ToggleState.Advanced && !hasKey) {
            MessageBox.Show(Labels.mie, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            menuItem = scanItem;
            state = ToggleState.Basic;
        }
        // With a key, Options.naj is set to long.MaxValue whichever mode was picked.
        if (hasKey) {
            AppMode.Current.Options.naj = long.MaxValue;
        }
        // The dropdown copies its look and Tag from the resolved item, so after the fallback above
        // it shows scanItem.
        scanDropDown.Text = menuItem.Text;
        scanDropDown.Image = menuItem.Image;
        scanDropDown.ToolTipText = menuItem.ToolTipText;
        scanDropDown.ForeColor = menuItem.ForeColor;
        scanDropDown.Tag = menuItem.Tag;
        ActiveTool = state;
        // Both check marks are set from ActiveTool after it is assigned, so exactly one of the two
        // items ends up checked.
        scanItem.Checked = ActiveTool == ToggleState.Basic;
        scanRemovableItem.Checked = ActiveTool == ToggleState.Advanced;
    }

    private void ApplyFlag(bool value) {
        AppSettings.SetSelectedFlags(value);
    }

    private void RefreshFromStore(object sender, EventArgs e) {
        // The rented list is read only when HasChanged is set, so an unchanged store causes no
        // redraw.
        if (RecentItemList.HasChanged) {
            using (PooledList<EntryGroup> pooled = RecentItemList.RentList()) {
                UpdateGroupDisplay(pooled.List, true);
            }
        }
    }

    private void ShowGroupHint(int duration) {
        // A new ToolTip is created on every call and the previous one is disposed. Adding it to
        // components ties its disposal to the form's container.
        _toolTip?.Dispose();
        _toolTip = new ToolTip(components) { IsBalloon = false };
        // The cache part comes first and the database part second, each under its own label. A
        // blank part is left out, so when both are blank the tooltip text is empty.
        StringBuilder text = new StringBuilder();
        string secondary = ItemDataBaseCache.ToString();
        if (StringUtil.IsNotBlank(secondary)) {
            text.AppendLine(Labels.min);
            text.AppendLine(secondary);
        }
        string primary = DataBase.ToString();
        if (StringUtil.IsNotBlank(primary)) {
            text.AppendLine(Labels.mio);
            text.AppendLine(primary);
        }
        string message = text.ToString();
        try {
            // The y offset of -50 places the tooltip 50 pixels above the status strip's top edge.
            // A failure to show it is logged and not thrown.
            _toolTip.Show(message, statusStrip, 0, -50, duration);
        } catch (Exception ex) {
            ErrorLogger.LogFailure(ex, StringTable.Get(2034));
        }
    }

    private void OnToolsClicked(object sender, EventArgs e) {
        ControlTranslator dialog = new ControlTranslator(ExternalTools.Tools);
        // The tool list is replaced only on OK. The menu is rebuilt before the list is saved.
        if (dialog.ShowDialog() == DialogResult.OK) {
            ExternalTools.Tools = dialog.Tools;
            RebuildToolsMenu();
            ExternalTools.Save();
        }
    }

    private void RebuildToolsMenu() {
        MenuItemResolver resolver = new MenuItemResolver();
        resolver.Host = this;
        resolver.MenuItem = toolsItem;
        List<ExternalTool> tools = ExternalTools.Tools;
        // The two extra slots are for the optional separator and toolsSubItem. For example, 3
        // tools give 5 items.
        List<ToolStripItem> items = new List<ToolStripItem>(2 + tools.Count);
        resolver.MenuItem.DropDownItems.Clear();
        foreach (ExternalTool tool in tools) {
            MenuItemClickHandler handler = new MenuItemClickHandler();
            handler.Resolver = resolver;
            handler.Tool = tool;
            ToolStripMenuItem toolItem = new ToolStripMenuItem(tool.Name);
            // The tag is a fixed StringTable prefix plus the tool name, with spaces and '='
            // replaced by underscores. For example, "My Tool=1" becomes the prefix followed by
            // "My_Tool_1".
            toolItem.Tag = StringTable.Get(1973) + tool.Name.Replace(' ', '_').Replace('=', '_');
            // Each tool item gets its own handler instance that holds the shared resolver and that
            // item's tool.
            toolItem.Click += handler.OnClick;
            items.Add(toolItem);
        }
        // With no tools, the separator is left out and the menu holds only toolsSubItem.
        if (tools.Count > 0) {
            items.Add(new ToolStripSeparator());
        }
        items.Add(toolsSubItem);
        resolver.MenuItem.DropDownItems.AddRange(items.ToArray());
        // A ToolStripItem has a single owner, so adding the same instances here would move them
        // out of toolsItem. They go through ResolveItem instead.
        ToolStripMenuItem match = helpDropDown.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(resolver.IsMatchingTag);
        // When no help item matches the resolver's tag test, only toolsItem is rebuilt.
        if (match != null) {
            match.DropDownItems.Clear();
            match.DropDownItems.AddRange(items.Select<ToolStripItem, ToolStripItem>(resolver.ResolveItem).ToArray());
        }
    }

    private void RunExternalTool(ExternalTool tool) {
        AppSettings.RunTool(tool);
    }

    private void RebuildColumnMenu() {
        using (PooledList<EntryGroup> pooled = RecentItemList.RentList()) {
            List<EntryGroup> groups = pooled.List;
            // Both flags are computed once over every entry in every group, before the column
            // loop.
            bool anyFlagged = EnumerableExtensions.FlattenLists<ChangeEntry>(groups).Any(entry => entry.IsFlagged);
            bool anySymlinkFolder = EnumerableExtensions.FlattenLists<ChangeEntry>(groups).Any(entry => entry.ParentDirectory.ContainsSymlink);
            columnMenu.Items.Clear();
            foreach (DataGridViewColumn column in dataGrid.Columns.OfType<DataGridViewColumn>()) {
                ColumnVisibilityToggle toggle = new ColumnVisibilityToggle();
                toggle.Column = column;
                // ColumnTwelve gets no menu item.
                if (toggle.Column != ColumnTwelve) {
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    item.Text = column.HeaderText;
                    item.Checked = column.Visible;
                    // Columns after ColumnFour are enabled and toggle their check on click.
                    // ColumnThree is enabled but does not check on click, and the other columns up
                    // to ColumnFour are disabled.
                    item.Enabled = column.Index > ColumnFour.Index || column.Index == ColumnThree.Index;
                    item.CheckOnClick = column.Index > ColumnFour.Index;
                    item.Tag = column;
                    toggle.Item = item;
                    // These two columns override the rule above: ColumnFive is enabled only when
                    // some entry's parent folder contains a symlink, and ColumnTen only when some
                    // entry is flagged.
                    if (column == ColumnFive) {
                        toggle.Item.Enabled = anySymlinkFolder;
                    } else if (column == ColumnTen) {
                        toggle.Item.Enabled = anyFlagged;
                    }
                    // A disabled item gets no click handler.
                    if (toggle.Item.Enabled) {
                        toggle.Item.Click += toggle.OnToggle;
                    }
                    columnMenu.Items.Add(toggle.Item);
                }
            }
        }
    }

    private void OnCheckSelectedClicked(object sender, EventArgs e) {
        HashSet<ChangeEntry> entries = GetSelectedItems(true).ToHashSet();
        GroupingAction action = GroupingAction.Toggle;
        // Senders are compared by reference, and any sender other than the two extra items leaves
        // the action as Toggle.
        if (sender == extraItemOne) {
            action = GroupingAction.Group;
        } else if (sender == extraItemTwo) {
            action = GroupingAction.Ungroup;
        }
        AppSettings.ApplyCheckAction(entries, action);
    }

    private IList<ChangeEntry> GetSelectedItems(bool includeGroups) {
        if (dataGrid.SelectedRows.Count == 0) {
            return new List<ChangeEntry>();
        }
        // Entries are returned in ascending row order, not in the order the rows were selected.
        IList<DataGridViewRow> rows = SelectedRows;
        List<ChangeEntry> entries = rows
            .OrderBy(row => row.Index)
            .Select(row => GetEntry(row.Index))
            .Where(entry => entry != null)
            .ToList();
        // Group entries are used only when no selected row maps to an entry and includeGroups is
        // true.
        if (entries.Count == 0 && includeGroups) {
            IEnumerable<ChangeEntry> groupEntries = EnumerableExtensions.FlattenLists<ChangeEntry>(rows
                .OrderBy(row => row.Index)
                .Select(row => GetRowGroup(row))
                .Where(group => group != null));
            entries.AddRange(groupEntries);
        }
        return entries;
    }

    private void OnToolsChanged(object sender, EventArgs e) {
        RebuildToolsMenu();
    }

    protected override void Dispose(bool disposing) {
        if (disposing) {
            // Disposing components also disposes any ToolTip that ShowGroupHint created with it as
            // container. These resources are released only on an explicit dispose, while the base
            // call runs in both cases.
            components?.Dispose();
            boldFont?.Dispose();
            _arrowPen?.Dispose();
            RecentItemList?.Dispose();
        }
        base.Dispose(disposing);
    }
}
