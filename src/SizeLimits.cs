/// <summary>
/// Sizes at which the grid shows extra notes.
/// </summary>
internal static class SizeLimits
{
    /// <summary>
    /// A group of at least this many bytes whose files were compared by hash says so in its title.
    /// </summary>
    public const long HashThreshold = 1024 * 1024 * 4;
}
