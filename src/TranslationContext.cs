using System;
using System.Collections.Generic;

/// <summary>
/// Collects the default texts of the windows under their translation keys.
/// </summary>
internal sealed class TranslationContext : IDisposable
{
    private readonly Dictionary<string, string> translations;

    private readonly HashSet<string> sharedKeys;

    public TranslationContext(Dictionary<string, string> translations)
    {
        this.translations = translations;
        sharedKeys = new HashSet<string>(translations.Comparer);
    }

    /// <summary>
    /// Stores a text under its key. Controls without a key (no string Tag) are skipped. A key whose controls
    /// show different texts gets no default, so that each of them keeps its own text.
    /// </summary>
    public void AddText(string? key, string? text)
    {
        if (string.IsNullOrEmpty(key) || text == null || sharedKeys.Contains(key!))
            return;
        if (translations.TryGetValue(key!, out var known) && known != text)
        {
            translations.Remove(key!);
            sharedKeys.Add(key!);
            return;
        }
        translations[key!] = text;
    }

    public void Dispose()
    {
        // The texts are written straight into the dictionary, so there is nothing to flush.
    }
}
