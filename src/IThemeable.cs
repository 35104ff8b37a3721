/// <summary>
/// Marks a window that takes the main window's style.
/// </summary>
internal interface IThemeable
{
}
