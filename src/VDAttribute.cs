/// <summary>
/// A marker attribute with no members that may be applied to any target.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class VDAttribute : Attribute
{
}
