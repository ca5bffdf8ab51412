using System;
using System.Collections.Generic;
using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// Quad-tree node of colliders. Added colliders wait in the root until Refresh shares them out:
	/// a node holding more than the node size is split into four quarters, each collider going down
	/// to the quarter that holds all of it and staying put when none does. Each node's bounds cover
	/// its colliders, so queries skip whole branches.
	/// </summary>
	public class CollisionTreeNode2d
	{
		private Bounds2d _bounds = Bounds2d.Invalid;
		private readonly List<Collider2d> _colliders = new List<Collider2d>();
		private CollisionTreeNode2d[] _children;

		public Bounds2d Bounds { get { return _bounds; } }
		public List<Collider2d> Colliders { get { return _colliders; } }

		public bool ContainsCollider(Collider2d collider)
		{
			if (_colliders.Contains(collider)) return true;
			if (_children == null) return false;
			foreach (CollisionTreeNode2d child in _children)
			{
				if (child != null && child.ContainsCollider(collider)) return true;
			}
			return false;
		}

		public void AddCollider(Collider2d collider)
		{
			_colliders.Add(collider);
		}

		public bool RemoveCollider(Collider2d collider)
		{
			if (_colliders.Remove(collider)) return true;
			if (_children == null) return false;
			foreach (CollisionTreeNode2d child in _children)
			{
				if (child != null && child.RemoveCollider(collider)) return true;
			}
			return false;
		}

		/// <summary>
		/// The colliders whose bounds overlap the given bounds.
		/// </summary>
		public IEnumerable<Collider2d> PossibleOverlaps(Bounds2d bounds)
		{
			for (int i = 0; i < _colliders.Count; i++)
			{
				if (_colliders[i]._bounds.Overlaps(bounds)) yield return _colliders[i];
			}
			if (_children == null) yield break;
			foreach (CollisionTreeNode2d child in _children)
			{
				if (child == null || !child._bounds.Overlaps(bounds)) continue;
				foreach (Collider2d collider in child.PossibleOverlaps(bounds)) yield return collider;
			}
		}

		/// <summary>
		/// Rebuilds the tree under this node, at most depth levels deep. With isRefreshColliders set,
		/// each collider first reads its owner's transform again.
		/// </summary>
		public void Refresh(int depth, int nodeSize, bool isRefreshColliders)
		{
			List<Collider2d> all = new List<Collider2d>();
			Gather(all);
			if (isRefreshColliders)
			{
				foreach (Collider2d collider in all) collider.Refresh();
			}
			Build(all, depth, nodeSize);
		}

		public void DebugRenderPartitions(Func<Vector3, Vector3> toScene, bool isRenderChildren)
		{
			_bounds.DebugRender(toScene, Color.yellow);
			if (!isRenderChildren || _children == null) return;
			foreach (CollisionTreeNode2d child in _children)
			{
				if (child != null) child.DebugRenderPartitions(toScene, true);
			}
		}

		public void DebugRenderColliders(Func<Vector3, Vector3> toScene, bool isRenderShapes)
		{
			foreach (Collider2d collider in _colliders)
			{
				if (isRenderShapes) collider.DebugRenderShape(toScene, Color.white);
				else collider._bounds.DebugRender(toScene, Color.white);
			}
			if (_children == null) return;
			foreach (CollisionTreeNode2d child in _children)
			{
				if (child != null) child.DebugRenderColliders(toScene, isRenderShapes);
			}
		}

		private void Gather(List<Collider2d> all)
		{
			all.AddRange(_colliders);
			if (_children == null) return;
			foreach (CollisionTreeNode2d child in _children)
			{
				if (child != null) child.Gather(all);
			}
		}

		private void Build(List<Collider2d> colliders, int depth, int nodeSize)
		{
			_colliders.Clear();
			_children = null;
			_bounds = Bounds2d.Invalid;
			foreach (Collider2d collider in colliders) _bounds.AddBounds(collider._bounds);

			if (depth <= 0 || colliders.Count <= nodeSize || !_bounds.IsValid)
			{
				_colliders.AddRange(colliders);
				return;
			}

			Vector2 centre = _bounds.Centre;
			List<Collider2d>[] quarters = new List<Collider2d>[4];
			bool isSplit = false;
			foreach (Collider2d collider in colliders)
			{
				int quarter = -1;
				for (int q = 0; q < 4 && quarter < 0; q++)
				{
					if (Quarter(centre, q).Encloses(collider._bounds)) quarter = q;
				}
				if (quarter < 0)
				{
					_colliders.Add(collider);
					continue;
				}
				if (quarters[quarter] == null) quarters[quarter] = new List<Collider2d>();
				quarters[quarter].Add(collider);
				isSplit = true;
			}
			if (!isSplit) return;

			_children = new CollisionTreeNode2d[4];
			for (int q = 0; q < 4; q++)
			{
				if (quarters[q] == null) continue;
				_children[q] = new CollisionTreeNode2d();
				_children[q].Build(quarters[q], depth - 1, nodeSize);
			}
		}

		private Bounds2d Quarter(Vector2 centre, int quarter)
		{
			Bounds2d bounds;
			bounds.Min = new Vector2((quarter & 1) == 0 ? _bounds.Min.x : centre.x, (quarter & 2) == 0 ? _bounds.Min.y : centre.y);
			bounds.Max = new Vector2((quarter & 1) == 0 ? centre.x : _bounds.Max.x, (quarter & 2) == 0 ? centre.y : _bounds.Max.y);
			return bounds;
		}
	}
}
