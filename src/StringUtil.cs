public static class StringUtil
{
	public static bool IsNullOrEmpty(string text) => string.IsNullOrEmpty(text);

	public static bool IsEmpty(this string text) => IsNullOrEmpty(text);

	public static bool HasNoValue(string text) => IsNullOrEmpty(text);

	public static bool IsUnset(string text) => IsNullOrEmpty(text);

	public static bool IsNotNullOrEmpty(string text) => !IsNullOrEmpty(text);

	public static bool IsFill(this string text) => IsNotNullOrEmpty(text);

	public static bool IsNotEmpty(string text) => IsNotNullOrEmpty(text);

	public static bool NotEmpty(string text) => IsNotNullOrEmpty(text);

	public static bool HasValue(string text) => IsNotNullOrEmpty(text);

	public static bool IsNeitherNullNorEmpty(string text) => IsNotNullOrEmpty(text);

	public static bool IsNullOrWhiteSpace(string text) => string.IsNullOrWhiteSpace(text);

	public static bool IsBlank(string text) => IsNullOrWhiteSpace(text);

	public static bool IsNotNullOrWhiteSpace(string text) => !IsNullOrWhiteSpace(text);

	public static bool HasText(string text) => IsNotNullOrWhiteSpace(text);

	public static bool IsNotBlank(string text) => IsNotNullOrWhiteSpace(text);

	public static string ToSafeString(object value) => value?.ToString() ?? string.Empty;

	public static string ToText(object value) => ToSafeString(value);

	public static string AsText(object value) => ToSafeString(value);

	public static string AsString(object value) => ToSafeString(value);

	public static string ToStringOrEmpty(object value) => ToSafeString(value);

	public static string EmptyIfNull(string text) => ToSafeString(text);

	public static string OrEmpty(string text) => ToSafeString(text);

	public static string TextOrEmpty(object value) => ToSafeString(value);

	public static string Normalize(string text) => ToSafeString(text).Trim();

	public static string FormatHeader(string text) => Normalize(text);

	public static string Trimmed(string text) => Normalize(text);

	public static string TrimOrEmpty(string text) => Normalize(text);

	public static string CleanPath(string path)
	{
		return string.Concat(ToSafeString(path).Where(c => !Path.GetInvalidPathChars().Contains(c)));
	}

	public static string GetFileName(string path) => Path.GetFileName(path);

	public static bool EqualsIgnoreCase(string first, string second) => string.Equals(first, second, StringComparison.OrdinalIgnoreCase);

	public static char LastChar(string text) => IsNullOrEmpty(text) ? '\0' : text[text.Length - 1];

	public static string TrimChar(string text, char trimChar) => text?.Trim(trimChar);

	public static string TrimEnd(string text, char trimChar) => text?.TrimEnd(trimChar);

	public static string FormatText(string format, params object[] args) => string.Format(format, args);

	public static string Format(string format, params object[] args) => FormatText(format, args);

	public static string FormatWith(string format, params object[] args) => FormatText(format, args);

	public static string FormatArgs(string format, params object[] args) => FormatText(format, args);

	public static string FormatNamed(string format, string name, string value) => format.Replace(name, value);

	public static string JoinAll(IEnumerable<string> values, string separator) => values == null ? string.Empty : string.Join(separator, values);

	public static string JoinWith(IEnumerable<string> values, string separator) => JoinAll(values, separator);

	public static string[] SplitBy(string text, string separator, string separator2, StringSplitOptions options) => text.Split(new[] { separator, separator2 }, options);

	public static string[] Split(this string text, char separator, StringSplitOptions options) => text.Split(new[] { separator }, options);

	public static bool ParseBool(string text, bool fallback) => bool.TryParse(text, out var value) ? value : fallback;

	public static int ParseInt(string text, int fallback) => int.TryParse(text, out var value) ? value : fallback;

	public static long ParseLong(string text, long fallback) => long.TryParse(text, out var value) ? value : fallback;
}
