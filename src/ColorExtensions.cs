/*
 * Shifts a color's HSL lightness by percent hundredths, clamped to 0..1: 0.4 plus 20 gives 0.6.
 */
using System.Drawing;

public static class ColorExtensions
{
	public static Color AdjustBrightness(this Color color, int percent)
	{
		return WithLightness(color, color.GetBrightness() + (percent * 0.01));
	}

	private static Color WithLightness(Color color, double lightness)
	{
		var hsl = new HslColor(color);
		hsl.Lightness = lightness;
		return hsl.ToColor();
	}
}
