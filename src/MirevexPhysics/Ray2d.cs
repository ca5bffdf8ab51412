using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// Ray in collision space from a start point along a vector scaled by a scalar. Its length is the
	/// scaled vector's length, and hits are measured in that length from the start.
	/// </summary>
	public class Ray2d
	{
		internal Vector2 _start;
		internal Vector2 _direction;
		private float _length;

		public Ray2d(Vector2 start, Vector2 vector, float scalar)
		{
			_start = start;
			_direction = vector.normalized;
			_length = vector.magnitude * scalar;
		}

		public float _pLength
		{
			get { return _length; }
		}

		internal Vector2 GetPoint(float length)
		{
			return _start + length * _direction;
		}
	}
}
