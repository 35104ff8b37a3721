/// <summary>
/// Pools lists: Rent reuses a returned list or makes a new one, and Return clears a list before
/// pooling it.
/// </summary>
public sealed class ListPool<T>
{
	public static readonly ListPool<T> Shared = new ListPool<T>();

	private readonly ConcurrentBag<List<T>> lists = new ConcurrentBag<List<T>>();

	public List<T> Rent() => lists.TryTake(out var list) ? list : new List<T>();

	public List<T> RentAndAddRange(IEnumerable<T> items)
	{
		var list = Rent();
		list.AddRange(items);
		return list;
	}

	public PooledList<T> RentWrapped() => new PooledList<T>(this, Rent());

	public void Return(ref List<T> list)
	{
		if (list != null)
		{
			list.Clear();
			lists.Add(list);
			// Nulling the caller's variable keeps it from using a list that another renter may now
			// hold.
			list = null;
		}
	}
}
