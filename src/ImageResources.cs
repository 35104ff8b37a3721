/*
 * Supplies the program's images: the window icon and every named toolbar and menu image. Each
 * property builds a new 16 by 16 bitmap through Blank on every read, with nothing drawn on it.
 * Because no instance is cached, two reads never return the same object. Code that compares images
 * by reference therefore sees them as different, and each caller owns what it gets and should
 * dispose it.
 */
using System.Drawing;

public static class ImageResources
{
	/// <summary>
	/// The icon is made from the handle of a new blank bitmap, so it has the same 16 by 16 size as
	/// every image below.
	/// </summary>
	public static Icon MainIcon => Icon.FromHandle(Blank().GetHicon());

	/// <summary>
	/// Every image property follows this same pattern, so one image can be changed on its own line
	/// without affecting the others.
	/// </summary>
	public static Bitmap AddWhere => Blank();

	public static Bitmap ClearSelection => Blank();

	public static Bitmap Copy => Blank();

	public static Bitmap Dark => Blank();

	public static Bitmap Exit => Blank();

	public static Bitmap File => Blank();

	public static Bitmap Folder => Blank();

	public static Bitmap Help => Blank();

	/// <summary>
	/// Member names are case-sensitive, so Key_grey_16 and key_16 are separate members that code
	/// must name exactly as written.
	/// </summary>
	public static Bitmap Key_grey_16 => Blank();

	public static Bitmap License => Blank();

	public static Bitmap Light => Blank();

	public static Bitmap Open => Blank();

	public static Bitmap Paste => Blank();

	public static Bitmap Refresh => Blank();

	public static Bitmap Save => Blank();

	public static Bitmap Search => Blank();

	public static Bitmap Settings => Blank();

	public static Bitmap key_16 => Blank();

	public static Bitmap UpdateDialogItem => Blank();

	public static Bitmap HelpDropDown => Blank();

	public static Bitmap AutoOptionItem => Blank();

	public static Bitmap ModeItem => Blank();

	public static Bitmap ToggleHiddenItem => Blank();

	public static Bitmap ColumnsItem => Blank();

	public static Bitmap SelectSortItem => Blank();

	public static Bitmap SelectSortAltItem => Blank();

	public static Bitmap SelectGroupItem => Blank();

	public static Bitmap UnselectMenu => Blank();

	public static Bitmap SelectMenu => Blank();

	public static Bitmap ClearSearchButton => Blank();

	public static Bitmap FilterModeItem => Blank();

	public static Bitmap ApplyOptionsItem => Blank();

	public static Bitmap CopyMenu => Blank();

	public static Bitmap CopyThirdItem => Blank();

	public static Bitmap CopyAltItem => Blank();

	public static Bitmap RemoveSelectedItem => Blank();

	public static Bitmap DeleteCheckedItem => Blank();

	public static Bitmap FileMenu => Blank();

	public static Bitmap SupportItem => Blank();

	public static Bitmap RenameItem => Blank();

	public static Bitmap AboutItem => Blank();

	public static Bitmap UpdateButton => Blank();

	public static Bitmap UndoItem => Blank();

	public static Bitmap FilterModeAltItem => Blank();

	public static Bitmap ToolbarButton => Blank();

	/// <summary>
	/// The checked and unchecked variants are separate new bitmaps with the same content, never the
	/// same object.
	/// </summary>
	public static Bitmap ToolbarButtonChecked => Blank();

	public static Bitmap FindButton => Blank();

	public static Bitmap IncludeMenu => Blank();

	public static Bitmap ExcludeMenu => Blank();

	public static Bitmap SelectFolderItem => Blank();

	public static Bitmap UnselectFolderItem => Blank();

	public static Bitmap CloseButton => Blank();

	public static Bitmap ClearFiltersItem => Blank();

	public static Bitmap FilterButton => Blank();

	public static Bitmap FilterButtonChecked => Blank();

	public static Bitmap ScanDropDown => Blank();

	public static Bitmap RefreshItem => Blank();

	public static Bitmap ActionButton => Blank();

	public static Bitmap DocumentationItem => Blank();

	public static Bitmap ExportItem => Blank();

	public static Bitmap OpenListItem => Blank();

	public static Bitmap ThemeMenuItem => Blank();

	public static Bitmap RemoveItem => Blank();

	public static Bitmap ConfirmResetItem => Blank();

	public static Bitmap DeleteMarkedItem => Blank();

	public static Bitmap ConfirmResetAltItem => Blank();

	public static Bitmap SaveListItem => Blank();

	/// <summary>
	/// Like the others, this property allocates on each read, so reading it in a paint loop creates
	/// a bitmap every time.
	/// </summary>
	public static Bitmap FileExtraOne => Blank();

	public static Bitmap TitleButton => Blank();

	public static Bitmap OpenButton => Blank();

	public static Bitmap OptionsMenu => Blank();

	public static Bitmap ScanRemovableItem => Blank();

	public static Bitmap DisplayModeItem => Blank();

	public static Bitmap ToggleHiddenAltItem => Blank();

	public static Bitmap SortItem => Blank();

	public static Bitmap SortAltItem => Blank();

	public static Bitmap GroupItem => Blank();

	public static Bitmap CheckUpdateItem => Blank();

	public static Bitmap InstalledAppItem => Blank();

	public static Bitmap OkButton => Blank();

	/// <summary>
	/// shield_16 and shield_bot are kept in their lower-case spelling and return equal blank
	/// images.
	/// </summary>
	public static Bitmap shield_16 => Blank();

	public static Bitmap shield_bot => Blank();

	/// <summary>
	/// new Bitmap(width, height) uses the 32-bit ARGB format, so the image starts with zeroed,
	/// transparent pixels; changing the size here changes every image and the icon.
	/// </summary>
	private static Bitmap Blank() => new Bitmap(16, 16);
}
