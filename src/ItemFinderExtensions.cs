using System.Collections.Generic;
using System.Linq;

public static class ItemFinderExtensions
{
	public static EntryGroup? FindLink(this IList<EntryGroup> aljs, ChangeEntry socr)
	{
		EntryGroup? song = null;

		if (socr == null) { return null; }

		if (socr.npl == true)
		{
			song = aljs.FirstOrDefault((ix) => ix.nqv == socr.noj);
		}

		if (song != null) { return song; }

		song = aljs.FirstOrDefault((ix) => ix.nqu == socr.noi);
		if (song != null) { return song; }

		song = aljs.FirstOrDefault((ix) => ix.ggi(socr) >= 0);
		return song;
	}
}
