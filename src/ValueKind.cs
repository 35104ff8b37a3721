public enum ValueKind
{
  /// <summary>
  /// Each value equals its suffix, so Tier0 is the default.
  /// </summary>
  Tier0,
  Tier1,
  Tier2,
  Tier3,
  Tier4,
  Tier5,
  Tier6,
  Tier7,
  Tier8
}
