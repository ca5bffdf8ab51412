using UnityEngine;
using MirevexPhysics;

/// <summary>
/// A patch of the garden's ground (its transform's scale, as a box or as _shape): its height above
/// the garden's ground and its material. GardenInfo keeps it in its tree of areas to answer ground
/// queries; it takes no part in collisions.
/// </summary>
public class GardenArea : MonoBehaviour, Collider2d.IOwner
{
	public ColliderShape _shape = ColliderShape.Box;
	public float _height;
	public GardenMaterialId _materialId = GardenMaterialId.Grass;

	private Collider2d _collider;
	private Transform2d _colliderTransform;

	public Collider2d _pCollider { get { return _collider; } }

	public bool _pIsCollidable { get { return enabled && gameObject.activeInHierarchy; } }

	Transform2d Collider2d.IOwner.Transform { get { return _colliderTransform; } }
	Vector2 Collider2d.IOwner.Velocity { get { return Vector2.zero; } }
	bool Collider2d.IOwner.IsStatic { get { return true; } }
	bool Collider2d.IOwner.IsSmall { get { return false; } }
	bool Collider2d.IOwner.IsEnabled { get { return _pIsCollidable; } }
	int Collider2d.IOwner.Layer { get { return gameObject.layer; } }
	void Collider2d.IOwner.OnAddRemove(CollisionWorld2d world, bool isAdd) { }
	bool Collider2d.IOwner.OnCollisionDetected(Collider2d otherCollider, Collision2d.Result result) { return false; }
	void Collider2d.IOwner.OnBeginContact(Collider2d otherCollider) { }
	void Collider2d.IOwner.OnEndContact(Collider2d otherCollider) { }

	public void Initialize()
	{
		if (!GardenInfo.Exists)
		{
			return;
		}
		if (_collider == null)
		{
			_collider = new Collider2d(this);
		}
		_colliderTransform.Position = GardenInfo.Instance.SceneToCollisionPoint(transform.position);
		_colliderTransform.Rotation = GardenInfo.Instance.SceneToCollisionRotation(transform.eulerAngles);
		GardenInfo.SyncColliderWithUnityTransform(_collider, transform, _shape, true);
	}

	public void Deinitialize()
	{
		_collider = null;
	}

	public void GardenInfoRegisterGardenAreaWrapper()
	{
		if (GardenInfo.Exists)
		{
			GardenInfo.Instance.RegisterGardenArea(this);
		}
	}

	public void GardenInfoRefreshColliderAddedWrapper()
	{
		if (GardenInfo.Exists)
		{
			GardenInfo.Instance.RefreshColliderAdded(this, true, true);
		}
	}

	/// <summary>
	/// Height of the area's ground above the garden's, the same all over the area.
	/// </summary>
	public float GetHeight(Vector3 scenePos)
	{
		return _height;
	}

	public GardenMaterialId GetMaterialId(Vector3 scenePos)
	{
		return _materialId;
	}
}
