using UnityEngine;

namespace MirevexVehicle
{
	/// <summary>
	/// Hangs this object (a vehicle's body) on a spring from its parent: when the parent speeds up,
	/// slows or turns, and when an acceleration is added, the object swings off its rest place and
	/// the damped spring brings it back. On enable and disable it tells the objects above it
	/// (OnSpringAttachEnable/OnSpringAttachDisable), so a vehicle can step it from its own update.
	/// </summary>
	public class SpringAttach : MonoBehaviour
	{
		public float _spring = 150.0f;
		public float _damping = 15.0f;
		public float _maxOffset = 0.1f;

		private bool _isManualUpdate;
		private Vector3 _restLocalPosition;
		private Vector3 _offset;
		private Vector3 _offsetVelocity;
		private Vector3 _addedAcceleration;
		private Vector3 _prevParentPosition;
		private Vector3 _prevParentVelocity;
		private int _numTrackedSteps;

		/// <summary>
		/// While set, the spring is stepped only by ManualUpdate.
		/// </summary>
		public bool IsManualUpdate { set { _isManualUpdate = value; } }

		void Awake()
		{
			_restLocalPosition = transform.localPosition;
		}

		void OnEnable()
		{
			_numTrackedSteps = 0;
			SendUpwards("OnSpringAttachEnable");
		}

		void OnDisable()
		{
			SendUpwards("OnSpringAttachDisable");
		}

		void Update()
		{
			if (!_isManualUpdate) Step(Time.deltaTime);
		}

		public void ManualUpdate(float dt)
		{
			Step(dt);
		}

		/// <summary>
		/// Adds an acceleration of the parent for the next step only.
		/// </summary>
		public void AddAcceleration(Vector3 acceleration)
		{
			_addedAcceleration += acceleration;
		}

		/// <summary>
		/// As Unity's SendMessageUpwards: this object, then each parent in turn.
		/// </summary>
		private void SendUpwards(string message)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				t.gameObject.SendMessage(message, this);
			}
		}

		/// <summary>
		/// The body keeps its place in the world while its parent accelerates away, so it is pushed
		/// by minus the parent's acceleration; the offset is held within _maxOffset.
		/// </summary>
		private void Step(float dt)
		{
			if (dt <= 0.0f) return;

			Transform parent = transform.parent;
			Vector3 parentAcceleration = _addedAcceleration;
			_addedAcceleration = Vector3.zero;
			if (parent != null)
			{
				// The parent's velocity needs two steps seen, its acceleration three.
				Vector3 parentVelocity = _numTrackedSteps > 0 ? (parent.position - _prevParentPosition) / dt : Vector3.zero;
				if (_numTrackedSteps > 1) parentAcceleration += (parentVelocity - _prevParentVelocity) / dt;
				_prevParentPosition = parent.position;
				_prevParentVelocity = parentVelocity;
				_numTrackedSteps++;
			}

			_offsetVelocity += (-_spring * _offset - _damping * _offsetVelocity - parentAcceleration) * dt;
			_offset += _offsetVelocity * dt;
			if (_offset.magnitude > _maxOffset)
			{
				_offset = _offset.normalized * _maxOffset;
				_offsetVelocity = Vector3.zero;
			}

			Quaternion parentRotation = parent != null ? parent.rotation : Quaternion.identity;
			transform.localPosition = _restLocalPosition + Quaternion.Inverse(parentRotation) * _offset;
		}
	}
}
