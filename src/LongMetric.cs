/// <summary>
/// A long counter that many threads may update; reads and changes go through Interlocked, and the
/// static helpers combine or test snapshots of Value.
/// </summary>
public sealed class LongMetric : IFormattable
{
	private long value;

	public LongMetric()
	{
	}

	public LongMetric(long value)
	{
		this.value = value;
	}

	public long Value => Interlocked.Read(ref value);

	public void Add(long amount) => Interlocked.Add(ref value, amount);

	public void Increment() => Interlocked.Increment(ref value);

	/// <summary>
	/// Reads each operand's Value separately and returns a new metric; neither operand is changed.
	/// </summary>
	public static LongMetric Add(LongMetric first, LongMetric second) => new LongMetric(first.Value + second.Value);

	public static LongMetric Subtract(LongMetric first, LongMetric second) => new LongMetric(first.Value - second.Value);

	public static bool IsBelow(LongMetric metric, long limit) => metric.Value < limit;

	public static bool IsAtLeast(LongMetric metric, long limit) => metric.Value >= limit;

	public override string ToString() => Value.ToString();

	public string ToString(string format, IFormatProvider formatProvider) => Value.ToString(format, formatProvider);
}
