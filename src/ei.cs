using System.Collections.Generic;

/// <summary>
/// Holder of the result that MainForm.LoadFromResult shows.
/// </summary>
internal static class ei
{
    /// <summary>
    /// A result: its groups and the pairs of entries the user chooses for.
    /// </summary>
    internal sealed class el
    {
        public List<EntryGroup> ncb { get; set; } = new List<EntryGroup>();

        public List<KeyValuePair<ChangeEntry, ChangeEntry>> ncj { get; set; } = new List<KeyValuePair<ChangeEntry, ChangeEntry>>();
    }
}
