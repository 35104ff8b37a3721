/*
 * Interprets a string-to-string dictionary of token fields: two required keys, invariant-culture
 * exact-format dates, expiry, kind and a flag. IsValid combines HasRequiredKeys with IsExpired,
 * and HasFlagSet and IsPersistent build on IsValid and IsSessionKind. Beyond the entries, the only
 * state is a lazily cached Guid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


public sealed class TokenRecord : Dictionary<string, string>
{
    /// <summary>
    /// Stays Guid.Empty until GetGuid parses the id entry; an id that parses to Guid.Empty is
    /// reparsed on every call.
    /// </summary>
    private Guid cachedGuid;


    public TokenRecord(IDictionary<string, string> param)
        : base(param)
    {
    }


    public bool HasRequiredKeys()
    {
        return this.ContainsKey(StringTable.Get(1852))
            && this.ContainsKey(StringTable.Get(1853));
    }
    public bool IsValid()
    {
        return this.HasRequiredKeys()
            && !this.IsExpired();
    }
    public string GetIssuedText()
    {
        return DictionaryExtensions
            .GetValueOrNull<string, string>(this, StringTable.Get(1859))!;
    }
    public string GetExpiryText()
    {
        return DictionaryExtensions
            .GetValueOrNull<string, string>(this, StringTable.Get(1854))!;
    }
    /// <summary>
    /// Missing required keys, an empty value or text not matching the one exact format all give
    /// DateTime.MaxValue, so such a record never expires by date in IsExpired.
    /// </summary>
    public DateTime GetExpiry()
    {
        if (this.HasRequiredKeys())
        {
            string expirationDate = this.GetExpiryText();
            if (StringUtil.IsNotNullOrEmpty(expirationDate)
                && DateTime.TryParseExact(
                    expirationDate, StringTable.Get(1431),
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out DateTime date))
            {
                return date;
            }
        }
        return DateTime.MaxValue;
    }
    public DateTime? GetIssued()
    {
        if (this.HasRequiredKeys())
        {
            string creationDate = this.GetIssuedText();
           
            // Tries three exact formats; unlike GetExpiry, a failure returns null rather than a
            // sentinel date.
            if (StringUtil.IsNotNullOrEmpty(creationDate)
                && DateTime.TryParseExact(
                    creationDate,
                    new string[]
                    {
                    StringTable.Get(1860),
                    StringTable.Get(1431),
                    StringTable.Get(1432)
                    },
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out DateTime date))
            {
                return date;
            }
        }
        return null;
    }
    /// <summary>
    /// True when the parsed expiry is earlier than the local current time, or when the entry keyed
    /// by StringTable entry 1861 exists at all, whatever its value.
    /// </summary>
    public bool IsExpired()
    {
        if (this.GetExpiry() < DateTime.Now
            || this.ContainsKey(
                key: StringTable.Get(1861)))
        {
            return true;
        }
        return false;
    }
    public bool IsStale()
    {
        return this.IsExpired();
    }
    public string GetKindText()
    {
        return DictionaryExtensions
            .GetValueOrNull<string, string>(this, StringTable.Get(1853))!;
    }
    public bool IsSessionKind()
    {
        string type = this.GetKindText();
        return type == StringTable.Get(1862)
            || type == StringTable.Get(1863);
    }
    /// <summary>
    /// Invalid records give false and non-session kinds give true; session kinds give true only
    /// when the entry keyed by StringTable entry 1087 is exactly "1", so a missing entry or "true"
    /// gives false.
    /// </summary>
    public bool HasFlagSet()
    {
        if (!this.IsValid())
        {
            return false;
        }
        if (this.IsSessionKind())
        {
            string key = StringTable.Get(1087);
            if (this.ContainsKey(key))
            {
                return this[key] == "1";
            }
        }
        else
        {
            return true;
        }
        return false;
    }
    public bool IsPersistent()
    {
        if (!this.IsValid())
        {
            return false;
        }
        return !this.IsSessionKind();
    }
    public string GetScope()
    {
        return DictionaryExtensions.GetValueOrFallback<string, string>(
            this,
            StringTable.Get(1864),
            string.Empty)!;
    }
    public Guid GetGuid()
    {
        if (this.cachedGuid == Guid.Empty
            && this.ContainsKey(
                key: StringTable.Get(1852)))
        {
            // new Guid throws FormatException when the stored text is not a valid Guid.
            this.cachedGuid = new Guid(
                this[StringTable.Get(1852)]);
        }
        return this.cachedGuid;
    }
    public string GetIdText()
    {
        return DictionaryExtensions
            .GetValueOrNull<string, string>(this, StringTable.Get(1852))!;
    }
    public string? GetValue(
        string? key)
    {
        return DictionaryExtensions
            .GetValueOrNull<string, string>(this, key!);
    }
    public bool TryGetNonEmpty(
        string? key,
        out string? value)
    {
        // A null or empty key returns false with a null value before the lookup, because
        // Dictionary.TryGetValue throws on a null key.
        if (StringUtil.IsNullOrEmpty(key))
        {
            value = null;
            return false;
        }
        return this.TryGetValue(
            key!, out value);
    }


}
