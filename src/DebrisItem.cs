using UnityEngine;

/// <summary>
/// Debris body driven by its own rigid-body integration through managed fixed and late updates
/// rather than Unity physics. The spawner despawns it once it has been alive longer than LIFESPAN.
/// </summary>
public class DebrisItem : MonoBehaviour, MirevexEngine.ObjectSpawner.ISpawnObject
{
	#region " Consts "

	private const string LOG_TAG = "[DebrisItem] ";
	/// <summary>
	/// Friction passed to every ground collision response in quality modes 1 and 2. Mode 0 always
	/// uses zero friction.
	/// </summary>
	private const float DEFAULT_GROUND_FRICTION = 1.0f;

	// Related to approximate sphere shape of particles, where C_d = 0.5:
	// (area = PI * (GroundSphereRadius^2), C_d = 0.5)
	private const float DRAG_FORCE_FACTOR = 0.954f;

	// How long before an item despawns:
	private const float LIFESPAN = 20.0f;

	#endregion

	#region " Private and protected members "

	[SerializeField]
	public GardenCollider3d _groundCollider;
	[SerializeField]
	public float _groundSphereRadius;

	// Ground collision solver quality (higher is more expensive):
	// 0: _groundContactPos = lowest point of ground sphere (uses sphere radius; inaccurate)
	// 1: _groundContactPos = lowest point (uses any collider; inaccurate)
	// 2: _groundContactPos = first of the 4 lowest points (uses any collider; accurate)
	[SerializeField]
	public int _groundCollisionQuality;

	/// <summary>
	/// Set only when a ground collision is detected, so it keeps the last contact while airborne.
	/// </summary>
	private Vector3 _groundContactPos;
	/// <summary>
	/// Sized to 4 in Construct, so GetLowestPoints writes into it without allocating each step.
	/// </summary>
	private Vector3[] _groundContactPoints;  // Temporary storage for ground contact data

	private bool _isOnGround;

	private bool _isInitialized;
	private float _aliveTime;

	// Rigid body:
	private MirevexPhysics.RigidBody3d _body;

	// Updaters:
	private MirevexEngine.ManagedUpdate.ITarget _fixedUpdateTarget;
	private MirevexEngine.ManagedUpdate.ITarget _lateUpdateTarget;

	#endregion
	
	#region " Serialized configurable member variables "

	public float _mass = 1.0f;
	public float _linearLambda = 1.0f;	// Higher value converges quicker to _velocity
	public float _angularLambda = 1.0f;	// Higher value converges quicker to _velocity
	public float _bounce = 0.1f;
	public float _gravityMag = 10.0f;

	#endregion

	#region " ISpawnObject implementation "
	
	void MirevexEngine.ObjectSpawner.ISpawnObject.OnSpawned()
	{
		SyncBodyTransform();
		_aliveTime = 0.0f;
	}

	void MirevexEngine.ObjectSpawner.ISpawnObject.OnDespawn()
	{
	}

	/// <summary>
	/// Only fixed updates advance _aliveTime, so a paused or disabled item never ages toward
	/// despawn.
	/// </summary>
	bool MirevexEngine.ObjectSpawner.ISpawnObject._pIsWantDespawn
	{
		get { 
			return (_aliveTime > LIFESPAN);
		}
	}

	#endregion

	#region " Public properties "

	/// <summary>
	/// Static, so clearing it halts dynamics and transform sync for every debris item at once.
	/// </summary>
	private static bool _doUpdates = true;
	public static bool _pDoUpdates
	{
		get {
			return _doUpdates;
		}
		set {
			_doUpdates = value;
		}
	}

	/// <summary>
	/// Ignored until Awake has created the body.
	/// </summary>
	public Vector3 _pVelocity
	{
		set {
			if (_body == null)
				return;

			_body.Velocity = value;

			MathHelper.DebugIsAnyNaN("_body.Velocity", _body.Velocity.x, _body.Velocity.y, _body.Velocity.z);
		}
	}

	public Vector3 _pAngularVelocity
	{
		set {
			if (_body == null)
				return;

			_body.AngularVelocity = value;
		}
	}
	#endregion

	#region " MonoBehaviour overrides "

	void Awake()
	{
		Initialize();
	}

	void OnEnable()
	{
		// Register for updates:
		if (_fixedUpdateTarget != null && GardenInfo._pManagedFixedUpdates != null)
		{
			GardenInfo._pManagedFixedUpdates.AddTarget(_fixedUpdateTarget);
		}

		if (_lateUpdateTarget != null && GardenInfo._pManagedLateUpdates != null)
		{
			GardenInfo._pManagedLateUpdates.AddTarget(_lateUpdateTarget);
		}
	}

	void OnDisable()
	{
		// Unregister for updates:
		if (_fixedUpdateTarget != null && GardenInfo._pManagedFixedUpdates != null)
		{
			GardenInfo._pManagedFixedUpdates.RemoveTarget(_fixedUpdateTarget);
		}

		if (_lateUpdateTarget != null && GardenInfo._pManagedLateUpdates != null)
		{
			GardenInfo._pManagedLateUpdates.RemoveTarget(_lateUpdateTarget);
		}
	}
	
	#endregion

	#region " Fixed update "
	
	/// <summary>
	/// Dynamics run before _aliveTime advances, so the final step before despawn is still
	/// simulated.
	/// </summary>
	private void _FixedUpdate(float dt)
	{
		if (_pDoUpdates == false)
			return;

		if (_isInitialized == false)
			return;

		UpdateDynamics(dt);

		_aliveTime += dt;
	}

	private void _LateUpdate(float dt)
	{
		if (_pDoUpdates == false)
			return;

		if (_isInitialized == false)
			return;

		// Body state is written back to the transform in late update, after all fixed steps have
		// moved the body.
		SyncUnityTransform();
	}

	#endregion

	#region " Public methods "

	/// <summary>
	/// Pulls the body back to the current transform and zeroes its velocities. Use it after placing
	/// the item by hand.
	/// </summary>
	public void Reset()
	{
		if (_isInitialized == false)
			return;

		SyncBodyTransform();

		if(_body != null)
		{
			_body.Velocity = Vector3.zero;
			_body.AngularVelocity = Vector3.zero;
		}
	}

	#endregion

	#region " Private and protected methods "
	
	private void Construct()
	{
		_body = new MirevexPhysics.RigidBody3d();

		_groundContactPoints = new Vector3[4];

		_fixedUpdateTarget = MirevexEngine.ManagedUpdate.Target.Create(_FixedUpdate);
		_lateUpdateTarget = MirevexEngine.ManagedUpdate.Target.Create(_LateUpdate);
	}

	private void Initialize()
	{
		// Order matters: the ground collider's radius must be read before the mass is set, and the
		// body must exist before either.
		Construct();
		InitGroundCollider();
		InitBodyProperties();
		SyncBodyTransform();
		_isInitialized = true;
	}

	private void InitGroundCollider()
	{
		if (_groundCollider == null)
			return;

		// Overrides the serialized radius, so the inspector value only applies when there is no
		// ground collider.
		_groundSphereRadius = _groundCollider.SphereRadius;
	}

	private void InitBodyProperties()
	{
		if (_body == null)
			return;

		if (_groundCollider == null)
		{
			_body.SetSphereMass(_mass, _groundSphereRadius);
		}
		else
		{
			if (_groundCollider.Shape == MirevexPhysics.ColliderShape.Sphere)
			{
				// For spheres Extents.x is the radius. Box and cylinder take full lengths, hence
				// the doubling, e.g. extents (0.5, 1, 0.5) give a 1 x 2 x 1 box.
				_body.SetSphereMass(_mass, _groundCollider.Extents.x);
			}
			else if (_groundCollider.Shape == MirevexPhysics.ColliderShape.Box)
			{
				_body.SetBoxMass(_mass, 2.0f * _groundCollider.Extents.x, 2.0f * _groundCollider.Extents.y, 2.0f * _groundCollider.Extents.z);
			}
			else if (_groundCollider.Shape == MirevexPhysics.ColliderShape.Cylinder)
			{
				_body.SetCylinderMass(_mass, _groundCollider.Extents.x, 2.0f * _groundCollider.Extents.y);
			}
		}

		_body.LinearLambda = _linearLambda;
		_body.AngularLambda = _angularLambda;
	}

	// Copy transform to physics body. Use when the transform has been explicitly modified.
	private void SyncBodyTransform()
	{
		if (_body == null)
			return;

		if (_groundCollider != null)
		{
			// The body tracks the ground collider's transform, not this object's, when a collider
			// is set.
			_body.Position = _groundCollider.transform.position;
			_body.Rotation = _groundCollider.transform.rotation;
		}
		else
		{
			_body.Position = transform.position;
			_body.Rotation = transform.rotation;
		}
	}

	// Copy physics body back to transform. Use when the physics body has just been updated.
	private void SyncUnityTransform()
	{
		if (_body == null)
			return;

		// Compute attachment transform for this object's body (hijacks ground coll transform - may need better way)
		Vector3 invertedPosition, combinedPosition;
		Quaternion invertedRotation, combinedRotation;

		if (_groundCollider != null)
		{
			// The body stands for the child collider, so the parent is placed by applying the
			// inverse of the collider's local offset to the body pose.
			MathHelper.InvertTransform(
				_groundCollider.transform.localPosition, _groundCollider.transform.localRotation,
				out invertedPosition, out invertedRotation);

			// Bails out before writing a NaN position into the transform.
			if( MathHelper.DebugIsAnyNaN("_body.Position", _body.Position.x, _body.Position.y, _body.Position.z) )
				return;

			MathHelper.CombineTransforms(
				_body.Position, _body.Rotation,
				invertedPosition, invertedRotation,
				out combinedPosition, out combinedRotation);

			transform.position = combinedPosition;
			transform.rotation = combinedRotation;
		}
		else
		{
			transform.position = _body.Position;
			transform.rotation = _body.Rotation;
		}
	}

	// Set acceleration realtime physics
	private void UpdateDynamics(float dt)
	{
		MowerFacade mowerFacade = Facades<MowerFacade>.Instance;

		// Collide with mower
		if (mowerFacade != null)
		{
			// Vector from mower centre to debris centre
			Vector3 vectorFromMower = transform.position - mowerFacade._pMowerPosition;
			// Horizontal distance only, so the vortex reaches debris at any height above or below
			// the mower.
			Vector3 vectorFromMower2d = vectorFromMower;
			vectorFromMower2d.y = 0.0f;
			float distance2d = vectorFromMower2d.magnitude;

			// Inside vortex?
			float vortexRadius = mowerFacade._pVortexRadius;
			if (distance2d <= vortexRadius)
			{
				// Vortex force:
				ApplyVortexForce(dt);
			}

			// Clamp to ground:
			if (vectorFromMower.y < 0.0f)
			{
				// Debris below the mower centre is pushed out sideways rather than downward into
				// the ground.
				vectorFromMower.y = 0.0f;
			}

			// Inside mower?
			float distance = vectorFromMower.magnitude;
			float collisionRadius = mowerFacade._pCollisionRadius;
			if (distance < collisionRadius)
			{
				MirevexPhysics.RigidBody3d.DoCollisionResponse(
					_body,
					mowerFacade._pMowerRigidBody3d,
					vectorFromMower.normalized,
					transform.position,
					collisionRadius - distance,
					0.1f,	// bounce
					0.0f);	// friction
				
				MathHelper.DebugIsAnyNaN("_body.Velocity", _body.Velocity.x, _body.Velocity.y, _body.Velocity.z);
			}
		}

		// Gravity force
		Vector3 gravityAccel = -Mathf.Abs(_gravityMag) * Vector3.up;
		// Gravity is always downward whatever the sign of _gravityMag.
		_body.ApplyAccel(gravityAccel, dt);

		MathHelper.DebugIsAnyNaN("_body.Velocity", _body.Velocity.x, _body.Velocity.y, _body.Velocity.z);

		// Ground collision:
		switch (_groundCollisionQuality)
		{
			// Any value other than 0 or 1 uses the most accurate solver.
			case 0:
				DoGroundCollision0();
				break;
			case 1:
				DoGroundCollision1();
				break;
			default:
				DoGroundCollision2();
				break;
		}

		// Body physics:
		_body.Update(dt);
	}

	#endregion
	
	#region " Private methods "

	private void ApplyVortexForce(float dt)
	{
		// Relative velocity of the swirling air against the body. Drag grows with its square,
		// since the force is |v| * v.
		Vector3 vortexVelocity = Facades<MowerFacade>.Instance._pMowerVelocity +
				Facades<MowerFacade>.Instance.GetVortexVelocity3d(_body.Position) - _body.Velocity;

		// Quadratic drag scaled by cross-section, e.g. radius 0.1 and relative speed 5 gives 0.954
		// * 5 * 0.01 = 0.0477 times the 5-unit vector.
		float forceMag = DRAG_FORCE_FACTOR * vortexVelocity.magnitude *
				_groundSphereRadius * _groundSphereRadius;

		_body.ApplyForce(forceMag * vortexVelocity, dt);
		MathHelper.DebugIsAnyNaN("_body.Velocity", _body.Velocity.x, _body.Velocity.y, _body.Velocity.z);
	}

	// Do narrow-phase ground collision by collapsing body to lowest point on its ground sphere (inaccurate)
	private void DoGroundCollision0()
	{
		// Lowest point of the ground sphere, assuming the sphere is centred on the body position.
		Vector3 collPoint = _body.Position + _groundSphereRadius * Vector3.down;

		float groundHeight = GardenInfo.Instance.GroundHeight;
		float groundDistance = (groundHeight - collPoint.y);

		// Zero or positive means the point is at or below the ground height.
		if (groundDistance >= 0.0f)
		{
			_groundContactPos = collPoint;
			_groundContactPos.y = groundHeight;

			// Check rising/falling
			if (_body.Velocity.y < 0.0f)
			{
				// N.B. only apply impulse axially (i.e. Y) to avoid problems of creatures being popped vertically
				float impulseMag = MirevexPhysics.PhysicsHelper.ComputeCollisionImpulse(_body.Mass, float.MaxValue, _body.Velocity.y,
					0.0f,	// bounce
					0.0f);	// friction
				// Only the downward velocity is cancelled, with no bounce. Penetration is not
				// corrected here.
				_body.ApplyImpulse(impulseMag * Vector3.up);
				MathHelper.DebugIsAnyNaN("_body.Velocity", _body.Velocity.x, _body.Velocity.y, _body.Velocity.z);
			}

			_isOnGround = true;
		}
		else
		{
			_isOnGround = false;
		}
	}

	// Do narrow-phase ground collision by placing collider against ground and computing collDepth (inaccurate)
	private void DoGroundCollision1()
	{
		// Snap amount from body pos to uncollided surface of ground collider shape:
		Vector3 collPoint = _groundCollider.GetLowestPoint(_body.Position, _body.Rotation);

		// Check collision with flat horizontal ground plane:
		float groundHeight = GardenInfo.Instance.GroundHeight;
		float groundDistance = (groundHeight - collPoint.y);
		// A positive groundDistance is also the penetration depth handed to the collision
		// response.
		if (groundDistance >= 0.0f && GardenInfo.Instance != null)
		{
			_groundContactPos = collPoint;
			_groundContactPos.y = groundHeight;

			// Body collision response:
			MirevexPhysics.RigidBody3d.DoCollisionResponse(
				_body,
				GardenInfo.Instance.GroundBody3d,
				Vector3.up,
				_groundContactPos,
				groundDistance,
				_bounce,
				DEFAULT_GROUND_FRICTION);

			_isOnGround = true;
		}
		else
		{
			_isOnGround = false;
		}
	}

	// Do narrow-phase ground collision by placing collider against ground and computing collDepth (more expensive)
	// Data is throw-away; all it produces is the contact points.
	private void DoGroundCollision2()
	{
		// Compute contact points on this object's body:
		int numPoints = _groundCollider.GetLowestPoints(_body.Position, _body.Rotation, _groundContactPoints);

		// Check collision with flat horizontal ground plane:
		float groundHeight = GardenInfo.Instance.GroundHeight;
		// Point 0 is taken as the lowest and decides whether there is contact at all.
		float groundDistance = (groundHeight - _groundContactPoints[0].y);
		if (groundDistance >= 0.0f && GardenInfo.Instance != null)
		{
			// Manual flatten of contact points:
			_groundContactPoints[0].y
				= _groundContactPoints[1].y
				= _groundContactPoints[2].y
				= _groundContactPoints[3].y
				= groundHeight;

			_groundContactPos = _groundContactPoints[0];

			// Body collision response:
			MirevexPhysics.RigidBody3d.DoCollisionResponse2(
				_body,
				GardenInfo.Instance.GroundBody3d,
				Vector3.up,
				_groundContactPoints,
				numPoints,
				groundDistance,
				_bounce,
				DEFAULT_GROUND_FRICTION);

			_isOnGround = true;
		}
		else
		{
			_isOnGround = false;
		}
	}

	#endregion
}
