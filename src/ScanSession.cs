using System;

/// <summary>
/// The search state of the main window: the watcher over the folders of the results and the
/// progress of the latest scan.
/// </summary>
public sealed class ScanSession
{
    private readonly AbsolutePathBuilder paths = new AbsolutePathBuilder();

    private DebouncedWatcher watcher;

    private Logger progress = new Logger();

    public DebouncedWatcher Watcher => watcher ??= new DebouncedWatcher(paths);

    public Logger Progress
    {
        get => progress;
        set => progress = value;
    }

    /// <summary>The progress of the scan now running, for crash reports.</summary>
    public Logger CurrentModule => progress;
}
