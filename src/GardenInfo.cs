/*
 * Holds the garden's 2D collision world and a separate collision tree of ground areas, and answers
 * ground-height, ground-material, raycast and bump queries against them. Scene positions are
 * flattened onto a plane: scene X and Z become collision X and Y, and heights come back through
 * the ground height. Initialisation runs as a queue of small actions: init targets, collider and
 * area registrations, then the game area and a collider refresh, drained within a time budget each
 * time updateInitialisation is called. Until that queue finishes, FixedUpdate, Update and
 * LateUpdate do nothing. Editor-only methods build, save and tear down the same structures so that
 * loaded trees can skip rebuilding at runtime.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using MirevexEngine;
using MirevexPhysics;

public class GardenInfo : InitialisationObject
{
	/// <summary>
	/// Time budget, in the seconds of Time.realtimeSinceStartup, given to each updateInitialisation
	/// call for draining _initActions.
	/// </summary>
	private const float						INIT_ACTION_MAX_TIME				= 0.01f;
	/// <summary>
	/// Time budget given to each Update call for draining a runtime collider refresh queue.
	/// </summary>
	private const float						REFRESH_COLLIDERS_ACTION_MAX_TIME	= 0.01f;
	private const float						DEFAULT_FIXED_TIME_STEP				= 0.02f;
	private const float						LOFI_FIXED_TIME_STEP				= 0.04f;
	/// <summary>
	/// Backs Instance and Exists; OnEnable and OnDisable set and unset it, and the offline editor
	/// methods set it only for the span of their work.
	/// </summary>
	private static Singleton<GardenInfo>	_singleton;

	public GameObject				_gardenRoot;
	/// <summary>
	/// Filled in Start from _gardenRoot; if initialisation is prepared while this is still null, no
	/// init targets are queued.
	/// </summary>
	private ManagedInitTarget[]		_initTargets						= null;
	/// <summary>
	/// Depth and node size are passed to the CollisionWorld2d constructor, so changing them at
	/// runtime has no effect after Awake; the garden area pair is instead read on every
	/// RefreshGardenAreaCollisionTree.
	/// </summary>
	public int						_staticCollisionTreeDepth			= 10;
	public int						_staticCollisionTreeNodeSize		= 10;
	public int						_gardenAreaCollisionTreeDepth		= 10;
	public int						_gardenAreaCollisionTreeNodeSize	= 4;
	/// <summary>
	/// Added to every height returned by GetGroundInfo and used as the scene Y of every
	/// collision-to-scene point.
	/// </summary>
	public float					_groundHeight;
	public GardenMaterialId			_groundMaterialId;
	private RigidBody3d				_groundBody3d						= null;
	private List<GardenCollider>	_gardenColliders					= null;
	private List<GardenArea>		_gardenAreas						= null;
	private CollisionWorld2d		_collisionWorld						= null;
	public GameObject[]				_staticCollisionExtraRoots		    = null;
	/// <summary>
	/// Set to request a static tree rebuild, which FixedUpdate carries out once initialisation has
	/// finished; cleared by RefreshStaticCollisionTree.
	/// </summary>
	private bool					_isRefreshStaticCollisionTree		= false;
	/// <summary>
	/// When true, Awake restores the static tree from _staticCollisionTreeSave, and the initial
	/// rebuild request is skipped.
	/// </summary>
	public bool						_isLoadStaticCollisionTree		    = false;
	public GardenCollisionTreeNode	_staticCollisionTreeSave			= null;
	private CollisionTreeNode2d		_gardenAreaCollisionTree			= null;
	private bool					_isRefreshGardenAreaCollisionTree	= false;
	public bool						_isLoadGardenAreaCollisionTree		= false;
	public GardenCollisionTreeNode	_gardenAreaCollisionTreeSave		= null;
	
	public bool						_isDebugRenderCollision				= false;
	public bool						_isDebugRenderAreas					= false;
	public bool						_isDebugRenderShapes				= false;
	public bool						_isDebugRenderPartitions			= false;
	public bool						_isDebugRenderContacts				= false;
	public GameObject[]				_debugObjects					    = null;
	/// <summary>
	/// Raised by OnGameAreaChanged before colliders are re-filtered against the new area.
	/// </summary>
	private event Action			_onGameAreaChanged					= null;
	public event Action				_pOnGameAreaChanged			{add {_onGameAreaChanged += value;}
																 remove {_onGameAreaChanged -= value;}}
	
	private SceneLoader				_sceneReloader						    = null;
	public GameArea					_defaultGameArea					    = null;
	public bool						_allowGameAreaChanges				    = false; 
	/// <summary>
	/// Takes priority over _defaultGameArea in _pCurrGameArea; it is never equal to the default,
	/// because SetGameArea rejects that case.
	/// </summary>
	private GameArea				_overrideGameArea					    = null;
	private bool					_isInitialized						    = false;
	/// <summary>
	/// Holds the pending initialisation actions; updateInitialisation drains it, and refresh
	/// actions queued before _isInitialized becomes true are appended here as well.
	/// </summary>
	private ActionQueue				_initActions						    = null;
	/// <summary>
	/// Non-null only while a runtime collider refresh is in progress; Update drains it and
	/// EndRefreshCollidersAdded clears it.
	/// </summary>
	private ActionQueue				_refreshCollidersActions			= null;
	/// <summary>
	/// Kept between raycasts and cleared on each call, so one list serves every query.
	/// </summary>
	private List<CollisionWorld2d.RaycastHit> _raycastHits				= null;
	private bool					_isDamageDisabled					= false;
	private BooleanStateRequests	_disableDamageRequests				= null;

	/// <summary>
	/// Both update lists are static, so they are shared by all instances, but only the instance
	/// held by the singleton ticks them.
	/// </summary>
	private static ManagedUpdate	_managedFixedUpdates				= new ManagedUpdate();
	private static ManagedUpdate	_managedLateUpdates					= new ManagedUpdate();

	public static GardenInfo Instance
	{
		get
		{
			return _singleton._pInstance;
		}
		set
		{
			_singleton._pInstance = value;
		}
	}

	public static bool Exists {get {return _singleton._pExists;}}

	public float GroundHeight {get {return _groundHeight;}}

	public RigidBody3d GroundBody3d {get {return _groundBody3d;}}

	public CollisionWorld2d CollisionWorld {get {return _collisionWorld;}}

	public GardenCollisionTreeNode _pStaticCollisionTreeSave {get {return _staticCollisionTreeSave;}}

	public GardenCollisionTreeNode _pGardenAreaCollisionTreeSave {get {return _gardenAreaCollisionTreeSave;}}

	/// <summary>
	/// With no override and no default, this is null, and IsColliderInGameArea then reports false
	/// for every collider.
	/// </summary>
	public GameArea _pCurrGameArea {get {return (_overrideGameArea != null ? _overrideGameArea : _defaultGameArea);}}

	public static ManagedUpdate _pManagedFixedUpdates {get {return _managedFixedUpdates;}}

	public static ManagedUpdate _pManagedLateUpdates {get {return _managedLateUpdates;}}

	/// <summary>
	/// Creates the collision world, the area tree, the ground body and the damage request tracker,
	/// then restores any saved trees. The restore has to come after the world and tree are
	/// constructed, because the load methods return early when either is null.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake();
				
		_gardenColliders = new List<GardenCollider>();
		_gardenAreas = new List<GardenArea>();
		
	    _collisionWorld = new CollisionWorld2d(_staticCollisionTreeDepth, _staticCollisionTreeNodeSize, 100);
		// Every pair of colliders tested by the world goes through CollisionFilter, which lets the
		// mower facade veto contacts.
		_collisionWorld._pCollisionFilter = CollisionFilter;
		
		_gardenAreaCollisionTree = new CollisionTreeNode2d();
		_groundBody3d = new RigidBody3d();
		
		// The tracker writes and reads _isDamageDisabled through these two delegates, starting
		// from false; RequestDisableDamage feeds it requests.
		_disableDamageRequests = new BooleanStateRequests(delegate(bool newState)
														  {
															_isDamageDisabled = newState;
														  },
														  delegate()
														  {
															return _isDamageDisabled;
														  },
														  false,
														  BooleanStateRequests.ERequestField.DEFAULT_ID_FIELDS);
		
		_sceneReloader = gameObject.GetComponent<SceneLoader>();
		
		// Restoring here means the later rebuild flag, set to the negation of this option, stays
		// false for the loaded tree.
		if (_isLoadStaticCollisionTree)
		{
			LoadStaticCollisionTree();
		}
		
		if(_isLoadGardenAreaCollisionTree)
		{
			LoadGardenAreaCollisionTree();
		}

		//ASYNC INIT
		_initActions = new ActionQueue("GardenInfo");
	}
	
	/// <summary>
	/// Collects the init targets under _gardenRoot; InitializeItems relies on this array.
	/// </summary>
	private void Start () 
	{
		if (_gardenRoot != null)
		{
			_initTargets = ManagedInitTarget.FindTargets(_gardenRoot, true, true);
		}
	}
	
	private void OnEnable ()
	{
		// Registration follows enablement, so a disabled instance stops being Instance until it is
		// enabled again.
		_singleton.Set(this);
	}
	
	private void OnDisable ()
	{
		_singleton.Unset(this);
	}
	
	/// <summary>
	/// Order per physics step: pending tree rebuilds first, so queries see current partitions, then
	/// the shared managed updates, then the collision world step.
	/// </summary>
	private void FixedUpdate ()
	{
		if (!_isInitialized)
		{
			return;
		}
		
		if (_isRefreshStaticCollisionTree)
		{
			RefreshStaticCollisionTree();
		}
		
		if(_isRefreshGardenAreaCollisionTree)
		{
			RefreshGardenAreaCollisionTree();
		}
		
		float dt = Time.fixedDeltaTime;
		
		//REGISTERED
		if (_managedFixedUpdates != null && _singleton._pInstance == this)
		{
			// Skipped on any instance that is not the current singleton, so the static list
			// advances once per step even if several instances exist.
			_managedFixedUpdates.OnUpdate(dt);
		}
		
		// Steps the collision world by the fixed delta.
		InternalUpdate(dt);	
	}
	
	/// <summary>
	/// Drains a runtime collider refresh queue a budgeted slice per frame, once one has been
	/// started by a game area change.
	/// </summary>
	private void Update ()
	{
		if (!_isInitialized)
		{
			return;
		}
		
		if (_pIsRefreshingCollidersAdded)
		{
			UpdateRefreshCollidersAdded();
		}
	}
	
	/// <summary>
	/// Ticks the shared late updates, then draws optional debug views of colliders, partitions and
	/// contacts through CollisionToScenePoint, and polls the scene reload button.
	/// </summary>
	private void LateUpdate ()
	{
		if (!_isInitialized)
		{
			return;
		}
		
		//REGISTERED
		if (_managedLateUpdates != null && _singleton._pInstance == this)
		{
			_managedLateUpdates.OnUpdate(Time.deltaTime);
		}
		
		if (_collisionWorld != null)
		{
			if (_isDebugRenderCollision)
			{
				if (_isDebugRenderPartitions)
				{
					// With partitions on, the static tree's partitions are drawn in place of the
					// individual collider shapes.
					_collisionWorld.DebugRenderStaticCollision(CollisionToScenePoint, true, false, true);
				}
				else
				{
					_collisionWorld.DebugRenderColliders(CollisionToScenePoint, _isDebugRenderShapes);
				}
				
				if (_isDebugRenderContacts)
				{
					_collisionWorld.DebugRenderContacts(CollisionToScenePoint, 0.1f);
				}
			}
		}
		
		if (_gardenAreaCollisionTree != null)
		{
			if (_isDebugRenderAreas)
			{
				if (_isDebugRenderPartitions)
				{
					_gardenAreaCollisionTree.DebugRenderPartitions(CollisionToScenePoint, true);
				}
				else
				{
					_gardenAreaCollisionTree.DebugRenderColliders(CollisionToScenePoint, _isDebugRenderShapes);
				}
			}
		}
		
		// With no SceneLoader on this object, the reload button is ignored.
		if (_sceneReloader != null && Input.GetButtonDown("ReloadScene"))
		{
			_sceneReloader.AttemptLoadLevel(null);
		}
	}
	
	/// <summary>
	/// Does the same registration as the asynchronous path in one call, and also registers
	/// colliders from _staticCollisionExtraRoots, skipping null entries.
	/// </summary>
	private void Initialize ()
	{
		InitializeItems();

		if (_gardenRoot != null)
		{
			RegisterGardenColliders(_gardenRoot);
			RegisterGardenAreas(_gardenRoot);
		}
		if(_staticCollisionExtraRoots != null) {
			for (int i = 0; i < _staticCollisionExtraRoots.Length; i++) {
			if (_staticCollisionExtraRoots[i] == null) {
					continue;
				}
				RegisterGardenColliders(_staticCollisionExtraRoots[i]);

			}
		}
		if (_defaultGameArea != null)
		{
			OnGameAreaChanged();
		}
		
		// A tree restored in Awake is not rebuilt; a tree that was not restored is rebuilt on the
		// first FixedUpdate after initialisation.
		_isRefreshStaticCollisionTree = !_isLoadStaticCollisionTree;
		_isRefreshGardenAreaCollisionTree = !_isLoadGardenAreaCollisionTree;
	}
	
	/// <summary>
	/// Last action queued by PrepareAsyncInitialize. When game area changes are allowed,
	/// OnGameAreaChanged appends refresh actions and BeginRefreshCollidersAdded_Stage3Wrapper to
	/// the same queue. That wrapper runs after the flags below are set, so it sets both rebuild
	/// flags back to true.
	/// </summary>
	void InitializeGameArea ()
		{
			if (_defaultGameArea != null)
			{
				OnGameAreaChanged();
			}
			
			_isRefreshStaticCollisionTree = !_isLoadStaticCollisionTree;
			_isRefreshGardenAreaCollisionTree = !_isLoadGardenAreaCollisionTree;
		}
	
	//ASYNC INIT
	private void PrepareAsyncInitialize ()
	{
		if (_initActions == null)
		{
			return;
		}
		
		// Queues, in this order: each init target, each GardenCollider and each GardenArea under
		// _gardenRoot, then InitializeGameArea. Registration therefore completes before the game
		// area filters colliders. Extra static roots are not queued on this path.
		InitializeItems(true);
		
		if (_gardenRoot != null)
		{
			RegisterGardenColliders(_gardenRoot, true);
			RegisterGardenAreas(_gardenRoot, true);
		}
		
		_initActions.AddAction(InitializeGameArea, "Initialize game area");
	}
	
	//ASYNC INIT
	public override void startInitialising ()
	{
		// The state is set before the queue is prepared, so a caller polling updateInitialisation
		// sees INITIALISING until the queue empties.
		_currentState = InitialisationState.INITIALISING;
		
		PrepareAsyncInitialize();
	}
	
	//ASYNC INIT
	public override InitialisationState updateInitialisation ()
	{
		// Without a queue there is nothing to run, so initialisation is reported as finished at
		// once.
		if (_initActions == null)
		{
			EndInitialization(true);
			return _currentState;
		}
		
		// Runs as many queued actions as fit in INIT_ACTION_MAX_TIME. Actions appended during the
		// drain, such as the refresh actions from InitializeGameArea, are still in the queue for
		// this check or a later one.
		_initActions.DoActions(INIT_ACTION_MAX_TIME, GetSystemTimeWrapper);
		
		if (_initActions._pIsEmpty)
		{
			EndInitialization(true);
		}
		
		return _currentState;
	}
	
	//ASYNC INIT
	private void EndInitialization (bool isInitialized)
	{
		// Setting _isInitialized opens FixedUpdate, Update and LateUpdate, and makes later
		// BeginRefreshCollidersAdded calls use their own runtime queue.
		_isInitialized = isInitialized;
		
		_currentState = InitialisationState.FINISHED;
	}
	
	/// <summary>
	/// Advances the collision world by one step.
	/// </summary>
	private void InternalUpdate (float dt)
	{
		if (_collisionWorld != null)
		{
			_collisionWorld.OnUpdate(dt);
		}
	}
	
	/// <summary>
	/// Casts a 2D ray in collision space on one layer and reports only the first entry of the hit
	/// list. The hit distance is returned in units of rayScalar; hitScalar stays -1 and hitCollider
	/// stays null when nothing is hit.
	/// </summary>
	public bool DoRaycast (Vector2 rayStart, Vector2 rayVector, float rayScalar, int rayLayer, out float hitScalar, out GardenCollider hitCollider)
	{
		hitScalar = -1.0f;
		hitCollider = null;
		
		if (_collisionWorld == null)
		{
			return false;
		}
		
		Ray2d ray = new Ray2d(rayStart, rayVector, rayScalar);
		if (_raycastHits == null)
		{
			_raycastHits = new List<CollisionWorld2d.RaycastHit>();
		}
		else
		{
			_raycastHits.SafeClear();
		}
		// The hits are collected into the reused _raycastHits list, so any results from the
		// previous call have to be cleared first.
		_collisionWorld.DoRaycast(ray, rayLayer, false, false, true, false, true, _raycastHits);
		
		if (_raycastHits.Count == 0)
		{
			return false;
		}
		
		// A hit with no collider is treated as a miss.
		if (_raycastHits[0]._collider == null)
		{
			return false;
		}
		
		// Rescales the hit length from the ray's own length into rayScalar's units. For example,
		// with ray._pLength 10, rayScalar 1 and a hit length of 4, hitScalar is 4 × (1 / 10) =
		// 0.4.
		hitScalar = _raycastHits[0]._length * (rayScalar / ray._pLength);
		hitCollider = _raycastHits[0]._collider.OwnerAsType<GardenCollider>();
		
		return true;
	}
	
	/// <summary>
	/// A null material gives no bump; otherwise the material's BumpSpec drives a random bump.
	/// </summary>
	public Vector3 DoBumpQuery(GardenMaterial material, float groundHeight, Vector3 pos, Vector3 up, Vector3 fwd, Vector3 vel, float dt)
	{
		if (material != null)
		{
			return DoRandomBumpQuery(material.BumpSpec, groundHeight, pos, up, fwd, vel, dt);
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// Returns a random velocity kick for something moving over bumpy ground, or zero. The kick is
	/// made of an upward part and a sideways part, perpendicular to up and fwd.
	/// </summary>
	private Vector3 DoRandomBumpQuery(BumpSpec spec, float groundHeight, Vector3 pos, Vector3 up, Vector3 fwd, Vector3 vel, float dt)
	{
		// Nothing above the bump band gets a bump. For example, with groundHeight 0 and
		// _maxBumpHeight 0.1, a position at y 0.15 returns zero.
		if (pos.y > groundHeight + spec._maxBumpHeight)
		{
			return Vector3.zero;
		}
		
		Vector3 bump = Vector3.zero;
		
		vel = MathHelper.ClipVector3(vel, up);
		float speed = vel.magnitude;
		// Expected number of bumps this step. For example, 2 bumps per metre at speed 3 with dt
		// 0.02 gives 0.12, a 12% chance. A value of 1 or more makes the bump certain.
		float bumpChance = spec._bumpsPerMetre * speed * dt;
		
		bool isBump = true;
		if (bumpChance < 1.0f)
		{
			isBump = UnityEngine.Random.Range(0.0f, 1.0f) <= bumpChance;
		}
		
		if (isBump)
		{
			float pitch = UnityEngine.Random.Range(spec._minBumpPitch, spec._maxBumpPitch);
			// The pitch angle turns speed into bump speed. For example, at speed 3 with pitch 10°
			// (0.1745 rad), tan gives about 0.176, so bumpSpeed is about 0.53. A zero or negative
			// result, such as from a zero speed or a non-positive pitch, gives no bump.
			float bumpSpeed = speed * Mathf.Tan(pitch);
			if (bumpSpeed > 0.0f)
			{
				float roll = UnityEngine.Random.Range(-spec._maxBumpRoll, spec._maxBumpRoll);
				// The roll angle splits the bump between up and side. Roll 0 puts it all on up; a
				// roll of 30° gives 0.866 of it up and 0.5 of it to the side.
				float upSpeed = bumpSpeed * Mathf.Cos(roll);
				float sideSpeed = bumpSpeed * Mathf.Sin(roll);
				Vector3 side = Vector3.Cross(up, fwd).normalized;
				bump = upSpeed * up + sideSpeed * side;
			}
		}
		
		return bump;
	}
	
	/// <summary>
	/// Bump tuning, serialised in degrees; the radian properties convert it on each read.
	/// </summary>
	[Serializable]
	public class BumpSpec
	{
		public float _bumpsPerMetre;
		public float _maxBumpHeight;
		public float _minBumpPitchDegrees;
		public float _maxBumpPitchDegrees;
		public float _maxBumpRollDegrees;
		
		public float _minBumpPitch {get{return (_minBumpPitchDegrees * Mathf.Deg2Rad);}}
		public float _maxBumpPitch {get{return (_maxBumpPitchDegrees * Mathf.Deg2Rad);}}
		public float _maxBumpRoll {get{return (_maxBumpRollDegrees * Mathf.Deg2Rad);}}
		
		/// <summary>
		/// Writes one tuning value chosen by the full path key; unknown keys are ignored.
		/// </summary>
		public void SetConfigValue (ConfigData.IPath path, LitJson.JsonData valueData)
		{
			switch (path._pFullPath)
			{
				case "perMetre":
				{
					ConfigData.ReadFloat(valueData, delegate(float value) {_bumpsPerMetre = value;});
					break;
				}
				case "maxHeight":
				{
					ConfigData.ReadFloat(valueData, delegate(float value) {_maxBumpHeight = value;});
					break;
				}
				case "minPitchDeg":
				{
					ConfigData.ReadFloat(valueData, delegate(float value) {_minBumpPitchDegrees = value;});
					break;
				}
				case "maxPitchDeg":
				{
					ConfigData.ReadFloat(valueData, delegate(float value) {_maxBumpPitchDegrees = value;});
					break;
				}
				case "maxRollDeg":
				{
					ConfigData.ReadFloat(valueData, delegate(float value) {_maxBumpRollDegrees = value;});
					break;
				}
				default:
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// Reads the value for the same keys that SetConfigValue accepts; an unknown key returns
		/// null.
		/// </summary>
		public LitJson.JsonData GetConfigValue (ConfigData.IPath path)
		{
			LitJson.JsonData valueData = null;
			
			switch (path._pFullPath)
			{
				case "perMetre":
				{
					valueData = new LitJson.JsonData(_bumpsPerMetre);
					break;
				}
				case "maxHeight":
				{
					valueData = new LitJson.JsonData(_maxBumpHeight);
					break;
				}
				case "minPitchDeg":
				{
					valueData = new LitJson.JsonData(_minBumpPitchDegrees);
					break;
				}
				case "maxPitchDeg":
				{
					valueData = new LitJson.JsonData(_maxBumpPitchDegrees);
					break;
				}
				case "maxRollDeg":
				{
					valueData = new LitJson.JsonData(_maxBumpRollDegrees);
					break;
				}
				default:
				{
					break;
				}
			}
			
			return valueData;
		}
	}
	
	//
	//WORLD CONVERSIONS
	//
	
	public Vector3 SceneToCollisionPoint (Vector3 scenePoint)
	{
		// Flattens a scene point onto the collision plane. For example, scene (3, 5, 7) becomes
		// collision (3, 7, 0), dropping the scene height.
		Vector3 collisionPoint = scenePoint;
		collisionPoint.y = scenePoint.z;
		collisionPoint.z = 0.0f;
		return collisionPoint;
	}
	
	public Vector3 SceneToCollisionDirection (Vector3 sceneDir)
	{
		Vector3 collisionDir = sceneDir;
		collisionDir.y = sceneDir.z;
		collisionDir.z = 0.0f;
		return collisionDir;
	}
	
	/// <summary>
	/// Scene yaw in degrees becomes a collision rotation in radians with the sign flipped. For
	/// example, 90° becomes about -1.571.
	/// </summary>
	public float SceneToCollisionRotation (Vector3 eulerAnglesDegrees)
	{
		return -eulerAnglesDegrees.y * Mathf.Deg2Rad;
	}
	
	/// <summary>
	/// Inverse of SceneToCollisionPoint, except that height is always _groundHeight. For example,
	/// collision (3, 7) with ground height 1 becomes scene (3, 1, 7).
	/// </summary>
	public Vector3 CollisionToScenePoint (Vector3 collisionPoint)
	{
		Vector3 scenePoint = collisionPoint;
		scenePoint.y = _groundHeight;
		scenePoint.z = collisionPoint.y;
		return scenePoint;
	}
	
	public Vector3 CollisionToSceneDirection (Vector3 collisionDir)
	{
		Vector3 sceneDir = collisionDir;
		sceneDir.y = 0.0f;
		sceneDir.z = collisionDir.y;
		return sceneDir;
	}
	
	/// <summary>
	/// Inverse of SceneToCollisionRotation, applied as yaw about the world up axis; this version
	/// stays in radians.
	/// </summary>
	public Vector3 CollisionToSceneEulerAngles (float rotation)
	{
		return -rotation * Vector3.up;
	}
	
	public Vector3 CollisionToSceneEulerAnglesDegrees (float rotation)
	{
		return -rotation * Mathf.Rad2Deg * Vector3.up;
	}

	//
	//	COLLIDER FUNCTIONALITY - STATIC UTILS
	//
	
	public static void SyncColliderWithUnityCollider (Collider2d collider, Collider unityCollider)
	{
		// Copies a Unity collider's centre and half-extents, scaled by lossyScale, into a
		// collision shape on the XZ plane. Any collider type other than box, sphere or capsule
		// only logs a warning, and a null target does nothing.
		if (collider != null)
		{
			if (unityCollider is BoxCollider)
			{
				BoxCollider boxCollider = unityCollider as BoxCollider;
				Vector3 newCenter = Vector3.Scale(boxCollider.center, boxCollider.transform.lossyScale);
				// Unity box size is a full size, so it is halved into extents. For example, size
				// (2, 1, 4) with lossyScale (1, 1, 0.5) gives (1, 0.5, 1), so the shape size is
				// (1, 1).
				Vector3 newSize = 0.5f * Vector3.Scale(boxCollider.size, boxCollider.transform.lossyScale);
				collider.Initialise(ColliderShape.Box,
									new Vector2(newCenter.x, newCenter.z),
									new Vector2(newSize.x, newSize.z),
									unityCollider.isTrigger);
			} 
			else if (unityCollider is SphereCollider)
			{
				SphereCollider sphereCollider = unityCollider as SphereCollider;
				Vector3 newCenter = Vector3.Scale(sphereCollider.center, sphereCollider.transform.lossyScale);
				// Radius is already a half-size, so it is scaled without halving. For example,
				// radius 0.5 with lossyScale (2, 1, 4) gives a shape size of (1, 2).
				Vector3 newSize = sphereCollider.radius * sphereCollider.transform.lossyScale;
				collider.Initialise(ColliderShape.Sphere, 
									new Vector2(newCenter.x, newCenter.z),
									new Vector2(newSize.x, newSize.z),
									unityCollider.isTrigger);
			}
			else if (unityCollider is CapsuleCollider)
			{
				CapsuleCollider capsuleCollider = unityCollider as CapsuleCollider;
				Vector3 newCenter = Vector3.Scale(capsuleCollider.center, capsuleCollider.transform.lossyScale);
				// The capsule's radius is scaled per axis just as the sphere's is, and the
				// capsule's height is not read.
				Vector3 newSize = capsuleCollider.radius * capsuleCollider.transform.lossyScale;
				collider.Initialise(ColliderShape.Sphere, 
									new Vector2(newCenter.x, newCenter.z),
									new Vector2(newSize.x, newSize.z),
									unityCollider.isTrigger);
			}
			else
			{
				Debug.LogWarning("[GardenInfo] Cannot sync Collider2d with Unity Collider " + unityCollider + "...unexpected collider type");
			}
		}
	}
	
	public static void SyncColliderWithUnityBounds (Collider2d collider, Bounds unityBounds, ColliderShape shape, bool isTrigger)
	{
		if (collider != null)
		{
			Vector3 newCenter = unityBounds.center;
			// Bounds.extents is already half the size, so it is used without halving.
			Vector3 newSize = unityBounds.extents;
			collider.Initialise(shape,
								new Vector2(newCenter.x, newCenter.z),
								new Vector2(newSize.x, newSize.z),
								isTrigger);
		}
	}
	
	/// <summary>
	/// Treats the transform's scale as a full size centred on the object. For example, lossyScale
	/// (4, 1, 2) gives half-sizes (2, 1).
	/// </summary>
	public static void SyncColliderWithUnityTransform (Collider2d collider, Transform transform, ColliderShape shape, bool isTrigger)
	{
		if (collider != null)
		{
			Vector3 newExtents = 0.5f * transform.lossyScale;
			collider.Initialise(shape,
								Vector2.zero,
								new Vector2(newExtents.x, newExtents.z),
								isTrigger);
		}
	}
	
	public static void SyncColliderWithLinePath (Collider2d collider, LinePath linePath, bool isTrigger)
	{
		if (collider != null && linePath != null)
		{
			if (linePath.Is2d)
			{
				// A closed path becomes a convex vertex shape and an open path becomes a line
				// list; both start with zero centre and size, then take their vertices.
				if (linePath.IsClosed)
				{
					collider.Initialise(ColliderShape.ConvexVertices, Vector2.zero, Vector2.zero, isTrigger);
				}
				else
				{
					collider.Initialise(ColliderShape.LineList, Vector2.zero, Vector2.zero, isTrigger);
				}

				for (int i = 0; i < linePath.NumVertices; i++)
				{
					// Vertices are stored relative to the path's transform position, and only X
					// and Z are kept.
					Vector3 vertex = linePath.Vertices[i].ScenePos - linePath.transform.position;
					collider.AddVertex(new Vector2(vertex.x, vertex.z));
				}

				// Gives the vertex shape a thickness equal to the path radius.
				collider.VertexShapeRadius = linePath.Radius;
			}
			else
			{
				Debug.LogWarning("[GardenInfo] Cannot sync Collider2d with 3D LinePath " + linePath);
			}
		}
	}

	public static void SyncColliderWithGameArea(Collider2d collider, GameArea gameArea)
	{
		if (collider == null) {
			return;
		}

		if (gameArea == null) {
			return;
		}

		// A game area becomes a trigger triangle mesh, whose vertices are relative to the area's
		// transform on the XZ plane.
		collider.Initialise(ColliderShape.Triangles, Vector2.zero, Vector2.zero, true);

		for (int i = 0; i < gameArea.NumVertices; i++) {
			Vector3 vertex = gameArea.Vertices[i].ScenePos - gameArea.transform.position;
			collider.AddVertex(new Vector2(vertex.x, vertex.z));
		}

		// Existing triangles are cleared before the area's triangulation is re-added, so a
		// repeated sync does not keep the old triangles.
		collider.ResetTriangles();
		gameArea.ProcessTriangles((int a, int b, int c) => {
			collider.AddTriangle(a, b, c);
		});
		collider.VertexShapeRadius = gameArea.Radius;
	}
	
	//
	//COLLIDER FUNCTIONALITY - SCENE OBJECT MANAGEMENT
	//

	private void RegisterGardenColliders (GameObject root, bool isAsync = false)
	{
		// Includes inactive children, so disabled colliders are registered as well.
		GardenCollider[] colliders = root.GetComponentsInChildren<GardenCollider>(true);
		if (colliders == null)
		{
			return;
		}

		// In the asynchronous path each collider becomes its own queued action, which spreads the
		// work across budgeted updateInitialisation calls.
		if (isAsync && _initActions != null)
		{
			int numColliders = colliders.Length;
			for (int i = 0; i < numColliders; i++)
			{
				GardenCollider collider = colliders[i];
				if (collider == null)
				{
					continue;
				}

				_initActions.AddAction(collider.GardenInfoRegisterGardenColliderWrapper, "Registering GardenCollider[" + i + "]: " + collider.name);
			}
		}
		else
		{
			foreach (GardenCollider collider in colliders)
			{
				RegisterGardenCollider(collider);
			}
		}
	}

	private void UnregisterGardenColliders (GameObject root)
	{
		GardenCollider[] colliders = root.GetComponentsInChildren<GardenCollider>(true);
		if (colliders == null)
		{
			return;
		}
		
		foreach (GardenCollider collider in colliders)
		{
			UnregisterGardenCollider(collider);
		}
	}

	/// <summary>
	/// Adds the collider to the registered list once, initialises it unless another owner does so,
	/// then puts it into or out of the collision world according to the current game area.
	/// </summary>
	public void RegisterGardenCollider (GardenCollider collider)
	{
		if (collider == null)
		{
			return;
		}
		
		if (_gardenColliders == null)
		{
			return;
		}
		
		if (!_gardenColliders.Contains(collider))
		{
			_gardenColliders.Add(collider);
		}
		// Owned colliders are initialised by their owner, so only unowned ones are initialised
		// here.
		if (!collider._pIsOwned)
		{
			collider.Initialize();
		}
		// Registration alone does not place a collider in the world: it still has to be collidable
		// and inside the current game area.
		RefreshColliderAdded(collider, true, true);
	}

	public void UnregisterGardenCollider (GardenCollider collider)
	{
		if (collider == null)
		{
			return;
		}
		
		if (_gardenColliders != null && _gardenColliders.Contains(collider))
		{
			_gardenColliders.Remove(collider);
		}
		// The collider is now unregistered, so this refresh takes it out of the collision world.
		RefreshColliderAdded(collider, true, true);
	}

	public bool IsGardenColliderRegistered (GardenCollider collider)
	{
		return _gardenColliders != null && _gardenColliders.Contains(collider);
	}

	/// <summary>
	/// Decides world membership from three checks in order: registered, or the check is skipped;
	/// collidable; inside the current game area, or the check is skipped. Passing all three adds
	/// the collider, and failing any removes it. Adding and removing are both no-ops when
	/// membership already matches, so repeated calls are harmless.
	/// </summary>
	public void RefreshColliderAdded (GardenCollider collider, bool isCheckRegistered = true, bool isCheckGameArea = true)
	{
		if (collider == null)
		{
			return;
		}
		
		if (collider._pCollider == null)
		{
			return;
		}
		
		if (!isCheckRegistered || IsGardenColliderRegistered(collider))
		{
			if (collider._pIsCollidable)
			{
				// With the check on and no current game area, this removes every collider from the
				// world.
				if (!isCheckGameArea || IsColliderInGameArea(collider._pCollider))
				{
					AddCollider(collider._pCollider);
				} else {
					RemoveCollider(collider._pCollider);
				}
			}
			else
			{
				RemoveCollider(collider._pCollider);
			}
		}
		else
		{
			RemoveCollider(collider._pCollider);
		}
	}
	
	/// <summary>
	/// Same pattern as RegisterGardenColliders, but for GardenArea components, which go into the
	/// area tree instead of the collision world.
	/// </summary>
	private void RegisterGardenAreas (GameObject root, bool isAsync = false)
	{
		GardenArea[] areas = root.GetComponentsInChildren<GardenArea>(true);
		if (areas == null)
		{
			return;
		}
		
		if (isAsync && _initActions != null)
		{
			int numAreas = areas.Length;
			for (int i = 0; i < numAreas; i++)
			{
				GardenArea area = areas[i];
				if (area == null)
				{
					continue;
				}
				
				_initActions.AddAction(area.GardenInfoRegisterGardenAreaWrapper, "Registering GardenArea[" + i + "]: " + area.name);
			}
		}
		else
		{
			foreach (GardenArea area in areas)
			{
				RegisterGardenArea(area);
			}
		}
	}

	private void UnregisterGardenAreas (GameObject root)
	{
		GardenArea[] areas = root.GetComponentsInChildren<GardenArea>(true);
		if (areas == null)
		{
			return;
		}
		
		foreach (GardenArea area in areas)
		{
			UnregisterGardenArea(area);
		}
	}

	public void RegisterGardenArea (GardenArea area)
	{
		if (area == null)
		{
			return;
		}
		
		if (_gardenAreas == null)
		{
			return;
		}

		if (!_gardenAreas.Contains(area))
		{
			_gardenAreas.Add(area);
		}

		// Unlike a GardenCollider, an area is always initialised on registration.
		area.Initialize();
		RefreshColliderAdded(area, true, true);
	}
	
	private void UnregisterGardenArea (GardenArea area)
	{
		if (area == null)
		{
			return;
		}
		
		if (_gardenAreas != null && _gardenAreas.Contains(area))
		{
			_gardenAreas.Remove(area);
		}
		RefreshColliderAdded(area, true, true);
	}
	
	private bool IsGardenAreaRegistered (GardenArea area)
	{
		return _gardenAreas != null && _gardenAreas.Contains(area);
	}
	
	/// <summary>
	/// Same decision rules as the GardenCollider overload, applied to the area tree. Membership is
	/// checked before each add or remove, so a collider never enters the tree twice.
	/// </summary>
	public void RefreshColliderAdded (GardenArea area, bool isCheckRegistered = true, bool isCheckGameArea = true)
	{
		if (_gardenAreaCollisionTree == null)
		{
			return;
		}
		
		if (area == null)
		{
			return;
		}
		
		if (area._pCollider == null)
		{
			return;
		}
		
		if (!isCheckRegistered || IsGardenAreaRegistered(area))
		{
			if (area._pIsCollidable)
			{
				if (!isCheckGameArea || IsColliderInGameArea(area._pCollider))
				{
					if (!_gardenAreaCollisionTree.ContainsCollider(area._pCollider))
					{
						_gardenAreaCollisionTree.AddCollider(area._pCollider);
					}
				}
				else
				{
					if (_gardenAreaCollisionTree.ContainsCollider(area._pCollider))
					{
						_gardenAreaCollisionTree.RemoveCollider(area._pCollider);
					}
				}
			}
			else
			{
				if (_gardenAreaCollisionTree.ContainsCollider(area._pCollider))
				{
					_gardenAreaCollisionTree.RemoveCollider(area._pCollider);
				}
			}
		}
		else
		{
			if (_gardenAreaCollisionTree.ContainsCollider(area._pCollider))
			{
				_gardenAreaCollisionTree.RemoveCollider(area._pCollider);
			}
		}
	}
	
	//ASYNC INIT: Ensures collision trees are built once all objects are loaded, but not flooding
	private void BeginRefreshCollidersAdded_Stage3Wrapper ()
	{
		// Queued last by BeginRefreshCollidersAdded, so both trees are flagged for rebuilding only
		// after every collider and area has been re-filtered.
		_isRefreshStaticCollisionTree = true;
		_isRefreshGardenAreaCollisionTree = true;
	}

	/// <summary>
	/// Queues one re-filter action per registered collider and area, followed by the stage-three
	/// rebuild flagging. Before initialisation finishes these go onto _initActions; after it, they
	/// go onto a new runtime queue.
	/// </summary>
	private void BeginRefreshCollidersAdded ()
	{
		ActionQueue actions;
		
		if (_isInitialized)
		{
			// Any refresh still in progress is logged and dropped before the new one starts, so
			// two runtime refreshes never run at once.
			EndRefreshCollidersAdded();

			Debug.Log("[GardenInfo] Begin refreshing colliders added @ " + Time.realtimeSinceStartup, gameObject);
			_refreshCollidersActions = new ActionQueue("GardenInfo.RefreshCollidersAdded");
			actions = _refreshCollidersActions;
		}
		else
		{
			// Before initialisation there must be an init queue to append to; without one, the
			// refresh is abandoned with an error.
			if (_initActions == null)
			{
				Debug.LogError("[GardenInfo] Null init actions queue", gameObject);
				return;
			}
			
			actions = _initActions;
		}
		
		if (_gardenColliders != null)
		{
			int numColliders = _gardenColliders.Count;
			for (int i = 0; i < numColliders; i++)
			{
				GardenCollider collider = _gardenColliders[i];
				if (collider == null)
				{
					continue;
				}

				actions.AddAction(collider.GardenInfoRefreshColliderAddedWrapper, "Refresh GardenCollider[" + i + "] collider added");
			}
		}
		
		if (_gardenAreas != null)
		{
			int numAreas = _gardenAreas.Count;
			for (int i = 0; i < numAreas; i++)
			{
				GardenArea area = _gardenAreas[i];
				if (area == null)
				{
					continue;
				}

				actions.AddAction(area.GardenInfoRefreshColliderAddedWrapper, "Refresh GardenArea[" + i + "] collider added");
			}
		}
		
		actions.AddAction(BeginRefreshCollidersAdded_Stage3Wrapper);
	}
	
	/// <summary>
	/// Clock passed to the action queues for measuring their time budgets.
	/// </summary>
	private float GetSystemTimeWrapper ()
	{
		return Time.realtimeSinceStartup;
	}
	
	private void UpdateRefreshCollidersAdded ()
	{
		if (_refreshCollidersActions == null)
		{
			return;
		}
		
		// Runs as many refresh actions as fit in REFRESH_COLLIDERS_ACTION_MAX_TIME, and ends the
		// refresh once the queue is empty.
		_refreshCollidersActions.DoActions(REFRESH_COLLIDERS_ACTION_MAX_TIME, GetSystemTimeWrapper);
		
		if (_refreshCollidersActions._pIsEmpty)
		{
			EndRefreshCollidersAdded();
		}
	}
	
	/// <summary>
	/// Logs progress and clears the queue reference, which stops Update from draining it.
	/// </summary>
	private void EndRefreshCollidersAdded ()
	{
		if (_refreshCollidersActions != null)
		{
			Debug.Log("[GardenInfo] End refreshing colliders added @ " + Time.realtimeSinceStartup
					  + " (" + _refreshCollidersActions._pDoneCount + " of " + _refreshCollidersActions._pTotalCount
					  + " in " + _refreshCollidersActions._pBatchCount + " batches)", gameObject);
			_refreshCollidersActions = null;
		}
	}
	
	private bool _pIsRefreshingCollidersAdded {get {return (_refreshCollidersActions != null);}}


	/// <summary>
	/// Guarded by IsColliderAdded, so calling it twice adds the collider once.
	/// </summary>
	public void AddCollider (Collider2d collider)
	{
		if (_collisionWorld != null)
		{
			if (!_collisionWorld.IsColliderAdded(collider))
			{
				_collisionWorld.AddCollider(collider);
			}
		}
	}
	
	public void RemoveCollider (Collider2d collider)
	{
		if (_collisionWorld != null)
		{
			if (_collisionWorld.IsColliderAdded(collider))
			{
				_collisionWorld.RemoveCollider(collider);
			}
		}
	}
	
	public bool IsColliderAdded (Collider2d collider)
	{
		if (_collisionWorld != null)
		{
			return _collisionWorld.IsColliderAdded(collider);
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// False when there is no current game area, even for colliders that lie anywhere.
	/// </summary>
	public bool IsColliderInGameArea (Collider2d collider)
	{
		return (_pCurrGameArea != null && _pCurrGameArea.DoesContainCollider(collider));
	}

	public bool IsStaticCollisionEnabled
	{
		get
		{
			return _collisionWorld != null && _collisionWorld.IsStaticCollisionEnabled;
		}
		set
		{
			if (_collisionWorld != null)
			{
				_collisionWorld.IsStaticCollisionEnabled = value;
			}
		}
	}
	
	public bool IsLargeDynamicCollisionEnabled
	{
		get
		{
			return _collisionWorld != null && _collisionWorld.IsLargeDynamicCollisionEnabled;
		}
		set
		{
			if (_collisionWorld != null)
			{
				_collisionWorld.IsLargeDynamicCollisionEnabled = value;
			}
		}
	}

	public bool IsSmallDynamicCollisionEnabled
	{
		get
		{
			return _collisionWorld != null && _collisionWorld.IsSmallDynamicCollisionEnabled;
		}
		set
		{
			if (_collisionWorld != null)
			{
				_collisionWorld.IsSmallDynamicCollisionEnabled = value;
			}
		}
	}
	
	public bool IsCollisionTestEnabled
	{
		get
		{
			return _collisionWorld != null && _collisionWorld._isTestEnabled;
		}
		
		set
		{
			if (_collisionWorld != null)
			{
				_collisionWorld._isTestEnabled = value;
			}
		}
	}
	
	public bool IsContactOcclusionCullingEnabled
	{
		get
		{
			return _collisionWorld != null && _collisionWorld.IsOcclusionCullingEnabled;
		}
		
		set
		{
			if (_collisionWorld != null)
			{
				_collisionWorld.IsOcclusionCullingEnabled = value;
			}
		}
	}

	//
	//FINDING SCENE DEPENDENCIES
	//
	
	public void GetGroundInfo (Vector3 scenePos, out float height, out GardenMaterialId materialId, bool wantDebug = false)
	{
		// Finds every area whose shape contains the point and takes the greatest area height.
		// Material comes from the containing area with the highest transform Y among those with a
		// non-null material. Ground height is then added, and _groundMaterialId fills in when no
		// area gives a material.
		if(wantDebug){
			Debug.Log("GetGroundInfo(" + scenePos + ")");
		}
		Vector2 pos = SceneToCollisionPoint(scenePos);
		
		materialId = GardenMaterialId.Null;
		height = 0.0f;
		
		if (_gardenAreaCollisionTree != null)
		{
			// A zero-size bounds around the point, used to fetch candidate colliders from the
			// tree.
			Bounds2d bounds = Bounds2d.Invalid;
			bounds.SetPoint(pos);
			
			GardenArea heightArea = null;
			GardenArea materialArea = null;
			
			if(wantDebug){
				Debug.Log("Starting checks: " + _gardenAreaCollisionTree.Bounds.Min + " " +  _gardenAreaCollisionTree.Bounds.Max + " " +_gardenAreaCollisionTree.Colliders.Count);
			}
			foreach (Collider2d collider in _gardenAreaCollisionTree.PossibleOverlaps(bounds))
			{
				if(wantDebug){
					Debug.Log("Checking collider...");
				}
				// The cheap bounds test comes before the exact shape test.
				if (collider._bounds.Contains(ref pos) && collider.ContainsPoint(pos))
				{
					GardenArea area = collider.OwnerAsType<GardenArea>();
					
					float AreaHeight = area.GetHeight(scenePos);
					GardenMaterialId AreaMaterialId = area.GetMaterialId(scenePos);

					// The first containing area always wins, even with a negative height; after
					// that only higher values replace it. For example, areas at 0.2 and 0.5 give
					// 0.5.
					if(heightArea == null || AreaHeight > height){
						if(wantDebug){
							Debug.Log("HeightArea == null || " + AreaHeight + ">" + height);
						}
						heightArea = area;
						height = AreaHeight;
					}
					
					if(AreaMaterialId != GardenMaterialId.Null)
					{
						// Material priority uses the area's transform height, not the sampled
						// ground height.
						if (materialArea == null || area.transform.position.y > materialArea.transform.position.y)
						{
							materialArea = area;
							materialId = AreaMaterialId;
							if(wantDebug){
								Debug.Log("MaterialID = " + materialId);
							}
						}
					}
				}
			}
		}
		else
		{
			if(wantDebug){
				Debug.Log("Collision Tree = Null");
			}
		}
		
		// For example, the 0.5 area height above plus a _groundHeight of 1 gives 1.5; with no area
		// at all, the result is just _groundHeight.
		height += _groundHeight;
		
		if (materialId == GardenMaterialId.Null)
		{
			materialId = _groundMaterialId;
		}
	}
	
	//
	//GARDEN INFO INIT DEPENDENCIES
	//
	
	//ASYNC INIT
	private void InitializeItems (bool isAsync = false)
	{
		// With no targets collected yet, nothing is initialised or queued.
		if (_initTargets == null)
		{
			return;
		}
		
		int numInitTargets = _initTargets.Length;
		if (isAsync && _initActions != null)
		{
			for (int i = 0; i < numInitTargets; i++)
			{
				ManagedInitTarget target = _initTargets[i];
				if (target == null)
				{
					continue;
				}
				
				_initActions.AddAction(target.SafeFullInitializeWrapper, "Init target[" + i + "]");
			}
		}
		else
		{
			for (int i = 0; i < numInitTargets; i ++)
			{
				// The synchronous path passes each entry, null ones included, to SafeInititialize.
				ManagedInitTarget.SafeInititialize(_initTargets[i], EManagedInitType.FULL);
			}
		}
	}
	
	/// <summary>
	/// Runs a RESET initialisation on every collected target, skipping null entries.
	/// </summary>
	public void ResetItems ()
	{
		if (_initTargets == null)
		{
			return;
		}
		
		for (int i = 0; i < _initTargets.Length; i ++)
		{
			if (_initTargets[i] == null)
			{
				continue;
			}
			
			_initTargets[i].Initialize(EManagedInitType.RESET);
		}
	}
	
	//
	//GAME AREA
	//
	
	public void SetGameArea (GameArea area)
	{
		// The default area can never become the override, and setting the current override again
		// does nothing, so the change event and refresh only fire on a real change.
		if (!_allowGameAreaChanges)
		{
			return;
		}
		
		if (area == null)
		{
			return;
		}
		
		if (area == _defaultGameArea)
		{
			return;
		}
		
		if (_overrideGameArea == area)
		{
			return;
		}
		
		_overrideGameArea = area;
		
		OnGameAreaChanged();
	}
	
	/// <summary>
	/// Clears the override only when it matches the given area, so that area leaving cannot cancel
	/// a different area set later.
	/// </summary>
	public void UnsetGameArea (GameArea area)
	{
		if (!_allowGameAreaChanges)
		{
			return;
		}
		
		if (area == null)
		{
			return;
		}
		
		if (area == _defaultGameArea)
		{
			return;
		}
		
		if (_overrideGameArea != area)
		{
			return;
		}
		
		_overrideGameArea = null;
		
		OnGameAreaChanged();
	}
	
	private void OnGameAreaChanged ()
	{
		// Both the event and the collider refresh are gated on _allowGameAreaChanges, and that
		// includes the call made from InitializeGameArea.
		if (!_allowGameAreaChanges)
		{
			return;
		}
		
		if (_onGameAreaChanged != null)
		{
			_onGameAreaChanged();
		}
		
		// Every registered collider and area is re-filtered against the new _pCurrGameArea.
		BeginRefreshCollidersAdded();
	}
	
	//
	//STATIC COLLISION COOKING
	//
	
	public void OfflineTemporaryInitializeGameAreas (Action onInitialized)
	{
		// Editor-only: game areas are initialised for the duration of onInitialized and
		// deinitialised afterwards, with this instance set as the singleton throughout.
		if (Application.isPlaying)
		{
			return;
		}
		
		if (onInitialized == null)
		{
			return;
		}
		
		if (_gardenRoot == null)
		{
			return;
		}
		
		_singleton.Set(this);
		
		GameArea[] gameAreas = _gardenRoot.GetComponentsInChildren<GameArea>(true);
		for (int i = 0; i < gameAreas.Length; i++)
		{
			if (gameAreas[i] == null)
			{
				continue;
			}
			
			gameAreas[i].OfflineInitialize();
		}
		
		onInitialized();
		
		for (int i = 0; i < gameAreas.Length; i++)
		{
			if (gameAreas[i] == null)
			{
				continue;
			}
			
			gameAreas[i].OfflineDeinitialize();
		}
		
		_singleton.Unset(this);
	}
	
	/// <summary>
	/// Editor-only build of the static collision world: a fresh world gets colliders from the
	/// garden root and the extra roots, optionally with a rebuilt tree. onInitialized runs while
	/// the world exists, and everything is then deinitialised and the world dropped.
	/// </summary>
	public void OfflineTemporaryInitializeStaticCollision (bool isRefreshCollisionTree, Action onInitialized, GameArea activeGameArea)
	{
		if (Application.isPlaying)
		{
			return;
		}
		
		if (onInitialized == null)
		{
			return;
		}
		
		if (_gardenRoot == null)
		{
			return;
		}
		
		// The world is discarded at the end of this method, so SaveStaticCollisionTree only has
		// something to save when it is called from inside onInitialized.
		_collisionWorld = new CollisionWorld2d(_staticCollisionTreeDepth, _staticCollisionTreeNodeSize, 100);
		
		_singleton.Set(this);
		
		bool hasGameArea = activeGameArea != null;
		if (hasGameArea)
		{
			activeGameArea.OfflineInitialize();
			_overrideGameArea = activeGameArea;
		}
		
		// Collects colliders from _gardenRoot and each extra root. An extra root equal to
		// _gardenRoot is skipped so that its colliders are not collected twice.
		List<GardenCollider> gardenColliders = new List<GardenCollider>(_gardenRoot.GetComponentsInChildren<GardenCollider>(true));

		if(_staticCollisionExtraRoots != null) {
			foreach (GameObject gardenRoot in _staticCollisionExtraRoots)
			{
				if (gardenRoot == null) {
					continue;
				}
				if (gardenRoot == _gardenRoot) {
					continue;
				}
				gardenColliders.AddRange(gardenRoot.GetComponentsInChildren<GardenCollider>(true));
			}
		}

		foreach (GardenCollider collider in gardenColliders)
		{
			collider.Initialize();
			// The registration check is skipped because nothing is registered offline. The game
			// area check applies only when an area was given; otherwise no current area exists,
			// and the check would remove every collider.
			RefreshColliderAdded(collider, false, hasGameArea);
		}
		
		//ASYNC INIT
		if(isRefreshCollisionTree)
		{
			RefreshStaticCollisionTree();
		}
		
		onInitialized();
		
		foreach (GardenCollider collider in gardenColliders)
		{
			collider.Deinitialize();
		}
		
		if (hasGameArea)
		{
			_overrideGameArea = null;
			activeGameArea.OfflineDeinitialize();
		}
		
		_singleton.Unset(this);
		
		// After this the instance has no collision world, and methods that need one return early.
		_collisionWorld = null;
	}
	
	/// <summary>
	/// The previous save is destroyed first, so any early return leaves no saved tree instead of a
	/// stale one.
	/// </summary>
	public void SaveStaticCollisionTree ()
	{
		if (_staticCollisionTreeSave != null)
		{
			DestroyImmediate(_staticCollisionTreeSave);
			_staticCollisionTreeSave = null;
		}
		
		if (_collisionWorld == null)
		{
			return;
		}
		
		if (_collisionWorld.StaticCollisionTree == null)
		{
			return;
		}
		
		_staticCollisionTreeSave = GardenCollisionTreeNode.CreateInstance();
		
		if (_staticCollisionTreeSave == null)
		{
			return;
		}
		
		_staticCollisionTreeSave.InitFromCollisionTree(_collisionWorld.StaticCollisionTree);
	}

	/// <summary>
	/// Copies saved partition data into the world's static tree; Awake calls this when
	/// _isLoadStaticCollisionTree is set.
	/// </summary>
	private void LoadStaticCollisionTree ()
	{
		if (_staticCollisionTreeSave == null)
		{
			return;
		}
		
		if (_collisionWorld == null)
		{
			return;
		}
	
		_staticCollisionTreeSave.InitCollisionTree(_collisionWorld.StaticCollisionTree);
	}
	
	private void RefreshStaticCollisionTree ()
	{
		if (_collisionWorld == null)
		{
			return;
		}
		
		_collisionWorld.RefreshStaticCollisionTree();
		_isRefreshStaticCollisionTree = false;
	}
	
	/// <summary>
	/// Requests a rebuild only when the world reports its static tree as dirty; the rebuild then
	/// happens in the next FixedUpdate after initialisation.
	/// </summary>
	public void RefreshStaticCollision ()
	{
		if (_collisionWorld == null)
		{
			return;
		}

		if (!_collisionWorld._pIsStaticCollisionTreeDirty)
		{
			return;
		}
		
		_isRefreshStaticCollisionTree = true;
	}

	//
	//GARDEN AREA COLLISION TREE COOKING
	//

	public void OfflineTemporaryInitializeGardenAreaCollision (bool isRefreshCollisionTree, Action onInitialized, GameArea activeGameArea)
	{
		// Editor-only counterpart of OfflineTemporaryInitializeStaticCollision for the area tree:
		// the tree exists only while onInitialized runs and is dropped afterwards.
		if (Application.isPlaying)
		{
			return;
		}
		
		if (onInitialized == null)
		{
			return;
		}
		
		if (_gardenRoot == null)
		{
			return;
		}
		
		_gardenAreaCollisionTree = new CollisionTreeNode2d();
		
		_singleton.Set(this);
		
		bool hasGameArea = activeGameArea != null;
		if (hasGameArea)
		{
			activeGameArea.OfflineInitialize();
			_overrideGameArea = activeGameArea;
		}
		
		GardenArea[] areas = _gardenRoot.GetComponentsInChildren<GardenArea>(true);
		foreach (GardenArea area in areas)
		{
			area.Initialize();
			// As with static colliders, the game area check applies only when an area was given.
			RefreshColliderAdded(area, false, hasGameArea);
		}
		
		//ASYNC INIT
		if(isRefreshCollisionTree)
		{
			RefreshGardenAreaCollisionTree();
		}
		
		onInitialized();
		
		foreach (GardenArea area in areas)
		{
			area.Deinitialize();
		}
		
		if (hasGameArea)
		{
			_overrideGameArea = null;
			activeGameArea.OfflineDeinitialize();
		}
		
		_singleton.Unset(this);
		
		_gardenAreaCollisionTree = null;
	}
	
	/// <summary>
	/// Snapshots the area tree. The offline builder nulls the tree when it finishes, so this has to
	/// run inside its callback or while a temporary tree exists.
	/// </summary>
	public void SaveGardenAreaCollisionTree ()
	{
		if (_gardenAreaCollisionTreeSave != null)
		{
			DestroyImmediate(_gardenAreaCollisionTreeSave);
			_gardenAreaCollisionTreeSave = null;
		}
		
		if (_gardenAreaCollisionTree == null)
		{
			return;
		}
		
		_gardenAreaCollisionTreeSave = GardenCollisionTreeNode.CreateInstance();

		if (_gardenAreaCollisionTreeSave == null)
		{
			return;
		}
		
		_gardenAreaCollisionTreeSave.InitFromCollisionTree(_gardenAreaCollisionTree);
	}

	/// <summary>
	/// Editor-only: builds an area tree with no game area filtering and leaves it, with this
	/// instance as singleton, until DestroyTemporaryGardenAreaCollisionTree is called.
	/// </summary>
	public void CreateTemporaryGardenAreaCollisionTree ()
	{
		if (!Application.isPlaying && _gardenRoot != null)
		{
			_gardenAreaCollisionTree = new CollisionTreeNode2d();
			_singleton.Set(this);
			
			GardenArea[] areas = _gardenRoot.GetComponentsInChildren<GardenArea>(true);
			foreach (GardenArea area in areas)
			{
				area.Initialize();
				// Neither check is applied, so every area with a collider that reports itself
				// collidable is added.
				RefreshColliderAdded(area, false, false);
			}
			
			RefreshGardenAreaCollisionTree();
		}
	}
	
	/// <summary>
	/// Undoes CreateTemporaryGardenAreaCollisionTree: each area is deinitialised and refreshed,
	/// then the singleton and the tree are released.
	/// </summary>
	public void DestroyTemporaryGardenAreaCollisionTree ()
	{
		GardenArea[] areas = _gardenRoot.GetComponentsInChildren<GardenArea>(true);
		foreach (GardenArea area in areas)
		{
			area.Deinitialize();
			RefreshColliderAdded(area, false, false);
		}
		
		_singleton.Unset(this);
		
		_gardenAreaCollisionTree = null;
	}

	private void LoadGardenAreaCollisionTree ()
	{
		if (_gardenAreaCollisionTreeSave == null)
		{
			return;
		}
		
		if (_gardenAreaCollisionTree == null)
		{
			return;
		}
		
		_gardenAreaCollisionTreeSave.InitCollisionTree(_gardenAreaCollisionTree);
	}
	
	private void RefreshGardenAreaCollisionTree ()
	{
		if (_gardenAreaCollisionTree == null)
		{
			return;
		}
		
		// Rebuilds the partitions using the garden area depth and node size, then clears the
		// pending flag.
		_gardenAreaCollisionTree.Refresh(_gardenAreaCollisionTreeDepth, _gardenAreaCollisionTreeNodeSize, true);
		_isRefreshGardenAreaCollisionTree = false;
	}
	
	//
	//COLLISION FILTERING
	//

	private bool CollisionFilter (Collider2d collA, Collider2d collB)
	{
		// A pair is allowed to collide unless the mower facade exists and one of the two colliders
		// is on the mower layer. In that case the facade decides, always receiving the mower
		// collider first.
		bool collisionEnabled = true;

		if (Facades<MowerFacade>.Instance != null)
		{
			if (collA.Layer == MowerFacade._pMowerLayer)
			{
				collisionEnabled = Facades<MowerFacade>.Instance.IsCollisionEnabled(collA, collB);
			}
			else if (collB.Layer == MowerFacade._pMowerLayer)
			{
				collisionEnabled = Facades<MowerFacade>.Instance.IsCollisionEnabled(collB, collA);
			}
		}

		return collisionEnabled;
	}

	/// <summary>
	/// Current combined result of all disable-damage requests.
	/// </summary>
	public bool _pIsDamageDisabled {get {return _isDamageDisabled;}}

	//
	//DEBUG UTILS
	//
	
	private bool IsDebugObject (GameObject obj)
	{
		if (_debugObjects == null)
		{
			return false;
		}
		
		if (Array.IndexOf(_debugObjects, obj) < 0)
		{
			return false;
		}
		
		return true;
	}

	//
	//REQUESTS
	//
	
	public void RequestDisableDamage (bool wantDisabled, object context)
	{
		if (_disableDamageRequests == null)
		{
			return;
		}

		// Each request is passed with its context to the tracker, which updates _isDamageDisabled
		// through the setter delegate given in Awake.
		_disableDamageRequests.RequestState(wantDisabled, context);
	}
}
