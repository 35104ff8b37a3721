public static class LoggerExtensions
{
   public static bool SucceededOrFalse(this Logger? arg0) => arg0?.Succeeded ?? false;
}
