using System.IO;
using System.IO.Compression;

/// <summary>
/// A zip file opened for reading (update packages and the translations archive).
/// </summary>
internal sealed class ZipPackage : ZipArchive
{
    public ZipPackage(string path)
        : base(File.OpenRead(path), ZipArchiveMode.Read)
    {
    }
}
