/*
 * Prefix tests, formatted lines and last-character access for StringBuilder. The append helpers
 * return the same builder so that calls can chain.
 */
using System;
using System.Text;

public static class StringBuilderExtensions
{
	[VD] public static bool StartsWithText(this StringBuilder sb, string str)
	{
		// A null builder gives false, while a null or empty str gives true. Otherwise characters
		// are compared from index 0.
		if (sb == null) { return false; }

		if (str != null)
		{
			if (sb.Length < str.Length) { return false; }

			int j;
			for (j = 0; j < str.Length; j++)
			{
				if (sb[j] != str[j])
				{
					return false;
				}
			}
		}

		return true;
	}

	[VD] public static StringBuilder AppendFormatLine(this StringBuilder sb, string format, object arg0, object? arg1 = null, object? arg2 = null)
	{
		sb.AppendFormat(format, arg0, arg1, arg2);
		sb.AppendLine();
		return sb;
	}

	[VD] public static StringBuilder AppendFormatLineProvider(this StringBuilder sb, IFormatProvider? provider, string format, params object?[] args)
	{
		sb.AppendFormat(provider, format, args);
		sb.AppendLine();
		return sb;
	}

	[VD] public static StringBuilder AppendFormatLineParams(this StringBuilder sb, string format, params object?[] args)
	{
		sb.AppendFormat(format, args);
		sb.AppendLine();
		return sb;
	}

	/// <summary>
	/// An empty builder yields '\0', which looks the same as a real trailing '\0'.
	/// </summary>
	[VD] public static char LastChar(this StringBuilder sb) { return sb.Length == 0 ? '\0' : sb[sb.Length - 1]; }
}
