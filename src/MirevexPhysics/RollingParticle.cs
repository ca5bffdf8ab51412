using System;
using System.Collections.Generic;
using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// A body that rolls on wheels over a ground plane: a point mass with a facing and a wheel speed
	/// along its forward axis. On the ground, friction pulls the body's ground velocity toward the
	/// wheels' (forward × roll speed): wholly while the needed change is within static friction, by
	/// at most dynamic friction while slipping. Walls push it back out to its collision radius.
	/// Each step the callers run DoGroundCollision, DoWallCollision, DoFriction, IntegratePosition.
	/// </summary>
	public class RollingParticle
	{
		[Serializable]
		public class WallCollisionParams
		{
			/// <summary>
			/// How far the particle's centre is kept from a wall.
			/// </summary>
			public float _radius;

			public void Copy(WallCollisionParams other)
			{
				if (other != null) _radius = other._radius;
			}
		}

		private struct Wall
		{
			public Vector3 _position;
			public Vector3 _normal;
			public float _bounce;
		}

		private float _mass = 1.0f;
		private Vector3 _position;
		private Quaternion _rotation = Quaternion.identity;
		private Vector3 _velocity;
		private Vector3 _gravity = new Vector3(0.0f, -9.81f, 0.0f);
		private float _rollSpeed;
		private bool _isAirAllowed = true;
		private float _onGroundTolerance = 0.01f;
		private bool _isOnGround;
		private bool _isSlipping;
		private bool _isLocked;
		private Vector3 _groundNormal = Vector3.up;
		private float _frictionScale = 9.81f;
		private readonly List<Wall> _walls = new List<Wall>();

		/// <summary>
		/// Slip starts when static friction leaves more than _startSlipSpeed of slip, and stops when
		/// dynamic friction leaves less than _stopSlipSpeed (m/s).
		/// </summary>
		public float _startSlipSpeed = 1.0f;
		public float _stopSlipSpeed = 0.5f;
		public float _staticFriction = 1.0f;
		public float _dynamicFriction = 0.75f;
		/// <summary>
		/// Drag on the ground: a force of _groundDrag × speed², on the body and the wheels alike.
		/// </summary>
		public float _groundDrag;
		/// <summary>
		/// Impulses given by the last DoWallCollision and the last DoFriction.
		/// </summary>
		public Vector3 wallImpulse;
		public Vector3 frictionImpulse;

		#region Properties
		public bool IsAirAllowed { get { return _isAirAllowed; } set { _isAirAllowed = value; } }
		public float OnGroundTolerance { get { return _onGroundTolerance; } set { _onGroundTolerance = value; } }
		public float Mass { get { return _mass; } set { _mass = value; } }
		public Vector3 Position { get { return _position; } set { _position = value; } }
		public Quaternion Rotation { get { return _rotation; } set { _rotation = value; } }
		public Vector3 Velocity { get { return _velocity; } set { _velocity = value; } }
		public Vector3 Gravity { get { return _gravity; } set { _gravity = value; } }
		public float RollSpeed { get { return _rollSpeed; } set { _rollSpeed = value; } }
		public bool IsOnGround { get { return _isOnGround; } }
		public bool IsSlipping { get { return _isSlipping; } }

		/// <summary>
		/// Locked wheels do not turn: the roll speed is held at zero and the body skids.
		/// </summary>
		public bool IsLocked { get { return _isLocked; } set { _isLocked = value; } }

		/// <summary>
		/// The acceleration that friction coefficients are multiplied by (gravity's, unless set).
		/// </summary>
		public float _pFrictionScale { set { _frictionScale = value; } }

		/// <summary>
		/// The velocity along the ground (without its part along the ground normal).
		/// </summary>
		public Vector3 GroundVelocity
		{
			get { return Clip(_velocity, _groundNormal); }
			set { _velocity = Clip(value, _groundNormal) + Vector3.Dot(_velocity, _groundNormal) * _groundNormal; }
		}

		public Vector3 TransformUp
		{
			get { return _rotation * Vector3.up; }
			set { _rotation = LookRotation(TransformForward, value); }
		}

		public Vector3 TransformForward
		{
			get { return _rotation * Vector3.forward; }
			set { _rotation = LookRotation(value, TransformUp); }
		}

		public Vector3 TransformRight
		{
			get { return _rotation * Vector3.right; }
		}
		#endregion

		#region Steps
		/// <summary>
		/// The callers build the plane as new Plane(Vector3.up, groundHeight) and keep its distance
		/// at the ground height, so the ground is read here as the points p with Dot(normal, p) ==
		/// distance: the height above it is Dot(normal, p) - distance. (Unity's own Plane would put
		/// such a plane at -distance; this follows the callers.) Within OnGroundTolerance of it, or
		/// below it, the particle is on the ground: it is lifted onto the plane and stops sinking.
		/// Without air allowed it is always held on the plane.
		/// </summary>
		public void DoGroundCollision(Plane ground, float dt)
		{
			_groundNormal = ground.normal;
			float height = Vector3.Dot(_groundNormal, _position) - ground.distance;

			_isOnGround = height <= _onGroundTolerance || !_isAirAllowed;
			if (!_isOnGround) return;

			if (height < 0.0f || !_isAirAllowed) _position -= height * _groundNormal;
			float normalSpeed = Vector3.Dot(_velocity, _groundNormal);
			if (normalSpeed < 0.0f || !_isAirAllowed) _velocity -= normalSpeed * _groundNormal;
		}

		/// <summary>
		/// Pushes the particle out of each wall to the params' radius (zero without params) and takes
		/// away its speed into the wall, with the wall's bounce. Walls on a moving body (wallBody, null
		/// for fixed walls) are met at that body's velocity and get the opposite impulse.
		/// </summary>
		public void DoWallCollision(WallCollisionParams collisionParams, float dt, RigidBody3d wallBody)
		{
			wallImpulse = Vector3.zero;
			float radius = collisionParams != null ? collisionParams._radius : 0.0f;
			Vector3 wallVelocity = wallBody != null ? wallBody.Velocity : Vector3.zero;

			foreach (Wall wall in _walls)
			{
				float depth = radius - Vector3.Dot(_position - wall._position, wall._normal);
				if (depth <= 0.0f) continue;

				_position += depth * wall._normal;
				float normalSpeed = Vector3.Dot(_velocity - wallVelocity, wall._normal);
				if (normalSpeed >= 0.0f) continue;

				Vector3 impulse = -(1.0f + wall._bounce) * normalSpeed * _mass * wall._normal;
				_velocity += impulse / _mass;
				wallImpulse += impulse;
				if (wallBody != null) wallBody.ApplyImpulse(-impulse);
			}
		}

		/// <summary>
		/// On the ground: drag, then friction between the wheels and the ground (see the class
		/// summary). While gripping, the body's ground velocity is the wheels'.
		/// </summary>
		public void DoFriction(float dt)
		{
			frictionImpulse = Vector3.zero;
			if (_isLocked) _rollSpeed = 0.0f;
			if (!_isOnGround) return;

			Vector3 before = _velocity;
			if (_groundDrag > 0.0f)
			{
				Vector3 ground = GroundVelocity;
				float speed = ground.magnitude;
				if (speed > 0.0f) _velocity -= ground * (Mathf.Min(speed, _groundDrag * speed * speed / _mass * dt) / speed);
				float roll = Mathf.Abs(_rollSpeed);
				_rollSpeed -= Mathf.Sign(_rollSpeed) * Mathf.Min(roll, _groundDrag * roll * roll / _mass * dt);
			}

			Vector3 wheels = _rollSpeed * Clip(TransformForward, _groundNormal).normalized;
			Vector3 slip = GroundVelocity - wheels;
			float slipSpeed = slip.magnitude;
			float maxChange = (_isSlipping ? _dynamicFriction : _staticFriction) * _frictionScale * dt;

			if (!_isSlipping && slipSpeed <= maxChange)
			{
				GroundVelocity = wheels;
			}
			else
			{
				float change = Mathf.Min(slipSpeed, maxChange);
				if (slipSpeed > 0.0f) _velocity -= slip * (change / slipSpeed);
				float remaining = slipSpeed - change;
				if (_isSlipping && remaining < _stopSlipSpeed) _isSlipping = false;
				else if (!_isSlipping && remaining > _startSlipSpeed) _isSlipping = true;
			}
			frictionImpulse = _mass * (_velocity - before);
		}

		/// <summary>
		/// Gravity, less what the ground holds up while on it, then the move. The pose is also
		/// written to target when one is given.
		/// </summary>
		public void IntegratePosition(float dt, Transform target)
		{
			Vector3 gravity = _gravity;
			float intoGround = Vector3.Dot(gravity, _groundNormal);
			if (_isOnGround && intoGround < 0.0f) gravity -= intoGround * _groundNormal;

			_velocity += gravity * dt;
			_position += _velocity * dt;

			if (target != null)
			{
				target.position = _position;
				target.rotation = _rotation;
			}
		}
		#endregion

		#region Forces
		/// <summary>
		/// Slows the wheels toward a stop (never past it) by force / mass over dt.
		/// </summary>
		public void ApplyBrakeForce(float force, float dt)
		{
			float change = force / _mass * dt;
			_rollSpeed = Mathf.Abs(_rollSpeed) <= change ? 0.0f : _rollSpeed - Mathf.Sign(_rollSpeed) * change;
		}

		/// <summary>
		/// Drives the wheels: positive force speeds them forward.
		/// </summary>
		public void ApplyRollForce(float force, float dt)
		{
			_rollSpeed += force / _mass * dt;
		}

		/// <summary>
		/// With isUseMass the force is divided by the mass; without it, it is an acceleration.
		/// </summary>
		public void ApplyForce(Vector3 force, float dt, bool isUseMass)
		{
			_velocity += (isUseMass ? force / _mass : force) * dt;
		}

		/// <summary>
		/// With isUseMass the impulse is divided by the mass; without it, it is a change of velocity.
		/// </summary>
		public void ApplyImpulse(Vector3 impulse, bool isUseMass)
		{
			_velocity += isUseMass ? impulse / _mass : impulse;
		}

		/// <summary>
		/// Turns the particle. With isRotateVelocity its velocity turns too; otherwise friction brings
		/// the velocity round to the new facing over the next steps.
		/// </summary>
		public void SetRotation(Quaternion rotation, bool isRotateVelocity, float dt)
		{
			if (isRotateVelocity) _velocity = (rotation * Quaternion.Inverse(_rotation)) * _velocity;
			_rotation = rotation;
		}
		#endregion

		#region Walls
		public void ResetWalls()
		{
			_walls.Clear();
		}

		/// <summary>
		/// A wall through position facing along normal, until the next ResetWalls.
		/// </summary>
		public void AddWall(Vector3 position, Vector3 normal, float bounce)
		{
			Wall wall;
			wall._position = position;
			wall._normal = normal.normalized;
			wall._bounce = bounce;
			_walls.Add(wall);
		}
		#endregion

		private static Vector3 Clip(Vector3 v, Vector3 normal)
		{
			return v - Vector3.Dot(v, normal) * normal;
		}

		/// <summary>
		/// The rotation that faces forward with up as near the given up as it can be.
		/// </summary>
		private static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 f = forward.normalized;
			if (f == Vector3.zero) return Quaternion.identity;
			Vector3 r = Vector3.Cross(up, f).normalized;
			if (r == Vector3.zero) r = Vector3.Cross(Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right, f).normalized;
			Vector3 u = Vector3.Cross(f, r);

			float trace = r.x + u.y + f.z;
			if (trace > 0.0f)
			{
				float s = Mathf.Sqrt(trace + 1.0f) * 2.0f;
				return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
			}
			if (r.x > u.y && r.x > f.z)
			{
				float s = Mathf.Sqrt(1.0f + r.x - u.y - f.z) * 2.0f;
				return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			if (u.y > f.z)
			{
				float s = Mathf.Sqrt(1.0f + u.y - r.x - f.z) * 2.0f;
				return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			float t = Mathf.Sqrt(1.0f + f.z - r.x - u.y) * 2.0f;
			return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, 0.25f * t, (r.y - u.x) / t);
		}
	}
}
