using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

public static class EnumerableExtensions
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IEnumerable<T> fx) => (fx as IList<T>)?.Count == 0 || (fx == null || !fx.Any());
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool IsEmptyCollection<T>(this ICollection<T> col) => col == null || col.Count == 0;
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool HasAtLeast<T>(this IEnumerable<T> fx, int rcount) { if (fx == null) return false; foreach (var _ in fx) { if (--rcount <= 0) { return true; } } return false; }
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<T> AppendItem<T>(this IEnumerable<T> fx, T last) => fx.Concat(new[] { last });
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static void ForEach<T>(this IEnumerable<T> fx, Action<T> rhsExe)
	{
		foreach (var item in fx)
		{
			rhsExe(item);
		}
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<TSource> OfTypeSafe<TSource>(this IEnumerable<TSource>? ienu) => ienu?.OfType<TSource>() ?? [];
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<TSource> OfTypeNonGeneric<TSource>(this IEnumerable ienu) => ienu?.OfType<TSource>() ?? [];
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static List<TSource> ToListWithCapacity<TSource>(this IEnumerable<TSource> source, int capacity)
	{
		if (capacity <= 0 && source is IList<TSource> list)
		{
			capacity = list.Count;
		}
		var rv = new List<TSource>(capacity);
		rv.AddRange(source);
		return rv;
	}
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static List<TSource> ReplaceContents<TSource>(this IEnumerable<TSource> source, List<TSource> returnList) { returnList.Clear(); returnList.AddRange(source); return returnList; }
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static List<TSource> ToPooledList<TSource>(this IEnumerable<TSource> source) { var rv = ListPool<TSource>.Shared.Rent(); rv.AddRange(source); return rv; }
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static PooledList<TSource> ToPooledWrapper<TSource>(this IEnumerable<TSource> source) { var rv = ListPool<TSource>.Shared.RentWrapped(); rv.List?.AddRange(source); return rv; }
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IList<TSource> AsList<TSource>(this IEnumerable<TSource> source) => source as IList<TSource> ?? [.. source];
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static EntryGroup ToLinkList(this IEnumerable<ChangeEntry> jkifs, EntryGroup? resu = null) => jkifs as EntryGroup ?? new EntryGroup(jkifs, resu);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<TSource> FlattenLists<TSource>(this IEnumerable<IList<TSource>> iens) => iens.SelectMany((x) => x);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IEnumerable<TSource> FlattenEnumerables<TSource>(this IEnumerable<IEnumerable<TSource>> iens) => iens.SelectMany((x) => x);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static string JoinStrings(this IEnumerable<string> self, string spli = ",") => string.Join(spli, self);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static string JoinArray(this string[] self, string spli = ",") => string.Join(spli, self);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static string FirstOrDefaultOr(this IEnumerable<string> self, string def) => self.FirstOrDefault() ?? def;
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static IOrderedEnumerable<TSource> OrderByIdentity<TSource>(this IEnumerable<TSource> ien) => ien.OrderBy((ix) => ix);
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static string FirstOrEmpty(this IEnumerable<string> self) => self.FirstOrDefault() ?? string.Empty;
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static TSource FirstOrDefaultValue<TSource>(this IEnumerable<TSource> source, TSource defaultValue) { var tv = source.FirstOrDefault(); return tv == null ? defaultValue : tv; }
}
