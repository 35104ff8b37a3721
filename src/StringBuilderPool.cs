public sealed class StringBuilderPool
{
	public static readonly StringBuilderPool BuilderPool = new StringBuilderPool();

	private readonly ConcurrentBag<StringBuilder> builders = new ConcurrentBag<StringBuilder>();

	public StringBuilder Gets() => builders.TryTake(out var builder) ? builder : new StringBuilder();

	public void Returns(StringBuilder builder)
	{
		if (builder != null)
		{
			builder.Clear();
			builders.Add(builder);
		}
	}
}
