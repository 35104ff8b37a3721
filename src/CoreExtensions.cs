using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

public static class CoreExtensions
{
	[VD] public static string VersionToString(Version? ses)
	{
		if (ses == null) { return string.Empty; }
		var rv = 4;
		if (ses.Revision == 0)
		{
			rv--;
			if (ses.Build == 0)
			{
				rv--;
			}
		}
		return ses.ToString(rv);
	}

	/// <summary>バージョンをパースする</summary>
	[VD]
	public static Version ParseVersion(string ses)
	{
		if (StringUtil.IsNotBlank(ses))
		{
			var cco = ses.Count((i) => i == '.');

			//.NET6対応に変更。補われたいない物は補う
			if (cco == 1) { ses += StringTable.gab(1364); }
			else if (cco == 2) { ses += StringTable.gab(1365); }

			try
			{
				return new Version(ses);
			}
			catch (Exception ex)
			{
				ErrorLogger.LogFailure(ex, StringTable.gab(1366));
			}
		}

		return new Version();
	}

	/// <summary>\0があるまでしか表示しない</summary>
	[VD]
	public static string FromNullTerminated(char[] ies)
	{
		var counter = 0;
		for (; counter < ies.Length && ies[counter] != '\0'; counter++) ;
		return new string(ies, 0, counter);
	}

	/// <summary>ファイルバージョンを出す</summary>
	[VD]
	public static string DescribeFileVersion(this FileVersionInfo fvi, string? extFormats)
	{
		var sb = new StringBuilder(128);

		sb.AppendLine(fvi.FileName);
		if (StringUtil.IsNotBlank(extFormats))
		{
			sb.AppendLine("." + StringUtil.FormatWith(Labels.meb, extFormats));
		}
		sb.AppendLine();

		if (StringUtil.IsNotBlank(fvi.InternalName))
		{
			sb.Append(StringTable.gab(1367));
			sb.AppendLine(fvi.InternalName);
		}

		if (StringUtil.IsNotBlank(fvi.OriginalFilename))
		{
			sb.Append(StringTable.gab(1368));
			sb.AppendLine(fvi.OriginalFilename);
		}

		if (StringUtil.IsNotBlank(fvi.FileVersion))
		{
			sb.Append(StringTable.gab(1369));
			sb.AppendLine(fvi.FileVersion);
		}

		if (StringUtil.IsNotBlank(fvi.FileDescription))
		{
			sb.Append(StringTable.gab(1370));
			sb.AppendLine(fvi.FileDescription);
		}

		if (StringUtil.IsNotBlank(fvi.ProductName))
		{
			sb.Append(StringTable.gab(1371));
			sb.AppendLine(fvi.ProductName);
		}

		if (StringUtil.IsNotBlank(fvi.ProductVersion))
		{
			sb.Append(StringTable.gab(1372));
			sb.AppendLine(fvi.ProductVersion);
		}
		if (StringUtil.IsNotBlank(fvi.Language))
		{
			sb.Append(StringTable.gab(1373));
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

	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool Contains<T>(this T[] itrs, T val) => Array.IndexOf(itrs, val) >= 0;
	[MethodImpl(MethodImplOptions.AggressiveInlining)] public static int IndexOfItem<T>(this T[] itrs, T val) => Array.IndexOf(itrs, val);
	[VD]
	public static void SeekTo(this Stream sr, long setPosition)
	{
		if (sr.Position != setPosition) { sr.Position = setPosition; }
	}

#pragma warning disable CS8604  // Null 参照引数の可能性があります。
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static T? DisposeAndNull<T>(this T? fx) where T : class, IDisposable { fx?.Dispose(); return default; }
#pragma warning restore CS8604  // Null 参照引数の可能性があります。

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static object GetSyncRoot(this ICollection fx) => fx.SyncRoot;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static T Swap<T>(ref T value, T val) where T : class
	{
		var tmp = value;
		value = val;
		return tmp;
	}
}
