using System.IO;
using System.Text;

public static class RegexHelpers
{
	/// <summary>ワイルドカードをエスケープする</summary>
	[VD]
	public static string ToRegexPattern(string val)
	{
		var jo = new char[] { '\\', '(', ')', '[', '{', '^', '$', '+', '.', '<', '>' };

		var sb = new StringBuilder(val.Length * 2);
		foreach (var item in val)
		{
			if (item == '*')
			{
				sb.Append(StringTable.gab(1362));
			}
			else if (item == '?')
			{
				sb.Append('.');
			}
			else if (jo.Contains(item))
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
	public static int ReadFully(this Stream xsrVal, byte[] byteval, int arrLen)
	{
		var kp = xsrVal.Read(byteval, 0, arrLen);

		while (kp > 0 && kp < arrLen)
		{
			var just = xsrVal.Read(byteval, kp, arrLen - kp);
			if (just <= 0) { break; }
			kp += just;
		}

		return kp;
	}

	/// <summary>ファイルストリームから読み込む</summary>
	[VD]
	public static int ReadFullyAt(this Stream xsrVal, byte[] byteval, int offs, int arrLen)
	{
		var kp = xsrVal.Read(byteval, offs, arrLen);

		while (kp > 0 && kp < arrLen)
		{
			var just = xsrVal.Read(byteval, kp + offs, arrLen - kp);
			if (just <= 0) { break; }
			kp += just;
		}

		return kp;
	}
}
