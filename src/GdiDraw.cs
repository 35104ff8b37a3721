/*
 * Thin static wrappers that pass drawing calls on to System.Drawing's Graphics and to
 * TextRenderer, so drawing code goes through one place.
 */
using System.Drawing;

public static class GdiDraw
{
	public static void FillRectangle(Graphics graphics, Brush brush, Rectangle rectangle) => graphics.FillRectangle(brush, rectangle);

	public static void DrawRectangle(Graphics graphics, Pen pen, Rectangle rectangle) => graphics.DrawRectangle(pen, rectangle);

	public static void DrawLines(Graphics graphics, Pen pen, Point[] points) => graphics.DrawLines(pen, points);

	public static void DrawImage(Graphics graphics, Image image, Rectangle rectangle) => graphics.DrawImage(image, rectangle);

	public static void DrawImageAt(Graphics graphics, Image image, Point point) => graphics.DrawImage(image, point);

	/// <summary>
	/// TextRenderer draws with GDI, not GDI+, so its output and text measurement differ from
	/// Graphics.DrawString.
	/// </summary>
	public static void DrawText(IDeviceContext deviceContext, string text, Font font, Rectangle bounds, Color color, TextFormatFlags flags) => TextRenderer.DrawText(deviceContext, text, font, bounds, color, flags);
}
