/// <summary>
/// Wraps an int fixed at construction, zero by default; Add and Subtract return new instances, and
/// a null operand throws when its Value is read.
/// </summary>
public sealed class IntMetric : IFormattable
{
	private int value;

	public IntMetric()
	{
	}

	public IntMetric(int value)
	{
		this.value = value;
	}

	public int Value => value;

	public static IntMetric Add(IntMetric first, IntMetric second) => new IntMetric(first.Value + second.Value);

	public static IntMetric Subtract(IntMetric first, IntMetric second) => new IntMetric(first.Value - second.Value);

	public override string ToString() => Value.ToString();

	public string ToString(string format, IFormatProvider formatProvider) => Value.ToString(format, formatProvider);
}
