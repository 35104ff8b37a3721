using System.IO;

/// <summary>
///   Opens file streams.
/// </summary>
public static class FileOpener
{
  public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize = 4096, FileOptions options = FileOptions.None)
  {
    return new FileStream(path, mode, access, share, bufferSize, options);
  }
}
