/*
 * Holds a snapshot of the mower's tuning. MowerFacade fills one from MowerDynamics at Start and
 * reads it back into MowerDynamics on each ResetMower, which restores the base tuning.
 */
using System;
using UnityEngine;
using MirevexPhysics;

/// <summary>
/// A set of the mower's tuning values, read from and written to MowerDynamics.
/// </summary>
[Serializable]
public class MowerConfig
{
	[Serializable]
	public class Dynamics
	{
		/// <summary>
		/// Base top speed. OnPlayerLevelsDataChanged sets the live top speed to this value times
		/// the level's mower scale.
		/// </summary>
		public float _maxSpeedMph;
		public float _maxReverseSpeedMph;
		public Vector2 _accelFromStopSpeedTimeSample;
		public Vector2 _brakeToStopSpeedTimeSample;
		public Vector2 _coastToStopSpeedTimeSample;
		public float _forwardReverseDelayTime;
		/// <summary>
		/// x is the turn speed in mph and y the turn radius in metres, as GetMowerHandling reads
		/// them.
		/// </summary>
		public Vector2 _turnSpeedRadiusSample;
		public float _minTurnRadius;
		public Vector2 _turnAccelSpeedTimeSample;
		public Vector2 _turnDecelSpeedTimeSample;
		public float _brakeTurnExtra;
		public float _steerFullLockTime;
		public float _startSlipSpeed;
		public float _stopSlipSpeed;
		public float _onGroundTolerance;
		public float _wallCollisionTorqueArmLengthFull;
		public float _wallCollisionTorqueArmLengthMin;
		public float _groundBumpTorqueArmLength;
		public float _wheelBumpImpulseScale;
		public float _tailBumpImpulseScale;
		public RollingParticle.WallCollisionParams _wallCollisionParams = new RollingParticle.WallCollisionParams();

		/// <summary>
		/// Private and without SerializeField, so Unity does not serialize it; only code sets it,
		/// through the property.
		/// </summary>
		private float _frictionScaleCoeff;

		public float _pFrictionScaleCoeff
		{
			get { return _frictionScaleCoeff; }
			set { _frictionScaleCoeff = value; }
		}
	}

	public Dynamics _dynamics = new Dynamics();
}
