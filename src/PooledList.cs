/// <summary>
/// Hands its list back to the pool on Dispose, which also sets List to null.
/// </summary>
public sealed class PooledList<T> : IDisposable
{
	private readonly ListPool<T> pool;

	public List<T> List;

	public PooledList(ListPool<T> pool, List<T> list)
	{
		this.pool = pool;
		List = list;
	}

	public void Dispose() => pool.Return(ref List);
}
