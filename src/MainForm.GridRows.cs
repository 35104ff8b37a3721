/*
 * Builds the main grid from groups of entries and keeps the menus, toolbars and status bar in step
 * with it. The logEntries list runs parallel to the grid rows: an optional frozen filter row at
 * index 0, then for each displayed group a header row followed by its entry rows unless the group
 * is collapsed. GetDisplayedGroups applies the column filters and feeds RebuildGrid,
 * PreserveSelection and RefreshRows, which lay out rows through AddGroupRows and keep the scroll
 * position and selection. Menu and toolbar items are walked recursively by their string Tag, both
 * to export texts for translation and to collect or apply keyboard shortcuts. A filter editor
 * panel over the filter row edits one column filter at a time and rebuilds the grid when its value
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

internal sealed partial class MainForm : Form, ILocalizable, IThemeable, IShortcutHost
{
    /// <summary>
    /// Exports the text and tool tip of a tool item under its Tag key, then recurses into drop-down
    /// children. An item tagged "1", or one whose key starts with the text of StringTable entry
    /// 1973, is skipped together with its whole subtree.
    /// </summary>
    public static void ExportToolItemTexts(ToolStripItem item, TranslationContext context)
    {
        // Appending string.Empty turns a null or non-string Tag into "", so such an item exports
        // nothing itself but its children are still visited.
        string key = (item.Tag as string) + string.Empty;
        if (key == "1") return;
        if (key.StartsWith(StringTable.Get(1973))) return;
        if (StringUtil.HasText(key))
        {
            // The current translation of the key is used when there is one; otherwise the item's
            // own Text is exported.
            var text = OptionalTextExtensions.OrElseText(Localizer.Translate(key, null, null), OptionalText.FromText(item.Text));

            context.AddText(key, OptionalText.GetText(text));
            // A tool tip is exported only when the item has one and its key does not end with the
            // text of StringTable entry 1974.
            if (StringUtil.HasText(item.ToolTipText) && !key.EndsWith(StringTable.Get(1974)))
            {
                // The tool tip goes under the key plus the StringTable 1847 suffix, the same
                // suffix used for column tool tips below; its translation is preferred over the
                // item's current ToolTipText.
                context.AddText(key + StringTable.Get(1847), OptionalText.GetText(OptionalTextExtensions.OrElseText(Localizer.Translate(key, StringTable.Get(1847), OptionalText.GetText(text)), OptionalText.FromText(item.ToolTipText))));
            }
        }

        if (item is ToolStripDropDownItem dropDown)
        {
            // last is evaluated once, before the loop, so the children are visited in their
            // current order.
            for (int i = 0, last = dropDown.DropDownItems.Count - 1; i <= last; i++)
                ExportToolItemTexts(dropDown.DropDownItems[i], context);
        }
    }

    /// <summary>
    /// Adds one KeyBinding for each leaf menu item under item, meaning a ToolStripMenuItem with a
    /// key and no drop-down children. Items that are not drop-down items are neither recorded nor
    /// searched further.
    /// </summary>
    private static void CollectShortcuts(ToolStripItem item, List<KeyBinding> bindings)
    {
        string key = item.Tag as string;
        // A Tag of "1" stops the walk for the whole subtree.
        if (key == "1") return;
        if (key is null)
        {
            // An item whose Tag is another tool item borrows that item's string Tag as its key.
            if (item.Tag is ToolStripItem tagItem)
            {
                key = tagItem.Tag as string;
            }
        }

        if (item is ToolStripDropDownItem dropDown)
        {
            if (StringUtil.HasText(key))
            {
                if (dropDown.DropDownItems.Count == 0)
                {
                    if (item is ToolStripMenuItem menuItem)
                    {
                        bindings.Add(new KeyBinding(key, menuItem.ShortcutKeys, item.Text));
                    }
                }
            }


            // Children are searched whether or not the parent has a key, so untagged submenus
            // still contribute their leaves.
            for (int i = 0, last = dropDown.DropDownItems.Count - 1; i <= last; i++)
                CollectShortcuts(dropDown.DropDownItems[i], bindings);
        }
    }

    /// <summary>
    /// Walks the same items, with the same key rules, as CollectShortcuts and sets ShortcutKeys on
    /// each leaf menu item whose key is in shortcutsById. Items whose key is missing keep their
    /// current shortcut.
    /// </summary>
    private static void ApplyShortcuts(ToolStripItem item, Dictionary<string, Keys> shortcutsById)
    {
        string key = item.Tag as string;
        if (key == "1") return;
        if (key is null)
        {
            if (item.Tag is ToolStripItem tagItem)
            {
                key = tagItem.Tag as string;
            }
        }

        if (item is ToolStripDropDownItem dropDown)
        {
            if (StringUtil.HasText(key))
            {
                if (dropDown.DropDownItems.Count == 0)
                {
                    if (item is ToolStripMenuItem menuItem && shortcutsById.ContainsKey(key))
                    {
                        menuItem.ShortcutKeys = shortcutsById[key];
                    }
                }
            }


            for (int i = 0, last = dropDown.DropDownItems.Count - 1; i <= last; i++)
                ApplyShortcuts(dropDown.DropDownItems[i], shortcutsById);
        }
    }

    /// <summary>
    /// The plain controls whose Text is exported by ExportControlTexts.
    /// </summary>
    private IList<Control> GetLocalizableControls()
    {
        return new Control[] { closeButton, editLabel };
    }

    /// <summary>
    /// Exports every translatable text of the form: menus, toolbar, context menu, status bar,
    /// column headers, editor menu, controls and the two option check boxes.
    /// </summary>
    public void ExportControlTexts(TranslationContext context)
    {
        foreach (var menu in new ToolStripDropDownItem[] { fileMenu, optionsMenu, aboutMenu, selectMenu, unselectMenu, themeMenuItem, helpDropDown })
            ExportToolItemTexts(menu, context);
        for (int i = 0, last = toolStrip.Items.Count - 1; i <= last; i++)
            ExportToolItemTexts(toolStrip.Items[i], context);
        for (int i = 0, last = contextMenu.Items.Count - 1; i <= last; i++)
            ExportToolItemTexts(contextMenu.Items[i], context);
        ExportToolItemTexts(toolbarButton, context);
        // Status items are added under their Tag without the blank check applied to columns below.
        for (int i = 0, last = statusStrip.Items.Count - 1; i <= last; i++)
            context.AddText(statusStrip.Items[i].Tag as string, statusStrip.Items[i].Text);
        for (int i = 0, last = dataGrid.ColumnCount - 1; i <= last; i++)
        {
            // Only columns with a non-blank Tag are exported; the header goes under the tag and a
            // non-empty tool tip under the tag plus the StringTable 1847 suffix.
            string tag = dataGrid.Columns[i].Tag as string;
            if (!StringUtil.IsBlank(tag))
            {
                context.AddText(tag, dataGrid.Columns[i].HeaderText);
                if (StringUtil.HasText(dataGrid.Columns[i].ToolTipText))
                    context.AddText(tag + StringTable.Get(1847), dataGrid.Columns[i].ToolTipText);
            }
        }

        for (int i = 0, last = editorMenu.Items.Count - 1; i <= last; i++)
            ExportToolItemTexts(editorMenu.Items[i], context);
        foreach (var control in GetLocalizableControls())
        {
            // EmptyIfNull lets a control without a string Tag pass the suffix test; controls whose
            // Tag ends with that suffix, in any case, are left out.
            if (!StringUtil.EmptyIfNull(control.Tag as string).EndsWith(StringTable.Get(1847), StringComparison.OrdinalIgnoreCase))
                context.AddText(control.Tag as string, control.Text);
        }

        context.AddText(firstOptionCheck.Tag as string, firstOptionCheck.Text);
        context.AddText(secondOptionCheck.Tag as string, secondOptionCheck.Text);
    }

    /// <summary>
    /// Returns the list of shortcuts shown for editing: every leaf menu command, each followed by
    /// its alternate binding when one exists, with descriptions filled in from the translations.
    /// </summary>
    public List<KeyBinding> GetShortcutDefinitions()
    {
        var result = new List<KeyBinding>();
        // The walk order here (shortcut menu, the four menus, context menu) sets the order of the
        // returned list.
        foreach (var item in shortcutMenu.Items.OfType<ToolStripItem>())
            CollectShortcuts(item, result);
        foreach (var item in new ToolStripItem[] { selectMenu, unselectMenu, themeMenuItem, helpDropDown })
            CollectShortcuts(item, result);
        for (int i = 0, last = contextMenu.Items.Count - 1; i <= last; i++)
            CollectShortcuts(contextMenu.Items[i], result);
        var excluded = new string[] { StringTable.Get(673) };
        // Ids starting with "-" or "+" are dropped, as is any binding that
        // ItemNameFilter.IsDifferentName rejects for the excluded name; Distinct then removes
        // repeats according to KeyBinding's equality.
        result = result.Where(binding => { return !binding.Id.StartsWith("-") && !binding.Id.StartsWith("+"); }).Where(binding =>
        {
            var filter = new ItemNameFilter();
            filter.Item = binding;
            return excluded.All(filter.IsDifferentName);
        }).Distinct().ToList();
        // result.Count is read on every pass, so an inserted alternate is visited next and, since
        // its id ends with the suffix, is not expanded again. Example: ids A and B with A plus
        // suffix present in shortcuts give A, A plus suffix, B.
        for (int i = 0; i < result.Count; i++)
        {
            var binding = result[i];
            if (!binding.Id.EndsWith(StringTable.Get(1975)))
            {
                string alternateId = binding.Id + StringTable.Get(1975);
                // The alternate is taken from the shortcuts stored by the last ApplyShortcuts
                // call; the description set on it below changes that same object.
                if (shortcuts.FirstOrDefault(s => s.Id == alternateId) is KeyBinding alternate)
                    result.Insert(i + 1, alternate);
            }
        }

        // Custom translations win over the default ones when they are set.
        var translations = Localizer.CustomTranslations ?? Localizer.Translations;
        foreach (var binding in result)
        {
            if (!binding.Id.EndsWith(StringTable.Get(1975)))
            {
                // Ids starting with the StringTable 1973 prefix keep the description they were
                // created with, which is the menu item's text.
                if (!binding.Id.StartsWith(StringTable.Get(1973)))
                    binding.Description = StringUtil.AsText(Localizer.TranslateWith(translations, binding.Id, null, null));
            }
            else
            {
                // Dropping the last two characters of the id gives the base id only when the
                // StringTable 1975 suffix is two characters long; the alternate then shows the
                // base command's translation followed by the StringTable 1976 text.
                binding.Description = StringUtil.AsText(Localizer.TranslateWith(translations, binding.Id.Substring(0, binding.Id.Length - 2), null, null));
                if (StringUtil.HasText(binding.Description))
                    binding.Description += StringTable.Get(1976);
            }
        }
        return result;
    }

    /// <summary>
    /// Stores the bindings, sets them on the same menu items that GetShortcutDefinitions reads, and
    /// rebuilds the toolbar tool tips. ToDictionary throws ArgumentException when two bindings
    /// share an id, after shortcuts has already been replaced.
    /// </summary>
    public void ApplyShortcuts(IList<KeyBinding> bindings)
    {
        this.shortcuts = bindings.ToList();
        var shortcutsById = bindings.ToDictionary(binding => binding.Id, binding => binding.Shortcut);
        foreach (var item in shortcutMenu.Items.OfType<ToolStripItem>())
            ApplyShortcuts(item, shortcutsById);
        foreach (var item in new ToolStripItem[] { selectMenu, unselectMenu, themeMenuItem, helpDropDown })
            ApplyShortcuts(item, shortcutsById);
        for (int i = 0, last = contextMenu.Items.Count - 1; i <= last; i++)
            ApplyShortcuts(contextMenu.Items[i], shortcutsById);
        RefreshToolTips();
    }

    /// <summary>
    /// Rebuilds the toolbar tool tips from the stored shortcuts.
    /// </summary>
    private void RefreshToolTips()
    {
        AppendShortcutToolTips(shortcuts);
    }

    /// <summary>
    /// Runs TranslateItem on each toolbar button, then appends the shortcut and any alternate
    /// shortcut of the button's Tag id to its tool tip, each as the StringTable 988 text, the
    /// shortcut text and ")". A button without tool tip text gets nothing appended.
    /// </summary>
    private void AppendShortcutToolTips(List<KeyBinding> bindings)
    {
        var translations = Localizer.CustomTranslations ?? Localizer.Translations;
        foreach (var button in toolStrip.Items.OfType<ToolStripButton>())
        {
            TranslateItem(translations, button);
            string id = StringUtil.AsText(button.Tag);
            if (StringUtil.HasText(button.ToolTipText))
            {
                var binding = bindings.FirstOrDefault(s => s.Id == id);
                if (binding is not null)
                {
                    // Bindings set to Keys.None add nothing.
                    if (binding.Shortcut != Keys.None)
                        button.ToolTipText = button.ToolTipText + StringTable.Get(988) + binding.ShortcutText + ")";
                }

                // The alternate id is looked up whether or not a main binding exists, so an
                // alternate can be shown alone.
                string alternateId = id + StringTable.Get(1975);
                {
                    var alternate = bindings.FirstOrDefault(t => t.Id == alternateId);
                    if (alternate is not null)
                    {
                        if (alternate.Shortcut != Keys.None)
                            button.ToolTipText = button.ToolTipText + StringTable.Get(988) + alternate.ShortcutText + ")";
                    }
                }
            }
        }
    }

    /// <summary>
    /// Empties the row list and the grid and resets layout state, so the next layout starts from
    /// the first group. Before that it saves the group number of the group at the top of the view;
    /// RebuildGrid scrolls back to it.
    /// </summary>
    private void ResetGridState(bool refresh = true)
    {
        this.topGroupNumber = 0;
        if (this.FirstDisplayedRow > 0)
        {
            int groupRow = this.FindGroupRowIndex(this.FirstDisplayedRow);
            EntryGroup group = this.GetGroup(groupRow);
            // The null-conditional comparison is false for a null group, so topGroupNumber stays
            // 0, meaning no saved group.
            if (group?.Count > 0)
            {
                this.topGroupNumber = group[0].GroupNumber;
            }
        }

        this.logEntries.Clear();
        // Drops all grid rows before RefreshRows resizes to the cleared logEntries.
        this.dataGrid.RowCount = 0;
        this.cachedValues.Clear();
        this.CurrentColumnState?.Hide();
        DisplayCache.GetInstance().Reset();
        groupsLaidOut = 0;
        lastSelectedIndex = 0;
        this._loaded = false;
        // PreserveSelection passes false because it calls RebuildGrid itself right after.
        if (refresh)
        {
            this.RefreshRows();
        }
    }

    /// <summary>
    /// A full reset: beyond ResetGridState it drops the path resolver, the text map, the icon
    /// caches and the contents of DisplayCache rather than only resetting it.
    /// </summary>
    private void ClearAllGridData()
    {
        this.ResetGridState(true);
        _pathResolver = default;
        this.textById.Clear();
        this.ClearIconCaches();
        DisplayCache.GetInstance().Clear();
    }

    private IList<EntryGroup> GetGroups()
    {
        return this.AppSettings.GetAllGroups();
    }

    /// <summary>
    /// Lays out all rows again: sets which optional columns show, sizes the grid, adds the filter
    /// row and the group rows, optionally widens columns to fit, and scrolls back to the saved top
    /// group. The finally block refreshes rows, the status bar and the selection even after an
    /// early return or an exception.
    /// </summary>
    private void RebuildGrid(bool measureColumns = true)
    {
        // The option box stays disabled during the rebuild and is enabled again only when an entry
        // has a symlink.
        firstOptionCheck.Enabled = false;
        try
        {
            ColumnTen.Visible = false;
            ColumnTwelve.Visible = false;
            using (var pooled = this.RecentItemList.RentList())
            {
                var groups = pooled.List;
                // The flattened entries go into a pooled list that is returned at once; only the
                // two flags computed from it are kept.
                var items = ListPool<ChangeEntry>.Shared.RentAndAddRange(EnumerableExtensions.FlattenLists<ChangeEntry>(groups));
                var hasSymlinks = items.Select(entry => entry.Category).Any(category => category.ContainsSymlink);
                var hasExtraInfo = items.Any(b => b.IsFlagged);
                ListPool<ChangeEntry>.Shared.Return(ref items);
                firstOptionCheck.Enabled = hasSymlinks;
                // ColumnFive shows only when some entry has a symlink and the option box is
                // unchecked.
                ColumnFive.Visible = !(firstOptionCheck.Checked || !hasSymlinks);
                if (hasExtraInfo)
                {
                    ColumnTen.Visible = true;
                }

                // ColumnEleven is always moved to the last display position.
                ColumnEleven.DisplayIndex = dataGrid.Columns.Count - 1;
                groups = this.GetDisplayedGroups();
                // One row per displayed group plus the entries of the expanded groups, after the
                // rows above FirstDataRow. Example: FirstDataRow 1 and groups of 3 and 2 entries
                // with the second collapsed give 1 + 2 + 3 = 6 rows.
                int rowCount = this.FirstDataRow + groups.Count + groups.Where(s => !s.IsCollapsed).Sum(s => s.Count);
                int topRow = this.FirstDisplayedRow;
                // topRow keeps the old scroll position; the grid is scrolled to the first data row
                // before its row count changes.
                if (dataGrid.RowCount > this.FirstDataRow)
                {
                    this.FirstDisplayedRow = this.FirstDataRow;
                }

                // A grid with more rows than needed is emptied first and then resized.
                if (dataGrid.RowCount > rowCount)
                {
                    dataGrid.RowCount = 0;
                }

                this.dataGrid.RowCount = rowCount;
                // Capacity is raised once up front so the row list does not grow step by step
                // while the groups are added.
                if (rowCount > this.logEntries.Capacity)
                    this.logEntries.Capacity = rowCount;
                // In read-only mode row 0 is frozen and gets its LogEntry here, before the group
                // rows are added from FirstDataRow.
                if (this.FilterRowVisible)
                {
                    dataGrid.Rows[0].Frozen = true;
                    dataGrid.Rows[0].Height = this.RowHeight;
                    this.logEntries.Add(new LogEntry(this.columnFilters));
                }
                else if (this.dataGrid.RowCount > 0)
                {
                    dataGrid.Rows[0].Frozen = false;
                    dataGrid.Rows[0].Height = dataGrid.RowTemplate.Height;
                }

                // Returning still runs the finally block, so the grid refresh, status bar and
                // _loaded happen even for an empty result.
                if (rowCount == 0)
                {
                    return;
                }

                // The arrays are filled only while measuring; AddGroupRows measures only while
                // measuredWidths is non-empty. Starting widths come from the preferred sizes of
                // the last row's cells.
                if (measureColumns)
                {
                    measuredWidths = new int[dataGrid.ColumnCount + 2];
                    longestLengths = new int[dataGrid.ColumnCount + 2];
                    var lastRow = dataGrid.Rows[dataGrid.RowCount - 1];
                    measuredWidths[ColumnTwo.Index] = lastRow.Cells[ColumnTwo.Index].PreferredSize.Width;
                    measuredWidths[ColumnThree.Index] = lastRow.Cells[ColumnThree.Index].PreferredSize.Width;
                    measuredWidths[ColumnFour.Index] = lastRow.Cells[ColumnFour.Index].PreferredSize.Width;
                    measuredWidths[ColumnFive.Index] = lastRow.Cells[ColumnFive.Index].PreferredSize.Width;
                    measuredWidths[ColumnSeven.Index] = lastRow.Cells[ColumnSeven.Index].PreferredSize.Width;
                    measuredWidths[ColumnEight.Index] = lastRow.Cells[ColumnEight.Index].PreferredSize.Width;
                    measuredWidths[ColumnSix.Index] = lastRow.Cells[ColumnSix.Index].PreferredSize.Width;
                }

                // Group rows begin after the filter row, if any.
                int rowIndex = this.FirstDataRow;
                // groupsLaidOut counts the groups already laid out. ResetGridState sets it to 0, so
                // a full rebuild starts at the first group.
                for (int i = groupsLaidOut; i < groups.Count; i++)
                {
                    var group = groups[i];
                    if (group.Count > 0)
                    {
                        // topGroupNumber is the group number saved by ResetGridState for the group
                        // that was at the top. The first match becomes the scroll target and
                        // clears it.
                        if (topGroupNumber > 0 && group.GroupNumber == topGroupNumber)
                        {
                            topRow = rowIndex;
                            topGroupNumber = 0;
                        }

                        // Groups with no entries are skipped, so they neither add rows nor count
                        // as laid out.
                        rowIndex = this.AddGroupRows(rowIndex, group, false);
                        groupsLaidOut += 1;
                    }
                }

                // Fewer rows may be laid out than computed, for example when empty groups are
                // skipped, so the grid is trimmed to the rows actually filled.
                if (rowIndex < this.dataGrid.RowCount)
                {
                    this.dataGrid.RowCount = rowIndex;
                }

                if (this.dataGrid.RowCount > this.FirstDataRow)
                {
                    // A saved top row past the end is clamped to the last row; a negative one
                    // leaves the scroll position as it is.
                    if (dataGrid.RowCount <= topRow)
                    {
                        topRow = this.dataGrid.RowCount - 1;
                    }

                    if (topRow >= 0)
                    {
                        this.FirstDisplayedRow = topRow;
                    }
                }

                if (measureColumns && dataGrid.RowCount > this.FirstDataRow)
                {
                    // For ColumnSeven, longestLengths holds the row index of the widest entry (set
                    // in AddGroupRows), not a text length. Only that one cell is measured here.
                    measuredWidths[this.ColumnSeven.Index] = this.dataGrid[this.ColumnSeven.Index, longestLengths[this.ColumnSeven.Index]].PreferredSize.Width;
                    // Column 0 is never resized and the others only grow: a column is widened when
                    // its measured width is larger and never narrowed.
                    for (int column = 1, last = dataGrid.ColumnCount - 1; column <= last; column++)
                    {
                        if (measuredWidths[column] > dataGrid.Columns[column].Width)
                            dataGrid.Columns[column].Width = measuredWidths[column];
                    }
                }

                if (!hasSymlinks)
                {
                    // With no symlink left, the option box is unchecked as well as disabled.
                    this.firstOptionCheck.Checked = false;
                }

                LayoutEditor();
                this.AssignRowLabels();
            }
        }
        catch (Exception ex)
        {
            // Any exception during the layout is logged and not rethrown.
            ErrorLogger.Log(ex, StringTable.Get(1977));
        }
        finally
        {
            // Emptying the arrays stops AddGroupRows from measuring when groups are appended later
            // outside a rebuild.
            measuredWidths = longestLengths = Array.Empty<int>();
            // RefreshRows checks AppSettings.IsDirty and may rebuild again through
            // PreserveSelection; the groupsSyncing flag keeps that from running while a sync is
            // already in progress.
            RefreshRows();
            UpdateStatusBar();
            this._loaded = true;
            UpdateSelection(true);
        }
    }

    /// <summary>
    /// Numbers the entry rows 1, 2, 3 within each group; any non-entry row resets the counter.
    /// Example: header, entry, entry, header, entry gives labels 1, 2, then 1.
    /// </summary>
    private void AssignRowLabels()
    {
        int counter = 0;
        for (int i = 0, last = this.logEntries.Count - 1; i <= last; i++)
        {
            if (this.IsDataRow(i))
            {
                counter += 1;
                this.logEntries[i].Label = this.FormatCount(counter);
            }
            else
            {
                counter = 0;
            }
        }
    }

    /// <summary>
    /// Rebuilds the grid while keeping the selected row, the top visible row and the horizontal
    /// scroll position. The group or entry under each row is saved first and found again among the
    /// new displayed groups, since row numbers change with the rebuild.
    /// </summary>
    private void PreserveSelection(bool measureColumns = false)
    {
        var scrollOffset = dataGrid.HorizontalScrollingOffset;
        int targetRow = this.FirstDisplayedRow;
        var filter = new RangeFilter();
        filter.SelectedGroup = null;
        filter.SelectedEntry = null;
        filter.TopGroup = null;
        filter.TopEntry = null;
        // A row is either a group header or an entry row, so at most one of SelectedGroup and
        // SelectedEntry is set from it.
        var selected = this.SelectedRow;
        if (selected is not null)
        {
            filter.SelectedGroup = this.GetRowGroup(selected);
            filter.SelectedEntry = this.GetItemOfRow(selected);
        }

        // FirstDisplayedRow can be negative when the grid is empty (0 on
        // Mono).
        if (targetRow >= 0 && targetRow < dataGrid.RowCount)
        {
            var firstRow = dataGrid.Rows[targetRow];
            filter.TopGroup = this.GetRowGroup(firstRow);
            filter.TopEntry = this.GetItemOfRow(firstRow);
        }

        this.ResetGridState(false);
        this.RebuildGrid(measureColumns);
        var groups = this.GetDisplayedGroups();
        if (dataGrid.RowCount > 0)
        {
            targetRow = -1;
            // A saved top group takes priority; a saved top entry is used only when the top row
            // was not a header.
            if (filter.TopGroup is not null)
            {
                var firstGroup = groups.FirstOrDefault(filter.MatchesTopGroup);
                if (firstGroup is not null)
                {
                    int index = this.IndexOfGroup(firstGroup);
                    if (index >= 0)
                    {
                        targetRow = index;
                    }
                }
            }
            else if (filter.TopEntry is not null)
            {
                // The entry becomes the scroll target only when its owning group is laid out as
                // well.
                var firstItem = EnumerableExtensions.FlattenLists<ChangeEntry>(groups).FirstOrDefault(filter.MatchesTopEntry);
                if (firstItem is not null)
                {
                    int index = this.IndexOfItem(firstItem);
                    if (index >= 0)
                    {
                        var owner = this.FindGroupOf(firstItem);
                        if (owner is not null && this.IndexOfGroup(owner) >= 0)
                        {
                            targetRow = index;
                        }
                    }
                }
            }

            if (filter.SelectedGroup is not null)
            {
                var selectedGroup = groups.FirstOrDefault(filter.MatchesSelectedGroup);
                if (selectedGroup is not null)
                {
                    int index = this.IndexOfGroup(selectedGroup);
                    if (index >= 0)
                    {
                        // The selected row doubles as the scroll target when no top row was found.
                        if (targetRow < 0)
                        {
                            targetRow = index;
                        }

                        this.SelectRow(index);
                    }
                }
            }
            else if (filter.SelectedEntry is not null)
            {
                var selectedItem = EnumerableExtensions.FlattenLists<ChangeEntry>(groups).FirstOrDefault(filter.MatchesSelectedEntry);
                if (selectedItem is not null)
                {
                    int index = this.IndexOfItem(selectedItem);
                    if (index >= 0)
                    {
                        this.SelectRow(index);
                        if (targetRow < 0)
                        {
                            var owner = this.FindGroupOf(selectedItem);
                            if (owner is not null && this.IndexOfGroup(owner) >= 0)
                            {
                                targetRow = index;
                            }
                        }
                    }
                }
            }

            // A target of 0 or less leaves the scroll position that RebuildGrid set.
            if (targetRow > 0)
            {
                if (dataGrid.RowCount <= targetRow)
                {
                    targetRow = dataGrid.RowCount - 1;
                }

                this.FirstDisplayedRow = targetRow;
            }

            // The horizontal offset is restored only when the grid has rows.
            dataGrid.HorizontalScrollingOffset = scrollOffset;
        }
    }

    /// <summary>
    /// Writes the header row of a group at rowIndex and, unless it is collapsed, one row per entry
    /// after it, then returns the index just past them. An empty group adds nothing and returns
    /// rowIndex unchanged. rowIndex must not exceed logEntries.Count, since Add and Insert place
    /// rows at the end, not at a gap.
    /// </summary>
    private int AddGroupRows(int rowIndex, EntryGroup group, bool replace)
    {
        if (group.Count == 0)
        {
            return rowIndex;
        }

        int itemRows = !group.IsCollapsed ? group.Count : 0;
        // The grid is grown to hold the header and entry rows when needed but never shrunk here.
        if (rowIndex + itemRows + 1 > this.dataGrid.RowCount)
        {
            this.dataGrid.RowCount = rowIndex + itemRows + 1;
        }

        // Whether the first entry is marked decides both the extra header style and the set of
        // back colours for the entries.
        bool marked = group[0].IsMarked;
        var header = new ImageRegionState(group);
        if (this.logEntries.Count <= rowIndex)
        {
            this.logEntries.Add(header);
        }
        else
        {
            this.logEntries[rowIndex] = header;
        }

        // The header style is made once and shared by every header row; a marked group's header
        // gets a second style with headerColor.
        if (_iconLoader is null)
        {
            var style = new IconLoader();
            style.BackColor = this.gridLineColor;
            style.Font = this.boldFont;
            this._iconLoader = style;
        }

        this.logEntries[rowIndex].AddStyle(this._iconLoader);
        if (marked)
        {
            var headerEntry = this.logEntries[rowIndex];
            var markedStyle = new IconLoader();
            markedStyle.BackColor = this.headerColor;
            markedStyle.Font = this.boldFont;
            headerEntry.AddStyle(markedStyle);
        }

        rowIndex += 1;
        // A collapsed group takes only its header row.
        if (group.IsCollapsed)
        {
            return rowIndex;
        }

        int groupNumber = group[0].GroupNumber;
        var colors = backColors;
        if (marked)
        {
            colors = selectedBackColors;
        }

        // The colour array holds pairs: the shade picks a pair and the toggle picks a colour
        // within it. Example: 6 colours give maxShade 2, so shades run 0, 1, 2, 0; shade 1 with
        // toggle 1 uses index 3.
        int maxShade = colors.Length / 2 - 1;
        int toggle = 0;
        int shade = 0;
        for (int i = 0, last = group.Count - 1; i <= last; i++)
        {
            var entry = group[i];
            if (i > 0)
            {
                if (!entry.IsSameContentAs(group[i - 1]))
                {
                    // + binds tighter than &, so this is (toggle + 1) & 1, flipping between 0 and
                    // 1 whenever an entry's content differs from the previous one.
                    toggle = toggle + 1 & 1;
                }
            }

            // A change of GroupNumber inside the group moves to the next shade, wrapping after
            // maxShade, and restarts the toggle.
            if (groupNumber != group[i].GroupNumber)
            {
                groupNumber = group[i].GroupNumber;
                shade += 1;
                if (shade > maxShade)
                {
                    shade = 0;
                }

                toggle = 0;
            }

            int colorIndex = toggle + shade * 2;
            // Without replace the entry is inserted, moving any later rows down; with replace an
            // existing row is overwritten in place.
            if (!replace || this.logEntries.Count <= rowIndex)
            {
                this.logEntries.Insert(rowIndex, new TextRegionState(entry));
            }
            else
            {
                this.logEntries[rowIndex] = new TextRegionState(entry);
            }

            var row = this.logEntries[rowIndex];
            if (entry.Category.ContainsSymlink)
            {
                var cellStyle = row.GetCellStyle(ColumnFour.Index, true);
                if (cellStyle is not null)
                {
                    cellStyle.ForeColor = Color.BlueViolet;
                }

                // A symlink entry with the same link as the entry before it is greyed and labelled
                // "1".
                if (i > 0)
                {
                    if (entry.IsSameLinkAs(group[i - 1]))
                    {
                        row.Label = "1";
                        row.GetRowStyle().ForeColor = Color.Gray;
                    }
                }
            }

            if (entry.IsHighlighted)
            {
                row.GetCellStyle(ColumnTwo.Index, true).ForeColor = this.highlightColor;
            }

            // The back colour is skipped only for index 0 when it equals the grid default, so most
            // default rows need no row style.
            if (colorIndex != 0 || colors[colorIndex] != this.dataGrid.DefaultCellStyle.BackColor)
            {
                this.logEntries[rowIndex].GetRowStyle().BackColor = colors[colorIndex];
            }

            if (this.measuredWidths.Length != 0)
            {
                // Text length stands in for width: a cell is measured only when its text is at
                // least as long as the longest seen so far. Example: names of 2, 1 and 3
                // characters are measured, skipped and measured.
                if (entry.Name.Length >= longestLengths[ColumnTwo.Index])
                {
                    int nameWidth = TextRenderer.MeasureText(entry.Name, ColumnTwo.DefaultCellStyle.Font ?? dataGrid.DefaultCellStyle.Font).Width + ColumnTwo.DefaultCellStyle.Padding.Horizontal;
                    this.measuredWidths[ColumnTwo.Index] = Math.Max(this.measuredWidths[ColumnTwo.Index], nameWidth);
                    this.longestLengths[ColumnTwo.Index] = entry.Name.Length;
                }

                string categoryText = entry.Category.ToString();
                if (categoryText.Length >= longestLengths[ColumnFour.Index])
                {
                    int categoryWidth = TextRenderer.MeasureText(categoryText, ColumnFour.DefaultCellStyle.Font ?? dataGrid.DefaultCellStyle.Font).Width + ColumnFour.DefaultCellStyle.Padding.Horizontal;
                    this.measuredWidths[ColumnFour.Index] = Math.Max(this.measuredWidths[ColumnFour.Index], categoryWidth);
                    this.longestLengths[ColumnFour.Index] = categoryText.Length;
                }

                if (entry.Category.ContainsSymlink)
                {
                    string linkText = entry.LinkTarget.ToString();
                    if (linkText.Length >= longestLengths[ColumnFive.Index])
                    {
                        int linkWidth = TextRenderer.MeasureText(linkText, ColumnFive.DefaultCellStyle.Font ?? dataGrid.DefaultCellStyle.Font).Width + ColumnFive.DefaultCellStyle.Padding.Horizontal;
                        this.measuredWidths[ColumnFive.Index] = Math.Max(this.measuredWidths[ColumnFive.Index], linkWidth);
                        this.longestLengths[ColumnFive.Index] = linkText.Length;
                    }
                }

                // ColumnSeven compares the entry's own NameWidth and records the row index instead
                // of a length; RebuildGrid measures that one cell.
                if (entry.NameWidth > this.measuredWidths[this.ColumnSeven.Index])
                {
                    this.measuredWidths[this.ColumnSeven.Index] = entry.NameWidth;
                    this.longestLengths[this.ColumnSeven.Index] = rowIndex;
                }

                string pathText = GetSizeText(entry.PathId);
                if (pathText.Length >= longestLengths[ColumnSix.Index])
                {
                    int pathWidth = TextRenderer.MeasureText(pathText, ColumnSix.DefaultCellStyle.Font ?? dataGrid.DefaultCellStyle.Font).Width + ColumnSix.DefaultCellStyle.Padding.Horizontal;
                    this.measuredWidths[ColumnSix.Index] = Math.Max(this.measuredWidths[ColumnSix.Index], pathWidth);
                    this.longestLengths[ColumnSix.Index] = pathText.Length;
                }

                // ColumnNine is measured once, from the first entry that reaches this point.
                if (this.measuredWidths[ColumnNine.Index] == 0)
                {
                    int sizeWidth = TextRenderer.MeasureText(entry.Size.ToString(CultureInfo.CurrentCulture), ColumnNine.DefaultCellStyle.Font ?? dataGrid.DefaultCellStyle.Font).Width + ColumnNine.DefaultCellStyle.Padding.Horizontal;
                    this.measuredWidths[ColumnNine.Index] = sizeWidth;
                }
            }

            rowIndex += 1;
        }

        return rowIndex;
    }

    private void SetRowCollapsed(int rowIndex, bool collapsed)
    {
        // Rows above FirstDataRow, rows out of range and unchanged states are ignored. A real
        // change rebuilds through PreserveSelection.
        if (rowIndex < this.FirstDataRow || rowIndex >= dataGrid.RowCount)
        {
            return;
        }

        // GetGroup is null for entry rows, so only header rows can be collapsed or expanded.
        var group = GetGroup(rowIndex);
        if (group is null || group.IsCollapsed == collapsed)
        {
            return;
        }

        group.IsCollapsed = collapsed;
        this.PreserveSelection(false);
    }

    private bool IsGroupRow(int rowIndex)
    {
        return GetGroup(rowIndex) is not null;
    }

    /// <summary>
    /// The header row state at a row index, or null for rows out of range and for rows that are not
    /// headers.
    /// </summary>
    private ImageRegionState GetGroupRowAt(int rowIndex)
    {
        if (rowIndex < 0 || rowIndex >= logEntries.Count)
        {
            return null;
        }

        return logEntries[rowIndex] as ImageRegionState;
    }

    /// <summary>
    /// The group whose header is at the row index; null out of range and for the filter and entry
    /// rows.
    /// </summary>
    private EntryGroup GetGroup(int rowIndex)
    {
        if (rowIndex < 0 || rowIndex >= logEntries.Count)
        {
            return null;
        }

        return logEntries[rowIndex].Item as EntryGroup;
    }

    /// <summary>
    /// Searches only the displayed, filtered groups, so an entry hidden by a filter has no group
    /// here.
    /// </summary>
    private EntryGroup FindGroupOf(ChangeEntry item)
    {
        return ItemFinderExtensions.FindGroup(GetDisplayedGroups(), item);
    }

    private EntryGroup GetRowGroup(DataGridViewRow row)
    {
        if (row is null)
        {
            return null;
        }

        return GetGroup(row.Index);
    }

    private ChangeEntry GetItemOfRow(DataGridViewRow row)
    {
        if (row is null)
        {
            return null;
        }

        return GetEntry(row.Index);
    }

    /// <summary>
    /// The entry shown at the row index; null out of range and for header and filter rows.
    /// </summary>
    private ChangeEntry GetEntry(int rowIndex)
    {
        if (rowIndex < 0 || rowIndex >= logEntries.Count)
        {
            return null;
        }

        return logEntries[rowIndex].Item as ChangeEntry;
    }

    /// <summary>
    /// A linear scan comparing each row's Item with ==; -1 when the entry has no row, for example
    /// inside a collapsed group.
    /// </summary>
    private int IndexOfItem(ChangeEntry item)
    {
        for (int i = 0, last = logEntries.Count - 1; i <= last; i++)
        {
            if (logEntries[i].Item == item)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// A linear scan like IndexOfItem; PreserveSelection relies on displayed groups staying the
    /// same objects across calls to find them here.
    /// </summary>
    private int IndexOfGroup(EntryGroup group)
    {
        for (int i = 0, last = logEntries.Count - 1; i <= last; i++)
        {
            if (logEntries[i].Item == group)
            {
                return i;
            }
        }

        return -1;
    }

    private bool IsGroupCollapsed(int rowIndex)
    {
        EntryGroup group = GetGroup(rowIndex);
        return group?.IsCollapsed == true;
    }

    private bool IsDataRow(int rowIndex)
    {
        return GetEntry(rowIndex) is not null;
    }

    private bool HasChildren(int rowIndex)
    {
        ChangeEntry item = GetEntry(rowIndex);
        return item?.HasChildren == true;
    }

    private void SetItemChecked(int rowIndex, bool isChecked)
    {
        ChangeEntry item = GetEntry(rowIndex);
        if (item is null)
        {
            return;
        }

        // Header and filter rows are ignored because GetEntry is null for them.
        AppSettings.SetChecked(isChecked, item);
    }

    private void SetGroupChecked(int rowIndex, bool isChecked)
    {
        EntryGroup group = this.GetGroup(rowIndex);
        if (group is null)
        {
            return;
        }

        // Checks or unchecks a whole group through AppSettings; rows other than headers do
        // nothing.
        AppSettings.SetGroupChecked(group, isChecked);
    }

    private bool IsItemFlagged(int rowIndex)
    {
        ChangeEntry item = GetEntry(rowIndex);
        return item?.IsFlagged == true;
    }

    private bool IsItemPinned(int rowIndex)
    {
        ChangeEntry item = GetEntry(rowIndex);
        return item?.IsPinned == true;
    }

    private void SetItemFlagAndRefresh(int rowIndex, bool flagged)
    {
        ChangeEntry item = GetEntry(rowIndex);
        if (item is null)
        {
            return;
        }

        SetItemFlag(item, flagged);
        // Walks the item rows after the group's header until the next non-item row and repaints
        // the flag cell of each flagged one and of the row just changed.
        for (int i = FindGroupRowIndex(rowIndex) + 1, last = dataGrid.RowCount - 1; i <= last; i++)
        {
            var other = GetEntry(i);
            if (other is null)
            {
                break;
            }

            if (other.IsFlagged || i == rowIndex)
            {
                dataGrid.InvalidateCell(ColumnOne.Index, i);
            }
        }
    }

    private void SetItemFlag(ChangeEntry item, bool flagged)
    {
        AppSettings.SetFlag(item, flagged);
    }

    /// <summary>
    /// Brings the grid up to date: a sync that may rebuild, then the append of groups not laid out
    /// yet, then the grid row count matched to logEntries with the scroll position kept.
    /// </summary>
    private void RefreshRows()
    {
        this.SyncGroupState();
        var groups = this.GetDisplayedGroups();
        UpdateGroupDisplay(groups, false);
        if (this.logEntries.Count != dataGrid.RowCount)
        {
            // The top row is kept, the grid scrolled to the first data row before resizing, and
            // the top row restored after, clamped to the last row. Example: top row 40 with 30
            // rows left scrolls to row 29.
            int firstRow = this.FirstDisplayedRow;
            if (dataGrid.RowCount > this.FirstDataRow)
            {
                this.FirstDisplayedRow = this.FirstDataRow;
            }

            dataGrid.RowCount = this.logEntries.Count;
            if (firstRow > this.FirstDataRow && dataGrid.RowCount > this.FirstDataRow)
            {
                this.FirstDisplayedRow = firstRow < dataGrid.RowCount ? firstRow : dataGrid.RowCount - 1;
            }
        }
    }

    /// <summary>
    /// Group number of the group at the top of the view, saved by ResetGridState; 0 means none.
    /// </summary>
    private int topGroupNumber;

    /// <summary>
    /// The number of groups laid out in the grid; groups after it are appended by UpdateGroupDisplay.
    /// </summary>
    private int groupsLaidOut;

    /// <summary>
    /// The row of the last match of the find popup; the next search starts after it.
    /// </summary>
    private int lastSelectedIndex;

    /// <summary>
    /// The height of the filter row and of the editor panel over it.
    /// </summary>
    private int RowHeight { get; set; }

    /// <summary>
    /// Set while a cell is being edited; CommitEdits ends the edit only then.
    /// </summary>
    private bool isEditingCell;

    private bool cellValueChanged;

    private bool selectionUpdating;

    /// <summary>
    /// Set while SyncGroupState or UpdateGroupDisplay runs a PreserveSelection, so a nested call
    /// does not start a second rebuild.
    /// </summary>
    private bool groupsSyncing;

    /// <summary>
    /// The entries of the groups the grid shows, collapsed groups included.
    /// </summary>
    private IList<ChangeEntry> VisibleEntries => EnumerableExtensions.FlattenLists<ChangeEntry>(GetDisplayedGroups()).ToList();

    /// <summary>
    /// The group shown for each stored group by the last GetDisplayedGroups call.
    /// </summary>
    private Dictionary<EntryGroup, EntryGroup> groupViews = new Dictionary<EntryGroup, EntryGroup>();

    /// <summary>
    /// The groups as the grid shows them: only the entries that pass the column filters, and no
    /// group left empty. Each shares its collapsed state with the stored group, and stays the same
    /// object while its entries do not change, so rows can be found by their group.
    /// </summary>
    private List<EntryGroup> GetDisplayedGroups()
    {
        // The filters are read once, so every group of this call uses the same set.
        var filters = GetActiveFilters().ToList();
        var result = new List<EntryGroup>();
        var views = new Dictionary<EntryGroup, EntryGroup>();
        foreach (var group in this.AppSettings.GetVisibleGroups())
        {
            // With no active filters All is true for every entry, so whole groups pass.
            var entries = group.Where(entry => filters.All(filter => filter.Matches(entry))).ToList();
            // The previous view is reused only when its entries are equal in order to the new
            // ones; otherwise a new view is made.
            if (!groupViews.TryGetValue(group, out var shown) || !shown.SequenceEqual(entries))
            {
                shown = EntryGroup.CreateView(group, entries);
            }

            // Empty views are stored too but not returned; replacing groupViews drops views of
            // groups that are no longer visible.
            views[group] = shown;
            if (shown.Count > 0)
            {
                result.Add(shown);
            }
        }

        groupViews = views;
        return result;
    }

    /// <summary>
    /// The header row of the group that the row belongs to, or -1.
    /// </summary>
    private int FindGroupRowIndex(int rowIndex)
    {
        // The start is clamped to the last row, then rows are scanned upwards to the nearest
        // header.
        for (int i = Math.Min(rowIndex, logEntries.Count - 1); i >= 0; i--)
        {
            if (IsGroupRow(i))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Rebuilds the grid when the results changed since they were laid out.
    /// </summary>
    private void SyncGroupState()
    {
        // Nothing happens unless AppSettings marks the results dirty or while a sync is already
        // running.
        if (groupsSyncing || !this.AppSettings.IsDirty)
        {
            return;
        }

        // The flag is cleared before the check, so calls made during the rebuild return early.
        this.AppSettings.IsDirty = false;
        if (!IsLayoutCurrent(GetDisplayedGroups()))
        {
            groupsSyncing = true;
            try
            {
                // Column widths are measured only when the grid was empty.
                this.PreserveSelection(logEntries.Count == 0);
            }
            finally
            {
                groupsSyncing = false;
            }
        }

        // The grid is repainted and the status bar updated on every dirty sync, rebuilt or not.
        dataGrid.Invalidate();
        UpdateStatusBar();
    }

    /// <summary>
    /// True when the header rows of logEntries match the groups in order, count, collapsed state
    /// and entries. Example: two header rows against three groups return false, since index ends at
    /// 2.
    /// </summary>
    private bool IsLayoutCurrent(IList<EntryGroup> groups)
    {
        int index = 0;
        foreach (var row in logEntries)
        {
            if (row.Item is EntryGroup shown)
            {
                if (index >= groups.Count)
                {
                    return false;
                }

                var group = groups[index++];
                if (shown.Count != group.Count || shown.IsCollapsed != group.IsCollapsed || !shown.SequenceEqual(group))
                {
                    return false;
                }
            }
        }

        return index == groups.Count;
    }

    /// <summary>
    /// Adds the rows of the groups that are not laid out yet; with replace the grid is rebuilt.
    /// </summary>
    private void UpdateGroupDisplay(IList<EntryGroup> groups, bool replace)
    {
        // A full rebuild is done when asked for or when the grid has no rows yet but groups exist;
        // otherwise only the groups past groupsLaidOut are appended.
        if (replace || (logEntries.Count == 0 && groups.Count > 0))
        {
            if (!groupsSyncing)
            {
                groupsSyncing = true;
                try
                {
                    this.PreserveSelection(logEntries.Count == 0);
                }
                finally
                {
                    groupsSyncing = false;
                }
            }

            return;
        }

        if (groupsLaidOut >= groups.Count)
        {
            return;
        }

        // Appending starts after the last row, so only groups that follow those already laid out
        // are added this way.
        int rowIndex = logEntries.Count;
        for (int i = groupsLaidOut; i < groups.Count; i++)
        {
            rowIndex = this.AddGroupRows(rowIndex, groups[i], false);
            groupsLaidOut += 1;
        }

        this.AssignRowLabels();
        UpdateStatusBar();
    }

    /// <summary>
    /// All counts and sizes cover the displayed, filtered groups: entries, checked entries and
    /// groups.
    /// </summary>
    private void UpdateStatusBar()
    {
        var groups = GetDisplayedGroups();
        var entries = EnumerableExtensions.FlattenLists<ChangeEntry>(groups).ToList();
        var checkedEntries = entries.Where(entry => entry.IsChecked).ToList();
        countLabel.Text = FormatCount(entries.Count);
        sizeLabel.Text = FormatSize(entries.Sum(entry => entry.Size), true);
        statusLabel.Text = FormatCount(checkedEntries.Count);
        selectedLabel.Text = FormatSize(checkedEntries.Sum(entry => entry.Size), true);
        groupLabel.Text = FormatCount(groups.Count);
    }

    private void OnStatusLabelHover(object sender, EventArgs e)
    {
        // The status bar is refreshed first so the hint shows current totals.
        UpdateStatusBar();
        ShowGroupHint(6000);
    }

    private string FormatSize(long size, bool isExact)
    {
        return DisplayCache.GetInstance().GetSizeText(size);
    }

    private string FormatNumber(long number)
    {
        // N0 formats with group separators and no decimals in the current culture, for example
        // 1234567 becomes 1,234,567 in English cultures.
        return number.ToString("N0", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Rounds to the nearest multiple of step with integer division: 37 with step 10 gives (37 + 5)
    /// / 10 * 10 = 40, and 34 gives 30. A step of 0 throws DivideByZeroException.
    /// </summary>
    private int RoundTo(int value, int step)
    {
        return (value + step / 2) / step * step;
    }

    private void CommitEdits()
    {
        if (isEditingCell)
        {
            dataGrid.EndEdit();
        }
    }

    /// <summary>
    /// With dispose the preview is closed; otherwise it is only hidden.
    /// </summary>
    private void ClosePreview(bool dispose)
    {
        if (dispose)
        {
            EntryPreview.GetInstance().Close();
            return;
        }

        EntryPreview.GetInstance().HidePreview();
    }

    /// <summary>
    /// Puts the columns back in their first order.
    /// </summary>
    private void ResetColumnOrder()
    {
        foreach (DataGridViewColumn column in dataGrid.Columns)
        {
            column.DisplayIndex = column.Index;
        }
    }

    /// <summary>
    /// The filter of a column, made on first use; null for columns that cannot be filtered.
    /// </summary>
    private ConfigItem GetColumnItem(int columnIndex)
    {
        // Filters are cached in columnFilters by column index; the Tag holds the column so
        // GetActiveFilters can skip hidden ones. Columns not listed here have no filter and return
        // null.
        var item = columnFilters[columnIndex];
        if (item is null && columnIndex >= 0 && columnIndex < dataGrid.ColumnCount)
        {
            if (columnIndex == ColumnTwo.Index)
            {
                item = new TextConfigItem(entry => entry.Name);
            }
            else if (columnIndex == ColumnThree.Index)
            {
                item = new ListConfigItem(entry => entry.Extension);
            }
            else if (columnIndex == ColumnFour.Index)
            {
                item = new TextConfigItem(entry => entry.ParentDirectory.ToString());
            }
            else if (columnIndex == ColumnFive.Index)
            {
                item = new TextConfigItem(entry => StringUtil.ToSafeString(entry.TargetDirectory));
            }
            else if (columnIndex == ColumnSix.Index)
            {
                item = new SizeConfigItem(entry => entry.Size);
            }
            else if (columnIndex == ColumnNine.Index)
            {
                item = new DateConfigItem(entry => entry.ModifiedTime);
            }
            else if (columnIndex == ColumnTen.Index)
            {
                item = new TextConfigItem(entry => entry.Metadata?.Comment);
            }

            if (item is not null)
            {
                item.Tag = dataGrid.Columns[columnIndex];
                columnFilters[columnIndex] = item;
            }
        }

        return item;
    }

    /// <summary>
    /// The filters that hide rows: those set on a visible column while the filter row is shown.
    /// </summary>
    private IEnumerable<ConfigItem> GetActiveFilters()
    {
        // No filter applies while the filter row is hidden.
        if (!FilterRowVisible)
        {
            return Array.Empty<ConfigItem>();
        }

        // A filter is active when it is set and its column is not hidden; != false also keeps a
        // filter with no column in its Tag.
        return columnFilters.GetAll().Where(item => item is ColumnFilter filter && filter.IsSet && (item.Tag as DataGridViewColumn)?.Visible != false).ToList();
    }

    /// <summary>
    /// Opens the editor panel over the filter row for the filter of one column.
    /// </summary>
    private void ShowEditor(ConfigItem item, string header)
    {
        // The previously edited filter is marked inactive before another is shown.
        if (selectedItem is ColumnFilter previous)
        {
            previous.IsActive = false;
        }

        // The editor controls write into selectedItem from their events, so it is set only after
        // they show the item's values.
        selectedItem = null;
        editLabel.Text = header;
        valueCombo.Items.Clear();
        foreach (var kind in item.AllowedKinds)
        {
            valueCombo.Items.Add(ValueKindText.Describe(kind));
        }

        valueCombo.SelectedItem = ValueKindText.Describe(item.Kind);
        textBox.Visible = item is TextConfigItem;
        sizePanel.Visible = item is SizeConfigItem;
        datePicker.Visible = item is DateConfigItem;
        optionCombo.Visible = item is ListConfigItem;
        if (item is TextConfigItem)
        {
            textBox.Text = StringUtil.ToSafeString(item.Value);
        }
        else if (item is SizeConfigItem)
        {
            // A null size counts as 0. The unit is the largest of 1, 1024, 1048576 and 1073741824
            // not above the size. Example: 5000000 picks 1048576 and shows 4.768 with three
            // decimals; sizes below 1024 use unit 1 with no decimals.
            long size = (item.Value as long?) ?? 0L;
            int[] units = { 1, 1024, 1048576, 1073741824 };
            int unit = units.Length - 1;
            while (unit > 0 && size < units[unit])
            {
                unit--;
            }

            unitCombo.SelectedIndex = unit;
            numberBox.DecimalPlaces = unit == 0 ? 0 : 3;
            // The shown number is capped at the box's maximum; item.Value is written back so a
            // null value becomes 0.
            numberBox.Value = Math.Min(numberBox.Maximum, (decimal)size / units[unit]);
            item.Value = size;
        }
        else if (item is DateConfigItem)
        {
            datePicker.Value = (item.Value as DateTime?) ?? DateTime.Today;
            // The shown date is the value, so choosing an operator alone already filters.
            item.Value = datePicker.Value;
        }
        else if (item is ListConfigItem list)
        {
            optionCombo.Items.Clear();
            // Options come from all groups, not only displayed ones, so values hidden by other
            // filters are still offered.
            optionCombo.Items.AddRange(list.GetOptions(EnumerableExtensions.FlattenLists<ChangeEntry>(GetGroups())));
            optionCombo.SelectedItem = StringUtil.ToSafeString(item.Value);
        }

        if (item is ColumnFilter filter)
        {
            filter.IsActive = true;
        }

        // Setting selectedItem last lets the editor's change events apply filters only from here
        // on.
        selectedItem = item;
        editPanel.Visible = true;
        editPanel.BringToFront();
        LayoutEditor();
        UpdateFilterStatus();
    }

    private void HideEditor()
    {
        // Only the active mark is cleared; the value stays on the item.
        if (selectedItem is ColumnFilter filter)
        {
            filter.IsActive = false;
        }

        selectedItem = null;
        editPanel.Visible = false;
        UpdateFilterStatus();
    }

    private void OnHideClick(object sender, EventArgs e)
    {
        HideEditor();
    }

    /// <summary>
    /// Places the editor panel over the filter row.
    /// </summary>
    private void LayoutEditor()
    {
        if (!editPanel.Visible || !FilterRowVisible || dataGrid.RowCount == 0)
        {
            return;
        }

        // The panel covers the display rectangle of row 0 and reaches the right edge of the grid's
        // client area; Math.Max keeps the width from going negative.
        var rectangle = dataGrid.GetRowDisplayRectangle(0, false);
        editPanel.SetBounds(dataGrid.Left + rectangle.Left, dataGrid.Top + rectangle.Top, Math.Max(0, dataGrid.ClientSize.Width - rectangle.Left), rectangle.Height);
    }

    /// <summary>
    /// Applies the filters: the grid is rebuilt with the rows that match.
    /// </summary>
    private void ApplyFilters()
    {
        // The rebuild keeps the selection and scroll position and does not remeasure columns.
        this.PreserveSelection(false);
        UpdateFilterStatus();
    }

    private void UpdateFilterStatus()
    {
        if (FilterRowVisible && dataGrid.RowCount > 0)
        {
            dataGrid.InvalidateRow(0);
        }
    }

    /// <summary>
    /// The option box of a list filter: its text becomes the filter value.
    /// </summary>
    private void OnEditorTextChanged(object sender, EventArgs e)
    {
        // selectedItem is null while ShowEditor fills the controls, so those changes are ignored
        // here.
        if (selectedItem is null)
        {
            return;
        }

        string text = optionCombo.Text;
        // An unchanged value does not trigger a rebuild.
        if (StringUtil.ToSafeString(selectedItem.Value) == text)
        {
            return;
        }

        selectedItem.Value = text;
        // Typing a value while no operator is chosen switches the operator to Equal and shows that
        // choice.
        if (StringUtil.IsNotEmpty(text) && selectedItem.Kind == ValueKind.None)
        {
            selectedItem.Kind = ValueKind.Equal;
            valueCombo.SelectedItem = ValueKindText.Describe(selectedItem.Kind);
        }

        ApplyFilters();
    }

    /// <summary>
    /// Selects the next entry row whose name contains the text, starting after the selected row
    /// (or at it, without next) and going round to the top; false when no row matches.
    /// </summary>
    internal bool FindRow(string text, bool next)
    {
        // The search runs over all rows, but only entry rows can match, compared by name in the
        // current culture, ignoring case.
        int count = logEntries.Count;
        if (StringUtil.IsNullOrEmpty(text) || count == 0)
        {
            return false;
        }

        // Without a selected row the search starts from the last match.
        int start = SelectedRow?.Index ?? lastSelectedIndex;
        if (next)
        {
            start += 1;
        }

        start = Math.Max(0, start);
        for (int n = 0; n < count; n++)
        {
            // The modulo wraps around, so every row is checked once. Example: 10 rows with row 8
            // selected and next checks 9, 0, 1 and so on up to 8.
            int i = (start + n) % count;
            var entry = GetEntry(i);
            if (entry is not null && entry.Name.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                SelectRow(i);
                lastSelectedIndex = i;
                return true;
            }
        }

        return false;
    }
}
