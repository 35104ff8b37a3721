using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
///   The entries waiting on one watched folder.
/// </summary>
public sealed class ChangeList : List<ChangeEntry>
{
  public IList<ChangeEntry> Filter(Func<ChangeEntry, bool> predicate)
  {
    lock (this)
      return this.Where(predicate).ToList();
  }
}
