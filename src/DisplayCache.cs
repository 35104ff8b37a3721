using System.Collections.Generic;

/// <summary>
/// The texts the grid has formatted for sizes, kept until the grid is cleared.
/// </summary>
internal sealed class DisplayCache
{
    private static readonly DisplayCache instance = new DisplayCache();

    private readonly Dictionary<long, string> sizeTexts = new Dictionary<long, string>();

    public static DisplayCache GetInstance()
    {
        return instance;
    }

    public string GetSizeText(long size)
    {
        if (!sizeTexts.TryGetValue(size, out string text))
        {
            text = FileSizeFormatter.FormatByteSize(size);
            sizeTexts[size] = text;
        }

        return text;
    }

    public void Reset()
    {
        sizeTexts.Clear();
    }

    public void Clear()
    {
        sizeTexts.Clear();
    }
}
