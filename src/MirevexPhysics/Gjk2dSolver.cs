using System.Collections.Generic;
using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// GJK distance solver for two convex point sets in 2D (the hulls of the vertices added). Solve
	/// finds the closest pair of points, one on each hull, and returns their distance, which is zero
	/// when the hulls overlap.
	/// </summary>
	public class Gjk2dSolver
	{
		private const int MAX_ITERATIONS = 32;
		private const float EPSILON = 1e-6f;

		private readonly List<Vector2> _verticesA = new List<Vector2>();
		private readonly List<Vector2> _verticesB = new List<Vector2>();

		// The simplex: up to three points of the difference A - B, each kept as its pair of source
		// points, with the weights of the closest point found on it.
		private readonly Vector2[] _simplexA = new Vector2[3];
		private readonly Vector2[] _simplexB = new Vector2[3];
		private readonly float[] _weights = new float[3];
		private int _count;

		private Vector2 _resultPointA;
		private Vector2 _resultPointB;

		public Vector2 ResultPointA { get { return _resultPointA; } }
		public Vector2 ResultPointB { get { return _resultPointB; } }

		public void Reset()
		{
			_verticesA.Clear();
			_verticesB.Clear();
			_count = 0;
		}

		public void AddVertexA(Vector2 vertex)
		{
			_verticesA.Add(vertex);
		}

		public void AddVertexB(Vector2 vertex)
		{
			_verticesB.Add(vertex);
		}

		/// <summary>
		/// Returns the distance between the hulls (0 when they overlap) and leaves the closest points
		/// in ResultPointA and ResultPointB. With a hull empty there is nothing to measure:
		/// float.MaxValue is returned.
		/// </summary>
		public float Solve()
		{
			if (_verticesA.Count == 0 || _verticesB.Count == 0)
			{
				_resultPointA = _resultPointB = Vector2.zero;
				return float.MaxValue;
			}

			_count = 1;
			_simplexA[0] = _verticesA[0];
			_simplexB[0] = _verticesB[0];
			_weights[0] = 1.0f;
			Vector2 closest = _simplexA[0] - _simplexB[0];

			for (int i = 0; i < MAX_ITERATIONS && closest.sqrMagnitude > EPSILON * EPSILON; i++)
			{
				Vector2 a = Support(_verticesA, -closest);
				Vector2 b = Support(_verticesB, closest);
				Vector2 w = a - b;

				// Stops when the new support point brings the simplex no nearer to the origin.
				float sqrDist = closest.sqrMagnitude;
				if (sqrDist - Vector2.Dot(closest, w) <= EPSILON * (1.0f + sqrDist) || IsInSimplex(a, b))
				{
					break;
				}

				_simplexA[_count] = a;
				_simplexB[_count] = b;
				_count++;
				closest = ReduceSimplex();

				// A full triangle means the origin lies inside it: the hulls overlap.
				if (_count == 3)
				{
					closest = Vector2.zero;
					break;
				}
			}

			_resultPointA = _resultPointB = Vector2.zero;
			for (int i = 0; i < _count; i++)
			{
				_resultPointA += _weights[i] * _simplexA[i];
				_resultPointB += _weights[i] * _simplexB[i];
			}
			return closest.magnitude;
		}

		private static Vector2 Support(List<Vector2> vertices, Vector2 dir)
		{
			Vector2 best = vertices[0];
			float bestDot = Vector2.Dot(best, dir);
			for (int i = 1; i < vertices.Count; i++)
			{
				float dot = Vector2.Dot(vertices[i], dir);
				if (dot > bestDot)
				{
					bestDot = dot;
					best = vertices[i];
				}
			}
			return best;
		}

		private bool IsInSimplex(Vector2 a, Vector2 b)
		{
			for (int i = 0; i < _count; i++)
			{
				if (_simplexA[i] == a && _simplexB[i] == b) return true;
			}
			return false;
		}

		private Vector2 Point(int i)
		{
			return _simplexA[i] - _simplexB[i];
		}

		/// <summary>
		/// Finds the point of the simplex nearest the origin, sets the weights that give it, and drops
		/// the simplex points it does not need. A triangle is kept only when the origin is inside it.
		/// </summary>
		private Vector2 ReduceSimplex()
		{
			if (_count == 2)
			{
				return ReduceToSegment(0, 1);
			}

			Vector2 p0 = Point(0), p1 = Point(1), p2 = Point(2);
			float area = Cross(p1 - p0, p2 - p0);
			if (Mathf.Abs(area) > EPSILON * EPSILON)
			{
				float w0 = Cross(p1, p2) / area;
				float w1 = Cross(p2, p0) / area;
				float w2 = Cross(p0, p1) / area;
				if (w0 >= 0.0f && w1 >= 0.0f && w2 >= 0.0f)
				{
					_weights[0] = w0;
					_weights[1] = w1;
					_weights[2] = w2;
					return Vector2.zero;
				}
			}

			// Outside: the nearest of the three edges wins.
			int bestI = 0, bestJ = 1;
			float bestSqr = float.MaxValue;
			for (int e = 0; e < 3; e++)
			{
				int i = e, j = (e + 1) % 3;
				float sqr = SegmentClosest(Point(i), Point(j)).sqrMagnitude;
				if (sqr < bestSqr)
				{
					bestSqr = sqr;
					bestI = i;
					bestJ = j;
				}
			}
			Vector2 a0 = _simplexA[bestI], b0 = _simplexB[bestI], a1 = _simplexA[bestJ], b1 = _simplexB[bestJ];
			_simplexA[0] = a0; _simplexB[0] = b0;
			_simplexA[1] = a1; _simplexB[1] = b1;
			_count = 2;
			return ReduceToSegment(0, 1);
		}

		private Vector2 ReduceToSegment(int i, int j)
		{
			Vector2 p = Point(i), q = Point(j);
			float t = SegmentParam(p, q);
			if (t <= 0.0f || t >= 1.0f)
			{
				int keep = t <= 0.0f ? i : j;
				_simplexA[0] = _simplexA[keep];
				_simplexB[0] = _simplexB[keep];
				_weights[0] = 1.0f;
				_count = 1;
				return Point(0);
			}
			_weights[i] = 1.0f - t;
			_weights[j] = t;
			return p + t * (q - p);
		}

		private static float SegmentParam(Vector2 p, Vector2 q)
		{
			Vector2 e = q - p;
			float len = e.sqrMagnitude;
			return len > 0.0f ? Mathf.Clamp01(-Vector2.Dot(p, e) / len) : 0.0f;
		}

		private static Vector2 SegmentClosest(Vector2 p, Vector2 q)
		{
			return p + SegmentParam(p, q) * (q - p);
		}

		private static float Cross(Vector2 a, Vector2 b)
		{
			return a.x * b.y - a.y * b.x;
		}
	}
}
