/*
 * A parentless volume node that asks the OS once, at construction, for label, feature flags, drive
 * type, file system name, maximum name length and cluster size. It returns these through
 * Category's virtual volume properties, which other nodes reach through GetRealRoot. IsReady is
 * the only value that can change afterwards. MultilineString writes a report after the path on a
 * pooled builder.
 */
using System.IO;
using System.Text;

/// <summary>
/// 驱动器路径
/// </summary>
public sealed class DriveRoot : Category
{
	public override string VolumeLabel          => m_VolumeName;

	public override FileAttributeHelper.AccessFlags Attributes => m_FileSystemFeature;

	public override DriveType DriveKind    => m_DriveType;

	public override string   FileSystem   => m_FileSystem;

	public override bool IsReady
	{
		get => m_IsReady;
		set => m_IsReady = value;
	}

	public override uint MaxFileNameLength => m_MaxFileNameLength;

	public override uint ClusterSize => m_ClusterSize;

	/// <summary>
	/// 卷标签
	/// </summary>
	private readonly string             m_VolumeName;

	/// <summary>
	/// 获取有关文件系统的信息，例如文件系统的类型和支持哪种基本功能。
	/// </summary>
	private readonly FileAttributeHelper.AccessFlags m_FileSystemFeature;

	/// <summary>
	/// 获取驱动器类型
	/// </summary>
	private readonly DriveType      m_DriveType;

	/// <summary>
	/// 文件系统名称 Ex: NTFS FAT FAT32等
	/// </summary>
	private readonly string m_FileSystem;

	/// <summary>
	/// Not readonly because IsReady has a setter, and Category forwards IsReady writes from any
	/// node below this root to here.
	/// </summary>
	private          bool             m_IsReady;

	/// <summary>
	/// 簇大小 ntfs 默认4KB
	/// </summary>
	private readonly uint           m_ClusterSize;

	private readonly uint           m_MaxFileNameLength;

	public DriveRoot(string name) : base(name, null)
	{
		m_VolumeName = string.Empty;

		var volumeNameBuffer     = new StringBuilder(50);
		var fileSystemNameBuffer   = new StringBuilder(50);

		// 取卷名，卷编码，文件系统名字
		if (StringUtil.LastChar(name) != '\\')
		{
			// Only the local copy of name gets the backslash, and every query below uses it. The
			// base constructor already took the name as passed, so "C:" is queried as "C:\" while
			// Name stays "C:".
			name += "\\"; // 查询磁盘卷标时，要求 盘符末尾必须增加 斜杆
		}

		// If this call fails, the label keeps its empty value and the feature flags stay default.
		// Both buffers pass their capacity of 50 as the size limit.
		if (FileAttributeHelper.GetVolumeInformation(name, volumeNameBuffer, volumeNameBuffer.Capacity, out _, out m_MaxFileNameLength,
													 out var fileSystemFlags, fileSystemNameBuffer, fileSystemNameBuffer.Capacity))
		{
			m_VolumeName        = volumeNameBuffer.ToString();
			m_FileSystemFeature = fileSystemFlags;
		}

		m_DriveType = FileAttributeHelper.GetDriveType(name);

		var deviceDosPath = FileAttributeHelper.GetDeviceDosPath(name);
		// The drive format is stored, also when a device path exists.
		if (StringUtil.IsNotNullOrWhiteSpace(deviceDosPath))
		{
			m_FileSystem = FileAttributeHelper.GetDriveFormat(name);
		}
		else
		{
			m_FileSystem = FileAttributeHelper.GetDriveFormat(name);
		}

		m_ClusterSize = FileAttributeHelper.GetClusterSize(name);
	}

	public override string MultilineString()
	{
		// The report starts from the rented path builder. The builder is returned to the pool only
		// after ToString has copied it.
		var builder = BuildFullPath();
		builder.AppendLine();
		builder.AppendLine($"VolumeName:           {VolumeLabel}");
		builder.AppendLine($"DriverType:           {DriveKind}");
		builder.AppendLine($"FileSystem:           {FileSystem}");
		builder.AppendLine($"IsReadOnly:           {IsReady}");
		builder.Append("FileSystemFeatures:   ");
		DriveInfoFormatter.AppendSystemFeatures(Attributes, builder);
		var str = builder.ToString();
		StringBuilderPool.Shared.Return(builder);
		return str;
	}
}
