using System.Collections.Generic;
public static class StringTable
{
	private static readonly ConcurrentDictionary<int, string> strings = new ConcurrentDictionary<int, string>();

	// Ids that the code uses as format strings get a slot for each argument their callers pass.
	private static readonly Dictionary<int, string> formatSlots = new Dictionary<int, string> { [1356] = " {0} {1}", [1357] = " {0}", [1358] = " {1}", [1360] = " {0} {1}", [1224] = " 0.00 " };

	public static string Get(int id) => strings.GetOrAdd(id, key => "S" + key + (formatSlots.TryGetValue(key, out string slots) ? slots : string.Empty));
}
