using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Numerics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

public static class Bootstrapper
{
    public const bool    FlagEnabled = true;
    public const string  CoreName = "core";

    public static readonly bool  Is32Bit = IntPtr.Size == 4;
    public static readonly bool  Is64Bit = IntPtr.Size == 8;

    private static string frameworkDescription = string.Empty;
    private static string osCaption = string.Empty;

    // `Main` is the entrypoint that wraps the real startup logic in a try/catch.
    // Any unhandled exception bubbles up here, its message is shown in a MessageBox,
    // the exception is reported and -1 is returned.
    [STAThread]
    public static int Main(string[] args)
    {
        AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

        try
        {
            return Run(args);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            ReportException(ex, "Unhandled exception");
            return -1;
        }
    }

    //***************************************************************************
    //  Method      : Run
    /// <summary>Real main body: log the environment, elevate if needed, start background tasks and run the main form.</summary>
    /// <param name="args">Command-line arguments from Main.</param>
    //***************************************************************************
    private static int Run(string[] args)
    {
        var asm = Assembly.GetExecutingAssembly().GetName();
        ErrorLogger.LogBanner($"{asm} ({InformationalVersion} / {IntPtr.Size * 8}-bit) started");

        if (Path.DirectorySeparatorChar != '\\' || Path.AltDirectorySeparatorChar != '/')
        {
            ErrorLogger.LogInfo($"DirectorySeparatorChar: {Path.DirectorySeparatorChar} {Path.AltDirectorySeparatorChar}");
        }

        ErrorLogger.LogInfo($"InstalledDirectory: '{AppLocations.ProgramFolder}'");
        ErrorLogger.LogInfo($"ConfigurationDirectory: '{AppMode.DataFolder}'");
        ErrorLogger.LogInfo($"WorkingDirectory: '{Environment.CurrentDirectory}'");

        try
        {
            frameworkDescription = RuntimeInformation.FrameworkDescription;

            int rcInit = InitializeStartup();
            if (rcInit != 0)
            {
                return rcInit;
            }

            if (!FileAttributeHelper.IsElevated && AppMode.RunAsAdministrator)
            {
                if (TryRestartElevated(args))
                {
                    return Environment.ExitCode;
                }
            }

            RegisterEncodings();

            Application.ThreadException += OnThreadException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            StartBackgroundTasks();
            HandleSpecialArguments(args);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());

            ErrorLogger.Logger.Trace("ntm: Exit()");
            return 0;
        }
        catch (FileNotFoundException ex)
        {
            MessageBox.Show(ex.Message);
            return -1;
        }
        catch (Exception ex)
        {
            MessageBox.Show($"{ex}");
            ReportException(ex, "Unhandled exception", true);
            return -1;
        }
    }

    //***************************************************************************
    //  Method      : TryRestartElevated
    /// <summary>Re-launch self with RunAs verb. If the elevated instance starts, the parent exits with its code.</summary>
    /// <param name="args">Original command-line arguments.</param>
    /// <returns>True if elevation launched successfully and the parent process should exit.</returns>
    //***************************************************************************
    private static bool TryRestartElevated(string[] args)
    {
        string? exe = Process.GetCurrentProcess().MainModule?.FileName;
        string arguments = string.Join(" ", args.Select(QuoteArgument));

        var startInfo = new ProcessStartInfo(exe!, arguments)
        {
            Verb = "runas", UseShellExecute = true,
        };

        try
        {
            Process? process = Process.Start(startInfo);
            if (process != null)
            {
                process.WaitForExit(5000);
                Environment.ExitCode = process.HasExited ? process.ExitCode : 0;
                return true;
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.Logger.Error("Elevation failed: " + ex.Message);
        }

        return false;
    }

    //***************************************************************************
    //  Method      : InitializeStartup
    /// <summary>Startup hook run before the main form.</summary>
    /// <returns>Always 0.</returns>
    //***************************************************************************
    private static int InitializeStartup()
    {
        return 0;
    }

    //***************************************************************************
    //  Method      : CanStart
    /// <summary>Startup check.</summary>
    /// <returns>Always true.</returns>
    //***************************************************************************
    private static bool CanStart()
    {
        return true;
    }

    //***************************************************************************
    //  Method      : RegisterEncodings
    /// <summary>Register the CodePages encoding provider (needed for non-UTF8 .NET Core 3+).</summary>
    //***************************************************************************
    private static void RegisterEncodings()
    {
        try
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Register Encoding failed.");
        }
    }

    //***************************************************************************
    //  Method      : StartBackgroundTasks
    /// <summary>Kick off background startup tasks: initialization, configuration watcher, drive info, environment log and folder cleanup.</summary>
    //***************************************************************************
    private static void StartBackgroundTasks()
    {
        // fire-and-forget: offload startup work to thread pool
        Task.Run(() =>
        {
            FaultLoggingTasks.RunWithFaultLogging(() =>
            {
                FileAttributeHelper.Initialize(0, null);
            });

            FileAttributeHelper.StartConfigWatcher(); // Initialize configuration file watcher.

            _ = FileAttributeHelper.Initialized; // Ensure static constructors are called.

            LoadDriveInfo();

            string os = GetOsCaption();
            string info = $"Framework: {frameworkDescription} OS: {os} ({Environment.OSVersion}) Process: {IntPtr.Size * 8}-bit Vector<byte>: {Vector<byte>.Count} Accelerated: {Vector.IsHardwareAccelerated}";
            ErrorLogger.Logger.Info(info);

            try
            {
                UpdateManager.CleanupUpdateFolders();
                UpdateManager.CleanupOldInstallFolders();
            }
            catch (Exception ex)
            {
                ErrorLogger.Logger.Error(ex, ex.Message);
            }
        });
    }

    //***************************************************************************
    //  Method      : HandleSpecialArguments
    /// <summary>Detect special CLI mode flags (currently <c>/aot</c>) and divert into alternate code paths.</summary>
    /// <param name="args">Command-line arguments.</param>
    //***************************************************************************
    private static void HandleSpecialArguments(string[] args)
    {
        if (args.Any(a => a.Equals("/aot", StringComparison.OrdinalIgnoreCase)))
        {
            AotPrecompiler.PrepareMethods();
            AotPrecompiler.PrepareTypes();
        }
    }

    //***************************************************************************
    //  Method      : LoadDriveInfo
    /// <summary>Kick off background HDD/SSD info load (WMI hard-drive queries).</summary>
    //***************************************************************************
    private static void LoadDriveInfo()
    {
        WmiDriveInfo.WmiDriveInfoLoader.Singleton.LoadHddInfoAsync();
    }

    //***************************************************************************
    //  Method      : QuoteArgument
    /// <summary>Quote a CLI argument if it contains no surrounding quotes already. Used when re-launching elevated.</summary>
    /// <param name="argument">Argument to quote.</param>
    /// <returns>Argument with exactly one pair of quotes around it.</returns>
    //***************************************************************************
    private static string QuoteArgument(string argument)
    {
        if (argument.StartsWith("\"", StringComparison.Ordinal) && argument.EndsWith("\"", StringComparison.Ordinal))
        {
            return argument;
        }

        return "\"" + argument + new string('\\', argument.Length - argument.TrimEnd('\\').Length) + "\"";
    }

    //***************************************************************************
    //  Method      : ResolveAssembly
    /// <summary>Resolve sibling assemblies from the installed directory at runtime.</summary>
    /// <param name="sender">Originating sender (unused).</param>
    /// <param name="e">Resolve event args with the unresolved assembly name.</param>
    /// <returns>Loaded assembly, or null if the name should be skipped.</returns>
    //***************************************************************************
    private static Assembly? ResolveAssembly(object? sender, ResolveEventArgs e)
    {
        if (e.Name.StartsWith("System", StringComparison.OrdinalIgnoreCase) ||
            e.Name.Contains(".resources"))
        {
            return null;
        }

        try
        {
            string fileName = e.Name.Split(',').First();
            if (!fileName.EndsWith(".dll"))
            {
                fileName += ".dll";
            }

            var assembly = Assembly.LoadFile(AppLocations.FindExecutable(fileName, false));
            if (assembly.FullName == e.Name)
            {
                return assembly;
            }
        }
        catch
        {
            // ignored
        }

        return null;
    }

    //***************************************************************************
    //  Method      : OnUnhandledException
    /// <summary>AppDomain-level unhandled-exception handler; logs and shows the crash dialog with continue/exit option.</summary>
    //***************************************************************************
    private static void OnUnhandledException(object? sender, UnhandledExceptionEventArgs e) => ReportException(e.ExceptionObject as Exception, nameof(OnUnhandledException), true);

    //***************************************************************************
    //  Method      : OnThreadException
    /// <summary>WinForms-level unhandled-exception handler (UI thread).</summary>
    //***************************************************************************
    private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
    {
        ErrorLogger.LogFatal(e.Exception, nameof(OnThreadException) + "\n");
        ReportException(e.Exception, "In thread", false);
    }

    //***************************************************************************
    //  Method      : ReportException
    /// <summary>Core crash reporter: log the exception, build a diagnostic text block, show dialog and send the report.</summary>
    /// <param name="exception">Exception to report (may be null).</param>
    /// <param name="context">Method name or short context string for the log.</param>
    /// <param name="askToReport">True to present a Yes/No dialog before reporting; false to skip the report.</param>
    //***************************************************************************
    private static void ReportException(Exception? exception, string context, bool askToReport = true)
    {
        if (exception == null)
        {
            return;
        }

        ErrorLogger.LogFatal(exception, $"{context}\n");
        string? detail = string.Empty;

        if (exception is ExternalException && (exception.HResult == unchecked((int)0x80004005) || exception.Message.Contains("A generic error occurred")))
        {
            int nodeCount = MainForm.Instance?.GetRowCount() ?? 0;
            detail = $"tn={nodeCount}";
            GC.Collect();
        }

        var asm = Assembly.GetExecutingAssembly().GetName();

        if (DebouncedWatcher.disabled)
        {
            MessageBox.Show(Labels.CrashDisabledText);
            return;
        }

        string message = StringUtil.Format(Labels.CrashMessageFormat, exception);
        message += "\n" + Labels.CrashContinuePrompt;

        if (askToReport)
        {
            askToReport = MessageBox.Show(message, Labels.CrashCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes;
        }

        if (askToReport == false)
        {
            return;
        }

        try
        {
            Version ver = Environment.Version;
            OperatingSystem os = Environment.OSVersion;

            var sb = new StringBuilder(1024);
            sb.AppendLine($"{asm} ({InformationalVersion})");
            sb.AppendLine($" {exception}");
            sb.AppendLine($"Runtime[{AppMode.Current.Description}]");
            sb.AppendLine($"NET [{ver}] [{frameworkDescription}");
            sb.AppendLine($"OS  [{os} {osCaption}");
            sb.AppendLine($"Method  [{context}");

            if (detail.Length > 0)
            {
                sb.AppendLine($"\n{detail}");
            }

            if (exception is FileNotFoundException)
            {
                sb.AppendLine($"\nInstalledDirectory\n");
                string[] files = Directory.GetFiles(NativePath.ToPathString(AppLocations.ProgramFolder), "*");

                for (int i = 0; i < files.Length; i++)
                {
                    sb.Append($"'{files[i]}'");

                    try
                    {
                        var fi = FileVersionInfo.GetVersionInfo(files[i]);
                        sb.AppendLine($" {fi?.FileVersion}");
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }

            try
            {
                var dialog = MainForm.Instance?.ActiveDialog;
                if (dialog is { IsClosed: false })
                {
                    sb.AppendLine($"\nSearwindow: '{dialog.Text}' '{dialog.GetCaption()}'");
                }

                var progress = MainForm.Instance?.Scanner.CurrentModule;
                if (progress != null)
                {
                    string progressText = progress.BuildMessage();
                    sb.AppendLine($"\nCurrent measureonce module: '{progressText}");
                }
            }
            catch
            {
                // ignored
            }

            string reply = UpdateManager.SendErrorReport(sb.ToString());
            if (StringUtil.HasValue(reply))
            {
                MessageBox.Show(reply);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    //***************************************************************************
    //  Method      : InformationalVersion (property)
    /// <summary>Informational version string (e.g. "1.2.3") from the assembly metadata.</summary>
    //***************************************************************************
    public static string InformationalVersion
    {
        get
        {
            try
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }

                string? version = ((AssemblyInformationalVersionAttribute)attributes[0]).InformationalVersion;
                if (version.Contains('+'))
                {
                    version = version.Split('+').FirstOrDefault();
                }

                return version ?? string.Empty;
            }
            catch
            {
                return "valmebex.Sdm";
            }
        }
    }

    //***************************************************************************
    //  Method      : AssemblyVersion (property)
    /// <summary>Assembly version from <see cref="Assembly"/> metadata.</summary>
    //***************************************************************************
    public static Version AssemblyVersion => Assembly.GetExecutingAssembly().GetName().Version!;

    //***************************************************************************
    //  Method      : GetOsCaption
    /// <summary>Lazy-query Win32_OperatingSystem.Caption via WMI and cache the result. Returns empty string on failure.</summary>
    //***************************************************************************
    public static string GetOsCaption()
    {
        if (StringUtil.HasValue(osCaption))
        {
            return osCaption;
        }

        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            osCaption = StringUtil.ToStringOrEmpty(results.Cast<ManagementObject>().Select(static mo => mo.GetPropertyValue("Caption")).FirstOrDefault());
            return osCaption;
        }
        catch
        {
            return string.Empty;
        }
    }
}
