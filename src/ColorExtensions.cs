using System.Drawing;

public static class ColorExtensions
{
	public static Color AdjustBrightness(this Color arg0, int arg1)
	{
		return WithLightness(arg0, arg0.GetBrightness() + (arg1 * 0.01));
	}

	private static Color WithLightness(Color arg0, double arg1)
	{
		var hsl = new HslColor(arg0);
		hsl.Lightness = arg1;
		return hsl.ToColor();
	}
}
