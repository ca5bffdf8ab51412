/*
 * Simulates a ride-on mower as a single rolling particle. Each fixed step reads touch or axis
 * input, resolves forward or reverse mode, rate-limits steering and yaw, applies drive, brake and
 * coast forces to the particle and integrates it. It then writes the result to the transform, the
 * wheels, a manually stepped spring body and a RigidBody3d that only mirrors velocity. As the
 * owner of a 2D collider, it projects its pose into collision space when the collision world
 * begins detection. When detection ends, it turns contacts with static solid colliders into
 * particle walls, which UpdateCollision then resolves. Tuning values arrive as mph and speed/time
 * samples and are turned into SI accelerations and forces by the private properties.
 */
using UnityEngine;
using MirevexVehicle;
using MirevexPhysics;

public class MowerDynamics : MonoBehaviour, Collider2d.IOwner
{
	/// <summary>
	/// Filled by UpdateGroundInfo each step and copied into _groundPlane.distance.
	/// </summary>
	private float _groundHeight;
	private GardenMaterial _groundMaterial;
	
	public float _mass;
	public float _wheelBase;
	public float _maxSpeedMph;
	public float _maxReverseSpeedMph;
	/// <summary>
	/// x is a speed in mph and y the seconds to reach it from rest; _maxDriveAccel divides them, so
	/// (10, 4) gives 10 × 0.44704 / 4 ≈ 1.12 m/s².
	/// </summary>
	public Vector2 _accelFromStopSpeedTimeSample;
	public Vector2 _brakeToStopSpeedTimeSample;
	public Vector2 _coastToStopSpeedTimeSample;
	public float _forwardReverseDelayTime;
	/// <summary>
	/// x is a reference speed in mph and y the turn radius at that speed; _minTurnRadiusNow scales
	/// the radius from it and _pFrictionScale uses both as given.
	/// </summary>
	public Vector2 _turnSpeedRadiusSample;
	public float _minTurnRadius;
	/// <summary>
	/// x is a yaw rate in degrees per second and y the seconds to reach it, giving a yaw
	/// acceleration in rad/s².
	/// </summary>
	public Vector2 _turnAccelSpeedTimeSample;
	public Vector2 _turnDecelSpeedTimeSample;
	/// <summary>
	/// Fraction of the target yaw rate added in UpdateSteering while braking.
	/// </summary>
	public float _brakeTurnExtra;
	/// <summary>
	/// Seconds for the smoothed steer value to travel one full unit; zero or less makes the rate
	/// 1000 per second.
	/// </summary>
	public float _steerFullLockTime;
	public float _autoDriveInput = 1.0f;

	public float _frictionScaleCoeff;
	
	public float _startSlipSpeed;
	public float _stopSlipSpeed;
	
	public float _onGroundTolerance;

	public bool _isForceTouchInput;
	public bool _isAutoDrive;
	private bool _isForceHandbrake;

	public string _driveInputAxis;
	public string _brakeInputAxis;
	public string _steerInputAxis;
	public string _handbrakeInputButton;
	public string _jumpInputButton;
	/// <summary>
	/// Raw steer magnitude above this counts as hard steering, which drives _hardSteerTimer and
	/// flick charging.
	/// </summary>
	private float _hardSteerInputThreshold = 0.99f;
	
	private RollingParticle _rp;
	public RollingParticle.WallCollisionParams _wallCollisionParams;
	/// <summary>
	/// Distance within which two positions count as the same spot in _UpdateWedgeDetection.
	/// </summary>
	public float _wedgePosTolerance = 0.01f;
	public int _minWedgeBounces = 2;
	
	private CarWheels _wheels;
	private SpringAttach _bodyAttach;
	private MowerActor _actor;
	private MowerTail _tail;
	
	private float _driveInput;
	private float _brakeInput;
	private float _steerInput;
	/// <summary>
	/// _rawSteerInput is the unsmoothed input and _smoothSteerInput its rate-limited follower that
	/// sets the turn curvature and wheel angle.
	/// </summary>
	private float _rawSteerInput;
	private float _smoothSteerInput;
	/// <summary>
	/// Raw steer from the previous step, used to check that hard steering kept the same sign.
	/// </summary>
	private float _prevRawSteerInput;
	private bool _handbrakeInput;
	private bool _jumpInput;
	
	/// <summary>
	/// Drive direction mode: when true, drive input pushes backwards and brake input pulls
	/// forwards.
	/// </summary>
	private bool _isReverse;
	private bool _isForceSlipping;
	private bool _isHardSteering;
	
	/// <summary>
	/// Yaw rate in radians per second about the up axis; this class integrates it itself in
	/// UpdateSteering and adds collision and bump kicks to it.
	/// </summary>
	private float _rotSpeed;
	/// <summary>
	/// Seconds the wheel speed has been exactly zero.
	/// </summary>
	private float _stopTimer;
	/// <summary>
	/// Seconds hard steering has been held in one direction.
	/// </summary>
	private float _hardSteerTimer;
	
	/// <summary>
	/// Lever arm for wall hits; the Min value is a floor applied only to positive arms.
	/// </summary>
	public float _wallCollisionTorqueArmLengthFull;
	public float _wallCollisionTorqueArmLengthMin;
	
	public float _groundBumpTorqueArmLength;
	
	public float _wheelBumpImpulseScale;

	public float _tailBumpImpulseScale;
	
	public float _jumpImpulseMag;
	
	private MirevexPhysics.Collider2d _collider;
	private Transform2d _colliderTransform;
	private Vector2 _colliderVelocity;
	
	private Plane _groundPlane;
	
	/// <summary>
	/// The two most recent positions, oldest first, compared against the current one to count
	/// back-and-forth bounces.
	/// </summary>
	private Vector3 _wedgePos0;
	private Vector3 _wedgePos1;
	private int _numWedgeBounces;
	
	public float _maxFlickCharge;
	public float _minFlickChargeTime;
	public float _maxFlickChargeTime;
	public float _maxFlickReleaseTime;
	public float _flickDischargeTime;
	/// <summary>
	/// Steering hard to the right fills _flickLeftCharge and hard left fills _flickRightCharge; the
	/// charge boosts the turn when the player then steers the other way.
	/// </summary>
	private float _flickLeftCharge;
	private float _flickRightCharge;
	private float _flickReleaseTimer;
	
	/// <summary>
	/// Static, so one switch enables or disables flicking for every mower.
	/// </summary>
	private static bool _isFlickEnabled = false;
	
	/// <summary>
	/// Set to infinite mass in Awake and only ever given this mower's velocity, for use by other
	/// code as a moving body.
	/// </summary>
	private RigidBody3d _rigidBody3d;
	
	public bool _isFastReverseTransitionEnabled;

	#region Collider2d.IOwner
	
	/// <summary>
	/// Collision-space pose, refreshed in OnBeginCollisionDetection before each detection pass.
	/// </summary>
	Transform2d Collider2d.IOwner.Transform
	{
		get { return _colliderTransform; }
	}
	
	Vector2 Collider2d.IOwner.Velocity
	{
		get { return _colliderVelocity; }
	}
	
	bool Collider2d.IOwner.IsStatic
	{
		get { return false; }
	}
	
	bool Collider2d.IOwner.IsSmall
	{
		get { return false; }
	}
	
	bool Collider2d.IOwner.IsEnabled
	{
		get { return this.enabled && this.gameObject.activeInHierarchy; }
	}
	
	int Collider2d.IOwner.Layer
	{
		get { return this.gameObject.layer; }
	}
	
	/// <summary>
	/// Subscribes to the world's detection start and end events so the pose is pushed in and
	/// contacts pulled out around each pass; removal unsubscribes.
	/// </summary>
	void Collider2d.IOwner.OnAddRemove(CollisionWorld2d world, bool isAdd)
	{
		if (isAdd)
		{
			world._pOnBeginCollisionDetection += this.OnBeginCollisionDetection;
			world._pOnEndCollisionDetection += this.OnEndCollisionDetection;
		}
		else
		{
			world._pOnBeginCollisionDetection -= this.OnBeginCollisionDetection;
			world._pOnEndCollisionDetection -= this.OnEndCollisionDetection;
		}
	}
	
	/// <summary>
	/// Every detected collision is accepted; static and solid filtering happens in
	/// OnEndCollisionDetection.
	/// </summary>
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
	
	#endregion
	
	public float _pGroundHeight
	{
		get { return _groundHeight; }
	}
	
	public GardenMaterialId _pGroundMaterial
	{
		get { return _groundMaterial != null ? _groundMaterial.Id : GardenMaterialId.Null; }
	}

	/// <summary>
	/// Coefficient × speed² / radius using the sample values as stored, in mph without conversion;
	/// coefficient 1 and sample (10, 5) give 20.
	/// </summary>
	private float _pFrictionScale
	{
		get
		{
			float speed = _turnSpeedRadiusSample[0];
			float radius = _turnSpeedRadiusSample[1];
			
			return _frictionScaleCoeff * speed * speed / radius;
		}
	}

	/// <summary>
	/// Touch input is used on every build outside the editor; in the editor only when
	/// _isForceTouchInput is set.
	/// </summary>
	private bool _isTouchInputRequired
	{
		get { return !Application.isEditor; }
	}
	
	private bool _isTouchInputEnabled
	{
		get { return _isTouchInputRequired || _isForceTouchInput; }
	}
	

	public bool IsAutoDriveEnabled {
		get { return _isAutoDrive; }

		set { _isAutoDrive = value; }
	}
	
	public bool _pIsForceHandbrake
	{
		get { return _isForceHandbrake; }
		set { _isForceHandbrake = value; }
	}
	
	/// <summary>
	/// 0.44704 m/s per mph, so 5 mph becomes 2.2352 m/s.
	/// </summary>
	private float _maxForwardSpeed
	{
		get { return _maxSpeedMph * 0.44704f; }
	}
	
	private float _maxReverseSpeed
	{
		get { return _maxReverseSpeedMph * 0.44704f; }
	}
	
	private float _maxDriveAccel
	{
		get { return _accelFromStopSpeedTimeSample.x * 0.44704f / _accelFromStopSpeedTimeSample.y; }
	}
	
	/// <summary>
	/// Force = mass × acceleration; the brake and coast forces below follow the same pattern.
	/// </summary>
	private float _maxDriveForce
	{
		get { return _mass * _maxDriveAccel; }
	}
	
	private float _maxBrakeAccel
	{
		get { return _brakeToStopSpeedTimeSample.x * 0.44704f / _brakeToStopSpeedTimeSample.y; }
	}
	
	private float _maxBrakeForce
	{
		get { return _mass * _maxBrakeAccel; }
	}
	
	private float _maxCoastAccel
	{
		get { return _coastToStopSpeedTimeSample.x * 0.44704f / _coastToStopSpeedTimeSample.y; }
	}
	
	private float _maxCoastForce
	{
		get { return _mass * _maxCoastAccel; }
	}
	
	/// <summary>
	/// The radius grows with the square of the current speed, r = v² × R_ref / v_ref², floored at
	/// _minTurnRadius. With sample (10 mph, 4 m), v_ref is 4.4704 m/s, so at 8.94 m/s the radius is
	/// about 16 m. The speed is taken from the full 3D velocity.
	/// </summary>
	private float _minTurnRadiusNow
	{
		get
		{
			float refSpeed = _turnSpeedRadiusSample[0] * 0.44704f;
			
			float radius = _pVelocity.sqrMagnitude * _turnSpeedRadiusSample[1] / (refSpeed * refSpeed);
			
			return radius < _minTurnRadius ? _minTurnRadius : radius;
		}
	}
	
	/// <summary>
	/// Wheel angle in radians that gives the current minimum radius for this wheelbase; used for
	/// the visual wheels and _pSteeringAngle.
	/// </summary>
	private float _maxSteerAngleNow
	{
		get { return Mathf.Atan2(_wheelBase, _minTurnRadiusNow); }
	}
	
	private float _maxTurnAccel
	{
		get { return _turnAccelSpeedTimeSample.x * Mathf.Deg2Rad / _turnAccelSpeedTimeSample.y; }
	}
	
	private float _maxTurnDecel
	{
		get { return _turnDecelSpeedTimeSample.x * Mathf.Deg2Rad / _turnDecelSpeedTimeSample.y; }
	}
	
	/// <summary>
	/// Smoothed steer units per second; 0.5 s lock time gives 2 per second.
	/// </summary>
	private float _maxSmoothSteerSpeed
	{
		get { return _steerFullLockTime > 0.0f ? 1.0f / _steerFullLockTime : 1000f; }
	}
	
	public float Mass
	{
		get { return _mass; }
	}
	
	public float Length
	{
		get { return _wheelBase; }
	}
	
	public float MaxSpeed
	{
		get { return _maxForwardSpeed; }
	}

	private bool _pIsOnGround
	{
		get { return _rp.IsOnGround; }
	}
	
	public Vector3 _pPosition
	{
		get { return _rp.Position; }
	}
	
	public Quaternion _pRotation
	{
		get { return _rp.Rotation; }
	}
	
	public Vector3 _pForward
	{
		get { return _rp.TransformForward; }
	}
	
	public Vector3 _pUpAxis
	{
		get { return _rp.TransformUp; }
	}
	
	public Vector3 _pVelocity
	{
		get { return _rp.Velocity; }
	}
	
	/// <summary>
	/// Yaw only, about world up; pitch and roll are never tracked.
	/// </summary>
	public Vector3 _pAngularVelocity
	{
		get { return _rotSpeed * Vector3.up; }
	}
	
	/// <summary>
	/// Signed roll speed of the particle, negative when rolling backwards; the private setter is
	/// used only by CheckFastReverseTransition.
	/// </summary>
	public float _pWheelSpeed
	{
		get { return _rp.RollSpeed; }
		private set { _rp.RollSpeed = value; }
	}
	
	public float _pForwardSpeed
	{
		get { return Vector3.Dot(_pVelocity, _pForward); }
	}
	
	public Vector3 _pFlatVelocity
	{
		get { return MathHelper.ClipVector3(_pVelocity, _pUpAxis); }
	}
	
	public float _pFlatSpeed
	{
		get { return _pFlatVelocity.magnitude; }
	}
	
	public bool _pIsSlipping
	{
		get { return _isForceSlipping || _rp.IsSlipping; }
	}

	public MowerTail Tail {
		get {
			return _tail;
		}
	}
	
	/// <summary>
	/// Exact zero, so the stop timer only runs once the particle reports no roll at all.
	/// </summary>
	private bool _isStopped
	{
		get { return _pWheelSpeed == 0.0f; }
	}
	
	/// <summary>
	/// Moment of inertia used for every yaw impulse; mass 100 and wheelbase 1 give 8.
	/// </summary>
	private float _angMass
	{
		get { return 0.08f * _mass * _wheelBase * _wheelBase; }
	}
	
	public Vector2 _pColliderVelocity
	{
		get { return _colliderVelocity; }
	}
	
	public float _pColliderRadius
	{
		get { return _wallCollisionParams != null ? _wallCollisionParams._radius : 0.0f; }
	}
	
	public Plane _pGroundPlane
	{
		get { return _groundPlane; }
	}
	
	public static bool _pIsFlickEnabled
	{
		get { return _isFlickEnabled; }
		set { _isFlickEnabled = value; }
	}
	
	public bool _pIsTryingToGoForward
	{
		get { return _driveInput > 0.0f && !_isReverse && _brakeInput <= 0.0f && !_handbrakeInput; }
	}
	
	/// <summary>
	/// Reversing means driving while in reverse mode, or braking alone in forward mode, which at a
	/// standstill flips into reverse.
	/// </summary>
	public bool _pIsTryingToReverse
	{
		get
		{
			return
				(_isReverse && _driveInput > 0.0f && _brakeInput <= 0.0f ||
				!_isReverse && _brakeInput > 0.0f && _driveInput <= 0.0f)
				&& !_handbrakeInput;
		}
	}
	
	public float _pSteeringValue
	{
		get { return _steerInput; }
	}
	
	/// <summary>
	/// Radians; scales the smoothed steer by the speed-dependent maximum angle.
	/// </summary>
	public float _pSteeringAngle
	{
		get { return _smoothSteerInput * _maxSteerAngleNow; }
	}
	
	public RigidBody3d _pRigidBody3d
	{
		get { return _rigidBody3d; }
	}
	
	/// <summary>
	/// Builds the particle at the current transform. The collider is created here but sized in
	/// Start, and the collider mirror is given infinite mass.
	/// </summary>
	void Awake()
	{
		// initialise the rolling particle
		_rp = new RollingParticle();
		
		if (_rp != null)
		{
			_rp.IsAirAllowed = true;
			// FixedUpdate overwrites this with _onGroundTolerance every step.
			_rp.OnGroundTolerance = 0.01f;
			
			_rp.Mass = _mass;
			
			_rp.Position = gameObject.transform.position;
			_rp.Rotation = gameObject.transform.rotation;
			
			_rp._pFrictionScale = _pFrictionScale;
			
			if (rigidbody != null)
			{
				// also make sure rigidbody has the right mass in case we are using it for something else
				rigidbody.mass = _mass;
			}
		}
		
		_wheels = GetComponent<CarWheels>();
		
		if (_wheels == null)
		{
			Debug.LogError("CC: No wheels");
		}
		
		_actor = GetComponent<MowerActor>();
		
		_tail = GetComponent<MowerTail>();
		
		_collider = new Collider2d(this);
		
		_rigidBody3d = new RigidBody3d();
		_rigidBody3d.SetInfiniteMass();
		
		// debug
		Collider2d.DebugInstance = _collider;
	}
	
	void OnEnable()
	{
		// The collider is added here only when it reports IsValid; on first enable, Start
		// initialises it and adds it instead.
		if (_collider != null && _collider.IsValid && GardenInfo.Exists)
		{
			GardenInfo.Instance.AddCollider(_collider);
		}
	}
	
	void OnDisable()
	{
		if (_collider != null && GardenInfo.Exists)
		{
			GardenInfo.Instance.RemoveCollider(_collider);
		}
	}
	
	void Start()
	{
		// Built before any ground query, so the distance comes from _groundHeight's initial value
		// until UpdateGroundInfo refreshes it.
		_groundPlane = new Plane(Vector3.up, _groundHeight);
		
		if (_collider != null)
		{
			// Requires _wallCollisionParams to be assigned; the radius is fixed here, and later
			// config changes do not resize the collider.
			_collider.Initialise(ColliderShape.Sphere, Vector2.zero, _wallCollisionParams._radius * Vector2.one, false);
			GardenInfo.Instance.AddCollider(_collider);
		}
	}
	
	void FixedUpdate()
	{
		// The slip speeds and ground tolerance are copied into the particle every step, so the
		// configured values, and inspector changes while playing, take effect.
		if (_rp != null)
		{
			_rp._startSlipSpeed = _startSlipSpeed;
			_rp._stopSlipSpeed = _stopSlipSpeed;
			_rp.OnGroundTolerance = _onGroundTolerance;
		}
		
		float dt = Time.fixedDeltaTime;
		
		// Uses the wheel speed left by the previous step, so the standstill check in UpdateInput
		// sees the settled result.
		UpdateStopTimer(dt);
		UpdateCollision(dt);
		_UpdateWedgeDetection(dt);
		UpdateInput(dt);
		
		// Charge is updated before steering so UpdateSteering can spend this step's charge, and
		// drained after it.
		if (_isFlickEnabled)
		{
			_UpdateFlickCharge(dt);
		}
		
		UpdateSteering(dt);
		
		if (_isFlickEnabled)
		{
			_UpdateFlickDischarge(dt);
		}
		
		UpdateDrive(dt);
		UpdateBrake(dt);
		UpdateJump(dt);
		UpdatePhysics(dt);
		UpdateTransform();
		UpdateWheels();
		UpdateBody(dt);
		
		// Runs last so the mirror holds the velocity integrated this step.
		SyncRigidBody3d();
	}
	
	/// <summary>
	/// Any non-zero wheel speed resets the timer; UpdateInput compares it with
	/// _forwardReverseDelayTime.
	/// </summary>
	private void UpdateStopTimer(float dt)
	{
		if (_isStopped)
		{
			_stopTimer += dt;
		}
		else
		{
			_stopTimer = 0.0f;
		}
	}
	
	/// <summary>
	/// Refreshes the ground material and plane, resolves ground contact, and then resolves walls
	/// gathered from the last collision pass, turning their velocity change into yaw.
	/// </summary>
	void UpdateCollision(float dt)
	{
		UpdateGroundInfo();
		
		if (_rp != null)
		{
			if (_groundMaterial != null)
			{
				// Static friction is the material friction divided by 0.75, so 0.6 becomes 0.8.
				// Without a material, the previous values stay in the particle.
				_rp._staticFriction = _groundMaterial.Friction / 0.75f;
				_rp._dynamicFriction = _groundMaterial.Friction;
				_rp._groundDrag = _groundMaterial.Drag;
			}
			
			_rp.DoGroundCollision(_groundPlane, dt);
			
			bool isOnGround = _rp.IsOnGround;
			
			if (_wheels != null)
			{
				_wheels.GroundPlane = _groundPlane;
				// All four wheels share the particle's single on-ground flag.
				_wheels.SetOnGround(0, isOnGround);
				_wheels.SetOnGround(1, isOnGround);
				_wheels.SetOnGround(2, isOnGround);
				_wheels.SetOnGround(3, isOnGround);
			}
			
			if (isOnGround)
			{
				// account for drag which we otherwise don't have control over on this axis...
				float angDragMag = _rp._groundDrag * _rotSpeed * _rotSpeed;
				float angDrag = -angDragMag * Mathf.Sign(_rotSpeed);
				_rotSpeed += angDrag/_angMass * dt;
				
				DoGroundBumpiness(dt);
			}
			
			// Velocity is sampled around DoWallCollision so the change it causes can be measured.
			Vector3 wallPrevVel = _pVelocity;
			
			_rp.DoWallCollision(_wallCollisionParams, dt, null);
			
			Vector3 collisionDeltaVel = _pVelocity - wallPrevVel;
			
			float impactSpeed = collisionDeltaVel.magnitude;
			
			// Wall impulse per unit mass, reported to the actor.
			float collisionImpulse = _rp.wallImpulse.magnitude/_rp.Mass;
			
			if (_actor != null)
			{
				_actor.OnMowerCollisionImpulse(collisionImpulse);
			}
			
			collisionDeltaVel.Normalize();
			
			// A hit that pushes the mower backwards, as from a front impact, gives a positive arm;
			// positive arms below the minimum are raised to it, and negative arms are left alone.
			float wallArmLengthZ = -Vector3.Dot(collisionDeltaVel, _rp.TransformForward) * _wallCollisionTorqueArmLengthFull;
			
			if (wallArmLengthZ > 0.0f && wallArmLengthZ < _wallCollisionTorqueArmLengthMin)
			{
				wallArmLengthZ = _wallCollisionTorqueArmLengthMin;
			}
			
			// Arm × impact speed × mass / angular mass × sideways share of the push, added without
			// dt because it is an impulse. Arm 1, speed 2, mass 100, angular mass 8 and a fully
			// sideways push add 25 rad/s.
			float collisionTorqueZ = wallArmLengthZ * impactSpeed * _mass / _angMass * Vector3.Dot(collisionDeltaVel, _rp.TransformRight);
			
			_rotSpeed += collisionTorqueZ;
		}
	}
	
	void UpdateInput(float dt)
	{
		// Stored before this step's read so the same-sign test below compares consecutive steps.
		_prevRawSteerInput = _rawSteerInput;
		
		if (_isTouchInputEnabled)
		{
			UpdateTouchInput();
		}
		else
		{
			UpdateButtonInput();
		}
		
		if (_isForceHandbrake)
		{
			_handbrakeInput = true;
		}

		// In reverse mode, autodrive brakes whenever there is no drive, which stops the mower and
		// then flips it back to forward. In forward mode, it drives unless brake or handbrake is
		// held.
		if (_isAutoDrive)
		{
			if (_isReverse)
			{
				if (_driveInput == 0f)
				{
					_brakeInput = _autoDriveInput;
				}
			}
			else
			{
				if (_brakeInput == 0f && !_handbrakeInput)
				{
					_driveInput = _autoDriveInput;
				}
			}
		}
		
		// Braking while stopped for longer than the delay toggles direction. The brake is cleared
		// so it does not act on the new direction in this step; with a 0.3 s delay this takes a
		// little over 0.3 s of standstill.
		if (_brakeInput > 0.0f && _isStopped && _stopTimer > _forwardReverseDelayTime)
		{
			// brake when stationary switches direction
			_isReverse = !_isReverse;

			_brakeInput = 0.0f;
		}
		else if (_isFastReverseTransitionEnabled)
		{
			// alternative fast direction transition
			CheckFastReverseTransition();
		}

		
		_isHardSteering = Mathf.Abs(_rawSteerInput) > _hardSteerInputThreshold;
		
		// Mathf.Sign returns 1 for zero, so moving from centred straight to full right still
		// counts as continuing.
		if (_isHardSteering && Mathf.Sign(_rawSteerInput) == Mathf.Sign(_prevRawSteerInput))
		{
			_hardSteerTimer += dt;
		}
		else
		{
			_hardSteerTimer = 0.0f;
		}
	}
	
	/// <summary>
	/// Without a HUD, every input is zeroed, so the mower only coasts unless autodrive supplies
	/// drive.
	/// </summary>
	void UpdateTouchInput()
	{
		if (Screen_HUD.Instance != null)
		{
			_driveInput = Screen_HUD.Instance._pDriveInput;
			_brakeInput = Screen_HUD.Instance._pBrakeInput;
			
			// check if driver is using a single combined axis for acceleration/braking
			if (Screen_HUD.Instance._pIsDriveBrakeInputCombined)
			{
				HandleCombinedDriveBrakeInput();
			}
			
			_steerInput = Screen_HUD.Instance._pSteerInput;
			// Touch supplies one steer value, so raw and smoothed input are the same here.
			_rawSteerInput = _steerInput;
			_handbrakeInput = Screen_HUD.Instance._pHandbrakeInput;
			_jumpInput = Screen_HUD.Instance._pJumpInput;
		}
		else
		{
			_driveInput = _brakeInput = _steerInput = _rawSteerInput = 0.0f;
			_handbrakeInput = false;
			_jumpInput = false;
		}
	}
	
	void UpdateButtonInput()
	{
		_driveInput = _driveInputAxis != null && _driveInputAxis != string.Empty ? Input.GetAxis(_driveInputAxis) : 0.0f;
		_brakeInput = _brakeInputAxis != null && _brakeInputAxis != string.Empty ? Input.GetAxis(_brakeInputAxis) : 0.0f;
		
		// check if driver is using a single combined axis for acceleration/braking
		if (_driveInputAxis == _brakeInputAxis)
		{
			HandleCombinedDriveBrakeInput();
		}
		
		_steerInput = _steerInputAxis != null && _steerInputAxis != string.Empty ? Input.GetAxis(_steerInputAxis) : 0.0f;
		// GetAxis returns Unity's smoothed value and GetAxisRaw the unsmoothed one; the raw value
		// feeds hard-steer detection and the smoother.
		_rawSteerInput = _steerInputAxis != null && _steerInputAxis != string.Empty ? Input.GetAxisRaw(_steerInputAxis) : 0.0f;
		_handbrakeInput = _handbrakeInputButton != null && _handbrakeInputButton != string.Empty ? Input.GetButton(_handbrakeInputButton) : false;
		_jumpInput = _jumpInputButton != null && _jumpInputButton != string.Empty ? Input.GetButtonDown(_jumpInputButton) : false;
	}
	
	/// <summary>
	/// Splits one signed axis so that positive always means "go forward" and negative "go
	/// backward", mapped onto drive or brake for the current mode. For example, -0.5 in forward
	/// mode becomes brake 0.5, and +0.5 in reverse mode becomes brake 0.5.
	/// </summary>
	void HandleCombinedDriveBrakeInput()
	{
		if (_driveInput >= 0.0f)
		{
			if (_isReverse)
			{
				_brakeInput = _driveInput;
				_driveInput = 0.0f;
			}
			else
			{
				_brakeInput = 0.0f;
			}
		}
		else
		{
			if (_isReverse)
			{
				_driveInput = -_driveInput;
				_brakeInput = 0.0f;
			}
			else
			{
				_brakeInput = -_driveInput;
				_driveInput = 0.0f;
			}
		}
	}
	
	/// <summary>
	/// Target yaw rate = wheel speed × steer / radius: at 4 m/s, steer 0.5 and radius 4 that is 0.5
	/// rad/s. The yaw rate then moves toward the target at the turn acceleration, or at the
	/// deceleration when steering is centred.
	/// </summary>
	void UpdateSteering(float dt)
	{
		_UpdateSmoothSteering(dt);
		
		float smoothSteerInput = _smoothSteerInput;
		float minTurnRadius = _minTurnRadiusNow;
		float steerCurvature = minTurnRadius > 0.0f ? smoothSteerInput/minTurnRadius : 0.0f;
		float targetRotSpeed = _pWheelSpeed*steerCurvature;
		
		// add in extra rotation when hitting the brakes (and not trying to accelerate)
		float brakeAmount = 0.5f*(1.0f + _brakeInput - _driveInput);
		
		targetRotSpeed += brakeAmount*_brakeTurnExtra*targetRotSpeed;

		// flicking
		if (_isFlickEnabled)
		{
			// The flick boost scales with both steer magnitude and drive, so it needs throttle to
			// act.
			float driveSteer = Mathf.Abs(_rawSteerInput) * _driveInput;
			
			if (_rawSteerInput > 0.0f && _flickRightCharge > 0.0f)
			{
				targetRotSpeed += driveSteer * _flickRightCharge * targetRotSpeed;
			}
			else if (_rawSteerInput < 0.0f && _flickLeftCharge > 0.0f)
			{
				targetRotSpeed += driveSteer * _flickLeftCharge * targetRotSpeed;
			}
		}

		float angularAccel = smoothSteerInput == 0.0f ? _maxTurnDecel : _maxTurnAccel;
		float angularDv = targetRotSpeed - _rotSpeed;
		
		float r = angularAccel*dt;
		
		if (angularDv > r)
		{
			angularDv = r;
		}
		else if (angularDv < -r)
		{
			angularDv = -r;
		}
		
		_rotSpeed += angularDv;
		
		// Rotates about the transform's up axis from the previous step; the transform is updated
		// later in UpdateTransform.
		Quaternion q = Quaternion.AngleAxis(_rotSpeed*dt*Mathf.Rad2Deg, transform.up);
		
		_rp.SetRotation(_rp.Rotation*q, false, dt);
		
		_isForceSlipping = false;
	}
	
	/// <summary>
	/// If the raw steer's sign opposes the smoothed value, the smoothed value is mirrored first, so
	/// 0.8 with raw -1 becomes -0.8 before moving toward -1. The step is limited to dt / lock time,
	/// which is 0.04 per step for 0.5 s and dt 0.02.
	/// </summary>
	private void _UpdateSmoothSteering(float dt)
	{
		if (_rawSteerInput > 0.0f && _smoothSteerInput < 0.0f || _rawSteerInput < 0.0f && _smoothSteerInput > 0.0f)
		{
			_smoothSteerInput = -_smoothSteerInput;
		}
		
		float r = _maxSmoothSteerSpeed*dt;
		float ds = _rawSteerInput - _smoothSteerInput;
		
		if (ds > r)
		{
			ds = r;
		}
		else if (ds < -r)
		{
			ds = -r;
		}
		
		_smoothSteerInput += ds;
	}
	
	/// <summary>
	/// Above the top speed for the current mode, the drive force is used as a brake. With drive
	/// input, a roll force is applied, negative in reverse and zero at the limit. Without drive
	/// input, the coast force slows the mower; UpdateBrake adds its own force afterwards.
	/// </summary>
	void UpdateDrive(float dt)
	{
		float maxSpeed = _isReverse ? _maxReverseSpeed : _maxForwardSpeed;
		
		float wheelSpeed = _isReverse ? -_pWheelSpeed : _pWheelSpeed;

		if (wheelSpeed > maxSpeed)
		{
			if (_rp != null)
			{
				_rp.ApplyBrakeForce(_maxDriveForce, dt);
			}
		}
		else if (_driveInput > 0.0f)
		{
			float driveForce = 0.0f;

			if (_isReverse)
			{
				if (-_pWheelSpeed < _maxReverseSpeed)
				{
					driveForce = _driveInput*-_maxDriveForce;
				}
			}
			else if (_pWheelSpeed < _maxForwardSpeed)
			{
				driveForce = _driveInput*_maxDriveForce;
			}

			if (_rp != null)
			{
				_rp.ApplyRollForce(driveForce, dt);
			}
		}
		else
		{
			if (_rp != null)
			{
				_rp.ApplyBrakeForce(_maxCoastForce, dt);
			}
		}
	}
	
	/// <summary>
	/// Brake force is proportional to input, and the handbrake flag is pushed into the particle
	/// every step.
	/// </summary>
	void UpdateBrake(float dt)
	{
		float brakeForce = _brakeInput*_maxBrakeForce;
		
		if (_rp != null)
		{
			_rp.ApplyBrakeForce(brakeForce, dt);
			_rp.IsLocked = _handbrakeInput;
		}
	}
	
	/// <summary>
	/// Only on the ground; the tail receives the same world-up impulse unscaled.
	/// </summary>
	void UpdateJump(float dt)
	{
		if (_jumpInput && _pIsOnGround && _rp != null)
		{
			Vector3 impulse = _jumpImpulseMag*Vector3.up;
			
			_rp.ApplyImpulse(impulse, false);
			
			if (_tail != null)
			{
				_tail.StartWave(impulse);
			}
		}
	}
	
	void UpdatePhysics(float dt)
	{
		if (_rp != null)
		{
			// Refreshed each step so changes to the coefficient or turn sample take effect.
			_rp._pFrictionScale = _pFrictionScale;
			_rp.DoFriction(dt);
			_rp.IntegratePosition(dt, null);
			
			float impulseMag = _rp.wallImpulse.magnitude;
			
			if (impulseMag > 0.0f)
			{
				Vector3 wallNormal = _rp.wallImpulse.normalized;
				
				float perpSpeed = Vector3.Dot(_rp.frictionImpulse, wallNormal);
				
				// Only friction pushing into the wall, against its impulse direction, adds yaw.
				if (perpSpeed < 0.0f)
				{
					float wallArmLengthZ = -Vector3.Dot(wallNormal, _rp.TransformForward) * _wallCollisionTorqueArmLengthFull;
					
					float collisionTorqueZ = wallArmLengthZ * -perpSpeed / _angMass * Vector3.Dot(wallNormal, _rp.TransformRight);
					
					_rotSpeed += collisionTorqueZ;
				}
			}
		}
	}

	void UpdateTransform()
	{
		if (_rp != null)
		{
			transform.position = _rp.Position;
			transform.rotation = _rp.Rotation;
		}
	}
	
	/// <summary>
	/// Wheels 0 and 1 are steered, and their roll speed is the velocity along the steered
	/// direction; wheels 2 and 3 use the particle's roll speed.
	/// </summary>
	void UpdateWheels()
	{
		if (_wheels != null)
		{
			float steerAngle = _smoothSteerInput*_maxSteerAngleNow;
			
			_wheels.SetSteerAngleDeg(0, steerAngle*Mathf.Rad2Deg);
			_wheels.SetSteerAngleDeg(1, steerAngle*Mathf.Rad2Deg);
			
			Vector3 steerAxis = MathHelper.RotateVector3(transform.forward, transform.up, steerAngle);
			
			_wheels.SetRollSpeedLinear(0, Vector3.Dot(_pVelocity, steerAxis));
			_wheels.SetRollSpeedLinear(1, Vector3.Dot(_pVelocity, steerAxis));
			_wheels.SetRollSpeedLinear(2, _pWheelSpeed);
			_wheels.SetRollSpeedLinear(3, _pWheelSpeed);
		}
	}
	
	/// <summary>
	/// The spring body is stepped here, after the transform moves, so it follows this step's pose.
	/// </summary>
	void UpdateBody(float dt)
	{
		if (_bodyAttach != null)
		{
			_bodyAttach.ManualUpdate(dt);
		}
	}
	
	/// <summary>
	/// Takes over the body's update so it runs in step with FixedUpdate; OnSpringAttachDisable
	/// hands it back.
	/// </summary>
	private void OnSpringAttachEnable(SpringAttach attach)
	{
		_bodyAttach = attach;
		
		if (_bodyAttach != null)
		{
			_bodyAttach.IsManualUpdate = true;
		}
	}
	
	private void OnSpringAttachDisable(SpringAttach attach)
	{
		if (_bodyAttach != null)
		{
			_bodyAttach.IsManualUpdate = false;
		}
		
		_bodyAttach = null;
	}
	
	void SyncRigidBody3d()
	{
		if (_rigidBody3d == null)
		{
			return;
		}
		
		_rigidBody3d.Velocity = _pVelocity;
		_rigidBody3d.AngularVelocity = _pAngularVelocity;
	}
	
	/// <summary>
	/// Rigid-body point velocity v + ω × r with yaw only: at 1 rad/s, a point 1 m along +z gains 1
	/// m/s along +x.
	/// </summary>
	public Vector3 GetVelocityAtPosition(Vector3 pos)
	{
		Vector3 displacement = pos - transform.position;
		return _pVelocity + _rotSpeed * Vector3.Cross(Vector3.up, displacement);
	}
	
	/// <summary>
	/// Straight-line extrapolation that ignores yaw and forces.
	/// </summary>
	public Vector3 PredictPosition(float timeOffset)
	{
		return _pPosition + _pVelocity*timeOffset;
	}
	
	/// <summary>
	/// Requires GardenInfo.Instance; without the material manager the material becomes null, and
	/// then UpdateCollision keeps the previous friction.
	/// </summary>
	void UpdateGroundInfo()
	{
		GardenMaterialId groundMaterialId;
		
		GardenInfo.Instance.GetGroundInfo(_pPosition, out _groundHeight, out groundMaterialId, false);
		
		if (GardenMaterialManager.Exists)
		{
			_groundMaterial = GardenMaterialManager.Instance.GetMaterial(groundMaterialId);
		}
		else
		{
			_groundMaterial = null;
		}
		
		_groundPlane.distance = _groundHeight;
	}
	
	/// <summary>
	/// Applies the ground's bump impulse to the particle, passes it to the spring body as impulse /
	/// dt acceleration and to the tail scaled, turns its sideways part into yaw, and kicks one
	/// wheel.
	/// </summary>
	void DoGroundBumpiness(float dt)
	{
		if (_rp == null || !GardenInfo.Exists)
		{
			return;
		}
		
		Vector3 impulse = GardenInfo.Instance.DoBumpQuery(_groundMaterial, _groundHeight, _rp.Position, _rp.TransformUp, _rp.TransformForward, _rp.GroundVelocity, dt);
		
		// A zero impulse leaves everything untouched.
		if (impulse.magnitude <= 0.0f)
		{
			return;
		}
		
		_rp.ApplyImpulse(impulse, false);
		
		if (_bodyAttach != null)
		{
			_bodyAttach.AddAcceleration(impulse/dt);
		}

		if (_tail != null)
		{
			_tail.StartWave(_tailBumpImpulseScale * impulse);
		}
		
		float rightImpulseLinear = Vector3.Dot(impulse, _rp.TransformRight);
		float upImpulseLinear = Vector3.Dot(impulse, _rp.TransformUp);
		
		float groundBumpTorqueZ = _groundBumpTorqueArmLength * rightImpulseLinear * _mass / _angMass;
		
		_rotSpeed += groundBumpTorqueZ;
		
		// apply wheel bumpiness
		if (_wheels != null)
		{
			// Unity's integer Random.Range excludes the maximum, so the index is 0 to 3.
			int wheelIndex = Random.Range(0, 4);
			
			_wheels.AddBump(wheelIndex, _wheelBumpImpulseScale*upImpulseLinear*dt);
		}
	}
	
	/// <summary>
	/// Converts the scene pose into collision space and clears the particle's walls, so only
	/// contacts from this pass become walls.
	/// </summary>
	private void OnBeginCollisionDetection()
	{
		_colliderTransform.Position = GardenInfo.Instance.SceneToCollisionPoint(_pPosition);
		_colliderTransform.Rotation = GardenInfo.Instance.SceneToCollisionRotation(_pRotation.eulerAngles);
		_colliderVelocity = GardenInfo.Instance.SceneToCollisionDirection(_pVelocity);
		
		_collider.OnOwnerPositionChanged(false);
		
		_rp.ResetWalls();
	}
	
	private void OnEndCollisionDetection(float dt)
	{
		foreach (Contact2d contact in _collider.ContactList)
		{
			// always treat as ground wall for now...
			
			Collider2d otherCollider = contact.GetOtherCollider(_collider);

			// Only enabled, solid, static colliders become walls; moving colliders are ignored
			// here.
			if (otherCollider == null || !otherCollider.IsEnabled || !otherCollider.IsSolid || !otherCollider.IsStatic)
			{
				continue;
			}
			
			Vector3 position = GardenInfo.Instance.CollisionToScenePoint(contact.GetPosition(_collider));
			Vector3 normal = GardenInfo.Instance.CollisionToSceneDirection(contact.GetNormal(_collider));
			
			_rp.AddWall(position, normal, 0.0f);
		}
	}
	
	/// <summary>
	/// Returns false for null and for garden items damaged by mowing, so the mower passes over
	/// them; every other collider returns true.
	/// </summary>
	public bool IsCollisionEnabled(Collider2d otherCollider)
	{
		if (otherCollider == null)
		{
			return false;
		}
		
		bool isValid = true;
		
		if (otherCollider.IsOwnerType<GardenCollider>())
		{
			GardenCollider owner = otherCollider.OwnerAsType<GardenCollider>();
			
			if (owner.IsOwnerType<GardenItem>())
			{
				GardenItem gardenItem = owner.OwnerAsType<GardenItem>();
				
				if (gardenItem != null && gardenItem._pDamageReceiveType == GardenItem.EDamageReceiveType.Mowing)
				{
					isValid = false;
				}
			}
		}

		return isValid;
	}
	
	/// <summary>
	/// Teleports the particle and syncs the transform at once; velocity and yaw rate are kept.
	/// </summary>
	public void SetTransform(Transform t)
	{
		if (_rp != null)
		{
			_rp.Position = t.position;
			_rp.Rotation = t.rotation;
			
			UpdateTransform();
		}
	}
	
	public void SetRotation(Quaternion q)
	{
		if (_rp != null)
		{
			_rp.Rotation = q;
			UpdateTransform();
		}
	}
	
	public void SetPosition(Vector3 p)
	{
		if (_rp != null)
		{
			_rp.Position = p;
			UpdateTransform();
		}
	}

	/// <summary>
	/// Counts consecutive steps in which the position returns to where it was two steps ago but
	/// differs from the last step. For positions A, B, A, B the count reaches 1 and then 2.
	/// </summary>
	void _UpdateWedgeDetection(float dt)
	{
		Vector3 pos = _pPosition;
		
		if (MathHelper.ApproxEquals(_wedgePos0, pos, _wedgePosTolerance) && !MathHelper.ApproxEquals(_wedgePos1, pos, _wedgePosTolerance))
		{
			_numWedgeBounces++;
		}
		else
		{
			_numWedgeBounces = 0;
		}
		
		_wedgePos0 = _wedgePos1;
		_wedgePos1 = pos;
	}
	
	/// <summary>
	/// Overwrites ground velocity and yaw rate outright, discarding the current motion.
	/// </summary>
	void _Ping(Vector3 pingVel, float spinSpeed)
	{
		if (_rp != null)
		{
			_rp.GroundVelocity = pingVel;
		}
		
		_rotSpeed = spinSpeed;
	}
	
	/// <summary>
	/// While hard steering, charge is set only when the hold time lies between the minimum and
	/// maximum; a negative maximum removes the upper limit, and holding too long clears it. After
	/// release, charges last for _maxFlickReleaseTime and are then cleared.
	/// </summary>
	void _UpdateFlickCharge(float dt)
	{
	    if (_hardSteerTimer > 0.0f)
		{
			if (_rawSteerInput > 0.0f)
			{
				if (_minFlickChargeTime <= _hardSteerTimer && (_hardSteerTimer <= _maxFlickChargeTime || _maxFlickChargeTime < 0.0f))
				{
					_flickLeftCharge = _maxFlickCharge;
					_flickReleaseTimer = _maxFlickReleaseTime;
				}
				else
				{
					_flickLeftCharge = 0.0f;
					_flickReleaseTimer = 0.0f;
				}
			}
			else
			{
				if (_minFlickChargeTime <= _hardSteerTimer && (_hardSteerTimer <= _maxFlickChargeTime || _maxFlickChargeTime < 0.0f))
				{
					_flickRightCharge = _maxFlickCharge;
					_flickReleaseTimer = _maxFlickReleaseTime;
				}
				else
				{
					_flickRightCharge = 0.0f;
					_flickReleaseTimer = 0.0f;
				}
			}
		}
		else
		{
			if (_flickReleaseTimer > 0.0f)
			{
				_flickReleaseTimer -= dt;
			}
			else
			{
				_flickLeftCharge = _flickRightCharge = 0.0f;
			}
		}
	}
	
	void _UpdateFlickDischarge(float dt)
	{
		// Drains _maxFlickCharge over _flickDischargeTime seconds: max 1, time 0.5 and dt 0.02
		// give 0.04 per step.
		float discharge = _maxFlickCharge/_flickDischargeTime * dt;
		
		if (_hardSteerTimer > 0.0f)
		{
			if (_rawSteerInput > 0.0f)
			{
				_flickRightCharge -= discharge;
				
				if (_flickRightCharge < 0.0f)
				{
					_flickRightCharge = 0.0f;
				}
			}
			else
			{
				_flickLeftCharge -= discharge;
				
				if (_flickLeftCharge < 0.0f)
				{
					_flickLeftCharge = 0.0f;
				}
			}
		}
	}

	/// <summary>
	/// While braking, if forward speed is zero or already points against the current mode, the mode
	/// flips at once and the wheel speed is set to that signed speed, skipping the standstill
	/// delay.
	/// </summary>
	private void CheckFastReverseTransition()
	{
		// only while braking
		if (_brakeInput <= 0f)
		{
			return;
		}
		
		float speed = Vector3.Dot(_pVelocity, _pForward);
		
		// still moving in the current direction, nothing to do
		if (_isReverse && speed < 0f || !_isReverse && speed > 0f)
		{
			return;
		}
		
		_isReverse = !_isReverse;
		_brakeInput = 0f;
		_pWheelSpeed = speed;
	}
	
	/// <summary>
	/// Clears yaw rate, timers and flick state only; particle velocity and reverse mode are kept.
	/// </summary>
	public void Reset()
	{
		_rotSpeed = 0.0f;
		_stopTimer = 0.0f;
		_hardSteerTimer = 0.0f;
		
		_flickLeftCharge = 0.0f;
		_flickRightCharge = 0.0f;
		_flickReleaseTimer = 0.0f;
		
		if (_tail != null)
		{
			_tail.Reset();
		}
	}

	/// <summary>
	/// A null config or dynamics block leaves every value unchanged. Mass, wheelbase and jump
	/// strength are not read, and the new collision radius reaches the particle but not the
	/// collider sized in Start.
	/// </summary>
	public void ReadConfig(MowerConfig config)
	{
		if (config == null || config._dynamics == null)
		{
			return;
		}

		_maxSpeedMph = config._dynamics._maxSpeedMph;
		_maxReverseSpeedMph = config._dynamics._maxReverseSpeedMph;
		
		_accelFromStopSpeedTimeSample = config._dynamics._accelFromStopSpeedTimeSample;
		
		_brakeToStopSpeedTimeSample = config._dynamics._brakeToStopSpeedTimeSample;
		
		_coastToStopSpeedTimeSample = config._dynamics._coastToStopSpeedTimeSample;
		
		_forwardReverseDelayTime = config._dynamics._forwardReverseDelayTime;
		
		_turnSpeedRadiusSample = config._dynamics._turnSpeedRadiusSample;
		
		_minTurnRadius = config._dynamics._minTurnRadius;
		
		_turnAccelSpeedTimeSample = config._dynamics._turnAccelSpeedTimeSample;
		
		_turnDecelSpeedTimeSample = config._dynamics._turnDecelSpeedTimeSample;
		
		_brakeTurnExtra = config._dynamics._brakeTurnExtra;
		
		_steerFullLockTime = config._dynamics._steerFullLockTime;
		
		_startSlipSpeed = config._dynamics._startSlipSpeed;
		_stopSlipSpeed = config._dynamics._stopSlipSpeed;

		_frictionScaleCoeff = config._dynamics._pFrictionScaleCoeff;

		_onGroundTolerance = config._dynamics._onGroundTolerance;

		// Copies into the existing params object, so _wallCollisionParams must already exist.
		_wallCollisionParams.Copy(config._dynamics._wallCollisionParams);

		_wallCollisionTorqueArmLengthFull = config._dynamics._wallCollisionTorqueArmLengthFull;
		_wallCollisionTorqueArmLengthMin = config._dynamics._wallCollisionTorqueArmLengthMin;

		_groundBumpTorqueArmLength = config._dynamics._groundBumpTorqueArmLength;

		_wheelBumpImpulseScale = config._dynamics._wheelBumpImpulseScale;

		_tailBumpImpulseScale = config._dynamics._tailBumpImpulseScale;
	}
	
	/// <summary>
	/// Mirror of ReadConfig, writing the same set of fields back.
	/// </summary>
	public void WriteConfig(MowerConfig config)
	{
		if (config == null || config._dynamics == null)
		{
			return;
		}
		
		config._dynamics._maxSpeedMph = _maxSpeedMph;
		config._dynamics._maxReverseSpeedMph = _maxReverseSpeedMph;

		config._dynamics._accelFromStopSpeedTimeSample = _accelFromStopSpeedTimeSample;
		
		config._dynamics._brakeToStopSpeedTimeSample = _brakeToStopSpeedTimeSample;
		
		config._dynamics._coastToStopSpeedTimeSample = _coastToStopSpeedTimeSample;

		config._dynamics._forwardReverseDelayTime = _forwardReverseDelayTime;

		config._dynamics._turnSpeedRadiusSample = _turnSpeedRadiusSample;

		config._dynamics._minTurnRadius = _minTurnRadius;
		
		config._dynamics._turnAccelSpeedTimeSample = _turnAccelSpeedTimeSample;
		
		config._dynamics._turnDecelSpeedTimeSample = _turnDecelSpeedTimeSample;
		
		config._dynamics._brakeTurnExtra = _brakeTurnExtra;
		
		config._dynamics._steerFullLockTime = _steerFullLockTime;
		
		config._dynamics._startSlipSpeed = _startSlipSpeed;
		config._dynamics._stopSlipSpeed = _stopSlipSpeed;
		
		config._dynamics._pFrictionScaleCoeff = _frictionScaleCoeff;
		
		config._dynamics._onGroundTolerance = _onGroundTolerance;
		
		config._dynamics._wallCollisionParams.Copy(_wallCollisionParams);

		config._dynamics._wallCollisionTorqueArmLengthFull = _wallCollisionTorqueArmLengthFull;
		config._dynamics._wallCollisionTorqueArmLengthMin = _wallCollisionTorqueArmLengthMin;
		
		config._dynamics._groundBumpTorqueArmLength = _groundBumpTorqueArmLength;
		
		config._dynamics._wheelBumpImpulseScale = _wheelBumpImpulseScale;

		config._dynamics._tailBumpImpulseScale = _tailBumpImpulseScale;
	}
}
