/// <summary>
/// The choice made for a pair of entries in LabelTranslator. 0 is the default, which leaves the
/// pair as the search found it.
/// </summary>
internal enum PairChoice
{
}
