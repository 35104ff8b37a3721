/// <summary>
/// Represents the result of a download
/// </summary>
public class DownloadResult
{
    /// <summary>
    /// Gets the data
    /// </summary>
    public byte[] Data2 { get; }
    /// <summary>
    /// Gets the filename if this was a file download.
    /// </summary>
    public string Filename { get; }

    public DownloadResult(byte[] data, string filename)
    {
        Data2 = data;
        Filename = filename;
    }

    private DownloadResult()
    {
    }

    public override string ToString()
    {
        // The ?. keeps this working for Empty, whose Data2 is null; the size then prints blank.
        return $"Data  size: {Data2?.Length}, {nameof(Filename)}: {Filename}";
    }

    /// <summary>
    /// Shared instance with null Data2 and Filename.
    /// </summary>
    public static readonly DownloadResult Empty = new DownloadResult();
}
