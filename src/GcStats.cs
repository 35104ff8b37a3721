/*
 * Returns garbage-collection counts for generations 0 to 2 as one Vector3.
 */
using System.Numerics;

public static class GcStats
{
	public static Vector3 GetCollectionCounts()
	{
		var gen0 = GC.CollectionCount(0);
		var gen1 = GC.CollectionCount(1);
		var gen2 = GC.CollectionCount(2);

		return new Vector3(gen0, gen1, gen2);
	}
}
