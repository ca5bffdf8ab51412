/// <summary>
/// Names the side a Bezier control point sits on, with None meaning no side.
/// </summary>
public enum BezierControlPointSide
{
	None,
	Left,
	Right,
	Up
}
