public sealed class ErrorList<T>
{
	private readonly ConcurrentQueue<T> items = new ConcurrentQueue<T>();

	public void Add(T item) => items.Enqueue(item);
}
