/*
 * File, volume and shell queries behind one front. On Unix (Mono) the answers come from Mono.Posix
 * (stat/lstat/fstat/statvfs) and the managed DriveInfo; where the OS has nothing to give, the answer is
 * the one the callers' own fallback paths expect (no alternate streams, no DOS devices, no shell icons).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

using Microsoft.Win32.SafeHandles;

using Mono.Unix;
using Mono.Unix.Native;

public static class FileAttributeHelper
{
	/// <summary>
	/// Features of a file system, as the volume information reports them.
	/// </summary>
	[Flags]
	public enum AccessFlags : uint
	{
		None = 0,
		CaseSensitiveSearch = 0x1,
		CasePreservedNames = 0x2,
		UnicodeOnDisk = 0x4,
		PersistentAcls = 0x8,
		FileCompression = 0x10,
		VolumeQuotas = 0x20,
		SupportsSparseFiles = 0x40,
		SupportsReparsePoints = 0x80,
		SupportsRemoteStorage = 0x100,
		VolumeIsCompressed = 0x8000,
		SupportsObjectIds = 0x10000,
		SupportsEncryption = 0x20000,
		NamedStreams = 0x40000,
		ReadOnlyVolume = 0x80000,
		SequentialWriteOnce = 0x100000,
		SupportsTransactions = 0x200000,
		SupportsHardLinks = 0x400000,
		SupportsExtendedAttributes = 0x800000,
		SupportsOpenByFileId = 0x1000000,
		SupportsUsnJournal = 0x2000000
	}

	/// <summary>
	/// What a handle tells about its file.
	/// </summary>
	public struct FileStatus
	{
		public uint FileIndexHigh;
		public uint FileIndexLow;
		public long Length;
		public uint Attributes;
		public uint VolumeSerial;
		public uint NumberOfLinks;
		public DateTime LastWriteTime;

		public ulong FileIndex => ((ulong) FileIndexHigh << 32) | FileIndexLow;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct ShellIconInfo
	{
		public IntPtr hIcon;
		public int iIcon;
		public uint dwAttributes;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string szDisplayName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
		public string szTypeName;
	}

	public static class NativeMethods
	{
		public static bool QueryPerformanceCounter(out long counter)
		{
			counter = Stopwatch.GetTimestamp();
			return true;
		}

		public static bool QueryPerformanceFrequency(out long frequency)
		{
			frequency = Stopwatch.Frequency;
			return true;
		}

		/// <summary>Windows only; elsewhere nothing is set and false is returned.</summary>
		public static bool SetThreadErrorMode(uint newMode, out uint oldMode)
		{
			oldMode = 0;
			if (IsUnix)
				return false;

			return Win32.SetThreadErrorMode(newMode, out oldMode);
		}

		/// <summary>Windows only; elsewhere no library is loaded and IntPtr.Zero is returned.</summary>
		public static IntPtr LoadLibrary(string fileName)
		{
			return IsUnix ? IntPtr.Zero : Win32.LoadLibrary(fileName);
		}

		public static void Cleanup()
		{
			PathResolver.ResetCaches();
		}
	}

	private static class Win32
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct ByHandleFileInformation
		{
			public uint FileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
			public uint VolumeSerialNumber;
			public uint FileSizeHigh;
			public uint FileSizeLow;
			public uint NumberOfLinks;
			public uint FileIndexHigh;
			public uint FileIndexLow;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool GetFileInformationByHandle(SafeFileHandle handle, out ByHandleFileInformation info);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetThreadErrorMode(uint newMode, out uint oldMode);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr LoadLibrary(string fileName);

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SHGetFileInfo(string path, uint attributes, ref ShellIconInfo info, uint size, uint flags);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool DestroyIcon(IntPtr icon);
	}

	private static readonly bool IsUnix = Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;

	private static bool initialized;

	/// <summary>True once <see cref="Initialize" /> has run.</summary>
	public static bool Initialized => initialized;

	/// <summary>Whether files are loaded while the window opens; the title then says so.</summary>
	public static bool AutoLoad => false;

	/// <summary>Whether the preview pane can be shown: it needs the Windows web view.</summary>
	public static bool IsSupported => !IsUnix && Environment.OSVersion.Version.Major >= 10;

	public static bool IsEnabled => IsSupported;

	public static bool IsElevated
	{
		get
		{
			if (IsUnix)
				return Syscall.geteuid() == 0;

			using (var identity = WindowsIdentity.GetCurrent())
				return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
		}
	}

	/// <summary>Milliseconds since an arbitrary start, like GetTickCount64.</summary>
	public static ulong TickCount => (ulong) (Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000));

	public static void Initialize(int flags, object? state)
	{
		initialized = true;
	}

	/// <summary>Nothing is watched beyond what the settings read themselves.</summary>
	public static void StartConfigWatcher()
	{
	}

	public static bool Exists(string path)
	{
		return File.Exists(path) || Directory.Exists(path);
	}

	public static bool IsFolder(string path)
	{
		return Directory.Exists(path);
	}

	public static bool TryGetStatus(SafeFileHandle handle, out FileStatus status)
	{
		status = default(FileStatus);
		if (handle == null || handle.IsInvalid)
			return false;

		if (IsUnix)
		{
			if (Syscall.fstat((int) handle.DangerousGetHandle(), out var st) != 0)
				return false;

			status = ToStatus(st);
			return true;
		}

		if (!Win32.GetFileInformationByHandle(handle, out var info))
			return false;

		status.FileIndexHigh = info.FileIndexHigh;
		status.FileIndexLow  = info.FileIndexLow;
		status.Length        = ((long) info.FileSizeHigh << 32) | info.FileSizeLow;
		status.Attributes    = info.FileAttributes;
		status.VolumeSerial  = info.VolumeSerialNumber;
		status.NumberOfLinks = info.NumberOfLinks;
		status.LastWriteTime = DateTime.FromFileTime(((long) info.LastWriteTime.dwHighDateTime << 32) | (uint) info.LastWriteTime.dwLowDateTime);
		return true;
	}

	private static FileStatus ToStatus(Stat st)
	{
		var attributes = FileAttributes.Normal;
		var type = st.st_mode & FilePermissions.S_IFMT;
		if (type == FilePermissions.S_IFDIR)
			attributes = FileAttributes.Directory;
		else if (type == FilePermissions.S_IFLNK)
			attributes = FileAttributes.ReparsePoint;
		else if (type != FilePermissions.S_IFREG)
			attributes = FileAttributes.Device;

		if ((st.st_mode & FilePermissions.S_IWUSR) == 0)
			attributes = attributes == FileAttributes.Normal ? FileAttributes.ReadOnly : attributes | FileAttributes.ReadOnly;

		return new FileStatus
		{
			FileIndexHigh = (uint) (st.st_ino >> 32),
			FileIndexLow  = (uint) st.st_ino,
			Length        = st.st_size,
			Attributes    = (uint) attributes,
			VolumeSerial  = (uint) st.st_dev,
			NumberOfLinks = (uint) st.st_nlink,
			LastWriteTime = NativeConvert.ToDateTime(st.st_mtime).AddTicks(st.st_mtime_nsec / 100)
		};
	}

	public static int GetLinkCount(SafeFileHandle handle)
	{
		return TryGetStatus(handle, out var status) ? (int) status.NumberOfLinks : 0;
	}

	/// <summary>The bytes the file takes on the disk, or null when that is not known.</summary>
	public static long? GetAllocatedSize(string path)
	{
		if (IsUnix && Syscall.lstat(path, out var st) == 0)
			return st.st_blocks * 512;

		return null;
	}

	/// <summary>The length of the file a path (or the link at it) leads to; 0 when there is none.</summary>
	public static long GetFileSize(string path, out FileAttributes attributes, out DateTime lastWriteTime)
	{
		try
		{
			var info = new FileInfo(path);
			attributes    = info.Attributes;
			lastWriteTime = info.LastWriteTime;
			return info.Length;
		}
		catch (Exception)
		{
			attributes    = 0;
			lastWriteTime = DateTime.MinValue;
			return 0;
		}
	}

	/// <summary>The full path a symbolic link points to; empty when the path is no link.</summary>
	public static string GetLinkTarget(string path)
	{
		return GetReparseTarget(path) ?? string.Empty;
	}

	/// <summary>The full path a symbolic link points to; null when the path is no link.</summary>
	public static string? GetReparseTarget(string path)
	{
		if (!IsUnix)
			return null;

		try
		{
			var link = new UnixSymbolicLinkInfo(path);
			if (!link.IsSymbolicLink)
				return null;

			var target = link.ContentsPath;
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, target));
		}
		catch (Exception)
		{
			return null;
		}
	}

	public static FileIdentity GetIdentity(string path, bool isSymlink, string volumeName)
	{
		if (IsUnix)
		{
			var result = isSymlink ? Syscall.lstat(path, out var st) : Syscall.stat(path, out st);
			if (result != 0)
				return FileIdentity.Empty;

			return new FileIdentity(st.st_ino, volumeName);
		}

		try
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				return TryGetStatus(stream.SafeFileHandle, out var status) ? new FileIdentity(status.FileIndex, volumeName) : FileIdentity.Empty;
			}
		}
		catch (Exception)
		{
			return FileIdentity.Empty;
		}
	}

	/// <summary>The attributes of the path itself (a link is not followed); 0 when it cannot be read.</summary>
	public static FileAttributes GetAttributes(string path, bool ignoreErrors)
	{
		if (IsUnix)
		{
			if (Syscall.lstat(path, out var st) != 0)
				return 0;

			var attributes = (FileAttributes) ToStatus(st).Attributes;
			if ((attributes & FileAttributes.ReparsePoint) != 0 && Directory.Exists(path))
				attributes |= FileAttributes.Directory;
			if (Path.GetFileName(path).StartsWith(".", StringComparison.Ordinal))
				attributes |= FileAttributes.Hidden;

			return attributes;
		}

		try
		{
			return File.GetAttributes(path);
		}
		catch (Exception) when (ignoreErrors)
		{
			return 0;
		}
	}

	/// <summary>The names of the data streams of a file, the main stream as "". Unix files have only that one.</summary>
	public static IList<string> GetStreamNames(string path)
	{
		return Exists(path) ? new List<string> { string.Empty } : new List<string>();
	}

	/// <summary>The path shortened to at most maxLength characters by leaving out its middle.</summary>
	public static string CompactPath(string path, int maxLength)
	{
		if (path == null || path.Length <= maxLength || maxLength < 5)
			return path;

		var tail = (maxLength - 3) / 2;
		return path.Substring(0, maxLength - 3 - tail) + "..." + path.Substring(path.Length - tail);
	}

	/// <summary>The short (8.3) form of a path; file systems without short names keep the path.</summary>
	public static string GetShortPath(string path)
	{
		return path;
	}

	/// <summary>DOS device names and their targets; none outside Windows.</summary>
	public static List<(string, string)> GetDosDeviceMappings()
	{
		return new List<(string, string)>();
	}

	/// <summary>The device path behind a drive letter; none outside Windows.</summary>
	public static string GetDeviceDosPath(string root)
	{
		return string.Empty;
	}

	public static bool GetVolumeInformation(string root, StringBuilder volumeName, int volumeNameSize, out uint serialNumber,
	                                        out uint maxComponentLength, out AccessFlags flags, StringBuilder fileSystemName,
	                                        int fileSystemNameSize)
	{
		serialNumber       = 0;
		maxComponentLength = 255;
		flags              = AccessFlags.None;
		var drive = FindDrive(root);
		if (drive == null)
			return false;

		try
		{
			volumeName.Append(drive.VolumeLabel);
			fileSystemName.Append(drive.DriveFormat);
		}
		catch (Exception)
		{
		}

		if (IsUnix)
		{
			if (Syscall.stat(root, out var st) == 0)
				serialNumber = (uint) st.st_dev;

			flags = AccessFlags.CaseSensitiveSearch | AccessFlags.CasePreservedNames | AccessFlags.UnicodeOnDisk |
			        AccessFlags.PersistentAcls | AccessFlags.SupportsSparseFiles | AccessFlags.SupportsReparsePoints |
			        AccessFlags.SupportsHardLinks;
		}

		return true;
	}

	public static DriveType GetDriveType(string root)
	{
		try
		{
			return FindDrive(root)?.DriveType ?? DriveType.Unknown;
		}
		catch (Exception)
		{
			return DriveType.Unknown;
		}
	}

	public static string GetDriveFormat(string root)
	{
		try
		{
			return FindDrive(root)?.DriveFormat ?? string.Empty;
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}

	/// <summary>The allocation unit of the volume; 4096 when it cannot be read.</summary>
	public static uint GetClusterSize(string root)
	{
		if (IsUnix && Syscall.statvfs(root, out var st) == 0 && st.f_bsize > 0)
			return (uint) st.f_bsize;

		return 4096;
	}

	/// <summary>The largest file the file system of the drive holds.</summary>
	public static long GetMaxFileSize(string driveName)
	{
		var format = GetDriveFormat(driveName);
		if (format.StartsWith("FAT", StringComparison.OrdinalIgnoreCase) || format.Equals("vfat", StringComparison.OrdinalIgnoreCase))
			return uint.MaxValue;

		return long.MaxValue;
	}

	/// <summary>The mounted drive whose mount point is the longest prefix of the path.</summary>
	private static DriveInfo? FindDrive(string path)
	{
		try
		{
			var full = Path.GetFullPath(path);
			return DriveInfo.GetDrives()
			                .Where(d => full.StartsWith(d.Name, IsUnix ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
			                .OrderByDescending(d => d.Name.Length)
			                .FirstOrDefault();
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>The shell's icon of a file; outside Windows there is none and IntPtr.Zero is returned.</summary>
	public static IntPtr SHGetFileInfo(string path, uint attributes, ref ShellIconInfo info, uint flags)
	{
		if (IsUnix)
			return IntPtr.Zero;

		return Win32.SHGetFileInfo(path, attributes, ref info, (uint) Marshal.SizeOf(info), flags);
	}

	public static bool DestroyIcon(IntPtr icon)
	{
		if (IsUnix || icon == IntPtr.Zero)
			return false;

		return Win32.DestroyIcon(icon);
	}
}
