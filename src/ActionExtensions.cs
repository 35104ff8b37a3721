/*
 * Runs an action, logging any exception it throws instead of passing it to the caller.
 */
using System;

// try-catch extensions
public static class ActionExtensions
{
    public static void InvokeSafely(this Action action)
    {
        try
        {
            action.Invoke();
        }
        catch (Exception e)
        {
            ErrorLogger.Error(e, StringTable.Get(1361));
        }
    }

}
