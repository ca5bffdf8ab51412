using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// Position and rotation (radians, counter-clockwise) of a collider's owner in collision space.
	/// </summary>
	public struct Transform2d
	{
		public Vector2 Position;
		public float Rotation;

		internal Vector2 TransformDirection(Vector2 dir)
		{
			float c = Mathf.Cos(Rotation), s = Mathf.Sin(Rotation);
			return new Vector2(c * dir.x - s * dir.y, s * dir.x + c * dir.y);
		}

		internal Vector2 TransformPoint(Vector2 point)
		{
			return Position + TransformDirection(point);
		}
	}
}
