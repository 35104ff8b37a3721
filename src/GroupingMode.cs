/// <summary>
/// How the results are grouped; the value is the index chosen in the grouping box.
/// </summary>
public enum GroupingMode
{
}
