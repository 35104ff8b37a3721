/*
 * A node that is always a directory and reports a fixed label, default flags, unknown drive type
 * and empty file system.
 */
using System.IO;

public sealed class VirtualFolder : Category
{
	public override bool IsDirectory => true;

	public VirtualFolder(string path, VirtualFolder parent) : base(path, parent)
	{
	}

	public override string VolumeLabel => "WindowsFileSystem";

	public override FileAttributeHelper.AccessFlags Attributes => default;

	public override DriveType DriveKind => DriveType.Unknown;
	public override string FileSystem => string.Empty;
}
