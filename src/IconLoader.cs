using System.Drawing;

/// <summary>
/// A style that a grid row lays over the grid defaults: its back colour and font.
/// </summary>
internal sealed class IconLoader
{
    public Color BackColor { get; set; }

    public Font Font { get; set; }
}
