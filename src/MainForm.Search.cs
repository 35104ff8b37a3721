/*
 * Starts a background scan job over the given paths, shows progress controls while it runs, and
 * fills the grid with the job's groups when it completes. runningJob holds the latest job.
 * Starting another job requests cancellation of the previous one, and ShowResults ignores
 * completions from any job that is no longer runningJob. The pause and stop buttons act on
 * runningJob's progress object, which currentScan also exposes.
 */
using System;
using System.Linq;
using System.Windows.Forms;

internal sealed partial class MainForm : Form, ILocalizable, IThemeable, IShortcutHost
{
    private static class SharedEvents
    {
        public static EventHandler SharedHandler;
    }

    /// <summary>
    /// Created once and reused; each search only replaces its Progress.
    /// </summary>
    private readonly ScanSession currentScan = new ScanSession();

    /// <summary>
    /// The most recent job; it stays set after finishing, so SearchAgain can reuse its folders.
    /// </summary>
    private ScanJob runningJob;

    public ScanSession Scanner => currentScan;

    /// <summary>The search at start-up: the folders given on the command line, if any.</summary>
    private void StartInitialScan()
    {
        ProcessCommandLineArgs();
    }

    /// <summary>Searches the folders (or files) for duplicates and shows the groups found in the grid.</summary>
    internal void AddFolders(string[] paths, string pattern, string outputFile)
    {
        if (paths == null || paths.Length == 0)
        {
            return;
        }
        // A new search replaces the one still running.
        if (runningJob != null && !runningJob.IsFinished)
        {
            // This only requests cancellation. If the old job still completes, its results are
            // dropped because runningJob no longer refers to it.
            runningJob.Progress.CancelRequested = true;
        }
        var job = new ScanJob(paths, UserSettings.Recursive);
        // The media option (AppMode's ChkBxRemoveByDoga setting): audio and picture files are compared by their payload.
        job.MediaMode = MediaMode;
        job.Completed += finished =>
        {
            // After the window has closed there is no grid left to fill.
            if (IsHandleCreated)
            {
                InvokeSafely(() => ShowResults(finished, outputFile));
            }
        };
        // Set before Start so that the reference check in ShowResults matches this job.
        runningJob = job;
        currentScan.Progress = job.Progress;
        progressBar.Value = 0;
        progressBar.Visible = true;
        remainingLabel.Text = "-";
        remainingLabel.Visible = true;
        elapsedLabel.Text = TimeSpan.Zero.ToString();
        pauseButton.Checked = false;
        pauseButton.Text = Labels.Pause;
        pauseButton.ToolTipText = Labels.PauseHint;
        pauseButton.Visible = true;
        stopButton.Text = Labels.Stop;
        stopButton.ToolTipText = Labels.StopHint;
        stopButton.Visible = true;
        secondTimer.Start();
        estimateTimer.Start();
        job.Start();
    }

    /// <summary>Searches the folders of the last search again.</summary>
    internal void SearchAgain()
    {
        if (runningJob != null)
        {
            // Passes an empty output file, so no list file is written after the repeated search.
            AddFolders(runningJob.Folders.ToArray(), string.Empty, string.Empty);
        }
    }

    private void ShowResults(ScanJob job, string outputFile)
    {
        // For example, job A is cancelled when job B starts; when A's completion arrives,
        // runningJob is B, so the grid is left untouched.
        if (!ReferenceEquals(job, runningJob))
        {
            return;
        }
        secondTimer.Stop();
        estimateTimer.Stop();
        progressBar.Visible = false;
        remainingLabel.Visible = false;
        pauseButton.Visible = false;
        stopButton.Visible = false;
        hintLabel.Text = string.Empty;
        // Truncates to whole seconds, so 75.8 s shows as 00:01:15.
        elapsedLabel.Text = TimeSpan.FromSeconds((int)job.Progress.Clock.Elapsed.TotalSeconds).ToString();
        foreach (var error in job.Errors)
        {
            AppSettings.LogBuffer.Add(new LogEntry2(ProcessStep.error, error));
        }
        // The old rows and list are cleared first, so the grid holds only this job's groups.
        ClearAllGridData();
        RecentItemList.Clear();
        RecentItemList.Groups.AddRange(job.Groups);
        AppSettings.IsDirty = true;
        RefreshRows();
        WatchResults();
        if (StringUtil.HasValue(outputFile))
        {
            // The rented list is released by the using block after the file is written.
            using (var groups = RecentItemList.RentList())
            {
                WriteListFile(outputFile, groups.List);
            }
        }
    }

    private void OnPauseClick(object sender, EventArgs e)
    {
        if (runningJob == null || runningJob.IsFinished)
        {
            return;
        }
        if (runningJob.Progress.IsPaused)
        {
            runningJob.Progress.Resume();
        }
        else
        {
            runningJob.Progress.Pause();
        }
        // Syncs the button with the progress state after the toggle.
        pauseButton.Checked = runningJob.Progress.IsPaused;
    }

    private void OnStopClick(object sender, EventArgs e)
    {
        if (runningJob == null || runningJob.IsFinished)
        {
            return;
        }
        // Only sets the request flag; the progress controls stay visible until ShowResults runs.
        runningJob.Progress.CancelRequested = true;
    }
}
