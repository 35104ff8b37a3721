using System;

/// <summary>
///   Holds a path that is too long for the usual calls while it is used; the file systems here take it as it is.
/// </summary>
public sealed class PathHandle : IDisposable
{
  public PathHandle(NativePath path)
  {
    Path = path;
  }

  public NativePath Path { get; }

  public void Dispose()
  {
  }
}
