/*
 * Paints the grid's cells and handles mouse input on them. It draws a filter row of per-column
 * labels, group and entry rows with check boxes and collapse glyphs in the first column, green
 * group brackets and violet arrows that link related rows. While painting, it stores hit
 * rectangles (cellRects, InnerBounds, OuterBounds, PrimaryBounds, SecondaryBounds) in grid client
 * coordinates. HitTestIcon, OnGridCellMouseClick and GetHintText test the cursor against those
 * rectangles, so a region responds only after it has been painted at least once. Selection changes
 * pass through UpdateSelection into AppSettings.SelectedItems and then UpdateMenuState, which sets
 * menu items from the visible entries and groups and ends by calling UpdateMenuTexts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

internal sealed partial class MainForm
{
	/// <summary>
	/// Draws one cell of the filter row. Column 0 shows only the editor icon. Every other column
	/// shows an optional bold operator text followed by a framed label box, whose rectangle is
	/// stored in cellRects.
	/// </summary>
	private void PaintFilterCell(DataGridViewCellPaintingEventArgs e)
	{
		// Set before any early return, so the grid's default painting is suppressed even when
		// nothing is drawn.
		e.Handled = true;

		if (e.Graphics is null || e.CellStyle is null)
		{
			return;
		}

		const TextFormatFlags textFlags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter
			| TextFormatFlags.NoPadding | TextFormatFlags.PreserveGraphicsClipping;

		var graphics = e.Graphics;
		IDeviceContext deviceContext = graphics;
		var cellBounds = e.CellBounds;

		// The whole cell is filled first, so the early returns below still leave a plain
		// background.
		GdiDraw.FillRectangle(graphics, GetOrCreateBrush(Color.WhiteSmoke), cellBounds);

		var columnIndex = e.ColumnIndex;
		// The editor icon is placed at editorIcon.Location relative to the cell's top-left corner.
		// OnGridCellMouseClick rebuilds the same rectangle to detect a left click on it.
		if (columnIndex <= 0)
		{
			if (editorIcon.Image is not null)
			{
				GdiDraw.DrawImageAt(graphics, editorIcon.Image, PointExtensions.Offset(e.CellBounds.Location, editorIcon.Location));
			}
			return;
		}

		var columnItem = GetColumnItem(columnIndex);
		if (columnItem is null)
		{
			return;
		}

		var text = string.Empty;
		// The operator text is shown only when the column's kind is not blank and the item is not
		// active. Otherwise the text stays empty and is padded to two spaces below.
		if (!RowTextFormatter.IsBlank(columnItem.Kind) && !columnItem.IsActive)
		{
			text = RowTextFormatter.GetOperatorText(columnItem.Kind);
		}

		var header = StringUtil.FormatHeader(columnItem.Label);

		// A 3-pixel inset on the left, top and bottom. For a cell at X 100 with width 100,
		// layoutRect starts at 103 and is 97 wide.
		var left = cellBounds.X + 3;
		var top = cellBounds.Y + 3;
		var layoutRect = new Rectangle(left, top, cellBounds.Right - left, cellBounds.Bottom - top - 3);

		var font = e.CellStyle.Font ?? dataGrid.Font;
		var foreColor = Color.Black;
		// The bold font is created per paint at a fixed 8 points and disposed when the method
		// returns.
		using var boldFont = new Font(font.FontFamily, 8f, FontStyle.Bold);

		text = " " + text + " ";
		var size = TextRenderer.MeasureText(deviceContext, text, boldFont, layoutRect.Size, textFlags);
		// The operator text is drawn only if it is narrower than the cell. Otherwise size becomes
		// empty, so the label box below takes the whole layout rectangle.
		if (size.Width < cellBounds.Width)
		{
			GdiDraw.DrawText(deviceContext, text, boldFont, layoutRect, Color.DarkBlue, textFlags);
		}
		else
		{
			size = Size.Empty;
		}

		// Remove the text width from the rectangle to give room to the label.
		var rect = RectangleExtensions.WithWidthDelta(
			RectangleExtensions.WithLocation(layoutRect, PointExtensions.OffsetX(layoutRect.Location, size.Width)),
			-size.Width - 5);

		// Continuing the example, a 30-pixel text moves the box to X 133 and shrinks it to 97 - 30
		// - 5 = 62 pixels. GhostWhite marks a label that has no header or a blank kind.
		var backgroundBrush = StringUtil.IsEmpty(header) || RowTextFormatter.IsBlank(columnItem.Kind)
			? Brushes.GhostWhite
			: Brushes.White;
		GdiDraw.FillRectangle(graphics, backgroundBrush, rect);
		GdiDraw.DrawRectangle(graphics, Pens.DarkGray, rect);

		// The label is drawn in the cell style's font, not the bold one, and is prefixed with a
		// string-table entry.
		GdiDraw.DrawText(deviceContext, StringTable.Get(1990) + header, font, rect, foreColor, textFlags);
		// The label rectangle is kept per column. OnGridCellMouseClick and GetHintText hit-test row
		// 0 against it, so a column never painted has no clickable area.
		cellRects[columnIndex] = rect;
	}

	/// <summary>
	/// Draws the green bracket for the group that starts at currentRow, an arrow bitmap on group
	/// root rows while hidden items exist, and a violet range bracket for each row in the group
	/// that matches the reference. Any exception is logged rather than thrown, so one bad row does
	/// not stop painting.
	/// </summary>
	private void PaintRow(int currentRow, Graphics graphics)
	{
		try
		{
			var filter = new ReferenceFilter();
			filter.Reference = GetEntry(currentRow);
			// Rows without an entry, or with GroupId 0, belong to no group and get no decoration.
			if (filter.Reference is null || filter.Reference.GroupId == 0u)
			{
				return;
			}

			var groupRows = ListPool<ChangeEntry>.Shared.Rent();
			var rowIndex = currentRow;
			var entry = filter.Reference;

			// Collects the consecutive rows from currentRow onward that IsSameGroup accepts. The
			// row count drives the bracket height.
			while (filter.Reference.IsSameGroup(entry))
			{
				if (entry is not null)
				{
					groupRows.Add(entry);
				}

				rowIndex++;
				entry = GetEntry(rowIndex);
			}

			var connectedRows = EnumerableExtensions.ToPooledList(groupRows.Where(filter.MatchesReference));

			var groupRowCount = groupRows.Count;
			// For a 22-pixel row template and 3 group rows, the bracket is 22 * 3 - 4 = 62 pixels
			// high.
			var bracketHeight = dataGrid.RowTemplate.Height * groupRowCount - 4;

			Rectangle cellRectangle;
			var firstVisibleRectangle = Rectangle.Empty;
			// When the group starts above the first displayed row, its rectangle is taken from the
			// first displayed row and moved up by whole rows, giving a negative top.
			// firstVisibleRectangle is then kept for clipping.
			if (FirstDisplayedRow <= currentRow)
			{
				cellRectangle = dataGrid.GetCellDisplayRectangle(ColumnOne.Index, currentRow, false);
			}
			else
			{
				firstVisibleRectangle = cellRectangle = dataGrid.GetCellDisplayRectangle(ColumnOne.Index, FirstDisplayedRow, false);
				cellRectangle.Offset(0, (currentRow - FirstDisplayedRow) * cellRectangle.Height);
			}

			if (groupRowCount > 1)
			{
				// The bracket is drawn wider, 10 pixels instead of 5, when some row in the group
				// matches the reference.
				var bracketWidth = 5;
				if (connectedRows.Any())
				{
					bracketWidth = 10;
				}

				var top = cellRectangle.Top + 2;
				var right = cellRectangle.Right - 17;
				var bracketX = right - bracketWidth;
				var bottom = top + bracketHeight;
				var middle = top + (bracketHeight / 2);
				// Seven points make a vertical bracket, open to the right, with a 4-pixel notch
				// pointing left at its middle.
				Point[] points = new Point[]
				{
					new(right, top),
					new(bracketX, top),
					new(bracketX, middle - 4),
					new(bracketX - 4, middle),
					new(bracketX, middle + 4),
					new(bracketX, bottom),
					new(right, bottom),
				};

				if (firstVisibleRectangle.Height > 0)
				{
					// If even the bottom point lies above the visible area, the whole bracket is
					// scrolled out and nothing more is drawn, including the arrow and range
					// brackets.
					if (points.Last().Y < firstVisibleRectangle.Y)
					{
						return;
					}

					// Walks from the bottom point upward. Each point above the visible top is
					// pulled down to that top at the X of the point below it, so the clipped
					// bracket starts at the first visible row instead of being drawn over the
					// header.
					for (var i = points.Length - 1; i >= 1; i--)
					{
						if (points[i - 1].Y < firstVisibleRectangle.Y)
						{
							points[i - 1] = points[i].Y == firstVisibleRectangle.Y
								? points[i]
								: new(points[i].X, firstVisibleRectangle.Y);
						}
					}
				}

				var linePen = Pens.Green;
				GdiDraw.DrawLines(graphics, linePen, points);
			}

			// The arrow bitmap depends on the root entry's IsMarked state. Its rectangle is stored
			// as SecondaryBounds, which HitTestIcon reports as StateKind.Hidden.
			if (filter.Reference.IsGroupRootRow && HasHiddenItems)
			{
				var arrowBitmap = filter.Reference.IsMarked ? helpBitmap : searchBitmap;
				var hasConnectedRows = connectedRows.Any();

				var rowState = (TextRegionState)logEntries[currentRow];
				// Without connected rows, the arrow is centred on the group's bracket. For a
				// 62-pixel bracket and a 16-pixel bitmap, its top is cell top + 33 - 8.
				if (hasConnectedRows is false)
				{
					rowState.SecondaryBounds = new(cellRectangle.Left, cellRectangle.Top + (bracketHeight / 2 + 2) - arrowBitmap.Height / 2, arrowBitmap.Width, arrowBitmap.Height);
					GdiDraw.DrawImage(graphics, arrowBitmap, rowState.SecondaryBounds);

					// With an even row count, the middle falls on a row boundary, so the next row
					// gets the same bounds and a click on either row hits the arrow.
					if (groupRowCount % 2 == 0)
					{
						((TextRegionState)logEntries[currentRow + 1]).SecondaryBounds = rowState.SecondaryBounds;
					}
				}
				else
				{
					// With connected rows, the arrow is centred vertically within currentRow's own
					// cell.
					var rectangle = dataGrid.GetCellDisplayRectangle(ColumnOne.Index, currentRow, false);
					var arrowTop = rectangle.Y + ((rectangle.Height - arrowBitmap.Height) / 2);
					rowState.SecondaryBounds = new(rectangle.X, arrowTop, arrowBitmap.Width, arrowBitmap.Height);
					GdiDraw.DrawImage(graphics, arrowBitmap, rowState.SecondaryBounds);
				}
			}

			foreach (var connectedRow in connectedRows)
			{
				var related = new RelatedFilter();
				related.Target = connectedRow;
				// Each connected row is paired with the first group row that RelatedFilter
				// accepts. Both positions inside groupRows are turned into grid rows by adding
				// currentRow.
				var linkedRow = groupRows.FirstOrDefault(related.IsRelatedTo);
				if (linkedRow is not null)
				{
					var linkedIndex = groupRows.IndexOf(linkedRow);
					var connectedRowIndex = groupRows.IndexOf(related.Target);
					DrawRangeBracket(linkedIndex + currentRow, connectedRowIndex + currentRow, graphics);
				}
			}

			// Release to pool.
			ListPool<ChangeEntry>.Shared.Return(ref connectedRows);
			// The pooled lists are returned only on the normal path; an exception skips these
			// lines.
			ListPool<ChangeEntry>.Shared.Return(ref groupRows);
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, StringTable.Get(1991));
		}
	}

	/// <summary>
	/// Draws a violet bracket between two rows, with an arrow cap at currentRow's end. For
	/// currentRow 5 and targetRow 8, the span is 4 rows, the upper row is 5, and the bracket is
	/// three row heights tall, from mid-row 5 to mid-row 8.
	/// </summary>
	private void DrawRangeBracket(int currentRow, int targetRow, Graphics graphics)
	{
		try
		{
			var entry = GetEntry(currentRow);
			if (entry is null || entry.GroupId == 0u)
			{
				return;
			}

			var rowSpan = Math.Abs(targetRow - currentRow) + 1;
			var upperRow = Math.Min(currentRow, targetRow);
			var rowHeight = dataGrid.RowTemplate.Height;
			var bracketHeight = rowHeight * (rowSpan - 1);
			Rectangle cellRectangle;
			// The same upward offset as in PaintRow positions a bracket whose upper row has
			// scrolled above the first displayed row.
			if (FirstDisplayedRow <= upperRow)
			{
				cellRectangle = dataGrid.GetCellDisplayRectangle(ColumnOne.Index, upperRow, false);
			}
			else
			{
				cellRectangle = dataGrid.GetCellDisplayRectangle(ColumnOne.Index, FirstDisplayedRow, false);
				cellRectangle.Offset(0, (upperRow - FirstDisplayedRow) * cellRectangle.Height);
			}

			// A row linked to itself gives a span of 1 and nothing is drawn.
			if (rowSpan <= 1)
			{
				return;
			}

			// The bracket runs from the vertical centre of the upper row to the centre of the
			// lower row, 16 pixels in from the cell's right edge, with a 6-pixel horizontal arm.
			var top = cellRectangle.Top + (rowHeight / 2);
			var bottom = top + bracketHeight;
			var right = cellRectangle.Right - 16;
			var middle = right - 6;
			Point[] points = new Point[]
			{
				new(right, top),
				new(middle, top),
				new(middle, bottom),
				new(right, bottom),
			};

			// The stock pen is cloned, because caps are set on it and the clone is disposed after
			// drawing.
			using var pen = (Pen)Pens.BlueViolet.Clone();
			// The points run from top to bottom. When the target is the upper row, currentRow is
			// at the end point; otherwise it is at the start. Either way the arrow marks
			// currentRow.
			if (upperRow == targetRow)
			{
				pen.CustomEndCap = GetArrowCap();
			}
			else
			{
				pen.CustomStartCap = GetArrowCap();
			}
			GdiDraw.DrawLines(graphics, pen, points);
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, StringTable.Get(1992));
		}
	}

	/// <summary>
	/// Builds the arrow cap once and returns the same cached instance on every later call. Its
	/// stroke path is a small triangle with its apex at the line's end point.
	/// </summary>
	private CustomLineCap GetArrowCap()
	{
		if (_customArrow is null)
		{
			var arrowPath = new GraphicsPath();

			const int ArrowSize = 2;
			Point[] arrowPoints = new Point[]
			{
				Point.Empty,
				new(ArrowSize, -ArrowSize),
				new(-ArrowSize, -ArrowSize),
				Point.Empty,
			};
			arrowPath.AddLines(arrowPoints);
			_customArrow = new CustomLineCap(null, arrowPath);
		}

		return _customArrow;
	}

	/// <summary>
	/// Picks the group's status icon: saveBitmap when check states are mixed, fileBitmap when all
	/// are checked, folderBitmap when none are. It stores the icon's rectangle as InnerBounds,
	/// which HitTestIcon reports as CheckGroup.
	/// </summary>
	private void PaintStatusIcons(ImageRegionState? measure, DataGridViewCellPaintingEventArgs e)
	{
		var entries = measure?.Group;
		if (entries is null)
		{
			return;
		}
		// Reads the first entry without a count check. PaintCell calls this only for groups with
		// at least one entry.
		var firstChecked = entries[0].IsChecked;
		var mixed = entries.Any(s => s.IsChecked != firstChecked);

		var icon = folderBitmap;
		if (mixed)
		{
			// Mixed check states.
			icon = saveBitmap;
		}
		else if (firstChecked)
		{
			icon = fileBitmap;
		}

		var column = dataGrid.Columns[ColumnOne.Index];
		// Centres the icon vertically. A 22-pixel cell and a 16-pixel icon give a 3-pixel offset.
		// Horizontally it sits two icon widths in from the column width, so 60 - 32 = 28 for a
		// 60-pixel column.
		var verticalTop = (e.CellBounds.Height - icon.Height) / 2;
		measure!.InnerBounds = new(column.Width - 2 * icon.Width, e.CellBounds.Y + verticalTop, icon.Width, icon.Height);

		GdiDraw.DrawImage(e.Graphics, icon, measure.InnerBounds);
	}

	/// <summary>
	/// Maps the cursor position in the first column to the clickable region painted there. It tests
	/// the stored bounds against the cursor, not the event location, because the bounds are in grid
	/// client coordinates.
	/// </summary>
	private StateKind HitTestIcon(DataGridViewCellMouseEventArgs e)
	{
		var flag = StateKind.None;
		if (e.RowIndex < 0)
		{
			return flag;
		}

		if (e.ColumnIndex != ColumnOne.Index)
		{
			return flag;
		}

		var clientPoint = dataGrid.PointToClient(Cursor.Position);
		if (IsGroupRow(e.RowIndex))
		{
			// For group rows, the check icon is tested before the collapse glyph, so the icon wins
			// where the two overlap.
			var item = (ImageRegionState)logEntries[e.RowIndex];
			if (item.InnerBounds.Contains(clientPoint))
			{
				return StateKind.CheckGroup;
			}

			if (item.OuterBounds.Contains(clientPoint))
			{
				return StateKind.Collapse;
			}
		}
		else
		{
			// For entry rows, the check box (PrimaryBounds) is tested before the hidden-toggle
			// arrow (SecondaryBounds).
			var rowMeasure = (TextRegionState)logEntries[e.RowIndex];
			if (rowMeasure.PrimaryBounds.Contains(clientPoint))
			{
				return StateKind.Select;
			}

			if (rowMeasure.SecondaryBounds.Contains(clientPoint))
			{
				return StateKind.Hidden;
			}
		}

		return StateKind.None;
	}

	private void OnGridCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
	{
		// A negative row index is the column header row; a right click there opens the column
		// menu, rebuilt just before it is shown.
		if (e.RowIndex < 0)
		{
			if (e.Button == MouseButtons.Right)
			{
				var point = Cursor.Position;
				RebuildColumnMenu();
				columnMenu.Show(point.X, point.Y);
			}

			return;
		}

		// In read-only mode row 0 holds the filter labels painted by PaintFilterCell. A click opens the
		// editor only inside the stored label rectangle.
		if (FilterRowVisible && e.RowIndex == 0)
		{
			// In the filter row, a right click anywhere, or a left click on the editor icon in
			// cell (0, 0), opens the editor menu instead of a column editor.
			if (e.Button == MouseButtons.Right
				|| (e.Button == MouseButtons.Left && new Rectangle(PointExtensions.Offset(dataGrid.GetCellDisplayRectangle(0, 0, false).Location, editorIcon.Location), editorIcon.Size).Contains(dataGrid.PointToClient(Cursor.Position))))
			{
				editorMenu.Show(Cursor.Position);
				return;
			}

			// A column whose label was never painted has no entry in cellRects. The fallback is an
			// empty rectangle that contains no point, so the click is ignored.
			var rectangle = DictionaryExtensions.GetValueOrFallback(cellRects, e.ColumnIndex, default(Rectangle));
			var clientPoint = dataGrid.PointToClient(Cursor.Position);
			if (!rectangle.Contains(clientPoint))
			{
				return;
			}

			var columnItem = GetColumnItem(e.ColumnIndex);
			if (columnItem is not null)
			{
				ShowEditor(columnItem, dataGrid.Columns[e.ColumnIndex].HeaderText);
			}

			return;
		}

		if (e.Button != MouseButtons.Left)
		{
			return;
		}

		// Column ten shows a popup with the first selected item's hash and linkage count. The
		// popup is created and owned by the form on first use.
		if (e.ColumnIndex == ColumnTen.Index)
		{
			var entry = AppSettings.SelectedItems.FirstOrDefault();
			if (entry?.LinkageList is not null)
			{
				if (CurrentColumnState is null)
				{
					CurrentColumnState = new ColumnState();
					CurrentColumnState.Text = OptionalText.ToPlainText(Localizer.Translate(StringTable.Get(732), null, null));
					AddOwnedForm(CurrentColumnState);
				}

				// The popup is placed only while not yet displayed: 20 pixels right of the cursor,
				// moved up so it does not extend below the form, and held at a top of at least 0.
				if (!CurrentColumnState.HasDisplayed)
				{
					CurrentColumnState.Hide();
					CurrentColumnState.Location = PointExtensions.OffsetX(Cursor.Position, 20);
					if (CurrentColumnState.Bottom > Bottom)
					{
						CurrentColumnState.Top -= CurrentColumnState.Bottom - Bottom;
					}

					if (CurrentColumnState.Top < 0)
					{
						CurrentColumnState.Top = 0;
					}
				}

				CurrentColumnState.Show();
				CurrentColumnState.FileHashAndLengthText = $"{entry.Hash}{NewLineText}{NewLineText}{entry.LinkageList.Length}";
				return;
			}
		}

		// Any other click hides the popup before handling its own column.
		CurrentColumnState?.Hide();
		if (e.ColumnIndex == ColumnOne.Index)
		{
			var icon = HitTestIcon(e);
			if (icon == StateKind.Collapse)
			{
				var group = GetGroup(e.RowIndex);
				if (group is not null)
				{
					// Toggles the group's collapsed state; a null group is ignored.
					SetRowCollapsed(e.RowIndex, !group.IsCollapsed);
				}
			}
			else if (icon == StateKind.CheckGroup)
			{
				var group = GetGroup(e.RowIndex);
				if (group is not null)
				{
					// If any entry in the group is checked, the click unchecks the whole group;
					// only when none is checked does it check them all.
					var anyChecked = group.Any(s => s.IsChecked);
					SetGroupChecked(e.RowIndex, !anyChecked);
				}
			}
			else if (icon == StateKind.Hidden)
			{
				var isHidden = !IsItemPinned(e.RowIndex);
				SetItemFlagAndRefresh(e.RowIndex, isHidden);
			}
			else if (icon == StateKind.Select)
			{
				// With one selected item, holding Shift is passed on to CheckMarkClicked. With
				// several, each item's own check state is flipped and Shift is ignored.
				if (AppSettings.SelectedItems.Count == 1)
				{
					var fileRow = AppSettings.SelectedItems.First();
					AppSettings.CheckMarkClicked(!fileRow.IsChecked, fileRow, null, ModifierKeys == Keys.Shift);
				}
				else
				{
					foreach (var fileRow in AppSettings.SelectedItems)
					{
						AppSettings.CheckMarkClicked(!fileRow.IsChecked, fileRow, null, false);
					}
				}
			}
		}
		else if (e.ColumnIndex == ColumnTwo.Index)
		{
			var fileRow = GetEntry(e.RowIndex);
			// Double-click opens the location.
			if (fileRow is not null && fileRow.IsGroupRootRow && e?.X > 16 && e?.Clicks == 2)
			{   // Avoid conflict with double click edit.
				dataGrid.CancelEdit();
				dataGrid.EndEdit();
				AppSettings.OpenFolder(fileRow);
			}
		}
		else if (e.ColumnIndex == ColumnFour.Index || e.ColumnIndex == ColumnFive.Index)
		{   // Cell edit requires two clicks.
			// Columns four and five react only to double clicks, opening the edit window with the
			// parent directory or the target path as text.
			if (e.Clicks != 2)
			{
				return;
			}

			var row = GetEntry(e.RowIndex);
			if (row is null)
			{
				return;
			}

			var text = e.ColumnIndex == ColumnFour.Index ? row.ParentDirectory.ToString() : row.TargetPath.ToString();
			AppSettings.OpenEditWindow(row, text);
		}
	}

	/// <summary>
	/// Returns the tooltip for the cursor's cell. It reuses HitTestIcon for the first column,
	/// checks X ranges in column two, resize edges in the header, and the stored label rectangles
	/// in the filter row.
	/// </summary>
	private string GetHintText(DataGridViewCellMouseEventArgs e)
	{
		if (e.RowIndex >= FirstDataRow)
		{
			if (e.ColumnIndex == ColumnOne.Index)
			{
				var icon = HitTestIcon(e);
				string hint;
				switch (icon)
				{
					case StateKind.Collapse:
						hint = Labels.ExpandOrCollapseGroup;
						break;

					case StateKind.CheckGroup:
						hint = Labels.SelectAllInSameGroup;
						break;

					case StateKind.Hidden:
						// The Hidden hint depends on HasHiddenItems, not on the row's own state.
						hint = HasHiddenItems ? Labels.DisplayCurrentRow : Labels.HideCurrentRow;
						break;

					case StateKind.Select:
						hint = Labels.SelectCurrentRow;
						break;

					default:
						hint = string.Empty;
						break;
				}
				return hint;
			}

			var fileRow = GetEntry(e.RowIndex);
			if (fileRow is null)
			{
				return string.Empty;
			}

			if (e.ColumnIndex == ColumnTwo.Index)
			{
				var x = e.X;
				// In column two, X from 17 to 23 is the hard-link icon area and has a hint only
				// for rows with multiple hard links. X above 24 gets the open-directory hint, and
				// X of 24 or less elsewhere gets none.
				if (x > 16 && x < 24)
				{
					if (fileRow.IsMultipleHardLink)
					{
						return StringTable.Get(1994) + Labels.DisplayHardlinkList;
					}
				}
				else if (e.X > 24)
				{
					return Labels.DoubleClickToOpenDirectory;
				}

				return string.Empty;
			}
			else if (e.ColumnIndex == ColumnFour.Index)
			{
				return Labels.DoubleClickToEditDateTime;
			}
			else if (e.ColumnIndex == ColumnFive.Index && fileRow.ParentDirectory.ContainsSymlink)
			{
				return Labels.DoubleClickToEditDateTime;
			}
			else
			{
				return string.Empty;
			}
		}
		else if (e.RowIndex == -1)
		{
			var column = dataGrid.Columns[e.ColumnIndex];
			// Resize edges are the first 5 pixels and the last 6 pixels of a resizable column. In
			// a 100-pixel column, X 95 gives 100 - 95 = 5 < 6, so it counts as an edge.
			if (column.Resizable == DataGridViewTriState.True && (e.X < 5 || column.Width - e.X < 6))
			{
				return Labels.ColumnResizePossible;
			}

			// Every header except column six offers the sort hint.
			if (e.ColumnIndex != ColumnSix.Index)
			{
				return Labels.ClickToSort;
			}

			return string.Empty;
		}
		else if (e.RowIndex == 0 && FilterRowVisible)
		{
			var columnLocation = DictionaryExtensions.GetValueOrFallback(cellRects, e.ColumnIndex, default(Rectangle));
			var clientPoint = dataGrid.PointToClient(Cursor.Position);
			if (columnLocation.Contains(clientPoint))
			{
				return Labels.ClickToSetupFilter;
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// Runs after the selection changes. It may move the selection off the filter row, drops group
	/// rows from multiple selections, publishes the selection to AppSettings, and refreshes the
	/// context menu items.
	/// </summary>
	private void UpdateSelection(bool suppressScroll)
	{
		// When row 0 of a visible filter row is selected while row 1 is the first displayed row,
		// and a caller on the current stack has a name containing a string-table entry, row 1 is
		// selected again after 200 ms. The call is marshalled through InvokeSafely from the
		// delay's continuation.
		if (!suppressScroll && SelectedRow is not null && SelectedRow.Index == 0 && FilterRowVisible && FirstDisplayedRow == 1)
		{
			var frames = new StackTrace().GetFrames() ?? Array.Empty<StackFrame>();
			if (frames.Any(s => s.GetMethod()?.Name.Contains(StringTable.Get(2274)) ?? false))
			{
				Task.Delay(TimeSpan.FromMilliseconds(200)).ContinueWith(t =>
				{
					InvokeSafely(() => SelectRow(1));
				});
			}
		}

		if (dataGrid.SelectedRows.Count > 1)
		{
			// The selected rows are copied to an array first, because deselecting rows changes the
			// grid's SelectedRows collection during the loop.
			var selectedRows = dataGrid.SelectedRows.OfType<DataGridViewRow>().ToArray();
			foreach (var row in selectedRows)
			{
				if (IsGroupRow(row.Index))
				{   // Group rows can't be part of a multiple selection.
					row.Selected = false;
				}
			}
		}

		var selectedEntry = GetItemOfRow(SelectedRow);
		AppSettings.SelectedItems = GetSelectedItems(false);
		// The single-item menu entries are available only when the selected row maps to an entry;
		// the extra entries below are always available.
		var enabled = selectedEntry is not null;

		includeOnlyItem.Available = enabled;
		selectIncludeItem.Available = enabled;
		selectFolderItem.Available = enabled;
		includeMenu.Available = enabled;
		toggleHiddenItem.Available = enabled;
		excludeOnlyItem.Available = enabled;
		unselectIncludeItem.Available = enabled;
		unselectFolderItem.Available = enabled;
		excludeMenu.Available = enabled;
		toggleHiddenAltItem.Available = enabled;

		selectExtraOne.Available = true;
		selectExtraTwo.Available = true;
		unselectExtraOne.Available = true;
		unselectExtraTwo.Available = true;

		if (selectedEntry is not null)
		{
			var text = StringUtil.Format(Labels.TargetFormat, selectedEntry.DisplayName);
			includeOnlyItem.Text = text;
			selectIncludeItem.Text = text;

			text = StringUtil.Format(Labels.ExcludeFormat, selectedEntry.DisplayName);
			excludeOnlyItem.Text = text;
			unselectIncludeItem.Text = text;
		}

		UpdateMenuState();
	}

	private void OnOptionChanged(object sender, EventArgs e)
	{
		AppSettings.AllowSave = firstOptionCheck.Checked;
		AppSettings.ShowHidden = secondOptionCheck.Checked;
	}

	/// <summary>
	/// Sets menu and toolbar states from the visible entries, the groups, the selection and the
	/// file-attribute support. It ends by refreshing the language and scan texts.
	/// </summary>
	private void UpdateMenuState()
	{
		var hasEntries = VisibleEntries.Any();
		// Row 0 does not count as content here, so a grid with one row is treated as having no
		// groups.
		var hasRows = dataGrid.RowCount > 1;

		IList<EntryGroup> groups;
		if (hasRows is false)
		{
			groups = Array.Empty<EntryGroup>();
		}
		else
		{
			groups = GetGroups();
		}

		var anyMarked = hasEntries && EnumerableExtensions.FlattenLists<ChangeEntry>(groups).Any(entry => entry.IsMarked);
		saveListItem.Enabled = hasEntries;

		removeItem.Enabled = hasEntries && VisibleEntries.Any(entry => !entry.IsExcluded);
		removeSelectedItem.Enabled = removeItem.Enabled;

		deleteCheckedItem.Enabled = hasEntries;

		copyMenu.Enabled = hasEntries || dataGrid.SelectedRows.Count > 0;

		// Export and apply-options each need a marked entry in the groups plus a specific active
		// tool; apply-options also needs FileAttributeHelper to be enabled.
		exportItem.Enabled = (anyMarked && ActiveTool == ToggleState.Basic) & hasEntries;
		applyOptionsItem.Visible = FileAttributeHelper.IsSupported;
		applyOptionsItem.Enabled = (anyMarked && ActiveTool == ToggleState.Advanced && FileAttributeHelper.IsEnabled) & hasEntries;

		confirmResetItem.Enabled = false;
		confirmResetAltItem.Enabled = false;
		confirmResetItem.Enabled = VisibleEntries.Any(entry => entry.GroupId > 0u && entry.LinkCount > 1);
		undoItem.Available = undoItem.Enabled = AppSettings.CanUndo || VisibleEntries.Any(entry => entry.GroupId > 0u && entry.IsPending);
		// Enabled when some visible entry is on a directory that supports compression and is
		// larger than the maximum file size reported for its real root.
		confirmResetAltItem.Enabled = VisibleEntries.Any(entry => FileSecurityHelper.SupportsCompression(entry.TargetDirectory) && entry.Size > FileAttributeHelper.GetMaxFileSize(entry.TargetDirectory.GetRealRoot().Name));
		// Open, open-folder and rename are offered only when exactly one item and exactly one grid
		// row are selected. Batch rename is offered for one selected row when open is not
		// available.
		openItem.Available = openFolderItem.Available = AppSettings.SelectedItems.Count == 1 && dataGrid.SelectedRows.Count == 1;
		batchRenameItem.Available = !openItem.Available && dataGrid.SelectedRows.Count == 1;
		renameItem.Available = openItem.Available;

		extraItemThree.Available = extraItemOne.Available = extraItemTwo.Available = false;

		if (!openItem.Enabled)
		{
			openItem.Image = openFolderItem.Image = null;
		}

		// The two filter-mode items reflect whether any group is expanded and whether any is
		// collapsed, respectively.
		filterModeItem.Enabled = hasRows && groups.Any(group => !group.IsCollapsed);
		filterModeAltItem.Enabled = hasRows && groups.Any(group => group.IsCollapsed);

		scanDropDown.Visible = FileAttributeHelper.IsSupported;
		locationLabel.Visible = scanDropDown.Visible;
		scanRemovableItem.Enabled = FileAttributeHelper.IsEnabled;

		themeMenuItem.Enabled = hasRows;
		titleButton.Enabled = hasRows;
		// Must follow the assignment of scanRemovableItem.Enabled above, since UpdateMenuTexts
		// reads it.
		UpdateMenuTexts();
		// The theme item and the title button are shown only when the key file is loaded, and are
		// enabled only when the grid has rows.
		var _loaded = KeyFileLoader.IsLoaded;
		themeMenuItem.Visible = _loaded;
		titleButton.Visible = _loaded;
	}

	/// <summary>
	/// Adds a translated suffix to the language menu text when the language code differs from a
	/// string-table entry. It appends an error label to the scan item when that item is disabled.
	/// </summary>
	private void UpdateMenuTexts()
	{
		if (LanguageCode != StringTable.Get(1851))
		{
			var key = StringUtil.ToText(languageMenu.Tag);
			var text = Localizer.Translate(key, null, null);
			var translated = Localizer.TranslateWith(Localizer.Translations, key, null, null);
			languageMenu.Text = $"{text}{StringTable.Get(988)}{translated})";
		}
		if (!scanRemovableItem.Enabled)
		{
			var userCommand = Localizer.Translate(StringUtil.ToText(scanRemovableItem.Tag), null, null);
			var suffix = Labels.ErrorCannotUse;
			scanRemovableItem.Text = $"{userCommand} {suffix}";
		}
	}

	/// <summary>
	/// Paints a group or entry row: the row's own colours and fonts over the grid defaults, and in
	/// the first column the collapse glyph and check boxes whose bounds HitTestIcon tests.
	/// </summary>
	private void PaintCell(DataGridViewCellPaintingEventArgs e)
	{
		var rowIndex = e.RowIndex;
		if (rowIndex < 0 || rowIndex >= logEntries.Count || e.ColumnIndex < 0 || e.Graphics is null || e.CellStyle is null)
		{
			return;
		}

		// Requires logEntries to have one entry per grid row; rows outside that list are left to
		// the grid's default painting.
		var row = logEntries[rowIndex];
		var cellStyle = e.CellStyle;
		// The style object may be shared with other cells, so it is restored after painting.
		var backColor = cellStyle.BackColor;
		var foreColor = cellStyle.ForeColor;
		var font = cellStyle.Font;
		try
		{
			// Row styles are applied in order, so the last style's back colour wins, and a style's
			// font is used only when it is not null.
			foreach (var style in row.Styles)
			{
				cellStyle.BackColor = style.BackColor;
				if (style.Font is not null)
				{
					cellStyle.Font = style.Font;
				}
			}

			// The row style is applied before the cell style, so a cell's own colours and font
			// override the row's.
			ApplyRowStyle(cellStyle, row.GetRowStyle());
			ApplyRowStyle(cellStyle, row.GetCellStyle(e.ColumnIndex, false));
			// In the first column, only background, border and selection are painted, leaving room
			// for the glyph and check boxes drawn after the style is restored.
			e.Paint(e.ClipBounds, e.ColumnIndex == ColumnOne.Index ? DataGridViewPaintParts.Background | DataGridViewPaintParts.Border | DataGridViewPaintParts.SelectionBackground : DataGridViewPaintParts.All);
			e.Handled = true;
		}
		finally
		{
			cellStyle.BackColor = backColor;
			cellStyle.ForeColor = foreColor;
			cellStyle.Font = font;
		}

		if (e.ColumnIndex != ColumnOne.Index)
		{
			return;
		}

		var bounds = e.CellBounds;
		// Group header rows get a 9-pixel glyph with a horizontal bar, plus a vertical bar when
		// collapsed. Its rectangle becomes OuterBounds, tested as Collapse.
		if (row is ImageRegionState header && header.Group is EntryGroup group && group.Count > 0)
		{
			var glyph = new Rectangle(bounds.X + 4, bounds.Y + (bounds.Height - 9) / 2, 9, 9);
			e.Graphics.FillRectangle(Brushes.White, glyph);
			e.Graphics.DrawRectangle(Pens.Gray, glyph);
			e.Graphics.DrawLine(Pens.Black, glyph.Left + 2, glyph.Top + 4, glyph.Right - 2, glyph.Top + 4);
			if (group.IsCollapsed)
			{
				e.Graphics.DrawLine(Pens.Black, glyph.Left + 4, glyph.Top + 2, glyph.Left + 4, glyph.Bottom - 2);
			}

			header.OuterBounds = glyph;
			PaintStatusIcons(header, e);
			// The check box is Checked when all entries are checked, Checked and Inactive when
			// only some are, and Normal when none are. It is drawn one pixel inside InnerBounds.
			var state = group.All(s => s.IsChecked) ? ButtonState.Checked : ButtonState.Normal;
			if (group.Any(s => s.IsChecked) && state == ButtonState.Normal)
			{
				state = ButtonState.Checked | ButtonState.Inactive;
			}

			ControlPaint.DrawCheckBox(e.Graphics, Rectangle.Inflate(header.InnerBounds, -1, -1), state | ButtonState.Flat);
		}
		else if (row is TextRegionState item && item.Entry is ChangeEntry entry)
		{
			// Entry rows get a 13-pixel check box, vertically centred, whose rectangle becomes
			// PrimaryBounds for the Select hit test.
			var box = new Rectangle(bounds.X + 4, bounds.Y + (bounds.Height - 13) / 2, 13, 13);
			ControlPaint.DrawCheckBox(e.Graphics, box, (entry.IsChecked ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat);
			item.PrimaryBounds = box;
			// The grid's Paint handler draws the bracket of each group of equal GroupId from its
			// first row.
			var first = rowIndex;
			// Walks back to the first of the consecutive rows sharing this GroupId. With rows 4 to
			// 6 sharing an id, painting row 6 gives 4, and the map keeps the smallest first row
			// seen per id.
			while (GetEntry(first - 1) is ChangeEntry previous && previous.GroupId == entry.GroupId)
			{
				first--;
			}

			if (!firstRowByGroupId.TryGetValue(entry.GroupId, out var known) || first < known)
			{
				firstRowByGroupId[entry.GroupId] = first;
			}
		}
	}

	/// <summary>
	/// Copies only the values the source actually sets: empty colours and a null font leave the
	/// target unchanged, and a null source changes nothing.
	/// </summary>
	private static void ApplyRowStyle(DataGridViewCellStyle target, DataGridViewCellStyle? source)
	{
		if (source is null)
		{
			return;
		}

		if (!source.BackColor.IsEmpty)
		{
			target.BackColor = source.BackColor;
		}

		if (!source.ForeColor.IsEmpty)
		{
			target.ForeColor = source.ForeColor;
		}

		if (source.Font is not null)
		{
			target.Font = source.Font;
		}
	}

	/// <summary>
	/// Replaces the cell's content with the exception message in red on the cell background, cut to
	/// one line with an ellipsis, and marks the cell as handled.
	/// </summary>
	private void PaintError(DataGridViewCellPaintingEventArgs e, Exception ex)
	{
		if (e.Graphics is null)
		{
			return;
		}

		e.PaintBackground(e.ClipBounds, false);
		TextRenderer.DrawText(e.Graphics, ex.Message, dataGrid.Font, e.CellBounds, Color.Red, TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
		e.Handled = true;
	}
}
