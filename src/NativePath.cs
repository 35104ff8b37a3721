/// <summary>
/// Wraps a path string with helpers over System.IO.Path; many members are aliases that forward to
/// one method, such as FromString, GetPath or Combine. A null or empty path is not valid, reads
/// back as an empty string and has length zero. Compare, and so IsSameAs, ignores case only where
/// the directory separator is a backslash.
/// </summary>
public readonly struct NativePath
{
	public static readonly string SeparatorString = Path.DirectorySeparatorChar.ToString();

	public static readonly string VolumeSuffix = Path.VolumeSeparatorChar.ToString();

	/// <summary>
	/// Where the separator is a backslash, "C:\A" and "c:\a" compare equal; elsewhere case counts.
	/// </summary>
	private static readonly StringComparison Comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

	private readonly string path;

	private NativePath(string path)
	{
		this.path = path;
	}

	public bool IsValid => !string.IsNullOrEmpty(path);

	public int Length => path?.Length ?? 0;

	public static NativePath FromString(string path) => new NativePath(path);

	public static NativePath FromText(string path) => FromString(path);

	public static NativePath From(string path) => FromString(path);

	public static NativePath FromPath(string path) => FromString(path);

	/// <summary>
	/// Null or empty input is kept as it is, since Path.GetFullPath throws on it.
	/// </summary>
	public static NativePath Normalize(string path) => FromString(string.IsNullOrEmpty(path) ? path : Path.GetFullPath(path));

	public static NativePath GetTempFolder() => FromString(Path.GetTempPath());

	public static NativePath TEMP() => GetTempFolder();

	public static string GetPath(NativePath path) => path.path ?? string.Empty;

	public static string ToText(NativePath path) => GetPath(path);

	public static string ToPathString(NativePath path) => GetPath(path);

	public static string PathOf(NativePath path) => GetPath(path);

	public static string GetFullPath(NativePath path) => Path.GetFullPath(GetPath(path));

	public static string Resolve(NativePath path) => GetFullPath(path);

	public static string GetDirectory(NativePath path) => GetFullPath(path);

	public static int Compare(NativePath first, NativePath second) => string.Compare(GetPath(first), GetPath(second), Comparison);

	public static string Join(string folder, string name) => Path.Combine(folder, name);

	public static string Join(NativePath folder, string name) => Join(GetPath(folder), name);

	public static string GetParent(string path, bool longPath) => GetDirectoryName(path, longPath);

	/// <summary>
	/// Path.GetDirectoryName returns null for a root such as "C:\", which becomes an empty string
	/// before the prefix step.
	/// </summary>
	public static string GetDirectoryName(string path, bool longPath) => AddPrefix(Path.GetDirectoryName(path) ?? string.Empty, longPath);

	public static string GetParentFolder(string path, bool longPath) => GetDirectoryName(path, longPath);

	public static string GetFileName(string path) => Path.GetFileName(path);

	public static string BaseDrive(string path) => Path.GetPathRoot(path);

	/// <summary>
	/// Example with a backslash separator: "C:\dir" becomes "C:\dir\", while "C:\dir\" comes back
	/// unchanged.
	/// </summary>
	public static string GetFullNameWithEndSeparator(string path) => path.EndsWith(SeparatorString) ? path : path + SeparatorString;

	/// <summary>
	/// Trims whitespace first, then double quotes at either end; null gives an empty string.
	/// </summary>
	public static string Clean(string path) => path?.Trim().Trim('"') ?? string.Empty;

	public static string TrimQuotes(string path) => Clean(path);

	/// <summary>
	/// Applies only on backslash systems and to paths not already starting with two backslashes:
	/// with longPath, "C:\x" becomes "\\?\C:\x", while "\\server\share" is left as it is.
	/// </summary>
	private static string AddPrefix(string path, bool longPath) => longPath && Path.DirectorySeparatorChar == '\\' && !path.StartsWith(@"\\") ? @"\\?\" + path : path;

	public NativePath Combine(string name) => FromString(Path.Combine(GetPath(this), name));

	public NativePath CombineWith(string name) => Combine(name);

	public NativePath Join(string name) => Combine(name);

	public NativePath GetParent(bool longPath = false) => FromString(GetParent(GetPath(this), longPath));

	public NativePath GetParentPath() => GetParent();

	public NativePath GetFileName() => FromString(GetFileName(GetPath(this)));

	public NativePath GetName() => GetFileName();

	public string GetFullName(bool longPath) => AddPrefix(GetFullPath(this), longPath);

	public string GetFullLinkName() => ToText(PathResolver.ResolveFinalPath(this));

	public bool IsSameAs(NativePath other) => Compare(this, other) == 0;

	public override string ToString() => GetPath(this);
}
