using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Options of the search kept with the application mode (AppMode.Current.nva): a limit that a key
/// lifts (naj) and the table of known comparison patterns (nac). The static members reach the
/// current store and the update-check options.
/// </summary>
internal sealed class AppOptionsStore
{
    /// <summary>Whether the daily update check runs.</summary>
    public static bool nuf => AppMode.AutoCheck;

    /// <summary>Time of the last update check.</summary>
    public static DateTime nul => AppMode.Current.LastUpdateCheck;

    public static AppOptionsStore nva => AppMode.Current.nva;

    public long naj { get; set; }

    public PatternTable nac { get; } = new PatternTable();

    /// <summary>The patterns a comparison can be given by name on the command line.</summary>
    internal sealed class PatternTable
    {
        public List<Pattern> mzw { get; } = new List<Pattern>();

        /// <summary>The pattern of that name, or null when it is not known.</summary>
        public Pattern dhl(string name)
        {
            return mzw.FirstOrDefault(p => string.Equals(p.myl, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal sealed class Pattern
    {
        public string myl { get; set; }
    }
}
