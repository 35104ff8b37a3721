/*
 * Lookup helpers over Dictionary and ConcurrentDictionary that return false, null or a fallback
 * for a missing key instead of throwing, and most of them skip the lookup entirely when the
 * dictionary is empty.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

public static class DictionaryExtensions
{
    public static bool TryGetValueSafe<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key,
        out TValue result)
    {
        // An empty dictionary answers without hashing the key, so even a null key yields false
        // here rather than the ArgumentNullException that TryGetValue raises.
        if (dictionary.Count == 0)
        {
            result = default!;
            return false;
        }

        return dictionary.TryGetValue(key, out result);
    }

    public static TValue GetValueOrNull<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
        TKey key) where TValue : class
    {
        if (dictionary.Count == 0)
        {
            // With TValue constrained to a class, this default is null.
            return default!;
        }

        dictionary.TryGetValue(key, out var value);
        return value;
    }

    public static TValue? GetStructOrNull<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
        TKey key) where TValue : struct
    {
        if (dictionary.Count == 0)
        {
            // For the Nullable<TValue> return type this default is null, the same result as a
            // missed lookup.
            return default!;
        }

        return dictionary.TryGetValue(key, out var value) ? value : null;
    }

    public static TValue GetConcurrentValueOrNull<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary,
        TKey key) where TValue : class
    {
        dictionary.TryGetValue(key, out var value);
        return value;
    }

    public static TValue GetValueOrFallback<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, 
        TValue @default = default!)
    {
        if (dictionary.Count == 0)
        {
            return @default;
        }

        if (dictionary.TryGetValue(key, out var value))
        {
            return value;
        }

        return @default;
    }

    public static bool ContainsKeySafe<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
    {
        if (dictionary.Count == 0)
        {
            return false;
        }
        return dictionary.ContainsKey(key);
    }
}
