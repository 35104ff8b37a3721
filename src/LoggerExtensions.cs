/// <summary>
/// Polls CancelRequested, blocking while paused; a null logger counts as not cancelled.
/// </summary>
public static class LoggerExtensions
{
   public static bool CancelRequestedOrFalse(this Logger? progress) => progress?.CancelRequested ?? false;
}
