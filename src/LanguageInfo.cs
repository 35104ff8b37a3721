using System;
using System.Globalization;

/// <summary>
/// Version and date of a translation file, read from its metadata keys.
/// </summary>
internal sealed class LanguageInfo
{
    public LanguageInfo(string? sourceFile, string name, string? languageCode, string? version, string? date)
    {
        if (Version.TryParse(version, out Version? parsedVersion))
            Version = parsedVersion;
        if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsedDate))
            Timestamp = parsedDate;
    }

    /// <summary>
    /// The file's version, or null when it has none.
    /// </summary>
    public Version? Version { get; }

    /// <summary>
    /// The file's date, or DateTime.MinValue when it has none.
    /// </summary>
    public DateTime Timestamp { get; }
}
