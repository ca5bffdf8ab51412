using UnityEngine;
using MirevexPhysics;

/// <summary>
/// The mower as the rest of the game sees it (Facades&lt;MowerFacade&gt;): where it is and how fast it
/// goes, its health, its performance and handling, its colliders (body, tail and the blade, a trigger
/// circle of the vortex radius that mows what it passes over) and the vortex of air it stirs up. It
/// sits on the mower beside MowerDynamics.
/// </summary>
public class MowerFacade : MonoBehaviour, Collider2d.IOwner
{
	private const int MOWER_LAYER = 8;

	public Camera _unityCamera;
	public float _vortexRadius = 0.8f;
	/// <summary>
	/// Speed of the air swirling round the mower at its centre; it falls to nothing at the vortex's
	/// edge.
	/// </summary>
	public float _vortexSpeed = 3.0f;
	public float _vortexLift = 1.0f;

	private MowerDynamics _dynamics;
	private MowerConfig _baseConfig;
	private float _baseVortexRadius;
	private float _health = 100.0f;
	private float _maxHealth = 100.0f;
	private bool _isShaking;
	private bool _isTailItemCollectionEnabled = true;
	private bool _isTailEjectionEnabled = true;
	private Collider2d _bladeCollider;
	private Transform2d _bladeTransform;

	#region Properties

	public static int _pMowerLayer { get { return MOWER_LAYER; } }

	public Camera _pUnityCamera { get { return _unityCamera != null ? _unityCamera : Camera.main; } }

	public Vector3 _pMowerPosition { get { return _dynamics._pPosition; } }
	public Vector3 _pMowerVelocity { get { return _dynamics._pVelocity; } }

	/// <summary>
	/// Top speed, m/s.
	/// </summary>
	public float _pMowerMaxSpeed { get { return _dynamics.MaxSpeed; } }
	public float _pMowerFlatSpeed { get { return _dynamics._pFlatSpeed; } }
	public float _pCollisionRadius { get { return _dynamics._pColliderRadius; } }
	public RigidBody3d _pMowerRigidBody3d { get { return _dynamics._pRigidBody3d; } }

	public float _pMowerHealth { get { return _health; } }
	public float _pMowerHealthNormalized { get { return _maxHealth > 0.0f ? Mathf.Clamp01(_health / _maxHealth) : 0.0f; } }

	public float _pVortexRadius
	{
		get { return _vortexRadius; }
		set
		{
			_vortexRadius = value;
			RefreshBladeCollider();
		}
	}

	public bool _pMowerIsTryingToGoForward { get { return _dynamics._pIsTryingToGoForward; } }
	public bool _pMowerIsTryingToReverse { get { return _dynamics._pIsTryingToReverse; } }

	public bool _pIsMowerAutoDriveEnabled
	{
		get { return _dynamics.IsAutoDriveEnabled; }
		set { _dynamics.IsAutoDriveEnabled = value; }
	}

	public bool _pIsMowerFlickEnabled
	{
		get { return MowerDynamics._pIsFlickEnabled; }
		set { MowerDynamics._pIsFlickEnabled = value; }
	}

	/// <summary>
	/// Debug switches kept for the debug options.
	/// </summary>
	public bool _pIsMowerShaking { get { return _isShaking; } set { _isShaking = value; } }
	public bool _pIsMowerTailItemCollectionEnabled { get { return _isTailItemCollectionEnabled; } set { _isTailItemCollectionEnabled = value; } }
	public bool _pIsTailEjectionEnabled { get { return _isTailEjectionEnabled; } set { _isTailEjectionEnabled = value; } }

	#endregion

	#region Collider2d.IOwner: the blade

	Transform2d Collider2d.IOwner.Transform { get { return _bladeTransform; } }
	Vector2 Collider2d.IOwner.Velocity { get { return GardenInfo.Instance.SceneToCollisionDirection(_pMowerVelocity); } }
	bool Collider2d.IOwner.IsStatic { get { return false; } }
	bool Collider2d.IOwner.IsSmall { get { return false; } }
	bool Collider2d.IOwner.IsEnabled { get { return isActiveAndEnabled; } }
	int Collider2d.IOwner.Layer { get { return gameObject.layer; } }

	void Collider2d.IOwner.OnAddRemove(CollisionWorld2d world, bool isAdd)
	{
		if (isAdd)
		{
			world._pOnBeginCollisionDetection += OnBeginCollisionDetection;
		}
		else
		{
			world._pOnBeginCollisionDetection -= OnBeginCollisionDetection;
		}
	}

	bool Collider2d.IOwner.OnCollisionDetected(Collider2d otherCollider, Collision2d.Result result)
	{
		return true;
	}

	void Collider2d.IOwner.OnBeginContact(Collider2d otherCollider)
	{
	}

	void Collider2d.IOwner.OnEndContact(Collider2d otherCollider)
	{
	}

	private void OnBeginCollisionDetection()
	{
		_bladeTransform.Position = GardenInfo.Instance.SceneToCollisionPoint(_pMowerPosition);
		_bladeCollider.OnOwnerPositionChanged(false);
	}

	private void RefreshBladeCollider()
	{
		if (_bladeCollider != null)
		{
			_bladeCollider.Initialise(ColliderShape.Sphere, Vector2.zero, _vortexRadius * Vector2.one, true);
		}
	}

	#endregion

	void Awake()
	{
		_dynamics = GetComponent<MowerDynamics>();
		_baseVortexRadius = _vortexRadius;
		_bladeCollider = new Collider2d(this);
		Facades<MowerFacade>.Register(this);
	}

	void OnDestroy()
	{
		if (Facades<MowerFacade>.Instance == this)
		{
			Facades<MowerFacade>.Register(null);
		}
	}

	void Start()
	{
		_baseConfig = new MowerConfig();
		_dynamics.WriteConfig(_baseConfig);
		RefreshBladeCollider();
		AddBladeCollider();
		OnPlayerLevelsDataChanged();
	}

	void OnEnable()
	{
		AddBladeCollider();
	}

	private void AddBladeCollider()
	{
		if (_bladeCollider != null && _bladeCollider.IsValid && GardenInfo.Exists)
		{
			GardenInfo.Instance.AddCollider(_bladeCollider);
		}
	}

	void OnDisable()
	{
		if (_bladeCollider != null && GardenInfo.Exists)
		{
			GardenInfo.Instance.RemoveCollider(_bladeCollider);
		}
	}

	#region Mission

	/// <summary>
	/// Readies the mower for a mission: its base tuning and the player's level, at the start marker,
	/// with full health of maxHealth.
	/// </summary>
	public void ResetMower(Transform startMarker, float maxHealth)
	{
		if (_baseConfig != null)
		{
			_dynamics.ReadConfig(_baseConfig);
		}
		_pVortexRadius = _baseVortexRadius;
		OnPlayerLevelsDataChanged();
		if (startMarker != null)
		{
			_dynamics.SetTransform(startMarker);
		}
		_dynamics.Reset();
		_maxHealth = maxHealth;
		_health = maxHealth;
	}

	public void ApplyDamage(float damage)
	{
		_health = Mathf.Max(0.0f, _health - damage);
	}

	/// <summary>
	/// The blade grows with the player's level, and the mower's top speed with the level's mower
	/// scale.
	/// </summary>
	public void OnPlayerLevelsDataChanged()
	{
		if (PlayerLevelsDataManager._pInstance == null || playerProgressionFacade.Instance == null || _baseConfig == null)
		{
			return;
		}
		PlayerLevelData levelData = PlayerLevelsDataManager._pInstance.GetLevelData(playerProgressionFacade.Instance._pPlayerLevel);
		if (levelData == null)
		{
			return;
		}
		_pVortexRadius = _baseVortexRadius + levelData._pVortexRadius;
		if (levelData._pMowerAttributeScale <= 0.0f)
		{
			return;
		}
		float topSpeed, accelSpeed, turnSpeed;
		GetMowerPerformance(out topSpeed, out accelSpeed, out turnSpeed);
		SetMowerPerformance(_baseConfig._dynamics._maxSpeedMph * levelData._pMowerAttributeScale, accelSpeed, turnSpeed);
	}

	#endregion

	#region Performance and handling

	/// <summary>
	/// Top speed (mph), the speed reached from a stop in the acceleration sample's time (mph), and the
	/// speed at which the mower turns on its sample radius (mph).
	/// </summary>
	public void GetMowerPerformance(out float topSpeed, out float accelSpeed, out float turnSpeed)
	{
		topSpeed = _dynamics._maxSpeedMph;
		accelSpeed = _dynamics._accelFromStopSpeedTimeSample.x;
		turnSpeed = _dynamics._turnSpeedRadiusSample.x;
	}

	public void SetMowerPerformance(float topSpeed, float accelSpeed, float turnSpeed)
	{
		_dynamics._maxSpeedMph = topSpeed;
		_dynamics._accelFromStopSpeedTimeSample.x = accelSpeed;
		_dynamics._turnSpeedRadiusSample.x = turnSpeed;
	}

	/// <summary>
	/// The speed (mph) and radius (m) of the mower's sample turn.
	/// </summary>
	public void GetMowerHandling(out float turnSpeed, out float turnRadius)
	{
		turnSpeed = _dynamics._turnSpeedRadiusSample.x;
		turnRadius = _dynamics._turnSpeedRadiusSample.y;
	}

	public void SetMowerHandling(float turnSpeed, float turnRadius)
	{
		_dynamics._turnSpeedRadiusSample = new Vector2(turnSpeed, turnRadius);
	}

	#endregion

	#region Colliders

	public bool IsMowerBodyCollider(Collider2d collider)
	{
		return collider != null && collider.IsOwnerType<MowerDynamics>() && collider.OwnerAsType<MowerDynamics>() == _dynamics;
	}

	public bool IsMowerTailCollider(Collider2d collider)
	{
		MowerTailNode node = collider != null ? collider.OwnerAsType<MowerTailNode>() : null;
		return node != null && node.Tail == _dynamics.Tail;
	}

	public bool IsMowerBladeCollider(Collider2d collider)
	{
		return collider != null && collider == _bladeCollider;
	}

	public bool IsMowerCollider(Collider2d collider)
	{
		return IsMowerBodyCollider(collider) || IsMowerTailCollider(collider) || IsMowerBladeCollider(collider);
	}

	/// <summary>
	/// The mower's parts never touch each other; the body and the tail pass through what the mower
	/// mows; the blade meets everything.
	/// </summary>
	public bool IsCollisionEnabled(Collider2d mowerCollider, Collider2d otherCollider)
	{
		if (IsMowerCollider(otherCollider))
		{
			return false;
		}
		if (IsMowerBladeCollider(mowerCollider))
		{
			return true;
		}
		return _dynamics.IsCollisionEnabled(otherCollider);
	}

	#endregion

	/// <summary>
	/// The air's velocity at a point in the vortex: round the mower, and up, both strongest at its
	/// centre and gone at its edge.
	/// </summary>
	public Vector3 GetVortexVelocity3d(Vector3 pos)
	{
		Vector3 offset = pos - _pMowerPosition;
		offset.y = 0.0f;
		float distance = offset.magnitude;
		if (distance >= _vortexRadius || distance <= 0.0f)
		{
			return Vector3.zero;
		}
		float strength = 1.0f - distance / _vortexRadius;
		Vector3 around = Vector3.Cross(Vector3.up, offset / distance);
		return strength * (_vortexSpeed * around + _vortexLift * Vector3.up);
	}
}
