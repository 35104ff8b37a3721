/*
 * Value conversions, list edits and clamping helpers; each method stands alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

/// <summary>
/// Combine converts low without sign extension, so Combine(0xFFFFFFFF, 1) gives 0x1FFFFFFFF. A high
/// above int.MaxValue makes the long negative.
/// </summary>
public static class ValueExtensions
{
	/// <summary>UIntを、上位32bit部分に移してLong作る</summary>
	[VD] public static long Combine(this uint low, uint high) => low | (long)high << 32;

	/// <summary>UIntを、上位32bit部分に移してLong作る</summary>
	[VD] public static ulong CombineUnsigned(this uint low, uint high) => low | ((ulong)high << 32);

	/// <summary>true --- 1,false --- 0の数値にします</summary>
	[VD] public static int ToInt(this bool value) => value ? 1 : 0;

	/// <summary>true --- "1",false --- "0"の文字列にします</summary>
	[VD] public static string ToBitString(this bool value) => value ? "1" : "0";

	/// <summary>Intの配列に含まれているかどうか</summary>
	[VD] public static bool ContainsValue(this int value, params int[] values) => values.Any((item) => item == value);

	[VD] public static string ToInvariantString(this int val) => val.ToString(CultureInfo.InvariantCulture);
}

/// <summary>IListのコピー機能追加</summary>
public static class ListExtensions
{
	/// <summary>一致したものを置き換えます。無かったら無視。</summary>
	[VD]
	public static void ReplaceFirst<T>(this IList<T> list, T oldItem, T newItem)
	{
		// Replaces only the first element equal under the default comparer; with no match the list
		// is left unchanged.
		for (int i = 0; i < list.Count; i++)
		{
			if (EqualityComparer<T>.Default.Equals(list[i], oldItem))
			{
				list[i] = newItem;
				return;
			}
		}
	}

	[VD]
	public static void AppendList<T>(this List<T> list, List<T> items)
	{
		list.AddRange(items);
	}

	[VD]
	public static void AppendSequence<T>(this List<T> list, IList<T> items)
	{
		list.AddRange(items);
	}
}

/// <summary>
/// Applies Min, then Max: Clamp(0, 15, 10) gives 10 and Clamp(0, -3, 10) gives 0. If min exceeds
/// max, min wins.
/// </summary>
public static class MathUtils
{
	/// <summary>とびとびの三数値丸め込みのための関数</summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static int Clamp(int min, int value, int max) => Math.Max(min, Math.Min(value, max));
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static long ClampLong(long min, long value, long max) => Math.Max(min, Math.Min(value, max));
}
