using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// Narrow-phase test between two colliders: every convex piece of one against every piece of the
	/// other, the GJK distance for pieces apart and the least-overlap axis for hulls that overlap. The
	/// deepest pair gives the result.
	/// </summary>
	public static class Collision2d
	{
		/// <summary>
		/// Contact found by a test: the normal points from collider A to collider B, the depth is how
		/// far they overlap, and each point is the deepest point of one collider's surface.
		/// </summary>
		public class Result
		{
			public Vector2 _normal;
			public float _depth;
			public Vector2 _pointA;
			public Vector2 _pointB;

			internal void CopyFrom(Result other, bool isSwap)
			{
				_normal = isSwap ? -other._normal : other._normal;
				_depth = other._depth;
				_pointA = isSwap ? other._pointB : other._pointA;
				_pointB = isSwap ? other._pointA : other._pointB;
			}
		}

		private static Gjk2dSolver _solver = new Gjk2dSolver();
		private static Result _pieceResult = new Result();

		internal static Gjk2dSolver _pSolver { get { return _solver; } }

		/// <summary>
		/// True when the colliders overlap, or come within margin of each other. Unless isIgnoreEnabled
		/// is set, a disabled collider intersects nothing. The result gets the deepest contact.
		/// </summary>
		public static bool IsCollidersIntersect(Collider2d colliderA, Collider2d colliderB, bool isIgnoreEnabled, float margin, Result result)
		{
			if (colliderA == null || colliderB == null || !colliderA.IsValid || !colliderB.IsValid) return false;
			if (!isIgnoreEnabled && (!colliderA.IsEnabled || !colliderB.IsEnabled)) return false;

			Bounds2d bounds = colliderA._bounds;
			bounds.Expand(margin);
			if (!bounds.Overlaps(colliderB._bounds)) return false;

			bool isHit = false;
			float bestDepth = -margin;
			for (int a = 0; a < colliderA._pieces.Count; a++)
			{
				for (int b = 0; b < colliderB._pieces.Count; b++)
				{
					TestPieces(colliderA, a, colliderB, b, _pieceResult);
					if (_pieceResult._depth > bestDepth)
					{
						isHit = true;
						bestDepth = _pieceResult._depth;
						if (result != null) result.CopyFrom(_pieceResult, false);
					}
				}
			}
			return isHit;
		}

		private static void TestPieces(Collider2d colliderA, int pieceA, Collider2d colliderB, int pieceB, Result result)
		{
			_solver.Reset();
			colliderA.AddPieceVertices(pieceA, _solver, true);
			colliderB.AddPieceVertices(pieceB, _solver, false);
			float distance = _solver.Solve();

			if (distance > 1e-5f)
			{
				// Apart: the closest points, moved out to the grown surfaces.
				result._normal = (_solver.ResultPointB - _solver.ResultPointA) / distance;
				result._depth = colliderA._radius + colliderB._radius - distance;
				result._pointA = _solver.ResultPointA + colliderA._radius * result._normal;
				result._pointB = _solver.ResultPointB - colliderB._radius * result._normal;
				return;
			}

			// The hulls overlap: the separating axis with the least overlap gives the normal, and the
			// points are the pieces' extreme vertices along it.
			float overlap = float.MaxValue;
			result._normal = Vector2.right;
			FindLeastOverlap(colliderA, pieceA, colliderA, pieceA, colliderB, pieceB, ref overlap, ref result._normal);
			FindLeastOverlap(colliderB, pieceB, colliderA, pieceA, colliderB, pieceB, ref overlap, ref result._normal);
			result._depth = (overlap < float.MaxValue ? overlap : 0.0f) + colliderA._radius + colliderB._radius;
			result._pointA = Support(colliderA, pieceA, result._normal) + colliderA._radius * result._normal;
			result._pointB = Support(colliderB, pieceB, -result._normal) - colliderB._radius * result._normal;
		}

		private static void FindLeastOverlap(Collider2d edges, int edgePiece, Collider2d colliderA, int pieceA, Collider2d colliderB, int pieceB, ref float overlap, ref Vector2 normal)
		{
			int[] piece = edges._pieces[edgePiece];
			int numEdges = piece.Length < 2 ? 0 : (piece.Length == 2 ? 1 : piece.Length);
			for (int i = 0; i < numEdges; i++)
			{
				Vector2 edge = edges._worldPoints[piece[(i + 1) % piece.Length]] - edges._worldPoints[piece[i]];
				Vector2 axis = new Vector2(-edge.y, edge.x).normalized;
				if (axis == Vector2.zero) continue;

				float minA, maxA, minB, maxB;
				Project(colliderA, pieceA, axis, out minA, out maxA);
				Project(colliderB, pieceB, axis, out minB, out maxB);
				// B leaves along +axis after moving maxA - minB, or along -axis after maxB - minA.
				float alongPlus = maxA - minB, alongMinus = maxB - minA;
				float least = Mathf.Min(alongPlus, alongMinus);
				if (least < overlap)
				{
					overlap = least;
					normal = alongPlus <= alongMinus ? axis : -axis;
				}
			}
		}

		private static void Project(Collider2d collider, int piece, Vector2 axis, out float min, out float max)
		{
			min = float.MaxValue;
			max = -float.MaxValue;
			foreach (int index in collider._pieces[piece])
			{
				float d = Vector2.Dot(collider._worldPoints[index], axis);
				min = Mathf.Min(min, d);
				max = Mathf.Max(max, d);
			}
		}

		private static Vector2 Support(Collider2d collider, int piece, Vector2 dir)
		{
			Vector2 best = Vector2.zero;
			float bestDot = -float.MaxValue;
			foreach (int index in collider._pieces[piece])
			{
				float d = Vector2.Dot(collider._worldPoints[index], dir);
				if (d > bestDot)
				{
					bestDot = d;
					best = collider._worldPoints[index];
				}
			}
			return best;
		}
	}
}
