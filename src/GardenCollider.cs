using UnityEngine;
using MirevexPhysics;

/// <summary>
/// A static obstacle of the garden in the 2D collision world: its shape comes from a Unity collider
/// beside it, else a LinePath beside it, else its transform's scale (as _shape). A garden object above
/// it that owns colliders (IOwner, e.g. a GardenItem) initialises it and hears its contacts;
/// GardenInfo registers it and adds it to the world while it lies in the current game area.
/// </summary>
public class GardenCollider : MonoBehaviour, Collider2d.IOwner
{
	public interface IOwner
	{
		int _pColliderCount { get; }
		GardenCollider GetCollider(int index);
	}

	public ColliderShape _shape = ColliderShape.Box;
	public bool _isTrigger;

	private Collider2d _collider;
	private Transform2d _colliderTransform;
	private IOwner _owner;

	public Collider2d _pCollider { get { return _collider; } }

	public bool _pIsOwned { get { return FindOwner() != null; } }

	public bool _pIsCollidable { get { return enabled && gameObject.activeInHierarchy; } }

	#region Collider2d.IOwner

	Transform2d Collider2d.IOwner.Transform { get { return _colliderTransform; } }
	Vector2 Collider2d.IOwner.Velocity { get { return Vector2.zero; } }
	bool Collider2d.IOwner.IsStatic { get { return true; } }
	bool Collider2d.IOwner.IsSmall { get { return false; } }
	bool Collider2d.IOwner.IsEnabled { get { return _pIsCollidable; } }
	int Collider2d.IOwner.Layer { get { return gameObject.layer; } }

	void Collider2d.IOwner.OnAddRemove(CollisionWorld2d world, bool isAdd)
	{
	}

	bool Collider2d.IOwner.OnCollisionDetected(Collider2d otherCollider, Collision2d.Result result)
	{
		return true;
	}

	void Collider2d.IOwner.OnBeginContact(Collider2d otherCollider)
	{
		GardenItem item = OwnerAsType<GardenItem>();
		if (item != null)
		{
			item.OnBeginContact(this, otherCollider);
		}
	}

	void Collider2d.IOwner.OnEndContact(Collider2d otherCollider)
	{
	}

	#endregion

	/// <summary>
	/// Builds the collider where the object stands now.
	/// </summary>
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

		Collider unityCollider = GetComponent<Collider>();
		LinePath linePath = GetComponent<LinePath>();
		if (unityCollider != null)
		{
			GardenInfo.SyncColliderWithUnityCollider(_collider, unityCollider);
		}
		else if (linePath != null)
		{
			GardenInfo.SyncColliderWithLinePath(_collider, linePath, _isTrigger);
		}
		else
		{
			GardenInfo.SyncColliderWithUnityTransform(_collider, transform, _shape, _isTrigger);
		}
	}

	public void Deinitialize()
	{
		if (_collider != null && GardenInfo.Exists)
		{
			GardenInfo.Instance.RemoveCollider(_collider);
		}
		_collider = null;
	}

	public void GardenInfoRegisterGardenColliderWrapper()
	{
		if (GardenInfo.Exists)
		{
			GardenInfo.Instance.RegisterGardenCollider(this);
		}
	}

	public void GardenInfoRefreshColliderAddedWrapper()
	{
		if (GardenInfo.Exists)
		{
			GardenInfo.Instance.RefreshColliderAdded(this, true, true);
		}
	}

	public bool IsOwnerType<T>()
	{
		return FindOwner() is T;
	}

	public T OwnerAsType<T>() where T : class
	{
		return FindOwner() as T;
	}

	/// <summary>
	/// The nearest IOwner on this object or above it.
	/// </summary>
	private IOwner FindOwner()
	{
		if (_owner == null)
		{
			for (Transform t = transform; t != null && _owner == null; t = t.parent)
			{
				_owner = t.GetComponent(typeof(IOwner)) as IOwner;
			}
		}
		return _owner;
	}
}
