/*
 * Commands of the main window: toolbar and menu state, grid keyboard handling, saving and opening
 * list files, the recent-file menu, language and font switching, update checks and command-line
 * arguments. UpdateContextMenu copies each toolbar button's state from the menu item kept in its
 * Tag, so menu state set by UpdateMenuState decides what the toolbar shows. The _loaded flag is
 * shared between SelectRow and UpdateContextMenu, so selection changes made in code refresh the
 * menus only once. A list is saved by WriteListFile as nested JSON and read back by LoadList
 * through ImportRunner, and both paths add the file to recentFiles. Each recentFiles entry becomes
 * a recent-file menu item wired back to OnOpenListClicked.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
using System.Text.Json;
using Microsoft.Win32;
using System.Security.Cryptography;

internal sealed partial class MainForm : Form, ILocalizable, IThemeable, IShortcutHost {

    /// <summary>
    /// ツールバーとメニューの有効状態を更新します。
    /// </summary>
    private void UpdateContextMenu() {
        // SelectRow clears _loaded while it deselects rows, so this early return also skips every
        // refresh caused by those intermediate selection changes.
        if(!_loaded) {
            return;

        }
        // UpdateMenuState runs first because the loop below reads the Enabled, Available and text
        // values it leaves on the menu items.
        UpdateMenuState();
        // The Keys converter turns a shortcut value into display text for the tooltip.
        var converter = TypeDescriptor.GetConverter(typeof(Keys));
        foreach(ToolStripItem item in mainToolStrip.Items) {
            // Only toolbar items whose Tag holds the menu item they mirror are synced; any other
            // item keeps its state.
            if(!(item.Tag is ToolStripItem tag)) {
                continue;
            }
            // A mirrored button is enabled only when its menu item is enabled and available and
            // the grid holds at least one row past FirstDataRow.
            item.Enabled = tag.Enabled && dataGrid.RowCount > FirstDataRow && tag.Available;
            item.Available = tag.Available;
            item.ToolTipText = tag.ToolTipText;
            item.Text = tag.Text;

            var tagText = StringUtil.TextOrEmpty(tag.Tag);
            if(item.Enabled) {
                item.Text = tag.Text;
                // Only items whose menu Tag text passes StringUtil.HasNoValue or equals "1" get the menu
                // text as a tooltip plus the shortcut key. When disabled, their text and tooltip
                // are cleared.
                if(StringUtil.HasNoValue(tagText) || tagText == "1") {
                    item.ToolTipText = tag.Text;
                    if((tag is ToolStripMenuItem menuItem) && menuItem.ShortcutKeys != Keys.None) {
                        // The tooltip becomes the menu text, then StringTable.Get(2004), the
                        // converted shortcut and a closing parenthesis.
                        item.ToolTipText += StringTable.Get(2004) + converter?.ConvertToString(menuItem.ShortcutKeys) + ")";
                    }
                }
            } else {
                if(StringUtil.HasNoValue(tagText) || tagText == "1") {
                    item.Text = null;
                    item.ToolTipText = null;
                }
            }
        }

        var entry = AppSettings.CurrentEntry;
        // The include and exclude buttons are found by the menu item stored in their Tag, not by
        // name.
        var includeButton = mainToolStrip.Items.OfType<ToolStripItem>().FirstOrDefault(x => x.Tag == includeMenu);
        if(includeButton != null) {
            var path = string.Empty;
            // The text stays empty while the button is disabled or AppSettings.CurrentEntry is null, which
            // clears any earlier path.
            if(includeButton.Enabled && entry != null) {
                // The label is Labels.mmj filled with the parent directory of
                // AppSettings.CurrentEntry.
                path = StringUtil.FormatWith(Labels.mmj, entry.ParentDirectory);
            }
            includeButton.ToolTipText = path;
            includeButton.Text = path;
            if(includeButton is ToolStripDropDownButton dropDown) {
                // Any drop-down children are removed on each refresh, so a drop-down button shows
                // only its text.
                dropDown.DropDownItems.Clear();
            }
        }
        var excludeButton = mainToolStrip.Items.OfType<ToolStripItem>().FirstOrDefault(x => x.Tag == excludeMenu);
        if(excludeButton != null) {
            var path = string.Empty;
            if(excludeButton.Enabled && entry != null) {
                path = StringUtil.FormatWith(Labels.mni, entry.ParentDirectory);
            }
            excludeButton.ToolTipText = path;
            excludeButton.Text = path;
            if(excludeButton is ToolStripDropDownButton dropDown) {
                dropDown.DropDownItems.Clear();
            }
        }
        // hasRows is the same row test as the one in the loop, reused for the buttons that depend
        // only on grid content.
        var hasRows = dataGrid.RowCount > FirstDataRow;
        scanDropDown.Enabled = hasRows;
        filterButton.Enabled = hasRows;
        selectMenu.Enabled = hasRows;
        unselectMenu.Enabled = hasRows;
        helpDropDown.Enabled = hasRows;
        // Saving the list also needs the tertiary flag in GlobalState.
        saveListItem.Enabled = FeatureFlagExtensions.IsTertiaryFlagSet(GlobalState) && hasRows;
        if(helpDropDown.Enabled) {
            // Help children mirror the Enabled value of the menu item in their Tag, and only while
            // the help drop-down itself is enabled.
            foreach(ToolStripItem child in helpDropDown.DropDownItems) {
                if(!(child.Tag is ToolStripItem source)) {
                    continue;
                }
                child.Enabled = source.Enabled;
            }
        }
        findButton.Enabled = dataGrid.RowCount > FirstDataRow;
        // The find popup is hidden when the grid holds no data rows, because there is nothing to
        // search.
        if(FindWindow != null && dataGrid.RowCount == FirstDataRow) {
            FindWindow.Visible = false;
        }
        // The action button is enabled only while AppSettings.LogBuffer holds entries.
        actionButton.Enabled = AppSettings.LogBuffer.Count > 0;
        // With no TOC entries the button is forced off and AppSettings.PreviewEnabled is saved as false.
        if(!VisibleEntries.Any()) {
            toolbarButton.Checked = false;
            AppSettings.PreviewEnabled = false;
            toolbarButton.Enabled = false;
        } else {
            toolbarButton.Enabled = true;
        }
        // This runs after the loop above and replaces its Available values, hiding every disabled
        // toolbar item while HideDisabledToolbarItems is on.
        if(HideDisabledToolbarItems && hasRows) {
            foreach(ToolStripItem item in mainToolStrip.Items) {
                item.Available = item.Enabled;
            }
        }
        secondOptionCheck.Enabled = AppSettings.HasHiddenItems;
    }

    /// <summary>
    /// Ctrl+Shift+Alt が押されている場合、ステータスラベルの表示を切り替えます。
    /// </summary>
    private void OnHintLabelClicked(object sender, EventArgs e) {
        var modifiers = ModifierKeys;
        // All three of Ctrl, Shift and Alt must be held. A plain click changes nothing.
        if((modifiers & Keys.Control) != 0 && (modifiers & Keys.Shift) != 0 && (modifiers & Keys.Alt) != 0) {
            memoryLabel.Visible = !memoryLabel.Visible;
            return;
        }

    }

    /// <summary>
    /// 言語メニューの選択を切り替えます。
    /// </summary>
    private void OnLanguageClicked(object sender, EventArgs e) {
        // A click on the item that is already checked is ignored, so the same language is never
        // reloaded.
        if(!(sender is ToolStripMenuItem item) || item.Checked) {
            return;

        }

        // The default item passes a null dictionary to Localizer.SetLanguage.
        if(CoreExtensions.IsSameReference(item, defaultLanguageItem)) {
            Localizer.SetLanguage(null, StringUtil.TextOrEmpty(defaultLanguageItem.Text));

        } else {
            // The text before the first '|' in the item's Name selects the translation dictionary
            // to load.
            var dictionary = Localizer.LoadTranslationDictionary(EnumerableExtensions.FirstOrDefaultOr(StringUtil.TextOrEmpty(item.Name).Split('|'), string.Empty));
            if(dictionary.Count > 0) {
                Localizer.SetLanguage(dictionary, StringUtil.TextOrEmpty(item.Text));
                // The tooltip shows the dictionary's StringTable.Get(2005) entry, or null when
                // that key is missing.
                item.ToolTipText = DictionaryExtensions.GetValueOrFallback(dictionary, StringTable.Get(2005), null);
            }
        }

        // On the first switch, defaultLanguageItem is taken to be the previously checked item.
        if(selectedLanguageItem == null) {
            selectedLanguageItem = defaultLanguageItem;
        }
        selectedLanguageItem.Checked = false;
        item.Checked = true;
        selectedLanguageItem = item;
    }

    private bool suppressUpdates;

    /// <summary>
    /// While true, disabled toolbar items are hidden. Nothing in the program turns it on.
    /// </summary>
    private bool HideDisabledToolbarItems { get; }

    private bool SuppressUpdates {
        get {
            return suppressUpdates;
        }
        set {
            suppressUpdates = value;
        }
    }

    /// <summary>
    /// データグリッドビューのキー入力
    /// </summary>
    private void OnGridKeyDown(object sender, KeyEventArgs e) {
        var modifiers = ModifierKeys;
        // Ctrl+PageUp and Ctrl+Home both jump to row 0 and select it.
        if(modifiers == Keys.Control && (e.KeyCode == Keys.PageUp || e.KeyCode == Keys.Home)) {
            FirstDisplayedRow = 0;
            SelectRow(FirstDisplayedRow);
            e.Handled = true;
            return;
        }
        if(modifiers == Keys.Control && (e.KeyCode == Keys.PageDown || e.KeyCode == Keys.End)) {
            // Ctrl+PageDown and Ctrl+End scroll to the last row and select it.
            FirstDisplayedRow = dataGrid.RowCount - 1;
            SelectRow(dataGrid.RowCount - 1);
            e.Handled = true;
            return;
        }

        // ctrl+up
        if(modifiers == Keys.Control && e.KeyCode == Keys.Up) {
            // Without a current cell the key is still marked handled, so the grid does not apply
            // its own Ctrl+Up move.
            if(dataGrid.CurrentCell is not null) {
                var rowIndex = dataGrid.CurrentCell.RowIndex;
                rowIndex = FindGroupRowIndex(rowIndex);
                // The search walks up from the row index returned by FindGroupRowIndex to the previous group row
                // and selects the row after it. If no group row is found, the selection does not
                // change.
                for(var index = rowIndex - 1; index >= FirstDataRow; index--) {
                    if(IsGroupRow(index)) {
                        SelectRow(index + 1);
                        break;

                    }

                }
                e.Handled = true;
                return;

            }
            e.Handled = true;
            return;

        }

        // ctrl+down
        if(modifiers == Keys.Control && e.KeyCode == Keys.Down) {
            if(dataGrid.CurrentCell is not null) {
                // The search starts below the current row and selects the row after the next group
                // row. If no group row follows, nothing changes. If the group row is the last row,
                // SelectRow ignores the index past the end.
                for(var index = dataGrid.CurrentCell.RowIndex + 1; index < dataGrid.RowCount; index++) {
                    if(IsGroupRow(index)) {
                        SelectRow(index + 1);
                        break;

                    }

                }
                e.Handled = true;
                return;

            }
            e.Handled = true;
            return;

        }

        // home
        if(e.KeyCode == Keys.Home && modifiers == Keys.None) {
            // Home and End without modifiers scroll horizontally to the far left or right. Handled
            // is left false, so the grid still receives the key.
            dataGrid.HorizontalScrollingOffset = 0;
            return;

        } // end

        if(e.KeyCode == Keys.End && modifiers == Keys.None) {
            dataGrid.HorizontalScrollingOffset = int.MaxValue;
            return;

        }

        // スペース
        if(e.KeyCode == Keys.Space) {
            // Space acts on the current row only when exactly one row is selected. With several
            // rows selected, all of them are toggled together below.
            if(dataGrid.SelectedRows.Count == 1) {
                var currentRow = dataGrid.CurrentRow;
                if(currentRow is null) {
                    return;

                }
                if(IsGroupRow(currentRow.Index)) {
                    // Ctrl+Space on a group row does nothing, because only the no-Ctrl branch
                    // toggles groups.
                    if((modifiers & Keys.Control) == 0) {
                        var group = GetRowGroup(currentRow);
                        if(group is not null) {
                            // The group toggles as a whole: if any item is checked, the whole
                            // group is unchecked, otherwise it is checked.
                            var anyChecked = group.Any(x => x.IsChecked);
                            SetGroupChecked(currentRow.Index, !anyChecked);
                            e.Handled = true;

                        }

                    }

                } else if((modifiers & Keys.Control) == 0) {
                    // A row with no entry gives null, and null != true is true, so such a row is
                    // set to checked.
                    SetItemChecked(currentRow.Index, GetEntry(currentRow.Index)?.IsChecked != true);
                    e.Handled = true;

                } else if(IsItemFlagged(currentRow.Index)) {
                    // Ctrl+Space on a flagged item flips its pinned state instead of its check.
                    SetItemFlagAndRefresh(currentRow.Index, !IsItemPinned(currentRow.Index));
                    e.Handled = true;

                }

            } else if((modifiers & Keys.Control) == 0) {
                // The HashSet drops rows that map to the same item before AppSettings.ApplyCheckAction applies
                // GroupingAction.Toggle.
                var entries = GetSelectedItems(true).ToHashSet();
                AppSettings.ApplyCheckAction(entries, GroupingAction.Toggle);
                e.Handled = true;

            }

            if(e.Handled) {
                return;

            }

        }
        var clearLetters = true;
        // Numpad plus expands a collapsed group row and numpad minus collapses an expanded one. On
        // item rows these keys do nothing here.
        if(e.KeyCode == Keys.Add || e.KeyCode == Keys.Subtract) {
            var currentRow = dataGrid.CurrentRow;
            if(currentRow is not null) {
                if(IsGroupRow(currentRow.Index)) {
                    if(e.KeyCode == Keys.Subtract && !IsGroupCollapsed(currentRow.Index)) {
                        SetRowCollapsed(currentRow.Index, true);
                        e.Handled = true;

                    } else if(e.KeyCode == Keys.Add && IsGroupCollapsed(currentRow.Index)) {
                        SetRowCollapsed(currentRow.Index, false);
                        e.Handled = true;

                    }

                }

            }

        } else {
            if((modifiers & Keys.Alt) == 0) {
                var iansi = e.KeyValue;
                // Key values 65 through 90 are the letter keys A to Z. Any other key, or any key
                // with Alt held, leaves clearLetters true and empties the buffer below.
                if(iansi >= 65 && iansi <= 90) {
                    clearLetters = false;
                    // The letter buffer is a sliding window as long as StringTable.Get(2011). For
                    // a length of 4, the fifth letter drops the first, and fileMenu appears only
                    // when the last letters match exactly.
                    if(textBuilder.Length == StringTable.Get(2011).Length) {
                        _ = textBuilder.Remove(0, 1);
                    }

                    _ = textBuilder.Append((char)e.KeyValue);
                    if(textBuilder.Length == StringTable.Get(2011).Length && textBuilder.ToString() == StringTable.Get(2011)) {
                        fileMenu.Visible = true;
                        e.Handled = true;
                        return;
                    }
                }
            }

        }
        // Ctrl+F opens the find popup. It is also reached from the find button through
        // OnFindClicked.
        if(e.KeyData == (Keys.Control | Keys.F)) {
            ShowFindWindow();
            e.Handled = true;
        }

        if(e.KeyData == Keys.F3) {
            // F3 repeats the last search only while the popup is visible, but the key is consumed
            // either way.
            if(FindWindow is not null && FindWindow.Visible) {
                FindWindow.FindNext();
            }
            e.Handled = true;
        }

        if(clearLetters) {
            _ = textBuilder.Remove(0, textBuilder.Length);

        }

        // コンテキストメニューのアイテムに対して、ショートカットキー処理を行う
        foreach(ToolStripItem item in contextMenu.Items) {
            if(!(item is ToolStripMenuItem menuItem)) {
                continue;
            }
            if(!menuItem.Enabled || !menuItem.Available) {
                continue;
            }
            if(menuItem.ShortcutKeys == e.KeyData) {
                clickInvoker?.Invoke(menuItem, ArgumentHelper.SharedArgs);
                e.Handled = true;
                return;
            }

            foreach(ToolStripItem child in menuItem.DropDownItems) {
                if(!(child is ToolStripMenuItem childMenuItem)) {
                    continue;
                }
                if(!childMenuItem.Enabled || !childMenuItem.Available || childMenuItem.ShortcutKeys != e.KeyData) {
                    continue;
                }
                clickInvoker?.Invoke(childMenuItem, ArgumentHelper.SharedArgs);
                e.Handled = true;
                return;

            }

        }
    }

    /// <summary>
    /// An index at or beyond the row count is ignored, so callers may pass one past the last row.
    /// </summary>
    private void SelectRow(int rowIndex) {
        if(dataGrid.Rows.Count <= rowIndex) {
            return;
        }
        try {
            // _loaded is false only while the old selection is cleared and true again before the
            // target row is selected, so handlers run once for the final selection. The finally
            // block restores it if selecting throws.
            _loaded = false;
            foreach(DataGridViewRow item in dataGrid.SelectedRows.OfType<DataGridViewRow>()) {
                item.Selected = false;
            }

            _loaded = true;
            dataGrid.Rows[rowIndex].Selected = true;
            // Setting CurrentCell to the first cell moves the caret to the selected row, so later
            // key handling starts from it.
            dataGrid.CurrentCell = dataGrid.Rows[rowIndex].Cells[0];

        } finally {
            _loaded = true;
        }
    }

    private void OnProgressVisibleChanged(object sender, EventArgs e) {
        if(progressBar.Visible) {
            // The bar width is recomputed from hintLabel's width each time the bar becomes
            // visible.
            progressBar.Width = Math.Min(0, progressBar.Width);
            progressBar.Width += hintLabel.Width - 50;
        }

        // These status labels share the strip with the progress bar. They are hidden while it
        // shows and shown again when it is hidden.
        ToolStripItem[] labels = { sizeCaptionLabel, statusLabel, selectedLabel, groupCaptionLabel, groupLabel, };
        foreach(var item in labels) {
            item.Visible = !progressBar.Visible;
        }

    }

    private void SortByColumn(DataGridViewColumn sortColumn, SortOrder initialOrder) {
        // ソート済み
        var order = initialOrder;
        // A column that is already sorted flips its direction, so initialOrder applies only to an unsorted
        // column.
        if(sortColumn.HeaderCell.SortGlyphDirection != SortOrder.None) {
            // Example: a column showing Descending becomes Ascending, and one showing Ascending
            // becomes Descending.
            order = sortColumn.HeaderCell.SortGlyphDirection == SortOrder.Descending ? SortOrder.Ascending : SortOrder.Descending;
        }

        sortColumn.HeaderCell.SortGlyphDirection = order;
        // The sorted column's header is drawn bold. Every other sortable column loses its glyph
        // and goes back to the default header font.
        sortColumn.HeaderCell.Style.Font = FontHelper.WithStyle(dataGrid.Font, Drawing.FontStyle.Bold);
        foreach(DataGridViewColumn column in dataGrid.Columns) {
            if(column.SortMode != DataGridViewColumnSortMode.NotSortable && column != sortColumn) {
                column.HeaderCell.SortGlyphDirection = SortOrder.None;
                column.HeaderCell.Style.Font = null;
            }
        }

        // The sort is stored in AppSettings as the kind mapped to the column plus the direction,
        // so sortColumn needs an entry in kindsByColumn.
        AppSettings.Sorting = (kindsByColumn[sortColumn], order);
    }

    /// <summary>
    /// 	保存ダイアログを開き、一覧を保存します
    /// </summary>
    private void OnSaveListClicked(object sender, EventArgs e) {
        var dialogFailed = true;
        try {
            // The suggested file name is Labels.mdf formatted with the current time. Characters
            // that are not allowed in file names are then replaced one by one with '_'.
            var fileName = string.Format(CultureInfo.CurrentCulture, Labels.mdf, DateTime.Now);
            // ファイル名として使えない文字を_で置換
            fileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (name, invalidChar) => name.Replace(invalidChar, '_'));

            // FilterIndex is reset to the first filter on every save.
            saveDialog.FilterIndex = 1;
            saveDialog.FileName = fileName;
            var result = DialogResult.Cancel;
            try {
                result = saveDialog.ShowDialog();
                // dialogFailed stays true only when ShowDialog threw, and it drives the fallback below.
                dialogFailed = false;
            } catch(Exception ex) {
                var errorMessage = ex.Message;
                // The retry with AutoUpgradeEnabled off happens only for exceptions whose message
                // contains the StringTable.Get(2012) text.
                if(ex.Message.Contains(StringTable.Get(2012), StringComparison.Ordinal)) {
                    try {
                        saveDialog.AutoUpgradeEnabled = false;
                        result = saveDialog.ShowDialog();
                        dialogFailed = false;
                    } catch(Exception retryEx) {
                        errorMessage = errorMessage + "/" + retryEx.Message;
                    }
                }

                if(dialogFailed) {
                    // When no dialog could be shown, the list is written to a
                    // StringTable.Get(2013) folder under the temp path. The message tells the user
                    // the error text and that folder.
                    var dir = Path.Combine(Path.GetTempPath(), StringTable.Get(2013));
                    var path = Path.Combine(dir, fileName);
                    // The rented list is returned when the using scope ends, after WriteListFile
                    // has finished with it.
                    using var pooled = RecentItemList.RentList();
                    WriteListFile(path, pooled.List);

                    _ = MessageBox.Show(StringTable.Get(2014) + errorMessage + StringTable.Get(2015) + dir + "\"");
                    return;
                }
            }

            if(result == DialogResult.OK) {
                using var pooled = RecentItemList.RentList();
                WriteListFile(saveDialog.FileName, pooled.List);
                // Only a save confirmed with OK is added to the recent files. The temp-folder
                // fallback is not added.
                AddRecentFile(saveDialog.FileName);
            }
        } catch(Exception ex) {
            // Any failure, including one from WriteListFile, is logged and shown in a message box
            // instead of leaving the handler.
            ErrorLogger.LogFailure(ex, StringTable.Get(2016));
            _ = MessageBox.Show(ex.Message);
        }

    }

    /// <summary>
    /// Writes the groups to a list file that the open list command reads back.
    /// </summary>
    private void WriteListFile(string path, List<EntryGroup> groups) {
        // JSON: one array per group, one object per entry (read back by ImportRunner).
        var list = groups.Select(group => group.Select(entry => new Dictionary<string, object> {
            { nameof(ChangeEntry.FilePath), entry.FilePath },
            { nameof(ChangeEntry.Size), entry.Size },
            { nameof(ChangeEntry.IsSymlink), entry.IsSymlink },
            { nameof(ChangeEntry.IsChecked), entry.IsChecked },
            { nameof(ChangeEntry.IsFlagged), entry.IsFlagged },
            { nameof(ChangeEntry.IsHidden), entry.IsHidden },
            { nameof(ChangeEntry.GroupNumber), entry.GroupNumber },
            { nameof(ChangeEntry.CopyCount), entry.CopyCount },
            { nameof(ChangeEntry.Hash), entry.Hash },
        }).ToList()).ToList();
        // GetFullPath turns a relative path into an absolute one, so GetDirectoryName returns a
        // folder to create even for a bare file name.
        _ = Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        // WriteAllText replaces any existing file at the path.
        File.WriteAllText(path, JsonSerializer.Serialize(list));
    }

    /// <summary>
    /// 	比較対象リストをダイアログから開く
    /// </summary>
    private void OnOpenListClicked(object sender, EventArgs e) {
        try {
            string path = null;
            // The open-list menu item opens the dialog. A recent-file item supplies its own Text
            // as the path, which UpdateRecentFiles set to the file path.
            if(sender == openListItem) {
                var result = DialogResult.Cancel;
                try {
                    result = openDialog.ShowDialog();

                } catch(Exception ex) {
                    ErrorLogger.LogFailure(ex, StringTable.Get(2017));
                    // After a failure the dialog is shown again with AutoUpgradeEnabled off. If
                    // that throws too, the outer catch reports it.
                    openDialog.AutoUpgradeEnabled = false;
                    result = openDialog.ShowDialog();

                }

                if(result == DialogResult.OK) {
                    path = openDialog.FileName;

                }

            } else if(sender is ToolStripItem item) {
                path = item.Text;

            }

            if(StringUtil.IsNotBlank(path)) {
                // The grid and RecentItemList are emptied and a collection is forced before
                // loading, so the old list's data can be freed first.
                ClearAllGridData();
                RecentItemList.Clear();
                GC.Collect();
                LoadList(path);
                AddRecentFile(path);
            }

        } catch(Exception ex) {
            ErrorLogger.LogFailure(ex, StringTable.Get(2018));
            _ = MessageBox.Show(ex.Message);
        }

    }

    /// <summary>
    /// 	比較対象リストファイルの履歴を記憶します
    /// </summary>
    private void AddRecentFile(string path) {
        // An empty or missing path is not recorded.
        if(StringUtil.HasNoValue(path)) {
            return;

        }

        try {
            for(var index = 0; index < recentFiles.Count; index++) {
                // Matching ignores case, and index-- makes the loop check the same position again
                // after a removal.
                if(recentFiles[index].Equals(path, StringComparison.CurrentCultureIgnoreCase)) {
                    recentFiles.RemoveAt(index--);

                }

            }

            // The path goes to the top. Example: with eight entries and a new path, the new one is
            // first and the old eighth is dropped, so at most 8 remain.
            recentFiles.Insert(0, path);
            while(recentFiles.Count > 8) {
                recentFiles.RemoveAt(8);

            }

            // The menu is rebuilt at once, which also drops entries whose file no longer exists.
            UpdateRecentFiles();

        } catch(Exception ex) {
            ErrorLogger.LogFailure(ex, StringTable.Get(2019));
        }

    }

    /// <summary>
    /// 	比較対象リストファイルの履歴のコントロールを作成します
    /// </summary>
    private void UpdateRecentFiles() {
        recentItem.DropDownItems.Clear();
        // The loop runs over a copy because entries whose file no longer exists are removed from
        // the recent-file list as it goes.
        foreach(var item in recentFiles.ToArray()) {
            if(File.Exists(item)) {
                // Each item uses the path as its text and OnOpenListClicked as its click handler,
                // so choosing it reopens that file.
                _ = recentItem.DropDownItems.Add(item, null, OnOpenListClicked);

            } else {
                _ = recentFiles.Remove(item);

            }

        }

        // The recent-file menu is disabled when no listed file still exists.
        recentItem.Enabled = recentItem.DropDownItems.Count > 0;
    }

    /// <summary>
    /// 	列幅をデータグリッドビューの幅に合わせて調整します
    /// </summary>
    private void AutoSizeColumns() {
        if(ColumnTen.Visible) {
            // The ColumnTen column is first fitted to its header text, so its width is fixed
            // before the others are scaled.
            dataGrid.AutoResizeColumn(ColumnTen.Index, DataGridViewAutoSizeColumnMode.ColumnHeader);
        }

        // sum is how far the visible columns exceed the grid width. A negative sum widens the
        // columns instead.
        var sum = VisibleColumns.Aggregate(0, (head, column) => column.Width + head) - dataGrid.Width;
        var width = ColumnTwo.Width + ColumnFour.Width + (ColumnFive.Visible ? ColumnFive.Width : 0);
        // The excess is shared in proportion to width. Example: sum 100 with ColumnTwo 300 and
        // ColumnFour 200 (width 500) takes 300*100/500 = 60 and 200*100/500 = 40, giving 240 and
        // 160. Integer division drops fractions.
        ColumnTwo.Width -= ColumnTwo.Width * sum / width;
        ColumnFour.Width -= ColumnFour.Width * sum / width;
        if(ColumnFive.Visible) {
            ColumnFive.Width -= ColumnFive.Width * sum / width;
        }

    }

    /// <summary>
    /// 	セルのテキストを更新します。
    /// </summary>
    private void RenameEntry(int rowIndex, string newName) {
        var entry = GetEntry(rowIndex);
        // The row's group is found through the group row above it, and the rename is applied
        // within that group.
        var group = GetGroup(FindGroupRowIndex(rowIndex));
        AppSettings.RenameInGroup(group, entry, newName);
    }

    /// <summary>
    /// 	製品サイトを開きます
    /// </summary>
    public void OnHelpClick(object sender, EventArgs e) {
        UpdateManager.OpenProductSite();

    }

    private void ShowReleaseNotes() {
        // Without a newer version nothing is shown.
        if(updateManager.NewVersion == null) {
            return;

        }

        // When the update has already been downloaded, ConfirmExit runs instead of the
        // release-notes prompt.
        if(updateManager.HasDownloadedUpdate()) {
            ConfirmExit();
            return;

        }

        var versionName = updateManager.NewVersionName;
        string title;
        var notes = updateManager.ReleaseNotes;
        // A single note starting with StringTable.Get(1453) is used as the title unchanged.
        if(notes.Count == 1 && notes[0].StartsWith(StringTable.Get(1453), StringComparison.Ordinal)) {
            title = notes[0];

        } else {
            var text = new StringBuilder(256);
            // The notes block is built only if at least one note has visible text. Otherwise the
            // title stays empty.
            if(notes.Any(x => StringUtil.IsNotBlank(x.Trim()))) {
                var count = notes.Count;
                _ = text.AppendLine(Labels.mdv);
                _ = text.AppendLine();
                for(var index = 0; index < count; index++) {
                    // Each note gets StringTable.Get(2020) as its prefix and ends its own line.
                    _ = text.Append(StringTable.Get(2020));
                    _ = text.AppendLine(notes[index]);
                }

            }

            title = text.ToString();

        }

        var message = StringUtil.FormatWith(Labels.mdu, versionName) + NewLineText + Labels.mdw;
        if(TooltipTranslator.ShowUpdatePrompt(title, message, versionName, updateManager.NewVersion) == DialogResult.Yes) {
            // _closing is set before RunSync so the sync treats the form as closing.
            _closing = true;
            // Choosing Yes starts RunSync with false once the form is marked as closing.
            RunSync(false);
        }
    }

    private void CheckUpdateSchedule() {
        if(!AppMode.AutoCheck) {
            return;

        }

        var sinceLastCheck = DateTime.Now - AppMode.Current.LastUpdateCheck;
        // A negative span, as when the clock was set back, also counts as due. Otherwise a check
        // runs only after 24 hours or more.
        if(sinceLastCheck.Ticks < 0 || sinceLastCheck.TotalHours >= 24) {
            CheckForUpdates(null);

        }

    }

    /// <summary>
    /// <para>コマンドライン引数を処理します。</para>
    /// </summary>
    private void ProcessCommandLineArgs() {
        // Element 0 is the program path, so one element means no arguments were given.
        var arguments = Environment.GetCommandLineArgs().Select(x => x.Trim()).ToArray();
        if(arguments.Length <= 1) {
            return;

        }

        var outputFile = string.Empty;
        var param = arguments[1];
        // A help-style first argument shows UpdateDialog, and processing then continues with the
        // same arguments.
        if(new[] { "?", StringTable.Get(2021), StringTable.Get(2022), StringTable.Get(2023), StringTable.Get(2024) }.Any(x => x == param)) {
            var dialog = new UpdateDialog();
            _ = dialog.ShowDialog();

        }

        // A first argument with the StringTable.Get(2025) ending, or one that names an existing
        // file, is opened as a list and the rest are ignored.
        if(arguments[1].EndsWith(StringTable.Get(2025), StringComparison.Ordinal) || File.Exists(arguments[1])) {
            LoadList(arguments[1]);
            return;
        }

        var paths = new List<string>();
        var cancelled = false;
        var pattern = string.Empty;
        // The loop stops one short of the end, so every option it matches has a following value at
        // index + 1.
        for(var index = 1; index < arguments.Length - 1; index++) {
            var item = arguments[index];

            if(item.Equals(StringTable.Get(2026), StringComparison.OrdinalIgnoreCase)) {
                // The folder value is trimmed of quotes and '*' at both ends and split on ';', so
                // several folders may be passed at once.
                var values = arguments[index + 1].Trim().Trim('"', '*').Split(';');
                paths.AddRange(values);
                continue;

            }

            if(item.Equals(StringTable.Get(2027), StringComparison.OrdinalIgnoreCase) || item.Equals(StringTable.Get(2028), StringComparison.OrdinalIgnoreCase)) {
                pattern = arguments[index + 1];
                // An unknown pattern name lists the known ones. Answering No cancels adding the
                // folders, while Yes keeps the given name.
                var knownPattern = AppMode.Current.Options.Patterns.Find(pattern);
                if(knownPattern is null) {
                    var knownPatterns = StringUtil.JoinWith(AppMode.Current.Options.Patterns.Items.Select(x => "'" + x.Name + "'"), StringTable.Get(1220));
                    if(MessageBox.Show(StringUtil.FormatWith(Labels.mhp, pattern) + NewLineText + StringUtil.FormatWith(Labels.mhq, knownPatterns) + NewLineText + Labels.mhr, UpdateDialog.AssemblyProduct, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No) {
                        cancelled = true;

                    }

                }

                continue;

            }

            if(item.Equals(StringTable.Get(2029), StringComparison.OrdinalIgnoreCase) || item.Equals(StringTable.Get(2030), StringComparison.OrdinalIgnoreCase)) {
                // The output option is read only while KeyFileLoader.IsLoaded is true. A missing file
                // is reported through ReportError and the option is dropped.
                if(KeyFileLoader.IsLoaded) {
                    var file = arguments[index + 1];
                    if(File.Exists(file)) {
                        outputFile = file;
                    } else {
                        ReportError(StringTable.Get(1778) + file + StringTable.Get(2031));
                    }
                }
            }
        }

        // Folders are added only when at least one was given and the pattern prompt was not
        // declined.
        if(paths.Count > 0 && !cancelled) {
            AddFolders(paths.ToArray(), pattern, outputFile);
        }
    }

    private void CheckForUpdates(object state) {
        // The history request reports through ShowUpdateStatus. state is passed through unchanged,
        // and CheckUpdateSchedule passes null.
        updateManager.RequestHistory(state, LanguageCode, ShowUpdateStatus);
        var token = KeyFileLoader.LoadTokenRecord();
        // The GUID list is fetched only when fileMenu is available and the token is not of the
        // session kind.
        if(fileMenu.Available && token != null && !token.IsSessionKind()) {
            updateManager.FetchGuidList(LanguageCode);
        }
        // The update-info request is started last, after the history and optional GUID list
        // requests have been issued.
        updateManager.StartRequestUpdateInfo();

    }

    /// <summary>
    /// <para>ファイルを読み込みます。</para>
    /// </summary>
    private void LoadList(string path) {
        var runner = new ImportRunner();
        runner.Owner = this;
        runner.FileName = path;
        // The import runs through InvokeSafely with this form as the runner's owner.
        InvokeSafely(runner.RunImport);

    }

    private void OnFindClicked(object sender, EventArgs e) {
        ShowFindWindow();
    }

    private void ShowFindWindow() {
        // findButton is enabled only while the grid has rows, so the popup never opens on an
        // empty list.
        if(!findButton.Enabled) {
            return;

        }

        // The popup is created once, placed at the form's right edge level with the top of
        // splitContainer, and added as an owned form so it stays above this window.
        if(FindWindow == null) {
            FindWindow = new ButtonTranslator();
            FindWindow.Location = new Drawing.Point(Location.X + Size.Width - FindWindow.Size.Width, Location.Y + splitContainer.Location.Y);
            AddOwnedForm(FindWindow);
        } else {
            FindWindow.Visible = false;
            FindWindow.Show();
        }
        FindWindow.Show();
    }

    private void OnActivationChanged(object sender, EventArgs e) {
        if(FindWindow != null && FindWindow.Visible && ActiveForm != FindWindow) {
            // The popup is made translucent while it is visible and another window is active.
            FindWindow.Opacity = 0.7;
        }
    }

    /// <summary>
    /// ツールチップの破棄
    /// </summary>
    ///
    /// <remarks>
    /// <para>・一応ツールチップにDisposeを実装しているが、</para>      
    /// <para>  アプリケーションを終了しても破棄されないでゾンビ状態で残っている</para>      
    /// <para>・できる限り破棄するしか…。</para>
    /// </remarks>
    private void DisposeToolTips() {
        try {
            // Each ToolTip among the designer components is disposed. An exception ends the loop
            // and is ignored.
            foreach(var tip in components.Components.OfType<ToolTip>()) {
                tip.Dispose();
            }
        } catch {
        }
    }

    /// <summary>
    /// 親のdropdown boxの表示
    /// </summary>
    private void OnMenuHover(object sender, EventArgs e) {
        (sender as ToolStripDropDownItem)?.ShowDropDown();
    }

    /// <summary>
    /// ログウィンドウの表示を切り替えます。
    /// </summary>
    private void OnLogWindowClicked(object sender, EventArgs e) {
        // A new log window is created when none exists or its handle is zero.
        if(LogWindow == null || LogWindow.Handle == IntPtr.Zero) {
            LogWindow = new HeaderTranslator();
        }
        // The command toggles: a visible window is hidden, otherwise the current log buffer is
        // shown.
        if(LogWindow.Visible) {
            LogWindow.Hide();
            return;
        }
        LogWindow.ShowLog(AppSettings.LogBuffer);
    }

    /// <summary>
    /// フォントサイズメニューの選択インデックスを取得
    /// </summary>
    public int GetFontIndex() {
        // The index is the position of the current Font in formFonts.
        return CoreExtensions.IndexOfItem(formFonts, Font);

    }

    /// <summary>
    /// フォントサイズメニューの選択インデックス番目をチェックし、フォント設定、グリッドビュー行の調整を行う
    /// </summary>
    public void SetFontIndex(int index) {
        // Out-of-range input is clamped. Example: with five fonts, 7 becomes 4 and -1 becomes 0.
        index = Math.Min(Math.Max(index, 0), formFonts.Length - 1);
        // Choosing the font already in use returns early, so nothing is rebuilt.
        if(index == GetFontIndex()) {
            return;

        }

        ContentFont = toolboxFonts[index];
        menuStrip.Font = ContentFont;
        toolStrip.Font = ContentFont;
        mainToolStrip.Font = ContentFont;
        editPanel.Visible = false;
        Font = formFonts[index];
        UserSettings.FontIndex = index;

        // boldFont is rebuilt from the grid's default cell font after Font has changed.
        boldFont = FontHelper.WithStyle(dataGrid.DefaultCellStyle.Font, Drawing.FontStyle.Bold);

        // fontMenuItems, toolboxFonts and formFonts are indexed with the same value, so the three
        // must have the same length. The clamp only uses formFonts.Length.
        for(var i = 0; i < fontMenuItems.Length; i++) {
            fontMenuItems[i].Checked = false;
            fontMenuItems[i].Font = toolboxFonts[i];

        }

        fontMenuItems[index].Checked = true;

        ApplyToolbarFonts();

        // 環境設定画面のフォントサイズの変更を再構築するためにクローズ
        SettingsWindow?.Close();
        // The settings, criteria and log windows are closed and their references cleared, so each
        // is recreated with the new font the next time it opens.
        SettingsWindow = null;
        CriteriaWindow?.Close();
        CriteriaWindow = null;
        LogWindow?.Close();
        LogWindow = null;

        // The grid is measured again last, once all fonts are in place.
        MeasureGrid();

        return;
    }
}
