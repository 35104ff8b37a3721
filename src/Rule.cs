using System;

using System.Collections.Generic;

using System.Linq;

using System.Threading;

using System.Runtime.CompilerServices;



/// <summary>
/// Limits parallel reads on one drive with a semaphore. Equality is by reference, and the hash code
/// is the per-instance id.
/// </summary>
public sealed class Rule
{
    public class SemaphoreHandle : IDisposable
    {
        private readonly Rule owner;

        private bool isLockHeld;

        public bool IsLockHeld => isLockHeld;



        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SemaphoreHandle(Rule driveSemaphore, bool inLock)
        {
            owner = driveSemaphore;
            isLockHeld = inLock;
        }


        /// <summary>
        ///     Releases a semaphore slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            // The flag makes Dispose release at most once. A handle whose wait timed out never
            // releases a slot.
            if (isLockHeld)
            {
                owner.Release();
                isLockHeld = false;
            }
        }
    }


    public readonly struct SemaphorePair : IDisposable
    {
        private readonly SemaphoreHandle first;
        private readonly SemaphoreHandle second;

        public SemaphorePair(SemaphoreHandle drive1SemaphoreEnterToken, SemaphoreHandle drive2SemaphoreEnterToken)
        {
            first = drive1SemaphoreEnterToken;
            second = drive2SemaphoreEnterToken;
        }

        public void Dispose()
        {
            // Either handle may be null. Disposing Empty releases nothing.
            first?.Dispose();
            second?.Dispose();
        }


        public static SemaphorePair Empty = new(null, null);
    }


    /// <summary>
    /// Interlocked keeps ids distinct when instances are built on several threads; the first id is
    /// 1.
    /// </summary>
    private readonly int instanceId = Interlocked.Increment(ref instanceCounter);

    private static int instanceCounter;

    private readonly SemaphoreSlim semaphore;

    private readonly int parallelism;

    private readonly IList<string> mountPointList = new List<string>();

    private readonly bool solidState;


    public Rule(
        int maxDegreeOfParallelism,
        IList<string> mountPoints,
        bool isSsd)
    {
        // Zero or negative input becomes 1, so the semaphore always has at least one slot.
        parallelism =
            Math.Max(
                     1,
                     maxDegreeOfParallelism);

        semaphore =
            new SemaphoreSlim(parallelism);


        // Longest mount point first, ties in alphabetical order, so "C:\Data" comes before "C:\".
        // A null list leaves the list empty, and the drive counts as unknown.
        if (mountPoints != null)
            mountPointList =
                mountPoints.
                            OrderByDescending(
                                              static mountPoint => mountPoint.Length).
                            ThenBy(
                                   static mountPoint => mountPoint).
                            ToList();

        solidState = isSsd;
    }


    /// <summary>
    ///     Unique id of this instance, also used as its hash code.
    /// </summary>
    public int InstanceId => instanceId;


    /// <summary>
    ///     Semaphore slim object, that actually holds count synchronisation.
    /// </summary>
    private SemaphoreSlim driveSemaphore => semaphore;


    /// <summary>
    ///     Maximum number of threads allowed to run in parallel on the drive.
    /// </summary>
    public int MaxDegreeOfParallelism => parallelism;


    /// <summary>
    ///     Mount points of the drive, longest first.
    /// </summary>
    public IList<string> MountPoints => mountPointList;


    /// <summary>
    ///     Indicates if drive is SSD or not.
    /// </summary>
    public bool IsSsd => solidState;


    /// <summary>
    ///     Returns true if the drive has any mount points.
    /// </summary>
    public bool IsKnownDrive => MountPoints.Count > 0;


    /// <summary>
    ///     Returns true if the drive has no mount points.
    /// </summary>
    public bool IsUnknownDrive => !IsKnownDrive;


    /// <summary>
    ///     The count of slots available
    /// </summary>
    public int AvailableLocksCount => driveSemaphore.CurrentCount;


    /// <summary>
    ///     Waits up to the given timeout for a slot; the returned handle tells whether the lock is held.
    /// </summary>
    public SemaphoreHandle Acquire(int millisecondsTimeout)
    {
        // Wait returns false on timeout; -1 waits without limit. A false handle still has to be
        // disposed but releases nothing.
        var entered = driveSemaphore.Wait(millisecondsTimeout);
        return new SemaphoreHandle(this, entered);
    }


    /// <summary>
    ///     Releases a semaphore slot.
    /// </summary>
    public void Release()
    {
        // Releasing above the initial count throws SemaphoreFullException. That is logged here and
        // not rethrown.
        try
        {
            driveSemaphore.Release();
        }
        catch (Exception e)
        {
            ErrorLogger.LogFailure(e,
                        StringTable.Get(1253));
        }
    }


    public override bool Equals(object obj)
    {
        return ReferenceEquals(obj, this);
    }

    public override int GetHashCode()
    {
        return InstanceId;
    }

    public override string ToString()
    {
        // Mount points are shown alphabetically here, not in the stored longest-first order.
        return
            $"{"AvailableLocksCount"}: {AvailableLocksCount}/{MaxDegreeOfParallelism}, "
          + $"{"MountPoints"}: {string.Join(",", MountPoints.OrderBy(static mountPoint => mountPoint))}, {"IsKnownDrive"}: {IsKnownDrive}";
    }
}
