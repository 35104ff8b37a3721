/*
 * LINQ-style extensions for emptiness and count checks, materialising lists, pooled lists,
 * flattening, joining and first-item defaults. Most wrap Enumerable, List or string.Join in one
 * line. The pooled variants rent from ListPool<T>.Shared and hand the rented list to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

public static class EnumerableExtensions
{
	/// <summary>
	/// Null and empty both give true. An IList with Count 0 answers without enumerating; anything
	/// else falls through to Any(), which starts one enumeration of a lazy sequence.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IEnumerable<T> source) => (source as IList<T>)?.Count == 0 || (source == null || !source.Any());
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool IsEmptyCollection<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;
	/// <summary>
	/// Enumerates only until count items have been seen, so HasAtLeast(3) on ten items stops after
	/// the third. Because the test follows the decrement, a count of zero or less still needs one
	/// item to return true, and null or empty gives false.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool HasAtLeast<T>(this IEnumerable<T> source, int count) { if (source == null) return false; foreach (var _ in source) { if (--count <= 0) { return true; } } return false; }
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<T> AppendItem<T>(this IEnumerable<T> source, T last) => source.Concat(new[] { last });
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
	{
		foreach (var item in source)
		{
			action(item);
		}
	}
	/// <summary>
	/// OfType on an already typed sequence drops null elements; a null source yields an empty
	/// sequence.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<TSource> OfTypeSafe<TSource>(this IEnumerable<TSource>? source) => source?.OfType<TSource>() ?? [];
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<TSource> OfTypeNonGeneric<TSource>(this IEnumerable source) => source?.OfType<TSource>() ?? [];
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static List<TSource> ToListWithCapacity<TSource>(this IEnumerable<TSource> source, int capacity)
	{
		// A capacity of zero or less is replaced by the list's Count when source is an IList, so
		// three items with capacity 0 allocate exactly 3. Other sequences keep the capacity as
		// given.
		if (capacity <= 0 && source is IList<TSource> list)
		{
			capacity = list.Count;
		}
		var result = new List<TSource>(capacity);
		result.AddRange(source);
		return result;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static List<TSource> ReplaceContents<TSource>(this IEnumerable<TSource> source, List<TSource> returnList) { returnList.Clear(); returnList.AddRange(source); return returnList; }
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static List<TSource> ToPooledList<TSource>(this IEnumerable<TSource> source) { var list = ListPool<TSource>.Shared.Rent(); list.AddRange(source); return list; }
	/// <summary>
	/// If the wrapper's List is null, nothing is added and the wrapper is returned as rented.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static PooledList<TSource> ToPooledWrapper<TSource>(this IEnumerable<TSource> source) { var pooled = ListPool<TSource>.Shared.RentWrapped(); pooled.List?.AddRange(source); return pooled; }
	/// <summary>
	/// Returns source itself when it already is an IList, so writes through the result change it.
	/// Any other sequence is copied into a new list.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IList<TSource> AsList<TSource>(this IEnumerable<TSource> source) => source as IList<TSource> ?? [.. source];
	/// <summary>
	/// An existing EntryGroup is returned unchanged and template is ignored; any other sequence
	/// builds a new EntryGroup from entries and template.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static EntryGroup ToLinkList(this IEnumerable<ChangeEntry> entries, EntryGroup? template = null) => entries as EntryGroup ?? new EntryGroup(entries, template);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<TSource> FlattenLists<TSource>(this IEnumerable<IList<TSource>> lists) => lists.SelectMany((x) => x);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<TSource> FlattenEnumerables<TSource>(this IEnumerable<IEnumerable<TSource>> sequences) => sequences.SelectMany((x) => x);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static string JoinStrings(this IEnumerable<string> self, string separator = ",") => string.Join(separator, self);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static string JoinArray(this string[] self, string separator = ",") => string.Join(separator, self);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static string FirstOrDefaultOr(this IEnumerable<string> self, string def) => self.FirstOrDefault() ?? def;
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IOrderedEnumerable<TSource> OrderByIdentity<TSource>(this IEnumerable<TSource> source) => source.OrderBy((item) => item);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static string FirstOrEmpty(this IEnumerable<string> self) => self.FirstOrDefault() ?? string.Empty;
	/// <summary>
	/// defaultValue replaces a null first element or an empty reference-type sequence. For value
	/// types the null check never matches, so an empty sequence gives default(TSource).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static TSource FirstOrDefaultValue<TSource>(this IEnumerable<TSource> source, TSource defaultValue) { var first = source.FirstOrDefault(); return first == null ? defaultValue : first; }
}
