using System.Collections.Generic;
using UnityEngine;
using MirevexPhysics;

/// <summary>
/// The chain of nodes (MowerTailNode below it) the mower drags behind it: each node follows the one
/// ahead, the first follows the mower. It gives the nodes their tuning, steps them after the mower
/// moves, sends bumps down the chain as waves, and passes the knocks the nodes take to the mower.
/// </summary>
public class MowerTail : MonoBehaviour, IMowerTailNodeAnchor
{
	public float _nodeLength = 0.6f;
	/// <summary>
	/// Radians either side of straight behind that a node may swing.
	/// </summary>
	public float _nodeMaxAngle = 0.6f;
	public float _firstNodeMaxAngleDegrees = 20.0f;
	public float _nodePosSmoothRate = 20.0f;
	public float _nodeStaticFriction = 0.8f;
	public float _nodeDynamicFriction = 0.6f;
	public float _nodeUpConstraintSpring = 50.0f;
	public float _nodeUpConstraintDamping = 5.0f;
	public float _nodeUpConstraintSpeedMph = 2.0f;
	public float _nodeHeight = 0.3f;
	public float _nodeWidth = 0.4f;
	public float _nodeCollisionRadius = 0.2f;
	public float _nodeCollisionMassMultiplier = 1.0f;
	public float _waveSpeed = 5.0f;
	public float _waveDecayRate = 2.0f;
	public Vector3 _gravity = new Vector3(0.0f, -9.81f, 0.0f);
	public RollingParticle.WallCollisionParams _wallCollisionParams = new RollingParticle.WallCollisionParams();

	private MowerDynamics _dynamics;
	private MowerActor _actor;
	private MowerTailNode[] _nodes = new MowerTailNode[0];
	private readonly List<MowerTailWave> _waves = new List<MowerTailWave>();

	public RollingParticle.WallCollisionParams WallCollisionParams { get { return _wallCollisionParams; } }
	public Vector3 Gravity { get { return _gravity; } }
	public float GroundHeight { get { return GardenInfo.Exists ? GardenInfo.Instance.GroundHeight : 0.0f; } }
	public float _pNodeCollisionMassMultiplier { get { return _nodeCollisionMassMultiplier; } }
	public float _pFirstNodeMaxAngle { get { return _firstNodeMaxAngleDegrees * Mathf.Deg2Rad; } }

	#region IMowerTailNodeAnchor: the back of the mower

	Vector3 IMowerTailNodeAnchor.Position { get { return _dynamics._pPosition - 0.5f * _dynamics.Length * _dynamics._pForward; } }
	Quaternion IMowerTailNodeAnchor.Rotation { get { return _dynamics._pRotation; } }
	Vector3 IMowerTailNodeAnchor.Up { get { return _dynamics._pUpAxis; } }
	Vector3 IMowerTailNodeAnchor.Forward { get { return _dynamics._pForward; } }
	Vector3 IMowerTailNodeAnchor.Velocity { get { return _dynamics._pVelocity; } }

	#endregion

	void Awake()
	{
		_dynamics = GetComponent<MowerDynamics>();
		_actor = GetComponent<MowerActor>();
	}

	void Start()
	{
		_nodes = GetComponentsInChildren<MowerTailNode>();
		Reset();
	}

	/// <summary>
	/// Lines the nodes up behind the mower again and stills the waves.
	/// </summary>
	public void Reset()
	{
		_waves.Clear();
		IMowerTailNodeAnchor anchor = this;
		for (int i = 0; i < _nodes.Length; i++)
		{
			_nodes[i].SetTail(this, i, anchor);
			anchor = _nodes[i];
		}
	}

	void FixedUpdate()
	{
		float dt = Time.fixedDeltaTime;
		for (int i = _waves.Count - 1; i >= 0; i--)
		{
			MowerTailWave wave = _waves[i];
			wave.Update(dt);
			int nodeIndex = Mathf.FloorToInt(wave.Position / _nodeLength);
			if (wave.Size <= 0.0f || nodeIndex >= _nodes.Length)
			{
				_waves.RemoveAt(i);
				continue;
			}
			_nodes[nodeIndex].ApplyImpulse(wave.Impulse * dt, false);
		}
		foreach (MowerTailNode node in _nodes)
		{
			node.ManualUpdate(dt);
		}
	}

	/// <summary>
	/// Sends a bump from the mower down the tail.
	/// </summary>
	public void StartWave(Vector3 impulse)
	{
		if (_nodes.Length == 0 || impulse.sqrMagnitude <= 0.0f)
		{
			return;
		}
		MowerTailWave wave = new MowerTailWave();
		wave.Start(impulse, _waveSpeed, _waveDecayRate);
		_waves.Add(wave);
	}

	/// <summary>
	/// A knock a node took (speed lost against a wall) counts as a knock to the mower.
	/// </summary>
	public void OnCollisionImpulse(float impulse)
	{
		if (_actor != null)
		{
			_actor.OnMowerCollisionImpulse(impulse);
		}
	}
}
