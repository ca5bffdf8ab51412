using System.Collections.Generic;
using UnityEngine;
using MirevexPhysics;

/// <summary>
/// A collision tree kept aside (GardenInfo's baked trees): the colliders it held, and the depth and
/// node size to share them out with when it is loaded into a tree again.
/// </summary>
public class GardenCollisionTreeNode : ScriptableObject
{
	public int _depth = 10;
	public int _nodeSize = 10;

	private readonly List<Collider2d> _colliders = new List<Collider2d>();

	public static GardenCollisionTreeNode CreateInstance()
	{
		return ScriptableObject.CreateInstance<GardenCollisionTreeNode>();
	}

	public void InitFromCollisionTree(CollisionTreeNode2d tree)
	{
		_colliders.Clear();
		if (tree != null)
		{
			_colliders.AddRange(tree.PossibleOverlaps(tree.Bounds));
		}
	}

	public void InitCollisionTree(CollisionTreeNode2d tree)
	{
		if (tree == null)
		{
			return;
		}
		foreach (Collider2d collider in _colliders)
		{
			if (!tree.ContainsCollider(collider))
			{
				tree.AddCollider(collider);
			}
		}
		tree.Refresh(_depth, _nodeSize, true);
	}
}
