public enum ValueKind
{
  /// <summary>
  /// The operator of a column filter; None, the default, filters nothing.
  /// </summary>
  None,
  Equal,
  NotEqual,
  Greater,
  Less,
  Tier5,
  Tier6,
  Tier7,
  Tier8
}
