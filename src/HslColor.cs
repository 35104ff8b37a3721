/*
 * Holds a color as hue, saturation and lightness, each a double from 0 to 1, and converts it back
 * to an opaque RGB Color.
 */
using System.Drawing;

public struct HslColor
{
	private double hue;

	private double saturation;

	private double lightness;

	public double Hue
	{
		get => this.hue;
		// Values are clamped to 0..1; the constructor writes the fields directly and skips this
		// clamp.
		set => this.hue = value <= 1.0 ? value >= 0.0 ? value : 0.0 : 1.0;
	}

	public double Saturation
	{
		get => this.saturation;
		set => this.saturation = value <= 1.0 ? value >= 0.0 ? value : 0.0 : 1.0;
	}

	public double Lightness
	{
		get => this.lightness;
		set => this.lightness = value <= 1.0 ? value >= 0.0 ? value : 0.0 : 1.0;
	}

	public HslColor(Color color)
	{
		// GetHue returns degrees, so dividing by 360 brings hue into 0 to 1.
		hue = color.GetHue() / 360.0;
		lightness = color.GetBrightness();
		saturation = color.GetSaturation();
	}

	public Color ToColor()
	{
		if (lightness <= 0.0) return Color.Black;
		if (saturation < 0.001)
		{
			var gray = (int)(255.0 * lightness);

			return Color.FromArgb(gray, gray, gray);
		}

		// With hue 0, saturation 1 and lightness 0.5, upper is 1 and lower is 0. Red's channel 1/3
		// reaches the plateau, while green at 0 and blue at 2/3 give lower, so the result is 255,
		// 0, 0.
		var upper = lightness <= 0.5 ? lightness * (1.0 + saturation) : lightness + saturation - (lightness * saturation);
		var lower = 2.0 * lightness - upper;
		var channels = new[]
		{
			hue + (1.0 / 3.0),
			hue,
			hue - (1.0 / 3.0)
		};
		for (var i = 0; i < 3; i++)
		{
			var channel = channels[i];
			if (channel < 0.0) channel += 1.0;
			else if (channel > 1.0) channel -= 1.0;

			var sector = 6.0 * channel;
			if (sector < 1.0) channels[i] = lower + ((upper - lower) * sector);
			else if (sector < 3.0) channels[i] = upper;
			else if (sector < 4.0) channels[i] = lower + ((upper - lower) * (4.0 - sector));
			else channels[i] = lower;
		}

		var red = channels[0];
		var green = channels[1];
		var blue = channels[2];
		return Color.FromArgb((int)(255.0 * red), (int)(255.0 * green), (int)(255.0 * blue));
	}
}
