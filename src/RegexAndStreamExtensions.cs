/*
 * Turns wildcard text into regular expression text, and reads streams until a requested byte count
 * is filled.
 */
using System.IO;
using System.Text;

public static class RegexHelpers
{
	/// <summary>ワイルドカードをエスケープする</summary>
	[VD]
	public static string ToRegexPattern(string val)
	{
		// '?' becomes '.', listed metacharacters get a backslash, '*' becomes a StringTable entry,
		// and every other character is kept, so "a.b?" becomes "a\.b.".
		var specialChars = new char[] { '\\', '(', ')', '[', '{', '^', '$', '+', '.', '<', '>' };

		var sb = new StringBuilder(val.Length * 2);
		foreach (var item in val)
		{
			if (item == '*')
			{
				sb.Append(StringTable.Get(1362));
			}
			else if (item == '?')
			{
				sb.Append('.');
			}
			else if (specialChars.Contains(item))
			{
				sb.Append('\\');
				sb.Append(item);
			}
			else
			{
				sb.Append(item);
			}
		}

		return sb.ToString();
	}
}

public static class StreamExtensions
{
	/// <summary>ファイルストリームから読み込む</summary>
	[VD]
	public static int ReadFully(this Stream stream, byte[] buffer, int count)
	{
		// Stream.Read may return fewer bytes than asked for, so reading repeats until count is
		// reached or a read returns 0. A first read of 0 ends it at once.
		var total = stream.Read(buffer, 0, count);

		while (total > 0 && total < count)
		{
			var read = stream.Read(buffer, total, count - total);
			if (read <= 0) { break; }
			total += read;
		}

		return total;
	}

	/// <summary>ファイルストリームから読み込む</summary>
	[VD]
	public static int ReadFullyAt(this Stream stream, byte[] buffer, int offset, int count)
	{
		// The same loop, except each later read lands at offset + total.
		var total = stream.Read(buffer, offset, count);

		while (total > 0 && total < count)
		{
			var read = stream.Read(buffer, total + offset, count - total);
			if (read <= 0) { break; }
			total += read;
		}

		return total;
	}
}
