public sealed class StringBuilderPool
{
	public static readonly StringBuilderPool Shared = new StringBuilderPool();

	private readonly ConcurrentBag<StringBuilder> builders = new ConcurrentBag<StringBuilder>();

	public StringBuilder Rent() => builders.TryTake(out var builder) ? builder : new StringBuilder();

	public void Return(StringBuilder builder)
	{
		if (builder != null)
		{
			builder.Clear();
			builders.Add(builder);
		}
	}
}
