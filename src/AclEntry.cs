/*
 * Folds the access rules naming one identity into a single entry. The constructor takes the
 * identity from its rule and merges it, and Merge adds any further rules.
 */
using System;
using System.Security.AccessControl;

/// <summary>
///   The access rights one identity has on a file: the rules naming it, merged.
/// </summary>
public sealed class AclEntry
{
  public AclEntry(FileSystemAccessRule rule)
  {
    Identity = rule.IdentityReference.Value;
    Merge(rule);
  }

  public string Identity { get; }

  public FileSystemRights Allowed { get; private set; }

  public FileSystemRights Denied { get; private set; }

  public bool IsInherited { get; private set; }

  public void Merge(FileSystemAccessRule rule)
  {
    // Any rule that is not Allow counts as a deny. Rights are OR-ed, so a repeated rule changes
    // nothing.
    if (rule.AccessControlType == AccessControlType.Allow)
      Allowed |= rule.FileSystemRights;
    else
      Denied |= rule.FileSystemRights;

    IsInherited |= rule.IsInherited;
  }

  public static int Compare(AclEntry first, AclEntry second)
  {
    // Ordering is by identity, ignoring case. A null entry sorts before any named one.
    return string.Compare(first?.Identity, second?.Identity, StringComparison.OrdinalIgnoreCase);
  }

  public override string ToString()
  {
    return $"{Identity}: +{Allowed} -{Denied}";
  }
}
