using System.Runtime.CompilerServices;
using System.Security.AccessControl;

public static class FlagExtensions
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool HasAnyFlagOf(this FileAttributeHelper.AccessFlags arg0, FileAttributeHelper.AccessFlags xa)
		=> (arg0 & xa) != 0;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool HasAnyRight(this FileSystemRights arg0, FileSystemRights xa)
		=> (arg0 & xa) != 0;
}
