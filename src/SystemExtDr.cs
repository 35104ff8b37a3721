using System.Drawing;

public static class PointExtensions
{
	/// <summary>ポイントを作る</summary>
	[VD] public static Point OffsetX(this Point pit, int offs) { pit.X += offs; return pit; }

	/// <summary>ポイントを作る</summary>
	[VD] public static Point OffsetY(this Point pit, int offs) { pit.Y += offs; return pit; }

	[VD] public static Point Offset(this Point pit, Point offs) { pit.X += offs.X; pit.Y += offs.Y; return pit; }
}

public static class RectangleExtensions
{
	/// <summary>矩形を作る</summary>
	[VD] public static Rectangle WithLocation(this Rectangle pit, Point ls) { pit.Location = ls; return pit; }

	/// <summary>矩形を作る</summary>
	[VD] public static Rectangle WithWidthDelta(this Rectangle pit, int offset) { pit.Width += offset; return pit; }
}
