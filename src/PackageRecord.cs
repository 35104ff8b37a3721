/*
 * Builds a PackageRecord from an XML element whose data sits in short attribute names. FromXml
 * reads each attribute as text, turns numbers, flags and the kind into typed values with
 * fallbacks, uses ParseDate for the timestamp, and copies everything into a new record. ToString
 * prints a short one-line summary.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

public sealed class PackageRecord
{
    public enum RecordKind
    {
        Data,
        App,
        Auto
    }

    public string ElementName = string.Empty;
    public string FileName = string.Empty;
    public string LocalFileName = string.Empty;
    public string Branch = string.Empty;
    public string Version = string.Empty;
    public long Size;
    public string Sha1 = string.Empty;
    public DateTime Timestamp;
    public bool IsMonitored;
    public bool IsObsolete;
    public bool IsForced;
    public bool SkipIfMissing;
    public string Url = string.Empty;
    /// <summary>
    /// Holds 1 only for records made with new; FromXml always overwrites it, passing -1 as the
    /// fallback when the seen attribute cannot be parsed.
    /// </summary>
    public long FileSize = 1;
    public RecordKind Kind;

    public static PackageRecord? FromXml(XElement? element)
    {
        if (element == null)
        {
            return null;
        }

        string? fileName = XmlHelper.GetValue(element.Attribute("p"), null);
        // Without a usable p attribute no record is built, so callers must handle a null result as
        // well as a null element.
        if (StringUtil.IsNullOrEmpty(fileName))
        {
            return null;
        }

        string? localFileName = XmlHelper.GetValue(element.Attribute("s1"), null);
        string? branch = XmlHelper.GetValue(element.Attribute("s256"), null);
        string? version = XmlHelper.GetValue(element.Attribute("ver"), null);
        long size = StringUtil.ParseLong(XmlHelper.GetValue(element.Attribute("size"), null), -1);
        string? sha1 = XmlHelper.GetValue(element.Attribute("date"), null);
        bool isMonitored = StringUtil.ParseBool(XmlHelper.GetValue(element.Attribute("mon"), null), false);
        bool isObsolete = StringUtil.ParseBool(XmlHelper.GetValue(element.Attribute("dont"), null), false);
        bool isForced = StringUtil.ParseBool(XmlHelper.GetValue(element.Attribute("mir"), null), false);
        bool skipIfMissing = StringUtil.ParseBool(XmlHelper.GetValue(element.Attribute("scan"), null), false);
        DateTime timestamp = ParseDate(XmlHelper.GetValue(element.Attribute("mt"), null));
        string? url = XmlHelper.GetValue(element.Attribute("arch"), null);
        long fileSize = StringUtil.ParseLong(XmlHelper.GetValue(element.Attribute("seen"), null), -1);
        // The integer is cast straight to the enum: 0 is Data, 1 is App, 2 is Auto, and 0 is the
        // fallback value.
        var kind = (RecordKind)StringUtil.ParseInt(XmlHelper.GetValue(element.Attribute("h"), null), 0);
        string? elementName = element.Name.LocalName;

        // A blank or missing s1 falls back to the file name, so LocalFileName is never empty in a
        // record built here.
        if (StringUtil.IsNullOrWhiteSpace(localFileName))
        {
            localFileName = fileName;
        }

        var record = new PackageRecord();
        record.ElementName = elementName;
        record.FileName = fileName;
        record.LocalFileName = localFileName ?? string.Empty;
        record.Branch = branch ?? string.Empty;
        record.Version = version ?? string.Empty;
        record.Size = size;
        record.Sha1 = sha1 ?? string.Empty;
        record.IsMonitored = isMonitored;
        record.IsObsolete = isObsolete;
        record.IsForced = isForced;
        record.Timestamp = timestamp;
        record.SkipIfMissing = skipIfMissing;
        record.Url = url ?? string.Empty;
        record.FileSize = fileSize;
        record.Kind = kind;
        return record;
    }

    private static DateTime ParseDate(string? text)
    {
        // Only these two exact layouts are accepted, read with the invariant culture; blank or
        // otherwise formatted text gives default(DateTime), which is DateTime.MinValue.
        if (!StringUtil.IsBlank(text) && DateTime.TryParseExact(text, new[] { "yyyy-MM-dd HH:mm:ss.fff", "yyyyMMddHHmmss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return date;
        }

        return default;
    }

    public override string ToString()
    {
        return $"'{FileName}' {Size} {Timestamp} Version={Version} [{ElementName}] Sha1={Sha1}";
    }
}
