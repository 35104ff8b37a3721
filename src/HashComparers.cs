using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public static class HashComparers
{
	public static int ReadTypeSizeField(object arg0)
	{
		return Marshal.ReadInt32(arg0.GetType().TypeHandle.Value, 4);
	}

	public static unsafe int GetAlignmentRemainder(byte[] arg0)
	{
		fixed (byte* pointer = arg0)
		{
			return (int)((long)pointer % Vector<byte>.Count);
		}
	}

	public static unsafe int CompareBytes(byte[] arg0, byte[] arg1, int arg2)
	{
		fixed (byte* left = arg0, right = arg1)
		{
			var leftWords = (ulong*)left;
			var rightWords = (ulong*)right;
			var wordCount = arg2 / 8;
			var index = 0;
			while (index < wordCount && leftWords[index] == rightWords[index])
				index++;

			for (var i = index * 8; i < arg2; i++)
			{
				if (left[i] != right[i])
					return left[i] < right[i] ? -1 : 1;
			}
		}

		return 0;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool AreEqualByLength(byte[] arg0, byte[] arg1, int arg2)
	{
		return arg2 switch
		{
			16 => Equals16Span(arg0, arg1),
			32 => Equals32Vector(arg0, arg1),
			20 => Equals20Span(arg0, arg1),
			_ => SpanEqualsLength(arg0, arg1, arg2)
		};
	}

	public static bool PrefixEquals(byte[] arg0, byte[] arg1)
	{
		for (var i = 0; i < arg0.Length && i < arg1.Length; i++)
		{
			if (arg0[i] != arg1[i]) return false;
		}

		return true;
	}

	public static unsafe bool Equals16(byte[] arg0, byte[] arg1)
	{
		if (arg0.Length < 16) throw new ArgumentException(StringTable.gab(1245));
		if (arg1.Length < 16) throw new ArgumentException(StringTable.gab(1246));

		fixed (byte* left = arg0, right = arg1)
		{
			var leftWords = (ulong*)left;
			var rightWords = (ulong*)right;
			return leftWords[0] == rightWords[0] && leftWords[1] == rightWords[1];
		}
	}

	public static unsafe bool Equals20(byte[] arg0, byte[] arg1)
	{
		if (arg0.Length < 20) throw new ArgumentException(StringTable.gab(1247));
		if (arg1.Length < 20) throw new ArgumentException(StringTable.gab(1248));

		fixed (byte* left = arg0, right = arg1)
		{
			var leftWords = (ulong*)left;
			var rightWords = (ulong*)right;
			if (leftWords[0] != rightWords[0] || leftWords[1] != rightWords[1]) return false;

			return *(uint*)(left + 16) == *(uint*)(right + 16);
		}
	}

	public static unsafe bool Equals32(byte[] arg0, byte[] arg1)
	{
		if (arg0.Length < 32) throw new ArgumentException(StringTable.gab(1249));
		if (arg1.Length < 32) throw new ArgumentException(StringTable.gab(1250));

		fixed (byte* left = arg0, right = arg1)
		{
			var leftWords = (ulong*)left;
			var rightWords = (ulong*)right;
			return leftWords[3] == rightWords[3] && leftWords[2] == rightWords[2] &&
			       leftWords[1] == rightWords[1] && leftWords[0] == rightWords[0];
		}
	}

	public static bool Equals16Span(byte[] arg0, byte[] arg1)
	{
		var left = MemoryMarshal.Cast<byte, ulong>(arg0.AsSpan());
		var right = MemoryMarshal.Cast<byte, ulong>(arg1.AsSpan());
		return left[1] == right[1] && left[0] == right[0];
	}

	public static bool Equals20Span(byte[] arg0, byte[] arg1)
	{
		var leftBytes = arg0.AsSpan();
		var rightBytes = arg1.AsSpan();
		var leftInts = MemoryMarshal.Cast<byte, uint>(leftBytes);
		var rightInts = MemoryMarshal.Cast<byte, uint>(rightBytes);
		if (leftInts[4] != rightInts[4]) return false;

		var leftWords = MemoryMarshal.Cast<byte, ulong>(leftBytes);
		var rightWords = MemoryMarshal.Cast<byte, ulong>(rightBytes);
		return leftWords[1] == rightWords[1] && leftWords[0] == rightWords[0];
	}

	public static bool Equals32Span(byte[] arg0, byte[] arg1)
	{
		var left = MemoryMarshal.Cast<byte, ulong>(arg0.AsSpan());
		var right = MemoryMarshal.Cast<byte, ulong>(arg1.AsSpan());
		return left[3] == right[3] && left[2] == right[2] && left[1] == right[1] && left[0] == right[0];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool Equals32Vector(byte[] arg0, byte[] arg1)
	{
		if (Vector<byte>.Count == 32)
		{
			return new Vector<byte>(arg0, 0) == new Vector<byte>(arg1, 0);
		}

		if (Vector<byte>.Count == 16)
		{
			return new Vector<byte>(arg0, 16) == new Vector<byte>(arg1, 16) &&
			       new Vector<byte>(arg0, 0) == new Vector<byte>(arg1, 0);
		}

		return Equals32Span(arg0, arg1);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool SpanCompareEqual(byte[] arg0, byte[] arg1)
	{
		return arg0.AsSpan().SequenceCompareTo(arg1.AsSpan()) == 0;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool SpanSequenceEqual(byte[] arg0, byte[] arg1)
	{
		return arg0.AsSpan().SequenceEqual(arg1.AsSpan());
	}

	public static bool SpanEqualsLength(byte[] arg0, byte[] arg1, int arg2)
	{
		return arg0.AsSpan(0, arg2).SequenceEqual(arg1.AsSpan(0, arg2));
	}

	public static unsafe int FindFirstDifference(byte[] arg0, byte[] arg1, int arg2)
	{
		fixed (byte* left = arg0, right = arg1)
		{
			var leftWords = (long*)left;
			var rightWords = (long*)right;
			var wordCount = arg2 / 8;
			var index = 0;
			for (; index < wordCount; index++)
			{
				if (leftWords[index] != rightWords[index]) return index * 8;
			}

			for (var i = index * 8; i < arg2; i++)
			{
				if (left[i] != right[i]) return i;
			}
		}

		return -8;
	}

	[Obsolete("Use SequenceEqual instead")]
	public static int FindFirstMismatch(byte[] arg0, byte[] arg1, int arg2)
	{
		if (arg2 > arg0.Length) throw new IndexOutOfRangeException(StringTable.gab(1251));
		if (arg2 > arg1.Length) throw new IndexOutOfRangeException(StringTable.gab(1252));

		var vectorEnd = arg2 / Vector<byte>.Count * Vector<byte>.Count;
		for (var offset = 0; offset < vectorEnd; offset += Vector<byte>.Count)
		{
			if (new Vector<byte>(arg0, offset) != new Vector<byte>(arg1, offset)) return offset;
		}

		for (var i = vectorEnd; i < arg2; i++)
		{
			if (arg0[i] != arg1[i]) return i;
		}

		return -Vector<byte>.Count;
	}
}
