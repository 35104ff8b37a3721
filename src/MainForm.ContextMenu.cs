internal sealed partial class MainForm : System.Windows.Forms.Form, ILocalizable, IThemeable, IShortcutHost
{
    #region MainForm

    /// <summary>
    /// Resets the include and exclude submenus, then titles them and their first items after the
    /// current entry's parent directory. Next it adds one item per folder to each enabled submenu,
    /// drawn from that directory's chain and the chains of the other selected entries. Each added
    /// item's Tag is "+" or "-" followed by the folder text, which OnFolderClicked reads back. With
    /// no current entry, the submenus stay trimmed and keep their old titles.
    /// </summary>
    private void RebuildFilterMenus()
    {
        // Dropping everything after the first item keeps repeated rebuilds from piling up folder
        // items left over from earlier openings.
        TrimDropDownToFirst(includeMenu); 
        TrimDropDownToFirst(excludeMenu);

        ChangeEntry? entry = AppSettings.CurrentEntry;

        if (entry != null)
        {
            includeMenu.Text = StringUtil.FormatWith(Labels.mmj, entry.ParentDirectory);
            excludeMenu.Text = StringUtil.FormatWith(Labels.mni, entry.ParentDirectory);

            includeOnlyItem.Text = StringUtil.FormatWith(Labels.mmg, entry.ParentDirectory);
            excludeOnlyItem.Text = StringUtil.FormatWith(Labels.mng, entry.ParentDirectory);

            // The list starts with whatever EnumerateChain yields for the current entry's parent
            // directory. Items later in the list are appended after these, so menu order follows
            // this seed.
            System.Collections.Generic.List<Category> folders = System.Linq.Enumerable.ToList(
                ParentChainExtensions.EnumerateChain(entry.ParentDirectory)
            );

            if (AppSettings.SelectedItems.Count > 1)
            {
                // Every selected item after the first is merged in; with one selection the list is
                // only the current entry's chain.
                foreach (ChangeEntry other in System.Linq.Enumerable.Skip(AppSettings.SelectedItems, 1))
                {
                    // List.Contains uses the Category's equality, so a directory that compares
                    // equal to one already present is not added twice.
                    if (Category.PathsEqual(entry.ParentDirectory, other.ParentDirectory))
                    {
                        if (!folders.Contains(other.ParentDirectory))
                        {
                            folders.Add(other.ParentDirectory);
                        }
                    }
                    // Except drops chain members already in the list and also collapses repeats
                    // within the chain itself. Example: current entry under A\B and another under
                    // A\C; only the A\C members not already in A\B's chain are appended.
                    System.Collections.Generic.List<Category> others = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.Except(ParentChainExtensions.EnumerateChain(other.ParentDirectory), folders)
                    );
                    folders.AddRange(others);
                }
            }

            // A submenu that is disabled gets no folder items at all, even though its title was
            // updated above.
            foreach (Category folder in folders)
            {
                // A failure while adding one folder skips only that folder; the rest of the list
                // is still added.
                try
                {
                    if (includeMenu.Enabled)
                    {
                        System.Windows.Forms.ToolStripMenuItem item = (System.Windows.Forms.ToolStripMenuItem)includeMenu.DropDownItems.Add
                        (
                           StringUtil.FormatWith(Labels.mmj, folder)
                        );
                        item.Click += OnFolderClicked;

                        // A null folder produces the tag "+" with nothing after the sign.
                        // OnFolderClicked then falls back to the parent of the current entry's
                        // parent directory.
                        item.Tag = "+" + folder?.ToString();
                    }

                    if (excludeMenu.Enabled)
                    {
                        System.Windows.Forms.ToolStripMenuItem item = (System.Windows.Forms.ToolStripMenuItem)(excludeMenu.DropDownItems.Add
                        (
                            StringUtil.FormatWith(Labels.mni, folder)
                        ));
                        item.Click += OnFolderClicked;

                        item.Tag = "-" + folder?.ToString();
                    }
                }
                catch
                {
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// A menu with zero or one drop-down items is left as it is. Otherwise the first item is held,
    /// the collection cleared, and that same item object put back in place.
    /// </summary>
    private static void TrimDropDownToFirst(System.Windows.Forms.ToolStripMenuItem menuItem)
    {
        if (menuItem.DropDownItems.Count > 1)
        {
            System.Windows.Forms.ToolStripItem firstItem = menuItem.DropDownItems[0];
            menuItem.DropDownItems.Clear();
            menuItem.DropDownItems.Add(firstItem);
        }
    }

    /// <summary>
    /// Sets every displayed group collapsed or expanded, depending on which menu item raised the
    /// click.
    /// </summary>
    private void OnCollapseOrExpandAllClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            // Tag is typed object, so == compares references. Collapsing happens only when the
            // clicked item carries the very same Tag object as filterModeItem; any other item
            // expands all groups.
            bool collapse = filterModeItem.Tag == item.Tag;
            foreach (EntryGroup group in this.GetDisplayedGroups())
            {
                group.IsCollapsed = collapse;
            }
            this.PreserveSelection(false);
        }
    }

    private void PositionClearButton(object sender, System.EventArgs e)
    {
        // Keeps the clear button 34 pixels in from the search box's right edge and 2 pixels from
        // the top. Example: a search box whose Right is 300 puts the button at X = 266.
        clearSearchButton.Location = new System.Drawing.Point(searchBox.Right - 34, 2);
    }

    private void OnAllButFirstClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            // As with the other handlers here, the choice rests on the clicked item sharing the
            // Tag object of modeItem; any other sender passes false.
            bool selected = modeItem.Tag == item.Tag;
            AppSettings.SetAllButFirstChecked(selected);
        }
    }

    private void OnInvertChecksClicked(object sender, System.EventArgs e)
    {
        AppSettings.InvertChecks();
    }

    private void OnFolderTreeClicked(object sender, System.EventArgs e)
    {
        // The context menu is hidden before the check state changes, so it is closed even when the
        // sender is not a ToolStripItem.
        contextMenu.Hide();
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            string tagText = StringUtil.TextOrEmpty(item.Tag);
            // Two tag forms enable: the literal "1" or the text held at StringTable index 508. Any
            // other tag, including a missing one, disables.
            bool enabled = tagText == "1" || tagText == StringTable.Get(508);

            ChangeEntry entry = AppSettings.CurrentEntry;
            // Without a current entry the click changes nothing; otherwise the whole Category of
            // that entry is set.
            if (entry != null)
            {
                Category category = entry.Category;
                AppSettings.SetCategoryChecked(enabled, category);
            }
        }
    }

    /// <summary>
    /// Reads three kinds of Tag. Signed tags ("+" or "-" plus folder text) come from
    /// RebuildFilterMenus and name the folder themselves. Other tags apply to the current entry's
    /// Category directory. Include is chosen by "+", "1" or the StringTable entry at index 514.
    /// Example: tag "-Docs\Old" gives include false and path "Docs\Old".
    /// </summary>
    private void OnFolderClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            string tagText = StringUtil.TextOrEmpty(item.Tag);
            bool include = tagText == StringTable.Get(514) || tagText == "1" || tagText.StartsWith("+");
            ChangeEntry entry = AppSettings.CurrentEntry;
            string path = System.String.Empty;
            // The sign is cut off with Substring(1), and surrounding quotes are trimmed from the
            // rest before use.
            if (tagText.StartsWith("+") || tagText.StartsWith("-"))
            {
                path = NativePath.TrimQuotes(tagText.Substring(1));
                // This covers a signed tag with no folder text after the sign; the path then
                // becomes the parent of the current entry's parent directory.
                if (StringUtil.IsUnset(path) && entry != null)
                {
                    path = NativePath.PathOf(entry.ParentDirectory.ToPathValue().GetParentPath());
                }
            }
            else if (entry != null)
            {
                path = entry.Category.ToDirectoryString();
            }
            // When no path could be found, for example with no current entry and an unsigned tag,
            // no check state changes.
            if (!StringUtil.IsUnset(path))
            {
                AppSettings.SetFolderChecked(include, path);
            }
        }
    }

    private void OnExtensionClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            // Only the literal tag "1" checks; every other tag, including none, unchecks the
            // current entry's extension.
            bool enabled = StringUtil.TextOrEmpty(item.Tag) == "1";
            ChangeEntry entry = AppSettings.CurrentEntry;
            if (entry != null)
            {
                AppSettings.SetExtensionChecked(enabled, entry.Extension);
            }
        }
    }

    /// <summary>
    /// Four items map to two calls. selectSortItem calls newest with true; sortItem calls newest
    /// with false; selectSortAltItem calls oldest with true; sortAltItem calls oldest with false. A
    /// sender whose Tag is none of these four objects changes nothing.
    /// </summary>
    private void OnAllButNewestOrOldestClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            bool select = item.Tag == selectSortItem.Tag || item.Tag == selectSortAltItem.Tag;
            bool keepNewest = item.Tag == selectSortItem.Tag || item.Tag == sortItem.Tag;
            // keepNewest is tested first, so an item counts as "oldest" only when it is not
            // already one of the newest pair.
            bool keepOldest = !keepNewest && ((item.Tag == selectSortAltItem.Tag) | (item.Tag == sortAltItem.Tag));
            if (keepNewest)
            {
                AppSettings.SetAllButNewestChecked(select);
            }
            else if (keepOldest)
            {
                AppSettings.SetAllButOldestChecked(select);
            }
        }
    }

    private void OnUncheckAllClicked(object sender, System.EventArgs e)
    {
        AppSettings.UncheckVisible();
    }

    private void OnPinClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            // Passes true only when the clicked item shares selectPinItem's Tag object; its
            // counterpart passes false.
            bool enabled = item.Tag == selectPinItem.Tag;
            AppSettings.SetPinnedChecked(enabled);
        }
    }

    private void OnLockClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            // Same reference test as OnPinClicked, against selectLockItem's Tag.
            bool enabled = item.Tag == selectLockItem.Tag;
            AppSettings.SetReadOnlyChecked(enabled);
        }
    }

    private void OnGroupClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            // True only for the item sharing selectGroupItem's Tag object.
            bool selected = selectGroupItem.Tag == item.Tag;
            AppSettings.SetSelectedGroupsChecked(selected);
        }
    }

    private void OnSelectedRowsClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            // True only for the item sharing selectViewItem's Tag object.
            bool enabled = item.Tag == selectViewItem.Tag;
            AppSettings.SetSelectedChecked(enabled);
        }
    }

    /// <summary>
    /// Deletes or removes the checked entries of the displayed groups in two rounds of questions.
    /// First, each group whose entries are all checked asks Yes, No or Cancel: Cancel aborts
    /// everything and No leaves that group out. A remember box lets one answer cover the later
    /// fully checked groups. Then one entry per file identity is kept, and a final confirmation
    /// with a trash option runs before AppSettings.DeleteEntries.
    /// </summary>
    private void OnRemoveSelectedClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            // Pending grid edits are committed first so the IsChecked values read below include
            // them.
            this.CommitEdits();

            // The dialog sets this by ref. Once true, later fully checked groups reuse the stored
            // choice without asking again.
            bool rememberChoice = false;
            
            System.Collections.Generic.List<ChangeEntry> list = new System.Collections.Generic.List<ChangeEntry>();
            // isRemove picks the wording and, further down, whether the trash choice is saved back
            // to the config.
            bool isRemove = item.Tag == removeItem.Tag;
            try
            {
                System.Windows.Forms.DialogResult choice = System.Windows.Forms.DialogResult.None;
                foreach (EntryGroup group in GetDisplayedGroups())
                {
                    bool skipGroup = false;
                    if (group.Count > 0)
                    {
                        // The question appears only when every entry in the group is checked.
                        // Example: a group of 3 with 3 checked asks, while 2 of 3 checked does
                        // not.
                        if (System.Linq.Enumerable.Count(group, (ChangeEntry entry) => entry.IsChecked) == group.Count)
                        {
                            // A remembered choice can only be Yes or No, because Cancel returns
                            // before the next group is reached.
                            if (rememberChoice)
                            {
                                skipGroup = choice == System.Windows.Forms.DialogResult.No;
                            }

                            ChangeEntry firstEntry = group[0];
                            System.Text.StringBuilder message = new System.Text.StringBuilder(256);
                            message.AppendLine(Labels.mfi);
                            
                            // At most five paths are listed, each passed through CompactPath with
                            // 65. A group of 8 lists 5 paths and then the StringTable line at
                            // index 1996.
                            for (System.Int32 i = 0; i < System.Math.Min(5, group.Count); i++)
                            {
                                message.AppendLine(FileAttributeHelper.CompactPath(NativePath.PathOf(group[i].NativeFullPath), 65));
                            }

                            if (group.Count > 5)
                            {
                                message.AppendLine(StringTable.Get(1996));
                            }

                            message.AppendLine();
                            message.AppendLine(Labels.mfk);

                            // подсвечиваем строку относящуюся к собщению
                            if (false == rememberChoice)
                            {
                                // The grid row holding the group's first entry, matched as the
                                // same object, becomes the only selected row. The row before it is
                                // made the first displayed row, so the user sees which group the
                                // question is about.
                                for(System.Int32 i = 0; i < logEntries.Count; i++)
                                {
                                    if (CoreExtensions.IsSameReference(GetEntry(i), firstEntry))
                                    {
                                        dataGrid.ClearSelection();
                                        // выделяем
                                        dataGrid.Rows[i].Selected = true;
                                        FirstDisplayedRow = i - 1;
                                        break;
                                    }
                                }

                                choice = ClassicOptionMessageBox.Show
                                (
                                    message.ToString(), 
                                    isRemove ? Labels.mko : Labels.mkm, 
                                    Labels.mfl, 
                                    ref rememberChoice,
                                    null,
                                    System.Windows.Forms.MessageBoxButtons.YesNoCancel, 
                                    System.Windows.Forms.MessageBoxIcon.Exclamation
                                );
                                if (choice == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    return;
                                }
                                if (choice == System.Windows.Forms.DialogResult.No)
                                {
                                    skipGroup = true;
                                }
                            }
                        }
                    }

                    // Checked entries are grouped by Identity, and each group keeps its first
                    // entry after ordering by ContainsSymlink. Because false sorts before true and
                    // OrderBy is stable, an entry whose parent path has no symlink wins, then
                    // group order. Example: A and B share an identity, A under a symlink and B
                    // not, C is alone; the result is B and C.
                    var kept = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.Select(
                            System.Linq.Enumerable.ToLookup(
                                System.Linq.Enumerable.Where(group, (ChangeEntry entry) => entry.IsChecked),
                                (ChangeEntry entry) => entry.Identity
                            ),
                            (sameFile) => System.Linq.Enumerable.First(System.Linq.Enumerable.OrderBy(sameFile, (ChangeEntry entry) => entry.ParentDirectory.ContainsSymlink))
                        )
                    );

                    // The selection is computed for skipped groups too but only added when the
                    // group was not skipped.
                    if (!skipGroup && kept.Count > 0)
                    {
                        list.AddRange(kept);
                    }
                }
                
                // When nothing is left to delete, no confirmation is shown.
                if (list.Count == 0)
                {
                    return;
                }

                var config = AppMode.Current;
                // In remove mode the trash box starts checked; otherwise it starts from
                // config.nuv.
                bool toTrash = config.nuv || isRemove;

                string description = !isRemove ? Labels.mfm : System.String.Empty;
                int max = 25;

                // The header is formatted with the entry count, and at most 25 paths follow.
                // Example: 30 entries list 25 paths, then the StringTable line at index 1997 and
                // "+5" with Labels.mbw.
                System.Text.StringBuilder confirmMessage = new System.Text.StringBuilder(System.String.Format(System.Globalization.CultureInfo.CurrentCulture, Labels.mcl, list.Count));
                confirmMessage.AppendLine(":");
                confirmMessage.AppendLine();

                foreach (var entry in System.Linq.Enumerable.Take(list, max))
                {
                    confirmMessage.AppendLine(NativePath.PathOf(entry.NativeFullPath));
                }

                if (list.Count > max)
                {
                    confirmMessage.AppendLine(StringTable.Get(1997));
                    confirmMessage.AppendLine($"+{list.Count - max} {Labels.mbw}");
                } 
                var result = ClassicOptionMessageBox.Show
                (
                    confirmMessage.ToString(),
                    isRemove ? Labels.mko : Labels.mkm,
                    description,
                    ref toTrash,
                    Labels.mfn,
                    System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Exclamation
                );

                // Any answer other than Yes leaves every entry in place.
                if (result != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }

                // The trash choice is saved into config.nuv only outside remove mode, so a remove
                // does not change the stored default.
                if (!isRemove)
                {
                    config.nuv = toTrash;
                }
                AppSettings.DeleteEntries(list, isRemove, toTrash);
            }
            catch (System.Exception ex)
            {
                // Failures in the dialogs or the deletion are both logged and reported to the
                // user.
                ErrorLogger.LogFailure(ex, StringTable.Get(1998));
                this.ReportError(ex.Message);
            }
        }
    }

    private void OnCopyClicked(object sender, System.EventArgs e)
    {
        if (sender is System.Windows.Forms.ToolStripItem item)
        {
            // Exactly one mode is true when the sender shares one of the three copy items' Tag
            // objects. Otherwise all are false, and CopyRowsToClipboard gathers paths but puts
            // nothing on the clipboard.
            bool asFiles = item.Tag == copyItem.Tag;
            bool asPaths = item.Tag == copyAltItem.Tag;
            bool asFolders = item.Tag == copyThirdItem.Tag;
            try
            {
                CopyRowsToClipboard(asFiles, asPaths, asFolders);
            }
            catch (System.Exception ex)
            {
                // Errors thrown out of CopyRowsToClipboard, such as its wrapped gathering
                // failures, are only logged here.
                ErrorLogger.LogFailure(ex, StringTable.Get(1999));
            }
        }
    }

    /// <summary>
    /// Collects the paths of checked grid rows in row order. If none are checked, it uses the
    /// selected items instead. The paths then go on the clipboard as a file drop list, as
    /// newline-joined text, or as the distinct parent folders joined by newlines.
    /// </summary>
    private void CopyRowsToClipboard(bool asFiles, bool asPaths, bool asFolders)
    {
        System.Collections.Specialized.StringCollection paths = new System.Collections.Specialized.StringCollection();
        try
        {
            for (int i = 0; i < dataGrid.RowCount; i++)
            {
                ChangeEntry? entry = this.GetEntry(i);
                if (entry != null && entry.IsChecked)
                {
                    paths.Add(NativePath.PathOf(entry.NativeFullPath));
                }
            }
        }
        catch (System.NullReferenceException ex)
        {
            // The NullReferenceException is rewrapped with the grid's row count added to the
            // message, to give context in the log.
            throw new System.Exception($"{StringTable.Get(2000)}{dataGrid?.RowCount}.", ex);
        }

        try
        {
            // The selected items are used only when no row is checked; checked rows take priority.
            if (paths.Count == 0)
            {
                foreach (ChangeEntry entry in AppSettings.SelectedItems)
                {
                    paths.Add(NativePath.PathOf(entry.NativeFullPath));
                }
            }
        }
        catch (System.NullReferenceException ex)
        {
            throw new System.Exception($"{StringTable.Get(2001)}{AppSettings.SelectedItems.Count}", ex);
        }

        if (paths.Count > 0)
        {
            try
            {
                if (asFiles)
                {
                    // Walking backward lets RemoveAt shift only indices that were already visited.
                    // Paths of 260 characters or more are dropped; a 259-character path stays.
                    for (int i = paths.Count - 1; i >= 0; i--)
                    {
                        if (StringUtil.IsUnset(paths[i]) || paths[i].Length >= 260)
                        {
                            paths.RemoveAt(i);
                        }
                    }

                    // If every path was dropped, the clipboard is left unchanged.
                    if (null != paths && paths.Count > 0)
                    {
                        System.Windows.Forms.Clipboard.SetFileDropList(paths);
                    }
                }
                else if (asPaths)
                {
                    System.Windows.Forms.Clipboard.SetText(StringUtil.JoinWith(System.Linq.Enumerable.OfType<string>(paths), NewLineText), System.Windows.Forms.TextDataFormat.UnicodeText);

                }
                else if (asFolders)
                {
                    // Each path is mapped through GetParentFolder, duplicates are removed, and the
                    // rest is ordered by OrderByIdentity before joining. Example: A\x, A\y and B\z
                    // give two lines, one for A and one for B.
                    System.Windows.Forms.Clipboard.SetText(StringUtil.JoinWith(System.Linq.Enumerable.ToList(EnumerableExtensions.OrderByIdentity(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(System.Linq.Enumerable.OfType<string>(paths), (string path) => NativePath.GetParentFolder(path, true))))), NewLineText), System.Windows.Forms.TextDataFormat.UnicodeText);
                }
            }
            catch (System.Exception ex)
            {
                // Clipboard failures are logged and shown to the user here rather than passed up
                // to OnCopyClicked.
                ErrorLogger.LogFailure(ex, StringTable.Get(675));
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }

    /// <summary>
    /// Picks the second wording of the re-run question and its caption. Nothing sets it.
    /// </summary>
    private bool useAlternateWording;

    /// <summary>
    /// Asks whether to run the search again, with the status label text in the question. When
    /// FeatureFlags.IsQuaternaryEnabled holds, the dialog also shows an option box bound to
    /// AppMode.Current.nuw. Only a No answer stops it; otherwise the option is stored back and the
    /// search is re-run with no overrides.
    /// </summary>
    private void OnSearchAgainClicked(object sender, System.EventArgs e)
    {
        CommitEdits();
        string message = StringUtil.FormatWith(useAlternateWording ? Labels.mcm : Labels.mcn, statusLabel.Text);
        System.Windows.Forms.DialogResult result;
        bool optionChecked = AppMode.Current.nuw;
        bool withDescription = FeatureFlags.IsQuaternaryEnabled(GlobalState);
        // The plain MessageBox has no option box, so optionChecked keeps its initial value and nuw
        // is written back unchanged.
        if (!withDescription)
        {
            result = System.Windows.Forms.MessageBox.Show
            (
                text: message,
                caption: useAlternateWording ? Labels.mpj : Labels.mpk,
                buttons: System.Windows.Forms.MessageBoxButtons.YesNo,
                icon: System.Windows.Forms.MessageBoxIcon.Question
            );
        }
        else
        {
            result = ClassicOptionMessageBox.Show
            (
                message,
                useAlternateWording ? Labels.mpj : Labels.mpk,
                Labels.mec,
                ref optionChecked,
                Labels.med,
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question
            );
        }

        if (result == System.Windows.Forms.DialogResult.No)
        {
            return;
        }

        AppMode.Current.nuw = optionChecked;
        ApplyOverrides(null);
    }

    /// <summary>
    /// The overrides map is null from OnSearchAgainClicked and filled from ShowOverridesDialog; the
    /// stored nuw value goes along with it either way.
    /// </summary>
    private void ApplyOverrides(System.Collections.Generic.Dictionary<string, PairChoice> overrides)
    {
        AppSettings.SearchAgain(overrides, AppMode.Current.nuw);
    }

    /// <summary>
    /// Set after the first subscription so later calls to WatchResults do not attach the rename and
    /// move handlers a second time.
    /// </summary>
    private bool isWatching;

    /// <summary>
    /// Watches the folders of the files the search found, so that a file renamed, moved or deleted on
    /// disk is renamed, moved or taken off in the list. The watcher works only with a licence
    /// (DebouncedWatcher.CheckLicense).
    /// </summary>
    private void WatchResults()
    {
        DebouncedWatcher watcher = currentScan.Watcher;
        if (!isWatching)
        {
            // The handlers are wrapped in InvokeSafely, and the watcher arguments are passed
            // through to the handlers below.
            watcher.Renamed += args => InvokeSafely(() => OnWatchedFileRenamed(args));
            watcher.FileMoved += (args, created) => InvokeSafely(() => OnWatchedFileMoved(args, created));
            isWatching = true;
        }

        // The watch set is cleared and rebuilt from every listed entry, so it matches the current
        // list after each call.
        watcher.Reset();
        foreach (ChangeEntry entry in AppSettings.AllEntries)
        {
            watcher.Watch(entry);
        }
    }

    private void OnWatchedFileRenamed(System.IO.FileSystemEventArgs args)
    {
        // Only rename events carry an old path; the old path comes from the watcher's
        // GetOldFullPath, not directly from the event.
        if (args is System.IO.RenamedEventArgs renamed)
        {
            MoveWatchedEntries(currentScan.Watcher.GetOldFullPath(renamed), renamed.FullPath);
        }
    }

    /// <summary>A file deleted on disk; with created, the same file appearing elsewhere (moved).</summary>
    private void OnWatchedFileMoved(System.IO.FileSystemEventArgs deleted, System.IO.FileSystemEventArgs? created)
    {
        // Three cases are tried in order. A paired creation is a move. Otherwise the deletion is
        // tested as a rename inside the same folder. Only when neither applies are the entries at
        // the deleted path taken off the list.
        if (created != null)
        {
            MoveWatchedEntries(deleted.FullPath, created.FullPath);
            return;
        }

        string? renamed = FindRenamedFile(deleted.FullPath);
        if (renamed != null)
        {
            MoveWatchedEntries(deleted.FullPath, renamed);
            return;
        }

        System.Collections.Generic.List<ChangeEntry> gone = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(AppSettings.AllEntries, e => IsWatchedEntry(e, deleted.FullPath)));
        if (gone.Count > 0)
        {
            AppSettings.TakeOffList(gone);
        }
    }

    /// <summary>
    /// Mono's watcher shows a rename as the old name deleted and the new one created; the file of the
    /// same identity in the folder that is not listed yet is the listed file under its new name.
    /// </summary>
    private string? FindRenamedFile(string path)
    {
        // Returns null when no watched entry is at the path, when its Identity is empty, or when
        // its folder no longer exists. Otherwise it returns the first file in the folder that is
        // not listed and whose identity, read on the entry's volume, equals the entry's.
        ChangeEntry? entry = System.Linq.Enumerable.FirstOrDefault(AppSettings.AllEntries, e => IsWatchedEntry(e, path));
        string folder = System.IO.Path.GetDirectoryName(path);
        if (entry == null || entry.Identity.IsEmpty || !System.IO.Directory.Exists(folder))
        {
            return null;
        }

        // Files already listed are excluded, so the deleted entry cannot match another listed file
        // that shares its identity.
        var listed = new System.Collections.Generic.HashSet<string>(System.Linq.Enumerable.Select(AppSettings.AllEntries, e => NativePath.ToPathString(e.NativeFullPath)));
        return System.Linq.Enumerable.FirstOrDefault(System.IO.Directory.EnumerateFiles(folder), p => !listed.Contains(p) && FileAttributeHelper.GetIdentity(p, false, entry.Identity.VolumeName).Equals(entry.Identity));
    }

    /// <summary>
    /// Points every watched entry at oldPath to newPath by updating its file name, and its folder
    /// node when the folder changed. It then marks the settings dirty.
    /// </summary>
    private void MoveWatchedEntries(string oldPath, string newPath)
    {
        string folder = System.IO.Path.GetDirectoryName(newPath);
        foreach (ChangeEntry entry in System.Linq.Enumerable.Where(AppSettings.AllEntries, e => IsWatchedEntry(e, oldPath)))
        {
            // The folder test ignores case, so a rename that only changes the folder's case keeps
            // the current node.
            if (!string.Equals(System.IO.Path.GetDirectoryName(oldPath), folder, System.StringComparison.OrdinalIgnoreCase))
            {
                // The folder node of the new place, below the root node of the old one.
                Category node = entry.ParentDirectory.GetTopAncestor();
                string root = node.ToString();
                // The part of the new folder after the root node's text is split into names and
                // walked down with Child. Example: root "X:\Root" and new folder "X:\Root\A\B"
                // leave "\A\B", so the path goes Child("A") then Child("B"). A new folder shorter
                // than the root text leaves nothing to walk, and the node stays the root.
                foreach (string name in folder.Substring(System.Math.Min(root.Length, folder.Length)).Split(new[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    node = node.Child(name);
                }
                entry.ParentDirectory = node;
            }

            // The name is updated for every match, moved or only renamed.
            entry.EntryName = System.IO.Path.GetFileName(newPath);
            AppSettings.IsDirty = true;
        }
    }

    /// <summary>True for an entry of the list at that path that the program is not changing itself.</summary>
    private static bool IsWatchedEntry(ChangeEntry entry, string path)
    {
        // Suspended entries are never matched. The path comparison ignores case.
        return !entry.IsSuspended && string.Equals(NativePath.ToPathString(entry.NativeFullPath), path, System.StringComparison.OrdinalIgnoreCase);
    }

    private void LoadFromResult(ResultHolder.Result result)
    {
        // The cached values are cleared before the result loads, so values from the previous list
        // are not reused.
        this.cachedValues.Clear();
        try
        {
            // The groups are stored before the overrides dialog opens; a failure anywhere here is
            // shown in a message box.
            this.StoreGroups(result.Groups);
            this.PreserveSelection(false);
            this.ShowOverridesDialog(result);
        }
        catch (System.Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Puts the groups of a result in the store; the caller rebuilds the grid from it.
    /// </summary>
    private void StoreGroups(System.Collections.Generic.List<EntryGroup> groups)
    {
        // Clearing first makes the new groups replace the old ones rather than add to them.
        RecentItemList.Clear();
        RecentItemList.Groups.AddRange(groups);
    }

    /// <summary>
    /// Shows the LabelTranslator dialog for the result's pairs, skipping any pair with a null side.
    /// After OK it maps each pair's second entry path to its Choice. It re-runs the search with
    /// that map only when at least one Choice is non-zero. Example: three pairs with one non-zero
    /// choice pass all three into the map; if all three are zero, nothing runs.
    /// </summary>
    private void ShowOverridesDialog(ResultHolder.Result result)
    {
        if (result.Pairs.Count > 0)
        {
            System.Collections.Generic.List<EntryPair> pairs = System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.Where(result.Pairs, (System.Collections.Generic.KeyValuePair<ChangeEntry, ChangeEntry> pair) => pair.Key != null && pair.Value != null),
                    (System.Collections.Generic.KeyValuePair<ChangeEntry, ChangeEntry> pair) => new EntryPair(pair.Key, pair.Value)
                    )
                );

            using LabelTranslator dialog = new LabelTranslator(pairs);
            System.Windows.Forms.DialogResult dialogResult = dialog.ShowDialog();
            // Closing the dialog without OK discards every choice made in it.
            if (dialogResult != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            bool allDefault = true;
            System.Collections.Generic.Dictionary<string, PairChoice> overrides = new System.Collections.Generic.Dictionary<string, PairChoice>(pairs.Count);
            
            foreach (EntryPair pair in pairs)
            {
                if (pair.Choice != 0)
                {
                    allDefault = false;
                }

                // The dictionary indexer overwrites, so two pairs with the same second path keep
                // the later pair's choice.
                overrides[NativePath.PathOf(pair.Second.NativeFullPath)] = pair.Choice;
            }

            if (!allDefault)
            {
                ApplyOverrides(overrides);
            }
        }
    }

    private void OnSelectByCriteriaClicked(object sender, System.EventArgs e)
    {
        // The translator is created once and reused, so any state it keeps carries over between
        // clicks; only its target is reset each time.
        this._menuTranslator ??= new MenuTranslator();
        _menuTranslator.SetTarget(default(TranslationTarget));
        if (_menuTranslator.Prompt(GetGroups(), ColumnFive.Visible) != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }
        // The entries for which Matches is true get their check state set according to
        // SelectMatches.
        AppSettings.SetCheckedWhere(new System.Func<ChangeEntry, bool>(_menuTranslator.Matches), _menuTranslator.SelectMatches);
    }

    /// <summary>
    /// Rebuilds the main tool strip with toolbarButton first, followed by a mirror of each
    /// context-menu item except the six in the ignore list. OfType keeps only ToolStripMenuItem, so
    /// context-menu separators are not carried over.
    /// </summary>
    private void RebuildToolStrip()
    {
        var ignore = new System.Windows.Forms.ToolStripMenuItem[]
        {
            batchRenameItem,
            extraItemOne,
            extraItemTwo,
            extraItemThree,
            toolsItem,
            propertiesItem
        };

        mainToolStrip.Items.Clear();
        mainToolStrip.Items.Add(toolbarButton);
        foreach (System.Windows.Forms.ToolStripMenuItem item in System.Linq.Enumerable.Except(System.Linq.Enumerable.OfType<System.Windows.Forms.ToolStripMenuItem>(contextMenu.Items), ignore))
        {
            mainToolStrip.Items.Add(CreateToolStripItem(item));
        }
    }

    /// <summary>
    /// Builds a tool-strip mirror of a menu item. The mirror's Tag holds the source item, and its
    /// clicks go through the shared handler, which calls the source's non-public OnClick by
    /// reflection, so the source's own Click handlers run. The handler and the reflected method are
    /// created on first use and then reused.
    /// </summary>
    private System.Windows.Forms.ToolStripItem CreateToolStripItem(System.Windows.Forms.ToolStripItem source)
    {
        System.ComponentModel.TypeConverter keysConverter = System.ComponentModel.TypeDescriptor.GetConverter(type: typeof(System.Windows.Forms.Keys));

        if (source is System.Windows.Forms.ToolStripSeparator)
        {
            return new System.Windows.Forms.ToolStripSeparator();
        }
        if (clickInvoker == null)
        {
            clickInvoker = typeof(System.Windows.Forms.ToolStripItem).GetMethod(nameof(OnClick), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        }
        if (SharedEvents.SharedHandler == null)
        {
            SharedEvents.SharedHandler = (object sender, System.EventArgs e) =>
            {
                System.Windows.Forms.ToolStripItem target = (sender as System.Windows.Forms.ToolStripItem)?.Tag as System.Windows.Forms.ToolStripItem;
                if (target != null)
                {
                    clickInvoker?.Invoke(target, ArgumentHelper.PackObjects(e));
                }
            };
        }
        System.Windows.Forms.ToolStripMenuItem menuItem = source as System.Windows.Forms.ToolStripMenuItem;
        System.Windows.Forms.ToolStripItem? result = null;
        // Items with children become drop-down buttons whose children are copied at this moment.
        // The include and exclude menus are left out here because RebuildFilterMenus replaces
        // their children on each rebuild.
        if (menuItem != null
            && menuItem.DropDownItems.Count > 0 
            && menuItem != includeMenu 
            && menuItem != excludeMenu)
        {
            System.Windows.Forms.ToolStripDropDownButton dropDown = new System.Windows.Forms.ToolStripDropDownButton(source.Text, source.Image, SharedEvents.SharedHandler);
            dropDown.MouseHover += OnDropDownButtonHover;

            for (System.Int32 i = 0; i < menuItem.DropDownItems.Count; i++)
            {
                System.Windows.Forms.ToolStripItem child = menuItem.DropDownItems[i];
                System.Windows.Forms.ToolStripMenuItem childCopy = new System.Windows.Forms.ToolStripMenuItem(child.Text, child.Image, SharedEvents.SharedHandler);
                childCopy.Tag = child;

                string childToolTip = StringUtil.TextOrEmpty(child.Text);
                if (child is System.Windows.Forms.ToolStripMenuItem childMenuItem && childMenuItem.ShortcutKeys != System.Windows.Forms.Keys.None)
                {
                    // A shortcut is added to the tooltip with the StringTable text at index 2004
                    // and a closing parenthesis. Example: "&Copy" with Ctrl+C becomes "Copy" plus
                    // that text plus "Ctrl+C)", with the ampersand removed after the shortcut is
                    // added.
                    childToolTip = childToolTip + StringTable.Get(2004) + keysConverter.ConvertToString(childMenuItem.ShortcutKeys) + ")";
                    childCopy.ShortcutKeys = childMenuItem.ShortcutKeys;
                }

                childCopy.ToolTipText = childToolTip.Replace("&", System.String.Empty);
                childCopy.AutoToolTip = true;
                childCopy.Available = child.Available;
                dropDown.DropDownItems.Add(childCopy);
            }

            result = dropDown;
        }


        result ??= new System.Windows.Forms.ToolStripMenuItem(source.Text, source.Image, SharedEvents.SharedHandler);
        result.Tag = source;
        // The source's own tooltip is used when it is non-null; otherwise its text is.
        string toolTip = source.ToolTipText ?? StringUtil.TextOrEmpty(source.Text);
        if (menuItem != null && menuItem.ShortcutKeys != System.Windows.Forms.Keys.None)
        {
            toolTip = toolTip + StringTable.Get(988) + keysConverter.ConvertToString(menuItem.ShortcutKeys) + ")";
        }

        result.ToolTipText = toolTip.Replace("&", System.String.Empty);
        // Mirrors show only their image; the text survives in the tooltip.
        result.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;

        result.Available = source.Available;

        result.AutoToolTip = true;

        return result;
    }

    /// <summary>
    /// Opens a drop-down button's list on hover, but only when it has at least one item.
    /// </summary>
    private static void OnDropDownButtonHover(object sender, System.EventArgs e)
    {
        System.Windows.Forms.ToolStripDropDownButton button = sender as System.Windows.Forms.ToolStripDropDownButton;
        if (button != null)
        {
            System.Windows.Forms.ToolStripItemCollection dropDownItems = button.DropDownItems;

            if (dropDownItems != null && dropDownItems.Count > 0)
            {
                button.ShowDropDown();
            }
            return;
        }
    }

    /// <summary>
    /// Copies a menu item and its direct children as text menu items that forward clicks the same
    /// way as CreateToolStripItem, keeping shortcuts and availability. Only one level of children
    /// is copied. It uses SharedEvents.SharedHandler as CreateToolStripItem left it, so copies made
    /// before that handler is set do not forward clicks.
    /// </summary>
    private System.Windows.Forms.ToolStripItem CloneMenuItem(System.Windows.Forms.ToolStripItem source)
    {
        if (source is System.Windows.Forms.ToolStripSeparator)
        {
            return new System.Windows.Forms.ToolStripSeparator();
        }

        System.Windows.Forms.ToolStripMenuItem result = new System.Windows.Forms.ToolStripMenuItem(source.Text, source.Image, SharedEvents.SharedHandler);
        result.Tag = source;
        result.ToolTipText = source.ToolTipText;

        result.Available = source.Available; 
        if (source is System.Windows.Forms.ToolStripMenuItem menuItem)
        {
            result.ShortcutKeys = menuItem.ShortcutKeys;
            for (System.Int32 i = 0; i < menuItem.DropDownItems.Count; i++)
            {
                System.Windows.Forms.ToolStripItem child = menuItem.DropDownItems[i];

                System.Windows.Forms.ToolStripMenuItem childCopy = new System.Windows.Forms.ToolStripMenuItem(child.Text, child.Image, SharedEvents.SharedHandler);
                childCopy.Tag = child;
                childCopy.ToolTipText = child.ToolTipText;

                if (child is System.Windows.Forms.ToolStripMenuItem childMenuItem && childMenuItem.ShortcutKeys != System.Windows.Forms.Keys.None)
                {
                    childCopy.ShortcutKeys = childMenuItem.ShortcutKeys;
                }

                childCopy.Available = child.Available;

                result.DropDownItems.Add(childCopy);
            }
        }
        
        return result;
    }
    #endregion

}
