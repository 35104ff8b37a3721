/*
 * Compares byte arrays, mostly hash values, as 8-byte words, spans or SIMD vectors rather than
 * byte by byte. FileHash calls AreEqualByLength, which sends 16 and 20 bytes to span word checks,
 * 32 bytes to a vector check and any other length to SequenceEqual over that length. The
 * pointer-based methods pin the arrays and check no bounds, so the length passed must not exceed
 * either array.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public static class HashComparers
{
	public static int ReadTypeSizeField(object instance)
	{
		// Reads the 32-bit value at byte offset 4 of the object's runtime type handle.
		return Marshal.ReadInt32(instance.GetType().TypeHandle.Value, 4);
	}

	public static unsafe int GetAlignmentRemainder(byte[] array)
	{
		fixed (byte* pointer = array)
		{
			// The pinned array's address modulo the vector width is 0 when the data starts on a
			// vector boundary.
			return (int)((long)pointer % Vector<byte>.Count);
		}
	}

	public static unsafe int CompareBytes(byte[] first, byte[] second, int length)
	{
		fixed (byte* left = first, right = second)
		{
			var leftWords = (ulong*)left;
			var rightWords = (ulong*)right;
			var wordCount = length / 8;
			var index = 0;
			// Equal leading words are skipped and bytes are compared from the first unequal word
			// on; for length 20 that means words 0 and 1, then bytes 16 to 19.
			while (index < wordCount && leftWords[index] == rightWords[index])
				index++;

			for (var i = index * 8; i < length; i++)
			{
				if (left[i] != right[i])
					return left[i] < right[i] ? -1 : 1;
			}
		}

		return 0;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool AreEqualByLength(byte[] first, byte[] second, int length)
	{
		return length switch
		{
			16 => Equals16Span(first, second),
			32 => Equals32Vector(first, second),
			20 => Equals20Span(first, second),
			_ => SpanEqualsLength(first, second, length)
		};
	}

	public static bool PrefixEquals(byte[] first, byte[] second)
	{
		// Only the shorter length is compared, so an empty array matches anything.
		for (var i = 0; i < first.Length && i < second.Length; i++)
		{
			if (first[i] != second[i]) return false;
		}

		return true;
	}

	public static unsafe bool Equals16(byte[] first, byte[] second)
	{
		if (first.Length < 16) throw new ArgumentException(StringTable.Get(1245));
		if (second.Length < 16) throw new ArgumentException(StringTable.Get(1246));

		fixed (byte* left = first, right = second)
		{
			var leftWords = (ulong*)left;
			var rightWords = (ulong*)right;
			return leftWords[0] == rightWords[0] && leftWords[1] == rightWords[1];
		}
	}

	public static unsafe bool Equals20(byte[] first, byte[] second)
	{
		if (first.Length < 20) throw new ArgumentException(StringTable.Get(1247));
		if (second.Length < 20) throw new ArgumentException(StringTable.Get(1248));

		fixed (byte* left = first, right = second)
		{
			var leftWords = (ulong*)left;
			var rightWords = (ulong*)right;
			if (leftWords[0] != rightWords[0] || leftWords[1] != rightWords[1]) return false;

			// The last four of the 20 bytes are read as one 32-bit value.
			return *(uint*)(left + 16) == *(uint*)(right + 16);
		}
	}

	public static unsafe bool Equals32(byte[] first, byte[] second)
	{
		if (first.Length < 32) throw new ArgumentException(StringTable.Get(1249));
		if (second.Length < 32) throw new ArgumentException(StringTable.Get(1250));

		fixed (byte* left = first, right = second)
		{
			var leftWords = (ulong*)left;
			var rightWords = (ulong*)right;
			return leftWords[3] == rightWords[3] && leftWords[2] == rightWords[2] &&
			       leftWords[1] == rightWords[1] && leftWords[0] == rightWords[0];
		}
	}

	public static bool Equals16Span(byte[] first, byte[] second)
	{
		var left = MemoryMarshal.Cast<byte, ulong>(first.AsSpan());
		var right = MemoryMarshal.Cast<byte, ulong>(second.AsSpan());
		// MemoryMarshal.Cast yields whole ulongs only, and the indexer throws if either array is
		// shorter than 16 bytes.
		return left[1] == right[1] && left[0] == right[0];
	}

	public static bool Equals20Span(byte[] first, byte[] second)
	{
		var leftBytes = first.AsSpan();
		var rightBytes = second.AsSpan();
		var leftInts = MemoryMarshal.Cast<byte, uint>(leftBytes);
		var rightInts = MemoryMarshal.Cast<byte, uint>(rightBytes);
		// uint index 4 is bytes 16 to 19, the tail the two ulongs leave out, and it is checked
		// first.
		if (leftInts[4] != rightInts[4]) return false;

		var leftWords = MemoryMarshal.Cast<byte, ulong>(leftBytes);
		var rightWords = MemoryMarshal.Cast<byte, ulong>(rightBytes);
		return leftWords[1] == rightWords[1] && leftWords[0] == rightWords[0];
	}

	public static bool Equals32Span(byte[] first, byte[] second)
	{
		var left = MemoryMarshal.Cast<byte, ulong>(first.AsSpan());
		var right = MemoryMarshal.Cast<byte, ulong>(second.AsSpan());
		return left[3] == right[3] && left[2] == right[2] && left[1] == right[1] && left[0] == right[0];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool Equals32Vector(byte[] first, byte[] second)
	{
		// Vector width depends on the hardware: one 32-byte vector or two 16-byte vectors cover
		// the hash, and other widths fall back to ulong spans.
		if (Vector<byte>.Count == 32)
		{
			return new Vector<byte>(first, 0) == new Vector<byte>(second, 0);
		}

		if (Vector<byte>.Count == 16)
		{
			return new Vector<byte>(first, 16) == new Vector<byte>(second, 16) &&
			       new Vector<byte>(first, 0) == new Vector<byte>(second, 0);
		}

		return Equals32Span(first, second);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool SpanCompareEqual(byte[] first, byte[] second)
	{
		// True only when both arrays have the same length and contents.
		return first.AsSpan().SequenceCompareTo(second.AsSpan()) == 0;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool SpanSequenceEqual(byte[] first, byte[] second)
	{
		return first.AsSpan().SequenceEqual(second.AsSpan());
	}

	public static bool SpanEqualsLength(byte[] first, byte[] second, int length)
	{
		return first.AsSpan(0, length).SequenceEqual(second.AsSpan(0, length));
	}

	public static unsafe int FindFirstDifference(byte[] first, byte[] second, int length)
	{
		fixed (byte* left = first, right = second)
		{
			var leftWords = (long*)left;
			var rightWords = (long*)right;
			var wordCount = length / 8;
			var index = 0;
			for (; index < wordCount; index++)
			{
				// This gives the start of the first unequal word, not the exact byte: a difference
				// at byte 11 returns 8. Only tail bytes report their exact index.
				if (leftWords[index] != rightWords[index]) return index * 8;
			}

			for (var i = index * 8; i < length; i++)
			{
				if (left[i] != right[i]) return i;
			}
		}

		// -8 means no difference was found.
		return -8;
	}

	[Obsolete("Use SequenceEqual instead")]
	public static int FindFirstMismatch(byte[] first, byte[] second, int length)
	{
		if (length > first.Length) throw new IndexOutOfRangeException(StringTable.Get(1251));
		if (length > second.Length) throw new IndexOutOfRangeException(StringTable.Get(1252));

		var vectorEnd = length / Vector<byte>.Count * Vector<byte>.Count;
		for (var offset = 0; offset < vectorEnd; offset += Vector<byte>.Count)
		{
			if (new Vector<byte>(first, offset) != new Vector<byte>(second, offset)) return offset;
		}

		for (var i = vectorEnd; i < length; i++)
		{
			if (first[i] != second[i]) return i;
		}

		// Equal input returns minus the vector width, for example -32 when Vector<byte>.Count is
		// 32.
		return -Vector<byte>.Count;
	}
}
