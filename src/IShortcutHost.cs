/// <summary>
/// Marks a window that carries keyboard shortcuts.
/// </summary>
internal interface IShortcutHost
{
}
