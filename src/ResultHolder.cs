using System.Collections.Generic;

/// <summary>
/// Holder of the result that MainForm.LoadFromResult shows.
/// </summary>
internal static class ResultHolder
{
    /// <summary>
    /// A result: its groups and the pairs of entries the user chooses for.
    /// </summary>
    internal sealed class Result
    {
        public List<EntryGroup> Groups { get; set; } = new List<EntryGroup>();

        public List<KeyValuePair<ChangeEntry, ChangeEntry>> Pairs { get; set; } = new List<KeyValuePair<ChangeEntry, ChangeEntry>>();
    }
}
