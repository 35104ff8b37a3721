using System;
using System.Collections.Generic;

/// <summary>
/// The store of the result groups. Readers rent a copy of the group list, so the store can change
/// while they work on it.
/// </summary>
internal sealed class RecentItems : IDisposable
{
    private readonly List<EntryGroup> groups = new List<EntryGroup>();

    /// <summary>The groups themselves, for the model.</summary>
    public List<EntryGroup> Groups => groups;

    /// <summary>True after the groups have changed and before the grid has shown them.</summary>
    public bool HasChanged { get; set; }

    public PooledList<EntryGroup> RentList()
    {
        return EnumerableExtensions.ToPooledWrapper(groups);
    }

    /// <summary>Empties the store.</summary>
    public void Clear()
    {
        groups.Clear();
        HasChanged = true;
    }

    public void Dispose()
    {
        groups.Clear();
    }
}
