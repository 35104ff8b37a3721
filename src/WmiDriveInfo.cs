/*
 * Finds out once, on a background task, which disks are solid-state, and stores the answer for
 * each disk name in a case-insensitive dictionary. On Unix, a /sys/block device counts as
 * solid-state when its queue/rotational file reads "0". On other platforms, WMI's
 * MSFT_PhysicalDisk is queried, and a MediaType of 4 counts as solid-state.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Management;
using System.Threading.Tasks;

/// <summary>
///   Which drives are solid-state disks, read once in the background (WMI on Windows, /sys/block on Linux).
/// </summary>
public static class WmiDriveInfo
{
  public sealed class WmiDriveInfoLoader
  {
    public static readonly WmiDriveInfoLoader Singleton = new WmiDriveInfoLoader();

    private readonly ConcurrentDictionary<string, bool> solidState = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

    private Task loading;

    private WmiDriveInfoLoader()
    {
    }

    /// <summary>Disk name → true for a solid-state disk, false for a rotating one.</summary>
    public ConcurrentDictionary<string, bool> SolidState => solidState;

    public Task LoadHddInfoAsync()
    {
      // Later calls get the stored task, so the disks are read only once.
      return loading ??= Task.Run(LoadHddInfo);
    }

    private void LoadHddInfo()
    {
      try
      {
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
          if (!Directory.Exists("/sys/block"))
            return;

          foreach (var disk in Directory.GetDirectories("/sys/block"))
          {
            var rotational = Path.Combine(disk, "queue", "rotational");
            if (File.Exists(rotational))
              solidState[Path.GetFileName(disk)] = File.ReadAllText(rotational).Trim() == "0";
          }

          return;
        }

        using (var searcher = new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage", "SELECT FriendlyName, MediaType FROM MSFT_PhysicalDisk"))
        {
          // Keys here are friendly names, while on Unix they are kernel device names.
          foreach (ManagementBaseObject disk in searcher.Get())
            solidState[Convert.ToString(disk["FriendlyName"])] = Convert.ToInt32(disk["MediaType"]) == 4;
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and swallowed, so the task completes normally with whatever entries
        // were already stored.
        ErrorLogger.LogDebug(ex.Message);
      }
    }
  }
}
