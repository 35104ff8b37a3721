/// <summary>
/// Holds five independent on/off switches, all true by default, and no code here changes them after
/// construction. The static readers and the matching extension methods both return false for a null
/// instance, so callers can ask about a missing flags object without checking for null first.
/// </summary>
internal sealed class FeatureFlags
{
	/// <summary>
	/// Each reader reports a field's value only on a real instance. A null argument gives false,
	/// even though every field defaults to true.
	/// </summary>
	public static bool IsPrimaryEnabled(FeatureFlags flags) { return flags != null && flags.primaryEnabled; }
	public static bool IsSecondaryEnabled(FeatureFlags flags) { return flags != null && flags.secondaryEnabled; }
	public static bool IsTertiaryEnabled(FeatureFlags flags) { return flags != null && flags.tertiaryEnabled; }
	public static bool IsQuaternaryEnabled(FeatureFlags flags) { return flags != null && flags.quaternaryEnabled; }
	public static bool IsQuinaryEnabled(FeatureFlags flags) { return flags != null && flags.quinaryEnabled; }

	private bool primaryEnabled = true;
	private bool secondaryEnabled = true;
	private bool tertiaryEnabled = true;
	private bool quaternaryEnabled = true;
	private bool quinaryEnabled = true;
}

/// <summary>
/// Extension class that assists retrieving information
/// from the <see cref="FeatureFlags"/> object.
/// </summary>
internal static class FeatureFlagExtensions
{
	/// <summary>
	/// Each extension method only forwards to the static reader of the same flag. This lets a
	/// possibly null instance be queried with instance syntax without throwing.
	/// </summary>
	public static bool IsTertiaryFlagSet(this FeatureFlags flags) { return FeatureFlags.IsTertiaryEnabled(flags); }
	public static bool IsPrimaryFlagSet(this FeatureFlags flags) { return FeatureFlags.IsPrimaryEnabled(flags); }
	public static bool IsSecondaryFlagSet(this FeatureFlags flags) { return FeatureFlags.IsSecondaryEnabled(flags); }
	public static bool IsQuaternaryFlagSet(this FeatureFlags flags) { return FeatureFlags.IsQuaternaryEnabled(flags); }
	public static bool IsQuinaryFlagSet(this FeatureFlags flags) { return FeatureFlags.IsQuinaryEnabled(flags); }
}
