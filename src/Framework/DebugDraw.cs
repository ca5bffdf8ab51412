using UnityEngine;

/// <summary>
/// Debug drawing: the line function that debug renders are given to draw with.
/// </summary>
public class DebugDraw
{
	public delegate void EDrawLineFunc(Vector3 start, Vector3 end, Color colour);
}
