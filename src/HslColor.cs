using System.Drawing;

public struct HslColor
{
	private double hue;

	private double saturation;

	private double lightness;

	public double Hue
	{
		get => this.hue;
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

	public HslColor(Color c)
	{
		hue = c.GetHue() / 360.0;
		lightness = c.GetBrightness();
		saturation = c.GetSaturation();
	}

	public Color ToColor()
	{
		if (lightness <= 0.0) return Color.Black;
		if (saturation < 0.001)
		{
			var num = (int)(255.0 * lightness);

			return Color.FromArgb(num, num, num);
		}

		var num2 = lightness <= 0.5 ? lightness * (1.0 + saturation) : lightness + saturation - (lightness * saturation);
		var num3 = 2.0 * lightness - num2;
		var array = new[]
		{
			hue + (1.0 / 3.0),
			hue,
			hue - (1.0 / 3.0)
		};
		for (var i = 0; i < 3; i++)
		{
			var num4 = array[i];
			if (num4 < 0.0) num4 += 1.0;
			else if (num4 > 1.0) num4 -= 1.0;

			var num5 = 6.0 * num4;
			if (num5 < 1.0) array[i] = num3 + ((num2 - num3) * num5);
			else if (num5 < 3.0) array[i] = num2;
			else if (num5 < 4.0) array[i] = num3 + ((num2 - num3) * (4.0 - num5));
			else array[i] = num3;
		}

		var num6 = array[0];
		var num7 = array[1];
		var num8 = array[2];
		return Color.FromArgb((int)(255.0 * num6), (int)(255.0 * num7), (int)(255.0 * num8));
	}
}
