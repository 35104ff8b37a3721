/*
 * Both methods return a new Font, which the caller owns and must dispose.
 */
using System.Drawing;

public static class FontHelper
{
	public static Font WithSize(Font font, float size) => new Font(font.FontFamily, size, font.Style);

	public static Font WithStyle(Font font, FontStyle style) => new Font(font, style);
}
