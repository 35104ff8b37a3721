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
    public long FileSize = 1;
    public RecordKind Kind;

    public static PackageRecord? FromXml(XElement? element)
    {
        if (element == null)
        {
            return null;
        }

        string? s1 = XmlHelper.GetValue(element.Attribute((XName)"p"), null);
        if (StringUtil.IsNullOrEmpty(s1))
        {
            return null;
        }

        string? s2 = XmlHelper.GetValue(element.Attribute((XName)"s1"), null);
        string? s3 = XmlHelper.GetValue(element.Attribute((XName)"s256"), null);
        string? s4 = XmlHelper.GetValue(element.Attribute((XName)"ver"), null);
        long l = StringUtil.ParseLong(XmlHelper.GetValue(element.Attribute((XName)"size"), null), -1);
        string? s5 = XmlHelper.GetValue(element.Attribute((XName)"date"), null);
        bool b1 = StringUtil.ParseBool(XmlHelper.GetValue(element.Attribute((XName)"mon"), null), false);
        bool b2 = StringUtil.ParseBool(XmlHelper.GetValue(element.Attribute((XName)"dont"), null), false);
        bool b3 = StringUtil.ParseBool(XmlHelper.GetValue(element.Attribute((XName)"mir"), null), false);
        bool b4 = StringUtil.ParseBool(XmlHelper.GetValue(element.Attribute((XName)"scan"), null), false);
        DateTime dt = ParseDate(XmlHelper.GetValue(element.Attribute((XName)"mt"), null));
        string? s6 = XmlHelper.GetValue(element.Attribute((XName)"arch"), null);
        long l2 = StringUtil.ParseLong(XmlHelper.GetValue(element.Attribute((XName)"seen"), null), -1);
        var n = (RecordKind)StringUtil.ParseInt(XmlHelper.GetValue(element.Attribute((XName)"h"), null), 0);
        string? s7 = element.Name.LocalName;

        if (StringUtil.IsNullOrWhiteSpace(s2))
        {
            s2 = s1;
        }

        var r = new PackageRecord();
        r.ElementName = s7;
        r.FileName = s1;
        r.LocalFileName = s2 ?? string.Empty;
        r.Branch = s3 ?? string.Empty;
        r.Version = s4 ?? string.Empty;
        r.Size = l;
        r.Sha1 = s5 ?? string.Empty;
        r.IsMonitored = b1;
        r.IsObsolete = b2;
        r.IsForced = b3;
        r.Timestamp = dt;
        r.SkipIfMissing = b4;
        r.Url = s6 ?? string.Empty;
        r.FileSize = l2;
        r.Kind = n;
        return r;
    }

    private static DateTime ParseDate(string? dts)
    {
        if (!StringUtil.IsBlank(dts) && DateTime.TryParseExact(dts, new[] { "yyyy-MM-dd HH:mm:ss.fff", "yyyyMMddHHmmss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
        {
            return d;
        }

        return default;
    }

    public override string ToString()
    {
        return $"'{FileName}' {Size} {Timestamp} Version={Version} [{ElementName}] Sha1={Sha1}";
    }
}
