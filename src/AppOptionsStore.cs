using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Options of the search kept with the application mode (AppMode.Current.Options): a limit that a key
/// lifts (naj) and the table of known comparison patterns (Patterns). The static members reach the
/// current store and the update-check options.
/// </summary>
internal sealed class AppOptionsStore
{
    /// <summary>Whether the daily update check runs.</summary>
    public static bool AutoCheck => AppMode.AutoCheck;

    /// <summary>Time of the last update check.</summary>
    public static DateTime LastUpdateCheck => AppMode.Current.LastUpdateCheck;

    public static AppOptionsStore Current => AppMode.Current.Options;

    public long naj { get; set; }

    public PatternTable Patterns { get; } = new PatternTable();

    /// <summary>The patterns a comparison can be given by name on the command line.</summary>
    internal sealed class PatternTable
    {
        public List<Pattern> Items { get; } = new List<Pattern>();

        /// <summary>The pattern of that name, or null when it is not known.</summary>
        public Pattern Find(string name)
        {
            return Items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal sealed class Pattern
    {
        public string Name { get; set; }
    }
}
