using System.Numerics;

public static class GcStats
{
	public static Vector3 GetCollectionCounts()
	{
		var gen = GC.CollectionCount(0);
		var gen2 = GC.CollectionCount(1);
		var gen3 = GC.CollectionCount(2);

		return new Vector3(gen, gen2, gen3);
	}
}
