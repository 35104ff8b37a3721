/*
 * Tells whether a DateTime holds zero ticks, the unset default value.
 */
using System;

public static class DateTimeExtensions
{
    public static bool IsDefault(this DateTime dt) => dt == default;
}
