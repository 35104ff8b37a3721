/*
 * Gets small shell icons through SHGetFileInfo and returns clones, so each native handle can be
 * destroyed right after. ExtractIcon caches clones by image-list index and negates the index for
 * folders on OS major version 6 or later. When a lookup fails, it falls back to a folder icon made
 * once by creating and deleting a uniquely named temporary directory. DefaultFolderIcon builds
 * that icon under a double-checked lock. ExtractIcon checks whether it holds that lock, so a
 * failure inside DefaultFolderIcon does not call it again.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

internal static class IconFactory
{
	private const uint SHGFI_SMALLICON         = 0x1;
	private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
	private const uint SHGFI_ICON              = 0x100;
	private const uint SHGFI_TYPENAME          = 0x400;

	private static Icon m_DefaultFolderIcon;

	private static readonly object m_Lock = new object();

	private static readonly ConcurrentDictionary<int, Icon> sm_IconCache = new ConcurrentDictionary<int, Icon>();

	/// <summary>
	///  获取 文件夹图标
	/// </summary>
	/// <returns></returns>
	private static Icon DefaultFolderIcon()
	{
		if (m_DefaultFolderIcon != null)
		{
			return m_DefaultFolderIcon;
		}

		lock (m_Lock)
		{
			// Checked again after taking the lock, because another thread may have built the icon
			// while this one waited.
			if (m_DefaultFolderIcon != null)
			{
				return m_DefaultFolderIcon;
			}

			try
			{
				var path       = NativePath.TEMP();
				var folderName        = Guid.NewGuid(); // 生成唯一编码文件名
				var pathFolder = path.Join(folderName.ToString());
				Directory.CreateDirectory(NativePath.GetFullPath(pathFolder));
				// With isFolder false, this icon is also stored in sm_IconCache under the
				// temporary folder's index.
				m_DefaultFolderIcon = ExtractIcon(NativePath.GetFullPath(pathFolder), out _, false);
				Directory.Delete(NativePath.GetFullPath(pathFolder));
				return m_DefaultFolderIcon;
			}
			catch
			{
				// ignored
			}

			// After an exception the field stays null, so the next call tries to build the icon
			// again.
			return m_DefaultFolderIcon;
		}
	}

	/// <summary>
	/// 调用SHGetFileInfo获取图标的副本, 原图标句柄使用后销毁
	/// </summary>
	/// <param name="file"> 文件名 </param>
	/// <param name="imageListIdx"></param>
	/// <returns> </returns>
	public static Icon GetShellIcon(string file, out int imageListIdx)
	{
		var sfi = default(FileAttributeHelper.ShellIconInfo);
		try
		{
			FileAttributeHelper.SHGetFileInfo(file, 0u, ref sfi, SHGFI_USEFILEATTRIBUTES | SHGFI_ICON | SHGFI_SMALLICON | SHGFI_TYPENAME);

			imageListIdx = sfi.iIcon;
			// Without a shell (Mono) there is no icon, and a zero handle cannot make one.
			if (sfi.hIcon == IntPtr.Zero)
			{
				return null;
			}

			return (Icon)Icon.FromHandle(sfi.hIcon).Clone();
		}
		finally
		{
			// Runs after the clone is made, so the returned copy does not depend on the destroyed
			// handle.
			FileAttributeHelper.DestroyIcon(sfi.hIcon);
		}
	}

	/// <summary>
	///  获取公共图标 同名文件类型保持一致
	/// </summary>
	/// <param name="file"> </param>
	/// <param name="isFolder"></param>
	/// <returns></returns>
	public static Icon GetIcon(string file, bool isFolder = false)
	{
		return ExtractIcon(file, out _, isFolder);
	}

	public static Icon ExtractIcon(string file, out int iconIndex, bool isFolder = false)
	{
		var sfi = default(FileAttributeHelper.ShellIconInfo);

		if (FileAttributeHelper.SHGetFileInfo(file, 0u, ref sfi, SHGFI_ICON | SHGFI_SMALLICON) == IntPtr.Zero)
		{
			Marshal.GetLastWin32Error();
			iconIndex = 0;
			// DefaultFolderIcon itself comes through here; failing inside it must not ask it again.
			if (System.Threading.Monitor.IsEntered(m_Lock))
			{
				return null;
			}
			// Failures use key 0, the same key a real icon at index 0 gets, so whichever is stored
			// first is returned for both. A null result is stored too.
			return sm_IconCache.GetOrAdd(iconIndex, static index =>
											  {
												  return DefaultFolderIcon();
											  });
		}

		Icon icon;
		try
		{
			iconIndex = sfi.iIcon;

			// For example, a folder at image-list index 5 is cached under -5.
			if (Environment.OSVersion.Version.Major >= 6 && FileAttributeHelper.IsFolder(file))
			{
				iconIndex = -iconIndex;
			}

			if (isFolder)
			{
				// Skips the cache, so each call returns a new clone that the caller owns.
				return Icon.FromHandle(sfi.hIcon).Clone() as Icon;
			}

			// The factory runs only on a cache miss. On a hit, this call's handle is just
			// destroyed and every caller gets the same shared Icon.
			icon = sm_IconCache.GetOrAdd(iconIndex, index =>
											 {
												 if (sfi.hIcon == IntPtr.Zero)
												 {
													 return null;
												 }

												 return Icon.FromHandle(sfi.hIcon).Clone() as Icon;
											 });
		}
		finally
		{
			FileAttributeHelper.DestroyIcon(sfi.hIcon);
		}

		return icon;
	}
}
