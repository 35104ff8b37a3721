public static class LoggerExtensions
{
   public static bool CancelRequestedOrFalse(this Logger? arg0) => arg0?.CancelRequested ?? false;
}
