/// <summary>
/// A string that may be absent: null and empty both count as no value, and every accessor gives an
/// empty string instead of null; the static helpers all return Value.
/// </summary>
public readonly struct OptionalText
{
	public static readonly OptionalText Empty = default(OptionalText);

	private readonly string value;

	public OptionalText(string value)
	{
		this.value = value;
	}

	public bool HasValue => !string.IsNullOrEmpty(value);

	public bool IsEmpty => !HasValue;

	public string Value => value ?? string.Empty;

	public static OptionalText FromText(string text) => new OptionalText(text);

	public static OptionalText FromString(string text) => FromText(text);

	public static string GetValue(OptionalText text) => text.Value;

	public static string GetText(OptionalText text) => GetValue(text);

	public static string ToText(OptionalText text) => GetValue(text);

	public static string ToPlainText(OptionalText text) => GetValue(text);

	public static string ValueOf(OptionalText text) => GetValue(text);

	/// <summary>
	/// A null value stays null through Replace, so the result again has no value.
	/// </summary>
	public OptionalText Replace(string oldValue, string newValue) => new OptionalText(value?.Replace(oldValue, newValue));

	public override string ToString() => Value;
}
