/*
 * Bitwise tests for whether any bit of mask is set: Read|Write against Write gives true, and a
 * zero mask gives false.
 */
using System.Runtime.CompilerServices;
using System.Security.AccessControl;

public static class FlagExtensions
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool HasAnyFlagOf(this FileAttributeHelper.AccessFlags flags, FileAttributeHelper.AccessFlags mask)
		=> (flags & mask) != 0;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool HasAnyRight(this FileSystemRights rights, FileSystemRights mask)
		=> (rights & mask) != 0;
}
