public static class ErrorLogger
{
	public static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(nameof(ErrorLogger));

	public static void LogException(Exception ex, string message) => Logger.Error(ex, message);

	public static void Log(Exception ex, string message) => LogException(ex, message);

	public static void LogFailure(Exception ex, string message) => LogException(ex, message);

	public static void Error(Exception ex, string message) => LogException(ex, message);

	public static void LogError(Exception ex, string message) => LogException(ex, message);

	public static void WriteError(Exception ex, string message) => LogException(ex, message);

	public static void CatchMethod(Exception ex, string message) => LogException(ex, message);

	public static void LogFatal(Exception ex, string message) => Logger.Fatal(ex, message);

	public static void LogError(string message) => Logger.Error(message);

	public static void LogErrorMessage(string message) => Logger.Error(message);

	public static void LogWarning(string message) => Logger.Warn(message);

	public static void Warn(string message) => LogWarning(message);

	public static void WriteWarning(string message) => LogWarning(message);

	public static void Warn<T1, T2>(string format, T1 arg1, T2 arg2) => Logger.Warn(format, arg1, arg2);

	public static void LogInfo(string message) => Logger.Info(message);

	public static void WriteInfo(string message) => LogInfo(message);

	public static void LogBanner(string message) => LogInfo(message);

	public static void LogMessage(string message) => Logger.Warn(message);

	public static void LogDebug(string message) => Logger.Debug(message);

	public static void TraceFormat(string format, params object[] args) => Logger.Trace(format, args);
}
