/*
 * Pulls the leading word, or the first part in square brackets, out of a text.
 */
using System;

public static  class TextUtilities
{
    private static readonly char[] separators = new[] {  ' ', '(', ')', '[', ']', '{', '}' };
    public static string FirstToken(string text)
    {
        if (text == null) return string.Empty;

        string token = text;
        // Text with no separator is returned whole after trimming. Otherwise the first non-empty
        // piece is used; for example, "(Live) Song" gives "Live".
        if (token.IndexOfAny(separators) >= 0)
        {
            token = text.Split(separators, StringSplitOptions.RemoveEmptyEntries) is { Length: > 0 } parts ? parts[0] : string.Empty;
        }
        return token.Trim();
    }
    public static string ExtractBracketed(string text)
    {
        string bracketed = string.Empty;
        int startIdx = text.IndexOf('[');
        // Without a '[', startIdx is -1, the search starts at 0 and the check below fails, giving
        // empty text. For example, "a [ b ] c" gives "b".
        int endIdx = text.IndexOf(']', startIdx+1);
        if (startIdx >= 0 && endIdx > startIdx)
        {
            bracketed = text.Substring(startIdx + 1, endIdx - startIdx - 1).Trim();
        }
        return bracketed;
    }
}
