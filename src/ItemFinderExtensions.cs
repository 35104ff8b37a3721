/*
 * Finds the EntryGroup holding a ChangeEntry, trying three matches in order; a null entry gives
 * null.
 */
using System.Collections.Generic;
using System.Linq;

public static class ItemFinderExtensions
{
	public static EntryGroup? FindGroup(this IList<EntryGroup> groups, ChangeEntry entry)
	{
		EntryGroup? group = null;

		if (entry == null) { return null; }

		// Only a flagged entry is matched by GroupNumber first. Any entry then falls back to
		// HashGroup, and finally to membership through IndexOf.
		if (entry.IsFlagged == true)
		{
			group = groups.FirstOrDefault((candidate) => candidate.GroupNumber == entry.GroupNumber);
		}

		if (group != null) { return group; }

		group = groups.FirstOrDefault((candidate) => candidate.HashGroup == entry.HashGroup);
		if (group != null) { return group; }

		group = groups.FirstOrDefault((candidate) => candidate.IndexOf(entry) >= 0);
		return group;
	}
}
