/*
 * Contracts for Bezier path waypoints and the control points on either side of them.
 */
using UnityEngine;

public interface IBezierControlPoint
{
	BezierControlPointSide Side{get;}
	
	/// <summary>
	/// Only the control point's world position can be set; the local position is read-only.
	/// </summary>
	Vector3 CurrentPosition{get; set;}
	Vector3 CurrentPositionLocal{get;}
}

public interface IBezierWaypoint
{
	/// <summary>
	/// Each waypoint exposes one control point on each side, plus its normal and forward direction.
	/// </summary>
	IBezierControlPoint LeftPoint{get;}
	IBezierControlPoint RightPoint{get;}
	
	Vector3 CurrentPosition{get;}
	Vector3 CurrentPositionLocal{get;}
	
	Vector3 localNormal{get;}
	Vector3 globalNormal{get;}
	
	Vector3 forward{get;}
}
