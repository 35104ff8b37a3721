using System;
using System.Collections.Concurrent;
using System.Linq;

/// <summary>
///   Builds path nodes below known roots, reusing one root node per root path.
/// </summary>
public sealed class AbsolutePathBuilder
{
  private static readonly char[] Separators = { '\\', '/' };

  private readonly ConcurrentDictionary<string, Category> roots = new ConcurrentDictionary<string, Category>(StringComparer.OrdinalIgnoreCase);

  /// <summary>The node of the path below the root with this key; the root is created on first use.</summary>
  public Category GetActivePath(string rootKey, string path)
  {
    var node = roots.GetOrAdd(rootKey, key => new VirtualFolder(key, null));
    foreach (var part in (path ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries))
      node = node.Child(part);

    return node;
  }

  /// <summary>The node of a full path below the longest known root that starts it; the empty node when none does.</summary>
  public Category GetNodeForFullPath(string fullPath, bool ignoreCase)
  {
    var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
    var root = roots.Keys.Where(key => fullPath.StartsWith(key, comparison)).OrderByDescending(key => key.Length).FirstOrDefault();
    if (root == null)
      return Category.Empty;

    return GetActivePath(root, fullPath.Substring(root.Length));
  }
}
