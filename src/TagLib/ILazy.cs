namespace TagLib
{
    /// <summary>
    /// Check IsLoaded before calling Load to avoid loading twice.
    /// </summary>
    public interface ILazy
    {
        bool IsLoaded { get; }

        void Load ();
    }
}
