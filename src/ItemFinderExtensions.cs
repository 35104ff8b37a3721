using System.Collections.Generic;
using System.Linq;

public static class ItemFinderExtensions
{
	public static EntryGroup? FindLink(this IList<EntryGroup> aljs, ChangeEntry socr)
	{
		EntryGroup? song = null;

		if (socr == null) { return null; }

		if (socr.IsFlagged == true)
		{
			song = aljs.FirstOrDefault((ix) => ix.GroupNumber == socr.GroupNumber);
		}

		if (song != null) { return song; }

		song = aljs.FirstOrDefault((ix) => ix.HashGroup == socr.HashGroup);
		if (song != null) { return song; }

		song = aljs.FirstOrDefault((ix) => ix.IndexOf(socr) >= 0);
		return song;
	}
}
