using UnityEngine;

namespace MirevexVehicle
{
	/// <summary>
	/// Turns and rolls a vehicle's wheel objects as the vehicle's dynamics tell it: each wheel's steer
	/// angle and rolling speed, whether it is on the ground, and bumps that kick it up on a spring.
	/// A wheel on the ground is never let sink below the ground plane.
	/// </summary>
	public class CarWheels : MonoBehaviour
	{
		public Transform[] _wheels = new Transform[0];
		public float _wheelRadius = 0.2f;
		public float _bumpSpring = 400.0f;
		public float _bumpDamping = 20.0f;

		private Plane _groundPlane = new Plane(Vector3.up, 0.0f);
		private Vector3[] _restPositions;
		private Quaternion[] _restRotations;
		private bool[] _isOnGround;
		private float[] _steerAngles;
		private float[] _rollSpeeds;
		private float[] _rollAngles;
		private float[] _bumpHeights;
		private float[] _bumpSpeeds;

		/// <summary>
		/// The ground as the vehicle's dynamics give it: Dot(normal, p) == distance, the distance
		/// being the ground height (see RollingParticle.DoGroundCollision).
		/// </summary>
		public Plane GroundPlane { set { _groundPlane = value; } }

		void Awake()
		{
			int count = _wheels.Length;
			_restPositions = new Vector3[count];
			_restRotations = new Quaternion[count];
			_isOnGround = new bool[count];
			_steerAngles = new float[count];
			_rollSpeeds = new float[count];
			_rollAngles = new float[count];
			_bumpHeights = new float[count];
			_bumpSpeeds = new float[count];
			for (int i = 0; i < count; i++)
			{
				if (_wheels[i] == null) continue;
				_restPositions[i] = _wheels[i].localPosition;
				_restRotations[i] = _wheels[i].localRotation;
			}
		}

		public void SetOnGround(int wheel, bool isOnGround)
		{
			if (IsWheel(wheel)) _isOnGround[wheel] = isOnGround;
		}

		public void SetSteerAngleDeg(int wheel, float angle)
		{
			if (IsWheel(wheel)) _steerAngles[wheel] = angle;
		}

		public void SetRollSpeedLinear(int wheel, float speed)
		{
			if (IsWheel(wheel)) _rollSpeeds[wheel] = speed;
		}

		/// <summary>
		/// Kicks the wheel upward at the given speed; its spring brings it back.
		/// </summary>
		public void AddBump(int wheel, float speed)
		{
			if (IsWheel(wheel)) _bumpSpeeds[wheel] += speed;
		}

		void LateUpdate()
		{
			float dt = Time.deltaTime;
			for (int i = 0; i < _restPositions.Length; i++)
			{
				Transform wheel = _wheels[i];
				if (wheel == null) continue;

				if (_wheelRadius > 0.0f) _rollAngles[i] = (_rollAngles[i] + _rollSpeeds[i] / _wheelRadius * dt * Mathf.Rad2Deg) % 360.0f;
				_bumpSpeeds[i] -= (_bumpSpring * _bumpHeights[i] + _bumpDamping * _bumpSpeeds[i]) * dt;
				_bumpHeights[i] += _bumpSpeeds[i] * dt;

				wheel.localRotation = _restRotations[i] * Quaternion.AngleAxis(_steerAngles[i], Vector3.up) * Quaternion.AngleAxis(_rollAngles[i], Vector3.right);
				wheel.localPosition = _restPositions[i] + _bumpHeights[i] * Vector3.up;

				if (_isOnGround[i])
				{
					float sink = _groundPlane.distance + _wheelRadius - Vector3.Dot(_groundPlane.normal, wheel.position);
					if (sink > 0.0f) wheel.position += sink * _groundPlane.normal;
				}
			}
		}

		private bool IsWheel(int wheel)
		{
			return _isOnGround != null && wheel >= 0 && wheel < _isOnGround.Length;
		}
	}
}
