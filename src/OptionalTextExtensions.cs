/*
 * Extension methods turn an OptionalText into presence checks, a span, a string or null, numbers,
 * dates and formatted strings. Every parser passes the text through OptionalText.ToText and a
 * framework TryParse, so bad or out-of-range input becomes null or a caller-supplied fallback
 * instead of an exception. The parsers without a Culture suffix call their Culture variants with
 * InvariantCulture. The non-nullable helpers wrap the nullable ones with GetValueOrDefault. The
 * Format helpers use the text itself as a composite format string.
 */
using System;
using System.Globalization;

public static class OptionalTextExtensions
{
    public static bool IsPresent(this OptionalText text)
    {
        return text.HasValue;
    }

    /// <summary>
    /// Without parentheses, text.IsEmpty binds to the instance property, so this method does not
    /// call itself.
    /// </summary>
    public static bool IsEmpty(this OptionalText text)
    {
        return text.IsEmpty;
    }

    public static ReadOnlySpan<char> AsCharSpan(this OptionalText text)
    {
        return text.Value.AsSpan();
    }

    public static OptionalText ToOptionalText(this string value)
    {
        return new OptionalText(value);
    }

    /// <summary>
    /// Returns null when the text has no value, so callers can tell that case apart from whatever
    /// ToString would produce.
    /// </summary>
    public static string ToStringOrNull(this OptionalText text)
    {
        string result;
        if (text.HasValue)
        {
            result = text.ToString();
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Other is returned as it is, even when it has no value either.
    /// </summary>
    public static OptionalText OrElseText(this OptionalText text, OptionalText other)
    {
        OptionalText result;
        if (text.HasValue)
        {
            result = text;
        }
        else
        {
            result = other;
        }
        return result;
    }

    /// <summary>
    /// NumberStyles.Integer allows surrounding whitespace and a leading sign but no group
    /// separators. So " -42 " gives -42, while "1,000" or a number beyond int range gives null. A
    /// null string from ToText also makes TryParse fail.
    /// </summary>
    public static int? ToNullableInt(this OptionalText text)
    {
        int value;
        int? result;
        if (int.TryParse(OptionalText.ToText(text), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            result = new int?(value);
        }
        else
        {
            result = null;
        }
        return result;
    }

    public static long? ToNullableLong(this OptionalText text)
    {
        long value;
        long? result;
        if (long.TryParse(OptionalText.ToText(text), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            result = new long?(value);
        }
        else
        {
            result = null;
        }
        return result;
    }

    public static double? ToNullableDouble(this OptionalText text)
    {
        return text.ToNullableDoubleCulture(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Float plus AllowThousands accepts a decimal point, an exponent and group separators. With
    /// the invariant culture, "1,234.5" parses as 1234.5 and "1e3" as 1000. The provider decides
    /// which characters count as separators.
    /// </summary>
    public static double? ToNullableDoubleCulture(this OptionalText text, IFormatProvider provider)
    {
        double value;
        double? result;
        if (double.TryParse(OptionalText.ToText(text), NumberStyles.Float | NumberStyles.AllowThousands, provider, out value))
        {
            result = new double?(value);
        }
        else
        {
            result = null;
        }
        return result;
    }

    public static decimal? ToNullableDecimal(this OptionalText text)
    {
        return text.ToNullableDecimalCulture(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// NumberStyles.Any also admits currency symbols and parentheses, so "(12.50)" parses as
    /// -12.50.
    /// </summary>
    public static decimal? ToNullableDecimalCulture(this OptionalText text, IFormatProvider provider)
    {
        decimal value;
        decimal? result;
        if (decimal.TryParse(OptionalText.ToText(text), NumberStyles.Any, provider, out value))
        {
            result = new decimal?(value);
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// This overload parses with the current thread culture, so the order of day and month depends
    /// on that culture. On failure it returns the fallback, whereas the exact variants return null.
    /// </summary>
    public static DateTime? ToNullableDateTime(this OptionalText text, DateTime? fallback = null)
    {
        DateTime value;
        DateTime? result;
        if (DateTime.TryParse(OptionalText.ToText(text), out value))
        {
            result = new DateTime?(value);
        }
        else
        {
            result = fallback;
        }
        return result;
    }

    /// <summary>
    /// A null provider makes TryParseExact use the current culture, and the whole text must match
    /// the format.
    /// </summary>
    public static DateTime? ToNullableDateTimeExact(this OptionalText text, string format, DateTimeStyles styles = DateTimeStyles.None, IFormatProvider provider = null)
    {
        DateTime value;
        DateTime? result;
        if (DateTime.TryParseExact(OptionalText.ToText(text), format, provider, styles, out value))
        {
            result = new DateTime?(value);
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// The text is accepted if it matches any one of the given formats.
    /// </summary>
    public static DateTime? ToNullableDateTimeFormats(this OptionalText text, string[] formats, DateTimeStyles styles = DateTimeStyles.None, IFormatProvider provider = null)
    {
        DateTime value;
        DateTime? result;
        if (DateTime.TryParseExact(OptionalText.ToText(text), formats, provider, styles, out value))
        {
            result = new DateTime?(value);
        }
        else
        {
            result = null;
        }
        return result;
    }

    /// <summary>
    /// Gives the same result as ToLongOrDefault: the parsed value, or fallback when parsing fails.
    /// </summary>
    public static long ToLongOrFallback(this OptionalText text, long fallback)
    {
        long? parsed = text.ToNullableLong();
        long result;
        if (parsed == null)
        {
            result = fallback;
        }
        else
        {
            result = parsed.GetValueOrDefault();
        }
        return result;
    }

    public static long ToLongOrDefault(this OptionalText text, long fallback)
    {
        return text.ToNullableLong().GetValueOrDefault(fallback);
    }

    public static double ToDoubleOrDefault(this OptionalText text, double fallback)
    {
        return text.ToNullableDouble().GetValueOrDefault(fallback);
    }

    public static double ToDoubleOrDefaultCulture(this OptionalText text, IFormatProvider provider, double fallback)
    {
        return text.ToNullableDoubleCulture(provider).GetValueOrDefault(fallback);
    }

    public static decimal ToDecimalOrDefault(this OptionalText text, decimal fallback)
    {
        return text.ToNullableDecimal().GetValueOrDefault(fallback);
    }

    public static decimal ToDecimalOrDefaultCulture(this OptionalText text, IFormatProvider provider, decimal fallback)
    {
        return text.ToNullableDecimalCulture(provider).GetValueOrDefault(fallback);
    }

    /// <summary>
    /// The text is filled in with the current culture. A placeholder index beyond the supplied
    /// arguments, such as {1} here, makes string.Format throw a FormatException.
    /// </summary>
    public static string FormatWithOne(this OptionalText text, object first)
    {
        return string.Format(OptionalText.ToText(text), first);
    }

    public static string FormatWithTwo(this OptionalText text, object first, object second)
    {
        return string.Format(OptionalText.ToText(text), first, second);
    }

    public static string FormatWithThree(this OptionalText text, object first, object second, object third)
    {
        return string.Format(OptionalText.ToText(text), first, second, third);
    }

    /// <summary>
    /// The four arguments go through an explicit array to the params overload of string.Format.
    /// </summary>
    public static string FormatWithFour(this OptionalText text, object first, object second, object third, object fourth)
    {
        return string.Format(OptionalText.ToText(text), new object[]
        {
            first,
            second,
            third,
            fourth
        });
    }
}
