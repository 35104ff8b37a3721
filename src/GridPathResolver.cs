/// <summary>
/// The path resolver slot of the main window; it holds no state of its own.
/// </summary>
internal sealed class GridPathResolver
{
}
