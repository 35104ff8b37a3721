using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

/// <summary>
///   One set of identical files in the results, with its group numbers and the hash its files share.
/// </summary>
public class EntryGroup : List<ChangeEntry>
{
  public EntryGroup()
  {
  }

  /// <summary>Creates a group of the entries that takes the state of the template group, if one is given.</summary>
  public EntryGroup(IEnumerable<ChangeEntry> entries, EntryGroup? template) : base(entries)
  {
    if (template == null)
      return;

    IsCollapsed = template.IsCollapsed;
    GroupNumber = template.GroupNumber;
    HashGroup   = template.HashGroup;
    FileHash    = template.FileHash;
  }

  /// <summary>The group this one shows a part of (see <see cref="CreateView" />), or null.</summary>
  private EntryGroup? source;

  private bool isCollapsed;

  /// <summary>Creates a group of the given entries of the source group that shares the source's collapsed state.</summary>
  public static EntryGroup CreateView(EntryGroup source, IEnumerable<ChangeEntry> entries)
  {
    var view = new EntryGroup(entries, source);
    view.source = source;
    return view;
  }

  /// <summary>Gets or sets whether the grid shows only the header row of the group.</summary>
  public bool IsCollapsed
  {
    get => source?.IsCollapsed ?? isCollapsed;
    set
    {
      isCollapsed = value;
      if (source != null)
        source.IsCollapsed = value;
    }
  }

  /// <summary>The group number that the entries of this group carry (<see cref="ChangeEntry.GroupNumber" />).</summary>
  public int GroupNumber { get; set; }

  /// <summary>The hash group that the entries of this group carry (<see cref="ChangeEntry.HashGroup" />).</summary>
  public int HashGroup { get; set; }

  /// <summary>The sum of the sizes of the files of the group.</summary>
  public long TotalSize => this.Sum(entry => entry.Size);

  /// <summary>The hash of the content the files of the group share.</summary>
  public FileHash FileHash { get; set; } = FileHash.Empty;

  /// <summary>
  ///   Sorts the entries of each group, and the groups by their first entry (by their size of
  ///   group for <see cref="ColumnKind.Count" />), by what the column of the kind shows.
  /// </summary>
  public static void SortGroups(List<EntryGroup> groups, ColumnKind kind, SortOrder order)
  {
    Comparison<ChangeEntry>? compare = GetComparison(kind);
    if (order == SortOrder.None || (compare == null && kind != ColumnKind.Count))
      return;

    int sign = order == SortOrder.Descending ? -1 : 1;
    if (compare != null)
    {
      foreach (var group in groups)
      {
        // OrderBy is stable, so entries that compare equal keep their order.
        var sorted = group.OrderBy(entry => entry, Comparer<ChangeEntry>.Create((a, b) => sign * compare(a, b))).ToList();
        group.Clear();
        group.AddRange(sorted);
      }
    }

    Comparison<EntryGroup> compareGroups = kind == ColumnKind.Count
      ? (a, b) => a.Count.CompareTo(b.Count)
      : (a, b) => a.Count == 0 || b.Count == 0 ? a.Count.CompareTo(b.Count) : compare!(a[0], b[0]);
    var sortedGroups = groups.OrderBy(group => group, Comparer<EntryGroup>.Create((a, b) => sign * compareGroups(a, b))).ToList();
    groups.Clear();
    groups.AddRange(sortedGroups);
  }

  private static Comparison<ChangeEntry>? GetComparison(ColumnKind kind)
  {
    switch (kind)
    {
      case ColumnKind.Name:
        return (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
      case ColumnKind.Extension:
        return (a, b) => string.Compare(a.Extension, b.Extension, StringComparison.CurrentCultureIgnoreCase);
      case ColumnKind.Directory:
        return (a, b) => string.Compare(a.ParentDirectory?.ToString(), b.ParentDirectory?.ToString(), StringComparison.CurrentCultureIgnoreCase);
      case ColumnKind.LinkTarget:
        return (a, b) => string.Compare(a.TargetDirectory?.ToString(), b.TargetDirectory?.ToString(), StringComparison.CurrentCultureIgnoreCase);
      case ColumnKind.Size:
        return (a, b) => a.Size.CompareTo(b.Size);
      case ColumnKind.LinkCount:
        return (a, b) => a.LinkCount.CompareTo(b.LinkCount);
      case ColumnKind.Duplicates:
        return (a, b) => a.CopyCount.CompareTo(b.CopyCount);
      case ColumnKind.Modified:
        return (a, b) => a.ModifiedTime.CompareTo(b.ModifiedTime);
      case ColumnKind.Tags:
        return (a, b) => string.Compare(a.Metadata?.Comment, b.Metadata?.Comment, StringComparison.CurrentCultureIgnoreCase);
      default:
        return null;
    }
  }
}
