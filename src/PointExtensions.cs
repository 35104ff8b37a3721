/*
 * Helpers that return shifted or resized copies of Point and Rectangle. Both are structs passed by
 * value, so the caller's original is untouched: (1,2).OffsetX(3) returns (4,2).
 */
using System.Drawing;

public static class PointExtensions
{
	/// <summary>ポイントを作る</summary>
	[VD] public static Point OffsetX(this Point point, int offset) { point.X += offset; return point; }

	/// <summary>ポイントを作る</summary>
	[VD] public static Point OffsetY(this Point point, int offset) { point.Y += offset; return point; }

	[VD] public static Point Offset(this Point point, Point offset) { point.X += offset.X; point.Y += offset.Y; return point; }
}

public static class RectangleExtensions
{
	/// <summary>矩形を作る</summary>
	[VD] public static Rectangle WithLocation(this Rectangle rectangle, Point location) { rectangle.Location = location; return rectangle; }

	/// <summary>矩形を作る</summary>
	[VD] public static Rectangle WithWidthDelta(this Rectangle rectangle, int offset) { rectangle.Width += offset; return rectangle; }
}
