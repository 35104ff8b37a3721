/*
 * Runs an action on a background task; if it faults, the continuation logs the exception and sends
 * each inner message to the main form.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

public static class FaultLoggingTasks
{
    /// <summary>
    /// The continuation uses the caller's synchronization context when one exists, otherwise the
    /// default scheduler.
    /// </summary>
    public static Task RunWithFaultLogging(Action action) => Task.Factory.StartNew(action).ContinueWith(task =>
    {
        AggregateException aggregate = task.Exception;
        if (aggregate != null)
        {
            ErrorLogger.Log(aggregate, StringTable.Get(1829));
            foreach (Exception inner in aggregate.InnerExceptions)
            {
                // A failing report is logged, so the remaining messages are still sent.
                try { MainForm.Instance?.ReportError(inner.Message); }
                catch (Exception ex) { ErrorLogger.Log(ex, StringTable.Get(1829)); }
            }
        }
    }, CancellationToken.None, TaskContinuationOptions.None, SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default);
}
