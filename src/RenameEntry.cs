/// <summary>
///   An entry below a "{braced}" link or container root: the container path, the path inside it and the
///   link target.
/// </summary>
public interface RenameEntry
{
  string BasePath { get; }
  string PathPrefix { get; }
  string LinkTarget { get; }
  string CurrentFullPath { get; }
}
