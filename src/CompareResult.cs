/// <summary>The result of comparing two files.</summary>
public enum CompareResult
{
  Match,
  ComparisonFailure,
  UnableToCompare,
  Pointless,
  PointZeroZeroOne
}

public static class CompareResultExtensions
{
  /// <summary>True for every answer except <see cref="CompareResult.UnableToCompare" />.</summary>
  public static bool IsConclusive(this CompareResult result)
  {
    return result != CompareResult.UnableToCompare;
  }

  /// <summary>True for a match and for the sampled "probably equal".</summary>
  public static bool IsEqual(this CompareResult result)
  {
    return result == CompareResult.Match || result == CompareResult.PointZeroZeroOne;
  }

  public static bool IsNotEqual(this CompareResult result)
  {
    return result == CompareResult.ComparisonFailure;
  }
}
