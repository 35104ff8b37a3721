using System;
using System.Collections.Generic;

/// <summary>
/// Collects the default texts of the windows under their translation keys.
/// </summary>
internal sealed class TranslationContext : IDisposable
{
    private readonly Dictionary<string, string> translations;

    public TranslationContext(Dictionary<string, string> translations)
    {
        this.translations = translations;
    }

    /// <summary>
    /// Stores a text under its key. Controls without a key (no string Tag) are skipped.
    /// </summary>
    public void AddText(string? key, string? text)
    {
        if (string.IsNullOrEmpty(key) || text == null)
            return;
        translations[key!] = text;
    }

    public void Dispose()
    {
        // The texts are written straight into the dictionary, so there is nothing to flush.
    }
}
