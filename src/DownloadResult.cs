/// <summary>
/// Represents the result of a download
/// </summary>
public class DownloadResult
{
    /// <summary>
    /// Gets the data
    /// </summary>
    public byte[] Data { get; }
    /// <summary>
    /// Gets the filename if this was a file download.
    /// </summary>
    public string FileName { get; }

    public DownloadResult(byte[] data, string filename)
    {
        Data = data;
        FileName = filename;
    }

    private DownloadResult()
    {
    }

    public override string ToString()
    {
        // The ?. keeps this working for Empty, whose Data is null; the size then prints blank.
        return $"Data  size: {Data?.Length}, {nameof(FileName)}: {FileName}";
    }

    /// <summary>
    /// Shared instance with null Data and FileName.
    /// </summary>
    public static readonly DownloadResult Empty = new DownloadResult();
}
