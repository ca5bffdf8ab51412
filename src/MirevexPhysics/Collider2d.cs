using System;
using System.Collections.Generic;
using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// 2D collider of an owner in a CollisionWorld2d. Every shape is kept as convex pieces grown by a
	/// radius: a sphere or cylinder is one point grown by its radius, a box one quad, convex vertices
	/// one polygon, a line list one piece per segment and a triangle list one piece per triangle,
	/// these last grown by VertexShapeRadius. The owner gives the place, velocity and state.
	/// </summary>
	public class Collider2d
	{
		public interface IOwner
		{
			Transform2d Transform { get; }
			Vector2 Velocity { get; }
			bool IsStatic { get; }
			bool IsSmall { get; }
			bool IsEnabled { get; }
			int Layer { get; }
			void OnAddRemove(CollisionWorld2d world, bool isAdd);
			bool OnCollisionDetected(Collider2d otherCollider, Collision2d.Result result);
			void OnBeginContact(Collider2d otherCollider);
			void OnEndContact(Collider2d otherCollider);
		}

		/// <summary>
		/// The collider to watch when debugging (the mower sets its own).
		/// </summary>
		public static Collider2d DebugInstance;

		private IOwner _owner;
		private bool _isInitialised;
		private ColliderShape _shape;
		private Vector2 _centre;
		private Vector2 _halfSize;
		private bool _isTrigger;
		private float _vertexShapeRadius;
		private readonly List<Vector2> _vertices = new List<Vector2>();
		private readonly List<int> _triangles = new List<int>();
		private Transform2d _transform;

		// The shape in collision space, rebuilt by Refresh: the points, the pieces as lists of point
		// indices, and the radius each piece is grown by.
		internal Vector2[] _worldPoints = new Vector2[0];
		internal readonly List<int[]> _pieces = new List<int[]>();
		internal float _radius;

		public Bounds2d _bounds = Bounds2d.Invalid;
		internal readonly List<Contact2d> _contacts = new List<Contact2d>();
		internal CollisionWorld2d _world;

		public Collider2d(IOwner owner)
		{
			_owner = owner;
		}

		public bool IsValid { get { return _isInitialised && _owner != null; } }
		public IEnumerable<Contact2d> ContactList { get { return _contacts; } }
		public bool IsEnabled { get { return _owner != null && _owner.IsEnabled; } }
		public bool IsSolid { get { return !_isTrigger; } }
		public bool IsStatic { get { return _owner != null && _owner.IsStatic; } }
		internal bool IsSmall { get { return _owner != null && _owner.IsSmall; } }
		public int Layer { get { return _owner != null ? _owner.Layer : 0; } }
		public Vector2 Position { get { return _transform.Position; } }
		public Vector2 Velocity { get { return _owner != null ? _owner.Velocity : Vector2.zero; } }
		internal IOwner _pOwner { get { return _owner; } }

		public float VertexShapeRadius
		{
			set
			{
				_vertexShapeRadius = value;
				Refresh();
			}
		}

		/// <summary>
		/// Sets the shape. Centre and half size are in the owner's frame; a sphere or cylinder takes
		/// its radius from halfSize.x. Vertex shapes start with no vertices.
		/// </summary>
		public void Initialise(ColliderShape shape, Vector2 centre, Vector2 halfSize, bool isTrigger)
		{
			_shape = shape;
			_centre = centre;
			_halfSize = halfSize;
			_isTrigger = isTrigger;
			_vertices.Clear();
			_triangles.Clear();
			_isInitialised = true;
			Refresh();
		}

		public void AddVertex(Vector2 vertex)
		{
			_vertices.Add(vertex);
			Refresh();
		}

		public void ResetTriangles()
		{
			_triangles.Clear();
			Refresh();
		}

		public void AddTriangle(int a, int b, int c)
		{
			_triangles.Add(a);
			_triangles.Add(b);
			_triangles.Add(c);
			Refresh();
		}

		/// <summary>
		/// Reads the owner's transform again. With isRefreshWorld set, a static collider also marks
		/// its world's static tree for rebuilding, since it has moved.
		/// </summary>
		public void OnOwnerPositionChanged(bool isRefreshWorld)
		{
			Refresh();
			if (isRefreshWorld && _world != null && IsStatic)
			{
				_world.MarkStaticCollisionTreeDirty();
			}
		}

		public bool ContainsPoint(Vector2 point)
		{
			if (!_isInitialised || !_bounds.Contains(ref point)) return false;

			Gjk2dSolver solver = Collision2d._pSolver;
			for (int i = 0; i < _pieces.Count; i++)
			{
				solver.Reset();
				AddPieceVertices(i, solver, true);
				solver.AddVertexB(point);
				if (solver.Solve() <= _radius) return true;
			}
			return false;
		}

		public bool IsOwnerType<T>()
		{
			return _owner is T;
		}

		public T OwnerAsType<T>() where T : class
		{
			return _owner as T;
		}

		public void DebugRenderShape(Func<Vector3, Vector3> toScene, Color colour)
		{
			foreach (int[] piece in _pieces)
			{
				if (piece.Length == 1)
				{
					Vector2 p = _worldPoints[piece[0]];
					Debug.DrawLine(toScene(p - _radius * Vector2.right), toScene(p + _radius * Vector2.right), colour);
					Debug.DrawLine(toScene(p - _radius * Vector2.up), toScene(p + _radius * Vector2.up), colour);
					continue;
				}
				for (int i = 0; i < piece.Length; i++)
				{
					Debug.DrawLine(toScene(_worldPoints[piece[i]]), toScene(_worldPoints[piece[(i + 1) % piece.Length]]), colour);
				}
			}
		}

		internal void AddPieceVertices(int piece, Gjk2dSolver solver, bool isA)
		{
			foreach (int index in _pieces[piece])
			{
				if (isA) solver.AddVertexA(_worldPoints[index]);
				else solver.AddVertexB(_worldPoints[index]);
			}
		}

		/// <summary>
		/// Rebuilds the shape in collision space from the owner's transform. Sphere, box and cylinder
		/// turn and move with the owner. Vertex shapes only move with it: their callers give the
		/// vertices as scene-space offsets from the owner's position, already turned.
		/// </summary>
		internal void Refresh()
		{
			if (_owner != null) _transform = _owner.Transform;
			_pieces.Clear();
			_bounds = Bounds2d.Invalid;
			if (!_isInitialised) return;

			bool isPrimitive = _shape == ColliderShape.Sphere || _shape == ColliderShape.Box || _shape == ColliderShape.Cylinder;
			Vector2[] local;
			if (_shape == ColliderShape.Box)
			{
				local = new Vector2[] {
					_centre + new Vector2(-_halfSize.x, -_halfSize.y), _centre + new Vector2(_halfSize.x, -_halfSize.y),
					_centre + new Vector2(_halfSize.x, _halfSize.y), _centre + new Vector2(-_halfSize.x, _halfSize.y) };
			}
			else
			{
				local = isPrimitive ? new Vector2[] { _centre } : _vertices.ToArray();
			}
			_radius = (_shape == ColliderShape.Sphere || _shape == ColliderShape.Cylinder) ? _halfSize.x : _vertexShapeRadius;

			if (_worldPoints.Length != local.Length) _worldPoints = new Vector2[local.Length];
			for (int i = 0; i < local.Length; i++)
			{
				_worldPoints[i] = isPrimitive ? _transform.TransformPoint(local[i]) : _transform.Position + local[i];
				_bounds.AddPoint(_worldPoints[i]);
			}
			_bounds.Expand(_radius);

			int n = local.Length;
			if (_shape == ColliderShape.LineList && n > 1)
			{
				for (int i = 0; i + 1 < n; i++) _pieces.Add(new int[] { i, i + 1 });
			}
			else if (_shape == ColliderShape.Triangles)
			{
				for (int i = 0; i + 2 < _triangles.Count; i += 3)
				{
					if (_triangles[i] < n && _triangles[i + 1] < n && _triangles[i + 2] < n)
						_pieces.Add(new int[] { _triangles[i], _triangles[i + 1], _triangles[i + 2] });
				}
			}
			else if (n > 0)
			{
				int[] all = new int[n];
				for (int i = 0; i < n; i++) all[i] = i;
				_pieces.Add(all);
			}
		}
	}
}
