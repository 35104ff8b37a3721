/*
 * Standalone helpers for version text, null-terminated char buffers, file version reports, array
 * lookup, stream positioning, disposal and reference swapping. No method keeps state, and each
 * works only on its arguments plus StringTable, Labels and ErrorLogger lookups.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

public static class CoreExtensions
{
	[VD] public static string VersionToString(Version? version)
	{
		if (version == null) { return string.Empty; }
		var fieldCount = 4;
		if (version.Revision == 0)
		{
			fieldCount--;
			if (version.Build == 0)
			{
				fieldCount--;
			}
		}
		return version.ToString(fieldCount);
	}

	/// <summary>バージョンをパースする</summary>
	[VD]
	public static Version ParseVersion(string text)
	{
		// With one or two dots, a StringTable suffix is appended before parsing. Blank text and a
		// parse failure both return new Version(), that is 0.0, and a failure is logged rather
		// than rethrown.
		if (StringUtil.IsNotBlank(text))
		{
			var dotCount = text.Count((i) => i == '.');

			//.NET6対応に変更。補われたいない物は補う
			if (dotCount == 1) { text += StringTable.Get(1364); }
			else if (dotCount == 2) { text += StringTable.Get(1365); }

			try
			{
				return new Version(text);
			}
			catch (Exception ex)
			{
				ErrorLogger.LogFailure(ex, StringTable.Get(1366));
			}
		}

		return new Version();
	}

	/// <summary>\0があるまでしか表示しない</summary>
	[VD]
	public static string FromNullTerminated(char[] chars)
	{
		var counter = 0;
		// Stops at the first '\0' or at the array end, so a buffer with no terminator is copied
		// whole.
		for (; counter < chars.Length && chars[counter] != '\0'; counter++) ;
		return new string(chars, 0, counter);
	}

	/// <summary>ファイルバージョンを出す</summary>
	[VD]
	public static string DescribeFileVersion(this FileVersionInfo fvi, string? extFormats)
	{
		// The lines are the file name, an optional Labels.meb extension line, a blank line, then
		// one labelled line per non-blank field. Language comes last and gets no trailing line
		// break.
		var sb = new StringBuilder(128);

		sb.AppendLine(fvi.FileName);
		if (StringUtil.IsNotBlank(extFormats))
		{
			sb.AppendLine("." + StringUtil.FormatWith(Labels.meb, extFormats));
		}
		sb.AppendLine();

		if (StringUtil.IsNotBlank(fvi.InternalName))
		{
			sb.Append(StringTable.Get(1367));
			sb.AppendLine(fvi.InternalName);
		}

		if (StringUtil.IsNotBlank(fvi.OriginalFilename))
		{
			sb.Append(StringTable.Get(1368));
			sb.AppendLine(fvi.OriginalFilename);
		}

		if (StringUtil.IsNotBlank(fvi.FileVersion))
		{
			sb.Append(StringTable.Get(1369));
			sb.AppendLine(fvi.FileVersion);
		}

		if (StringUtil.IsNotBlank(fvi.FileDescription))
		{
			sb.Append(StringTable.Get(1370));
			sb.AppendLine(fvi.FileDescription);
		}

		if (StringUtil.IsNotBlank(fvi.ProductName))
		{
			sb.Append(StringTable.Get(1371));
			sb.AppendLine(fvi.ProductName);
		}

		if (StringUtil.IsNotBlank(fvi.ProductVersion))
		{
			sb.Append(StringTable.Get(1372));
			sb.AppendLine(fvi.ProductVersion);
		}
		if (StringUtil.IsNotBlank(fvi.Language))
		{
			sb.Append(StringTable.Get(1373));
			sb.Append(fvi.Language);
		}

		return sb.ToString();
	}

	/// <summary>一致判定</summary>
	[VD]
	public static bool IsSameReference(this object a, object b)
	{
		return ReferenceEquals(a, b);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool Contains<T>(this T[] array, T value) => Array.IndexOf(array, value) >= 0;
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static int IndexOfItem<T>(this T[] array, T value) => Array.IndexOf(array, value);
	[VD]
	public static void SeekTo(this Stream stream, long position)
	{
		if (stream.Position != position) { stream.Position = position; }
	}

#pragma warning disable CS8604  // Null 参照引数の可能性があります。
	/// <summary>
	/// Always returns null, so one statement both disposes and clears a field: field =
	/// field.DisposeAndNull();
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static T? DisposeAndNull<T>(this T? disposable) where T : class, IDisposable { disposable?.Dispose(); return default; }
#pragma warning restore CS8604  // Null 参照引数の可能性があります。

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static object GetSyncRoot(this ICollection collection) => collection.SyncRoot;

	/// <summary>
	/// A plain read followed by a write, not an atomic exchange. It returns the value the location
	/// held before.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static T Swap<T>(ref T location, T newValue) where T : class
	{
		var previous = location;
		location = newValue;
		return previous;
	}
}
