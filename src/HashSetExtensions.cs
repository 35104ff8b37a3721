/*
 * Adds each item in turn; HashSet.Add skips duplicates without error.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public static class HashSetExtensions
{
	/// <summary>HashをEnumerableで複数個登録する</summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void AddAll<T>(this HashSet<T> set, IEnumerable<T> items) { foreach (var item in items) { set.Add(item); } }
}
