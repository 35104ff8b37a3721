using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

public static class ValueExtensions
{
	/// <summary>UIntを、上位32bit部分に移してLong作る</summary>
	[VD] public static long Combine(this uint ma, uint mi) => ma | (long)mi << 32;

	/// <summary>UIntを、上位32bit部分に移してLong作る</summary>
	[VD] public static ulong CombineUnsigned(this uint ma, uint mi) => ma | ((ulong)mi << 32);

	/// <summary>true --- 1,false --- 0の数値にします</summary>
	[VD] public static int ToInt(this bool rhs) => rhs ? 1 : 0;

	/// <summary>true --- "1",false --- "0"の文字列にします</summary>
	[VD] public static string ToBitString(this bool rhs) => rhs ? "1" : "0";

	/// <summary>Intの配列に含まれているかどうか</summary>
	[VD] public static bool ContainsValue(this int value, params int[] lis) => lis.Any((li) => li == value);

	[VD] public static string ToInvariantString(this int val) => val.ToString(CultureInfo.InvariantCulture);
}

/// <summary>IListのコピー機能追加</summary>
public static class ListExtensions
{
	/// <summary>一致したものを置き換えます。無かったら無視。</summary>
	[VD]
	public static void ReplaceFirst<T>(this IList<T> ilis, T ysrc, T ydst)
	{
		for (int i = 0; i < ilis.Count; i++)
		{
			if (EqualityComparer<T>.Default.Equals(ilis[i], ysrc))
			{
				ilis[i] = ydst;
				return;
			}
		}
	}

	[VD]
	public static void AppendList<T>(this List<T> rt, List<T> src)
	{
		rt.AddRange(src);
	}

	[VD]
	public static void AppendSequence<T>(this List<T> rt, IList<T> src)
	{
		rt.AddRange(src);
	}
}

public static class MathUtils
{
	/// <summary>とびとびの三数値丸め込みのための関数</summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static int Clamp(int hen, int num, int kig) => Math.Max(hen, Math.Min(num, kig));
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static long ClampLong(long hen, long num, long kig) => Math.Max(hen, Math.Min(num, kig));
}
