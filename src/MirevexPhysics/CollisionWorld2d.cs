using System;
using System.Collections.Generic;
using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// 2D collision world. Static colliders sit in a quad-tree; dynamic ones (large or small, as
	/// their owners say) are kept in a list. Each OnUpdate tests every enabled dynamic collider
	/// against the static ones near it and against the other dynamic ones, keeps the contacts both
	/// owners accept, and tells the owners which contacts began and which ended.
	/// </summary>
	public class CollisionWorld2d
	{
		public struct RaycastHit
		{
			public Collider2d _collider;
			public float _length;
		}

		private const int MAX_RAY_STEPS = 32;
		private const float OCCLUSION_OFFSET = 0.01f;

		private int _staticTreeDepth;
		private int _staticTreeNodeSize;
		private CollisionTreeNode2d _staticTree = new CollisionTreeNode2d();
		private bool _isStaticTreeDirty;
		private readonly HashSet<Collider2d> _colliders = new HashSet<Collider2d>();
		private readonly List<Collider2d> _dynamicColliders = new List<Collider2d>();
		private List<Contact2d> _contacts;
		private List<Contact2d> _newContacts;
		private readonly List<Collider2d> _pairs = new List<Collider2d>();
		private readonly Collision2d.Result _result = new Collision2d.Result();
		private readonly Collision2d.Result _swappedResult = new Collision2d.Result();

		private bool _isStaticCollisionEnabled = true;
		private bool _isLargeDynamicCollisionEnabled = true;
		private bool _isSmallDynamicCollisionEnabled = true;
		private bool _isOcclusionCullingEnabled;

		/// <summary>
		/// With the test off, touching bounds alone make a contact (the shape test is skipped).
		/// </summary>
		public bool _isTestEnabled = true;

		public event Action _pOnBeginCollisionDetection;
		public event Action<float> _pOnEndCollisionDetection;

		/// <summary>
		/// Asked for each pair before the shape test; false keeps the pair apart.
		/// </summary>
		public Func<Collider2d, Collider2d, bool> _pCollisionFilter { get; set; }

		public CollisionWorld2d(int staticTreeDepth, int staticTreeNodeSize, int contactCapacity)
		{
			_staticTreeDepth = staticTreeDepth;
			_staticTreeNodeSize = staticTreeNodeSize;
			_contacts = new List<Contact2d>(contactCapacity);
			_newContacts = new List<Contact2d>(contactCapacity);
		}

		public bool IsStaticCollisionEnabled { get { return _isStaticCollisionEnabled; } set { _isStaticCollisionEnabled = value; } }
		public bool IsLargeDynamicCollisionEnabled { get { return _isLargeDynamicCollisionEnabled; } set { _isLargeDynamicCollisionEnabled = value; } }
		public bool IsSmallDynamicCollisionEnabled { get { return _isSmallDynamicCollisionEnabled; } set { _isSmallDynamicCollisionEnabled = value; } }

		/// <summary>
		/// When on, a contact with a static collider is dropped where the face touched is covered by
		/// another static collider the same dynamic collider touches (an inner face of a wall built
		/// from several pieces).
		/// </summary>
		public bool IsOcclusionCullingEnabled { get { return _isOcclusionCullingEnabled; } set { _isOcclusionCullingEnabled = value; } }

		public CollisionTreeNode2d StaticCollisionTree { get { return _staticTree; } }
		public bool _pIsStaticCollisionTreeDirty { get { return _isStaticTreeDirty; } }

		#region Colliders
		public bool IsColliderAdded(Collider2d collider)
		{
			return collider != null && _colliders.Contains(collider);
		}

		/// <summary>
		/// A collider whose owner is static goes into the static tree (found at once, placed in the
		/// tree's partitions at the next refresh); any other is dynamic.
		/// </summary>
		public void AddCollider(Collider2d collider)
		{
			if (collider == null || !_colliders.Add(collider)) return;

			collider._world = this;
			if (collider.IsStatic)
			{
				_staticTree.AddCollider(collider);
				_isStaticTreeDirty = true;
			}
			else
			{
				_dynamicColliders.Add(collider);
			}
			collider._pOwner.OnAddRemove(this, true);
		}

		/// <summary>
		/// Ends the collider's contacts, then takes it out.
		/// </summary>
		public void RemoveCollider(Collider2d collider)
		{
			if (collider == null || !_colliders.Remove(collider)) return;

			foreach (Contact2d contact in collider._contacts.ToArray())
			{
				_contacts.Remove(contact);
				EndContact(contact);
			}
			if (_staticTree.RemoveCollider(collider))
			{
				_isStaticTreeDirty = true;
			}
			else
			{
				_dynamicColliders.Remove(collider);
			}
			collider._world = null;
			collider._pOwner.OnAddRemove(this, false);
		}

		public void RefreshStaticCollisionTree()
		{
			_staticTree.Refresh(_staticTreeDepth, _staticTreeNodeSize, true);
			_isStaticTreeDirty = false;
		}

		internal void MarkStaticCollisionTreeDirty()
		{
			_isStaticTreeDirty = true;
		}
		#endregion

		#region Detection
		public void OnUpdate(float dt)
		{
			// The owners write their transforms in the begin event; the dynamic colliders then
			// read them.
			if (_pOnBeginCollisionDetection != null) _pOnBeginCollisionDetection();
			foreach (Collider2d collider in _dynamicColliders) collider.Refresh();

			FindPairs();
			foreach (Contact2d contact in _contacts) contact._isTouching = false;
			_newContacts.Clear();
			for (int i = 0; i + 1 < _pairs.Count; i += 2)
			{
				TestPair(_pairs[i], _pairs[i + 1]);
			}
			if (_isOcclusionCullingEnabled) CullOccludedContacts();

			// Contacts not found again have ended; those found for the first time begin.
			List<Contact2d> previous = _contacts;
			_contacts = _newContacts;
			_newContacts = previous;
			foreach (Contact2d contact in previous)
			{
				if (!contact._isTouching) EndContact(contact);
			}
			foreach (Contact2d contact in _contacts.ToArray())
			{
				Collider2d a = contact._pColliderA, b = contact._pColliderB;
				if (a._contacts.Contains(contact) || !_colliders.Contains(a) || !_colliders.Contains(b)) continue;
				a._contacts.Add(contact);
				b._contacts.Add(contact);
				a._pOwner.OnBeginContact(b);
				b._pOwner.OnBeginContact(a);
			}

			if (_pOnEndCollisionDetection != null) _pOnEndCollisionDetection(dt);
		}

		private bool IsDynamicCollisionEnabled(Collider2d collider)
		{
			return collider.IsSmall ? _isSmallDynamicCollisionEnabled : _isLargeDynamicCollisionEnabled;
		}

		/// <summary>
		/// Lists the candidate pairs first, so owners that add or remove colliders from their
		/// callbacks do not upset the search.
		/// </summary>
		private void FindPairs()
		{
			_pairs.Clear();
			for (int i = 0; i < _dynamicColliders.Count; i++)
			{
				Collider2d collider = _dynamicColliders[i];
				if (!collider.IsEnabled || !IsDynamicCollisionEnabled(collider)) continue;

				if (_isStaticCollisionEnabled)
				{
					foreach (Collider2d other in _staticTree.PossibleOverlaps(collider._bounds))
					{
						_pairs.Add(collider);
						_pairs.Add(other);
					}
				}
				for (int j = i + 1; j < _dynamicColliders.Count; j++)
				{
					Collider2d other = _dynamicColliders[j];
					if (!IsDynamicCollisionEnabled(other) || !collider._bounds.Overlaps(other._bounds)) continue;
					_pairs.Add(collider);
					_pairs.Add(other);
				}
			}
		}

		/// <summary>
		/// Two triggers never touch. A pair passes the filter and the test, then both owners are told
		/// and both must accept it for the contact to stand.
		/// </summary>
		private void TestPair(Collider2d a, Collider2d b)
		{
			if (!_colliders.Contains(a) || !_colliders.Contains(b)) return;
			if (!a.IsEnabled || !b.IsEnabled || (!a.IsSolid && !b.IsSolid)) return;
			if (_pCollisionFilter != null && !_pCollisionFilter(a, b)) return;

			if (_isTestEnabled)
			{
				if (!Collision2d.IsCollidersIntersect(a, b, false, 0.0f, _result)) return;
			}
			else
			{
				_result._normal = (b.Position - a.Position).normalized;
				_result._depth = 0.0f;
				_result._pointA = a.Position;
				_result._pointB = b.Position;
			}
			_swappedResult.CopyFrom(_result, true);
			if (!(a._pOwner.OnCollisionDetected(b, _result) & b._pOwner.OnCollisionDetected(a, _swappedResult))) return;

			Contact2d contact = null;
			foreach (Contact2d c in a._contacts)
			{
				if (c.GetOtherCollider(a) == b) contact = c;
			}
			if (contact == null) contact = new Contact2d(a, b);
			contact._pResult.CopyFrom(_result, contact._pColliderA != a);
			contact._isTouching = true;
			_newContacts.Add(contact);
		}

		private void CullOccludedContacts()
		{
			for (int i = _newContacts.Count - 1; i >= 0; i--)
			{
				Contact2d contact = _newContacts[i];
				Collider2d dynamic = contact._pColliderA.IsStatic ? contact._pColliderB : contact._pColliderA;
				Collider2d wall = contact.GetOtherCollider(dynamic);
				if (!wall.IsStatic || dynamic.IsStatic) continue;

				Vector2 point = contact.GetPosition(dynamic) + OCCLUSION_OFFSET * contact.GetNormal(dynamic);
				foreach (Contact2d other in _newContacts)
				{
					Collider2d otherWall = other.GetOtherCollider(dynamic);
					if (other != contact && otherWall != null && otherWall.IsStatic && otherWall.IsSolid && otherWall.ContainsPoint(point))
					{
						contact._isTouching = false;
						_newContacts.RemoveAt(i);
						break;
					}
				}
			}
		}

		private void EndContact(Contact2d contact)
		{
			contact._isTouching = false;
			Collider2d a = contact._pColliderA, b = contact._pColliderB;
			if (!a._contacts.Remove(contact)) return;
			b._contacts.Remove(contact);
			a._pOwner.OnEndContact(b);
			b._pOwner.OnEndContact(a);
		}
		#endregion

		#region Raycast
		/// <summary>
		/// Adds to hits the colliders the ray meets, nearest first (only the nearest with
		/// isNearestOnly). A collider is hit when its layer's bit is set in layerMask (-1 hits every
		/// layer) and the flags let in its kind: triggers, dynamic, static and disabled colliders.
		/// </summary>
		public void DoRaycast(Ray2d ray, int layerMask, bool isHitTriggers, bool isHitDynamic, bool isHitStatic, bool isHitDisabled, bool isNearestOnly, List<RaycastHit> hits)
		{
			Bounds2d rayBounds = Bounds2d.Invalid;
			rayBounds.AddPoint(ray._start);
			rayBounds.AddPoint(ray.GetPoint(ray._pLength));

			List<RaycastHit> found = new List<RaycastHit>();
			if (isHitStatic)
			{
				foreach (Collider2d collider in _staticTree.PossibleOverlaps(rayBounds))
					RaycastCollider(ray, collider, layerMask, isHitTriggers, isHitDisabled, found);
			}
			if (isHitDynamic)
			{
				foreach (Collider2d collider in _dynamicColliders)
				{
					if (collider._bounds.Overlaps(rayBounds))
						RaycastCollider(ray, collider, layerMask, isHitTriggers, isHitDisabled, found);
				}
			}
			found.Sort((x, y) => x._length.CompareTo(y._length));
			if (isNearestOnly && found.Count > 1) found.RemoveRange(1, found.Count - 1);
			hits.AddRange(found);
		}

		/// <summary>
		/// Marches along the ray by the distance to each piece (a step never passes the surface),
		/// until the distance is nil or the ray ends.
		/// </summary>
		private static void RaycastCollider(Ray2d ray, Collider2d collider, int layerMask, bool isHitTriggers, bool isHitDisabled, List<RaycastHit> found)
		{
			if (((1 << collider.Layer) & layerMask) == 0) return;
			if (!collider.IsSolid && !isHitTriggers) return;
			if (!collider.IsEnabled && !isHitDisabled) return;

			Gjk2dSolver solver = Collision2d._pSolver;
			float nearest = float.MaxValue;
			for (int piece = 0; piece < collider._pieces.Count; piece++)
			{
				float length = 0.0f;
				for (int step = 0; step < MAX_RAY_STEPS && length <= ray._pLength && length < nearest; step++)
				{
					solver.Reset();
					collider.AddPieceVertices(piece, solver, true);
					solver.AddVertexB(ray.GetPoint(length));
					float distance = solver.Solve() - collider._radius;
					if (distance <= 1e-4f)
					{
						nearest = length;
						break;
					}
					length += distance;
				}
			}
			if (nearest <= ray._pLength)
			{
				RaycastHit hit;
				hit._collider = collider;
				hit._length = nearest;
				found.Add(hit);
			}
		}
		#endregion

		#region Debug
		public void DebugRenderStaticCollision(Func<Vector3, Vector3> toScene, bool isRenderPartitions, bool isRenderBounds, bool isRenderShapes)
		{
			if (isRenderPartitions) _staticTree.DebugRenderPartitions(toScene, true);
			if (isRenderBounds) _staticTree.DebugRenderColliders(toScene, false);
			if (isRenderShapes) _staticTree.DebugRenderColliders(toScene, true);
		}

		public void DebugRenderColliders(Func<Vector3, Vector3> toScene, bool isRenderShapes)
		{
			_staticTree.DebugRenderColliders(toScene, isRenderShapes);
			foreach (Collider2d collider in _dynamicColliders)
			{
				if (isRenderShapes) collider.DebugRenderShape(toScene, Color.blue);
				else collider._bounds.DebugRender(toScene, Color.blue);
			}
		}

		public void DebugRenderContacts(Func<Vector3, Vector3> toScene, float normalLength)
		{
			foreach (Contact2d contact in _contacts)
			{
				Vector2 point = contact.GetPosition(contact._pColliderB);
				Debug.DrawLine(toScene(point), toScene(point + normalLength * contact.GetNormal(contact._pColliderB)), Color.red);
			}
		}
		#endregion
	}
}
