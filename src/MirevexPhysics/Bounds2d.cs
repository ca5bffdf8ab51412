using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// Axis-aligned box in collision space. Invalid (Min above Max) until a point is set.
	/// </summary>
	public struct Bounds2d
	{
		public Vector2 Min;
		public Vector2 Max;

		public static Bounds2d Invalid
		{
			get
			{
				Bounds2d bounds;
				bounds.Min = new Vector2(float.MaxValue, float.MaxValue);
				bounds.Max = new Vector2(-float.MaxValue, -float.MaxValue);
				return bounds;
			}
		}

		internal bool IsValid
		{
			get { return Min.x <= Max.x && Min.y <= Max.y; }
		}

		internal Vector2 Centre
		{
			get { return 0.5f * (Min + Max); }
		}

		public void SetPoint(Vector2 point)
		{
			Min = Max = point;
		}

		internal void AddPoint(Vector2 point)
		{
			Min = new Vector2(Mathf.Min(Min.x, point.x), Mathf.Min(Min.y, point.y));
			Max = new Vector2(Mathf.Max(Max.x, point.x), Mathf.Max(Max.y, point.y));
		}

		internal void AddBounds(Bounds2d other)
		{
			if (!other.IsValid) return;
			AddPoint(other.Min);
			AddPoint(other.Max);
		}

		internal void Expand(float amount)
		{
			Min -= amount * Vector2.one;
			Max += amount * Vector2.one;
		}

		public bool Contains(ref Vector2 point)
		{
			return point.x >= Min.x && point.x <= Max.x && point.y >= Min.y && point.y <= Max.y;
		}

		/// <summary>
		/// True when the boxes overlap; boxes that only touch count as overlapping.
		/// </summary>
		internal bool Overlaps(Bounds2d other)
		{
			return Min.x <= other.Max.x && other.Min.x <= Max.x && Min.y <= other.Max.y && other.Min.y <= Max.y;
		}

		/// <summary>
		/// True when the other box lies wholly inside this one.
		/// </summary>
		internal bool Encloses(Bounds2d other)
		{
			return other.Min.x >= Min.x && other.Max.x <= Max.x && other.Min.y >= Min.y && other.Max.y <= Max.y;
		}

		/// <summary>
		/// Draws the box's outline through the given collision-to-scene function.
		/// </summary>
		internal void DebugRender(System.Func<Vector3, Vector3> toScene, Color colour)
		{
			Vector3 a = toScene(Min), b = toScene(new Vector2(Max.x, Min.y)), c = toScene(Max), d = toScene(new Vector2(Min.x, Max.y));
			Debug.DrawLine(a, b, colour);
			Debug.DrawLine(b, c, colour);
			Debug.DrawLine(c, d, colour);
			Debug.DrawLine(d, a, colour);
		}
	}
}
