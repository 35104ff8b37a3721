public static class ArgumentHelper
{
    /// <summary>
    /// One array shared by every caller; a value written into it is seen by all of them.
    /// </summary>
    private static readonly object[] _empObject = new object[1];

    public static object[] SharedArgs
    {
        get { return _empObject; }
    }

    public static object[] PackObjects(params object[] arg0)
    {
        // Returns the params array itself. An array passed in directly comes back as the same
        // array.
        return arg0;
    }

    public static T[] PackItems<T>(params T[] arg0)
    {
        return arg0;
    }
}
