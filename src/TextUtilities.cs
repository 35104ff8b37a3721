using System;

public static  class TextUtilities
{
    private static readonly char[] separators = new[] {  ' ', '(', ')', '[', ']', '{', '}' };
    public static string FirstToken(string text)
    {
        if (text == null) return string.Empty;

        string title = text;
        if (title.IndexOfAny(separators) >= 0)
        {
            title = text.Split(separators, StringSplitOptions.RemoveEmptyEntries) is { Length: > 0 } parts ? parts[0] : string.Empty;
        }
        return title.Trim();
    }
    public static string ExtractBracketed(string text)
    {
        string artist = string.Empty;
        int startIdx = text.IndexOf('[');
        int idx = text.IndexOf(']', startIdx+1);
        if (startIdx >= 0 && idx > startIdx)
        {
            artist = text.Substring(startIdx + 1, idx - startIdx - 1).Trim();
        }
        return artist;
    }
}
