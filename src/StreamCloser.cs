/*
 * Closes streams away from the caller's thread. QueueForClose adds a stream to a concurrent queue
 * and starts a background task if none is recorded. The task drains the queue, sleeps 1 ms and
 * repeats until StopWorker clears the running flag. The stopwatch times only the draining, and it
 * is reset whenever a new worker starts.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using static System.Linq.Enumerable;
using static System.Threading.Tasks.Task;

/// <summary>
///   Closes queued streams on a background task and measures the time spent doing so.
/// </summary>
public static class StreamCloser
{
  private static readonly ConcurrentQueue<Stream> closeQueue = new ConcurrentQueue<Stream>();
  private static readonly object syncRoot = new object();
  private static Task worker;
  private static bool running;

  public static TimeSpan TotalCloseTime =>  closeWatch.Elapsed;

  public static TimeSpan CloseTime => closeWatch.Elapsed;

  public static void QueueForClose(Stream streamToDispose)
  {
    closeQueue.Enqueue(streamToDispose);

    StartWorker();
  }

  public static void StartWorker()
  {
    if (running || worker != null)
      return;
    lock (syncRoot)
    {
      if (worker != null)
        return;
      // With an empty queue no worker is started, so calling StartWorker with nothing queued does
      // nothing.
      if (!closeQueue.Any()) return;
      closeWatch.Reset();
      running = true;
      worker = Run(CloseQueued);
    }
  }


  private static Stopwatch closeWatch = new Stopwatch();


  private static void CloseQueued()
  {
    try
    {
      do
      {
        closeWatch.Start();
        while (closeQueue.TryDequeue(out Stream stream))
        {
          try
          {
            // Exceptions from Close are swallowed so that one failing stream does not stop the
            // rest of the queue from being closed.
            stream.Close();
          }
          catch
          {
          }
        }

        closeWatch.Stop();
        Thread.Sleep(1);
      } while (running);
    }
    finally
    {
      worker = null;
      running = false;
      // A stream queued while this worker was finishing gets a worker of its own.
      StartWorker();
    }
  }

  public static void StopWorker()
  {
    running = false;
  }
}
