/*
 * Wraps a hash's bytes as an immutable value, infers the algorithm from a length of 16, 20 or 32
 * bytes, and compares through HashComparers.
 */
using System.Runtime.CompilerServices;
using System.Text;
using DuplicateSearcher.Enums;

public readonly struct FileHash : IEquatable<FileHash>
{
	public static FileHash Empty = new FileHash(null);

	private readonly byte[] bytes;

	public FileHash(byte[] value)
	{
		// Null becomes an empty array, so Length works on any constructed hash, though a default
		// struct still holds null.
		bytes = value ?? Array.Empty<byte>();
	}

	public bool HasValue
	{
		get
		{
			var value = bytes;
			return value != null && value.Length > 0;
		}
	}

	public int Length => bytes.Length;

	public HashAlg Algorithm => Length switch
	{
		16 => HashAlg.XxHash128,
		20 => HashAlg.SHA1,
		32 => HashAlg.SHA256,
		_ => HashAlg.None
	};

	public static FileHash Create(byte[] value)
	{
		return new FileHash(value);
	}

	public static bool operator ==(FileHash left, FileHash right)
	{
		return BytesEqual(left.bytes, right.bytes);
	}

	public static bool operator !=(FileHash left, FileHash right)
	{
		return !(left == right);
	}

	public override bool Equals(object obj)
	{
		if (obj is not FileHash other) return false;

		return other == this;
	}

	public bool Equals(FileHash other)
	{
		return this == other;
	}

	public override int GetHashCode()
	{
		if (bytes == null || bytes.Length < 4) return 0;

		// The first four bytes form the hash code little-endian, so 01 02 03 04 gives 0x04030201;
		// shorter arrays give 0.
		return bytes[3] << 24 | bytes[2] << 16 | bytes[1] << 8 | bytes[0];
	}

	private static bool BytesEqual(byte[] left, byte[] right)
	{
		if (left == right) return true;
		// Different lengths, empty arrays and an unequal first byte are rejected cheaply before
		// the length-specific comparison.
		if (left == null || right == null || left.Length != right.Length || left.Length < 1 || left[0] != right[0]) return false;

		return HashComparers.AreEqualByLength(left, right, left.Length);
	}

	public override string ToString()
	{
		if (bytes == null) return string.Empty;

		var stringBuilder = new StringBuilder(bytes.Length * 2 + 5);
		stringBuilder.Append(Algorithm.ToString());
		stringBuilder.Append(": ");
		foreach (var b in bytes)
		{
			stringBuilder.Append(b.ToString("X2"));
		}

		return stringBuilder.ToString();
	}
}
