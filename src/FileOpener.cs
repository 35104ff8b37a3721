using System;
using System.Diagnostics;
using System.IO;

/// <summary>
///   Opens file streams, and hands files to the desktop or to other programs.
/// </summary>
public static class FileOpener
{
  public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize = 4096, FileOptions options = FileOptions.None)
  {
    return new FileStream(path, mode, access, share, bufferSize, options);
  }

  /// <summary>Hands the file or folder to the desktop, which opens it with its program: xdg-open on Linux, the shell elsewhere.</summary>
  public static void OpenWithDesktop(string path)
  {
    if (Environment.OSVersion.Platform == PlatformID.Unix)
      Run("xdg-open", Quote(path));
    else
      Run(path, string.Empty);
  }

  /// <summary>Starts the program with the arguments. A program that cannot be started is reported on the main window, not thrown.</summary>
  public static void Run(string program, string arguments)
  {
    try
    {
      var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = Environment.OSVersion.Platform != PlatformID.Unix };
      Process.Start(startInfo)?.Dispose();
    }
    catch (Exception ex)
    {
      ErrorLogger.LogException(ex, program);
      MainForm.Instance?.ReportError(program + ": " + ex.Message);
    }
  }

  /// <summary>The path as one argument of a command line.</summary>
  public static string Quote(string path)
  {
    return "\"" + path.Replace("\"", "\\\"") + "\"";
  }
}
