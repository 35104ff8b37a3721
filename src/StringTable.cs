public static class StringTable
{
	private static readonly ConcurrentDictionary<int, string> strings = new ConcurrentDictionary<int, string>();

	public static string Get(int id) => strings.GetOrAdd(id, key => "S" + key);

	public static string GetString(int id) => Get(id);

	public static string gab(int id) => Get(id);
}
