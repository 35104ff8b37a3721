public enum ProcessStep
{
  /// <summary>
  /// Step0 is zero and the default.
  /// </summary>
  None,
  error,
  failed,
  warn,
  notice,
  info,
  wait,
  debug,
  trace,
  canceled,
  excluded,
  ephemeral,
  fatal_error
}
