/// <summary>
/// Packs loose arguments into arrays and returns them as passed; SharedArgs exposes one single-slot
/// array shared by all callers.
/// </summary>
public static class ArgumentHelper
{
    private static readonly object[] _sharedArgs = new object[1];

    public static object[] SharedArgs
    {
        get { return _sharedArgs; }
    }

    public static object[] PackObjects(params object[] values)
    {
        return values;
    }

    public static T[] PackItems<T>(params T[] items)
    {
        return items;
    }
}
