using System;
using System.Text.RegularExpressions;

/// <summary>
/// A text filter: Equal keeps the entries whose text contains the value, or matches it when the
/// value has the wildcards * or ?; NotEqual keeps the others. Case is ignored.
/// </summary>
internal sealed class TextConfigItem : ColumnFilter
{
    private readonly Func<ChangeEntry, string> selector;

    public TextConfigItem(Func<ChangeEntry, string> selector)
        : base(ValueKind.Equal, ValueKind.Equal, ValueKind.NotEqual)
    {
        this.selector = selector;
    }

    protected override bool MatchesValue(ChangeEntry fileInfo)
    {
        string text = selector(fileInfo) ?? string.Empty;
        string pattern = Value.ToString();
        bool found;
        if (pattern.IndexOfAny(new[] { '*', '?' }) >= 0)
        {
            string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            found = Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
        else
        {
            found = text.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        return Compare(found ? 0 : 1);
    }
}
