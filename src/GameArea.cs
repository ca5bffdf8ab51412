/*
 * Wraps a polygon area in a static Collider2d that other code probes to ask whether a garden
 * collider or a scene point lies inside it. The ManagedInitTarget made for each instance is handed
 * Initialize, which builds the collider, places its transform from this object's scene position
 * and rotation via GardenInfo and syncs the shape. The IOwner members describe an owner that never
 * moves and is enabled only while active. Its collision callbacks only log errors, because the
 * area is queried directly rather than stepped by a collision world.
 */
using UnityEngine;
using MirevexEngine;
using MirevexPhysics;

/* 
 * Area of garden where collision can happen. Use this as probing region for object that can roll, slide, or stick
 */
public class GameArea : PolyArea, MirevexPhysics.Collider2d.IOwner
{
	#region Instance Variables
	private const string LOG_TAG = "[GameArea] ";
	private Transform2d _colliderTransform;
	private Collider2d _collider;

	private ManagedInitTarget _managedInitTarget;
	#endregion

	#region General Implementation
	public GameArea()
	{
		_managedInitTarget = new ManagedInitTarget(this, null, Initialize, null, null);
	}

	//--------------------
	// Interfaces
	//--------------------
	//---------------------------
	// Collider2d.IOwner
	//---------------------------
	Transform2d Collider2d.IOwner.Transform { get { return _colliderTransform; } }
	Vector2 Collider2d.IOwner.Velocity { get { return Vector2.zero; } }
	bool Collider2d.IOwner.IsStatic { get { return true; } }
	bool Collider2d.IOwner.IsSmall { get { return false; } }
	bool Collider2d.IOwner.IsEnabled { get { return this.enabled && this.gameObject.activeInHierarchy; } }
	int Collider2d.IOwner.Layer { get { return this.gameObject.layer; } }

	void Collider2d.IOwner.OnAddRemove(CollisionWorld2d world, bool isAdd)
	{
		if (isAdd)
		{
			// Removal (isAdd false) is silent; only adding logs an error.
			Debug.LogError(_pLogTag + "Should not be added to collision world", this.gameObject);
		}
	}
	bool Collider2d.IOwner.OnCollisionDetected(Collider2d otherCollider, Collision2d.Result result)
	{
		Debug.LogError(_pLogTag + "Should not be added to collision world", this.gameObject);
		return false;
	}
	void Collider2d.IOwner.OnBeginContact(Collider2d otherCollider)
	{
		Debug.LogError(_pLogTag + "Should not be added to collision world", this.gameObject);
	}
	void Collider2d.IOwner.OnEndContact(Collider2d otherCollider)
	{
		Debug.LogError(_pLogTag + "Should not be added to collision world", this.gameObject);
	}
	//--------------------
	// End Interfaces
	//--------------------

	private string _pLogTag
	{
		get
		{
			return "[GameArea:" + this.name + "] ";
		}
	}
	public Collider2d _pCollider
	{
		get
		{
			return _collider;
		}
	}
	#endregion

	#region Component Compose & Decompose
	private void OnDestroy()
	{
		_managedInitTarget.OnDestroy();
	}

	public void OfflineInitialize()
	{
		Initialize();
	}
	public void OfflineDeinitialize()
	{
		Deinitialize();
	}
	#endregion

	#region Behaviors
	public bool DoesContainCollider(MirevexPhysics.Collider2d collider)
	{
		if (_collider == null) return false;
		if (collider == null) return false;

		Collision2d.Result result = new Collision2d.Result();
		// The intersection result is a scratch object filled by the test and then discarded; only
		// the boolean is returned.
		return Collision2d.IsCollidersIntersect(collider, _collider, true, 0.0f, result);
	}

	public bool DoesContainGardenColliders(GardenCollider.IOwner colliderOwner, bool isCheckAllStates)
	{
		if (colliderOwner == null) return false;
		
		bool doesContain = false;
		// The !doesContain condition stops the loop at the first hit. With three colliders where
		// the second intersects, the third is never tested.
		for (int i=0; i<colliderOwner._pColliderCount && !doesContain; i++)
		{
			// Colliders that are not collidable right now are skipped unless isCheckAllStates asks
			// for every state.
			if (!(colliderOwner.GetCollider(i)._pIsCollidable) && !isCheckAllStates) continue;
			
			doesContain = DoesContainCollider(colliderOwner.GetCollider(i)._pCollider);
		}
		return doesContain;
	}

	public override bool DoesContainScenePoint(Vector3 point)
	{
		if (_collider == null) return false;
		if (!GardenInfo.Exists) return false;

		// Scene points are mapped into the 2D collision plane first, so the test uses the same
		// coordinates as InitCollider.
		Vector2 colliderPoint = GardenInfo.Instance.SceneToCollisionPoint(point);
		return _collider.ContainsPoint(colliderPoint);
	}
	#endregion

	#region Private methods
	private void Compose()
	{
		if (_collider == null)
		{
			_collider = new Collider2d(this);
		}
	}
	private void Decompose()
	{
		_collider = null;
	}
	private void Initialize()
	{
		if (_managedInitTarget._pIsInitialized) return;
		Compose();
		InitCollider();
		// The flag is set even when InitCollider returned early because GardenInfo was missing, so
		// later calls return before the collider is positioned.
		_managedInitTarget._pIsInitialized = true;
	}
	private void Deinitialize()
	{
		if (!_managedInitTarget._pIsInitialized) return;
		Decompose();
		_managedInitTarget._pIsInitialized = false;
	}
	private void InitCollider()
	{
		if (GardenInfo.Instance == null) return;

		if (_collider == null) 
		{
			_collider = new Collider2d(this);
		}

		// Position and rotation are converted from the scene transform, and then
		// SyncColliderWithGameArea fits the collider to this area.
		_colliderTransform.Position = GardenInfo.Instance.SceneToCollisionPoint(this.transform.position);
		_colliderTransform.Rotation = GardenInfo.Instance.SceneToCollisionRotation(this.transform.eulerAngles);
		GardenInfo.SyncColliderWithGameArea(_collider, this);
	}
	#endregion
}
