using System.Runtime.CompilerServices;
using System.Text;
using DuplicateSearcher.Enums;

public readonly struct FileHash : IEquatable<FileHash>
{
	public static FileHash Empty = new FileHash(null);

	private readonly byte[] bytes;

	public FileHash(byte[] value)
	{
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

	public static FileHash Create(byte[] arg0)
	{
		return new FileHash(arg0);
	}

	public static bool operator ==(FileHash arg0, FileHash arg1)
	{
		return BytesEqual(arg0.bytes, arg1.bytes);
	}

	public static bool operator !=(FileHash arg0, FileHash arg1)
	{
		return !(arg0 == arg1);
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

		return bytes[3] << 24 | bytes[2] << 16 | bytes[1] << 8 | bytes[0];
	}

	private static bool BytesEqual(byte[] arg0, byte[] arg1)
	{
		if (arg0 == arg1) return true;
		if (arg0 == null || arg1 == null || arg0.Length != arg1.Length || arg0.Length < 1 || arg0[0] != arg1[0]) return false;

		return HashComparers.AreEqualByLength(arg0, arg1, arg0.Length);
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
