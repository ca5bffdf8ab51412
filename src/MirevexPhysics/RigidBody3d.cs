using System;
using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// Rigid body integrated by hand: velocity and spin, damped toward rest at the lambda rates, move
	/// the pose each Update. A new body has infinite mass (it is not moved by impulses) until a mass
	/// is set.
	/// </summary>
	public class RigidBody3d
	{
		private float _invMass;
		private Vector3 _invInertia;
		private Vector3 _position;
		private Quaternion _rotation = Quaternion.identity;
		private Vector3 _velocity;
		private Vector3 _angularVelocity;
		private float _linearLambda;
		private float _angularLambda;

		public Vector3 Position { get { return _position; } set { _position = value; } }
		public Quaternion Rotation { get { return _rotation; } set { _rotation = value; } }
		public Vector3 Velocity { get { return _velocity; } set { _velocity = value; } }
		public Vector3 AngularVelocity { get { return _angularVelocity; } set { _angularVelocity = value; } }
		public float Mass { get { return _invMass > 0.0f ? 1.0f / _invMass : float.MaxValue; } }

		/// <summary>
		/// Damping rates: each second, velocity and spin fall by a factor of e^lambda.
		/// </summary>
		public float LinearLambda { set { _linearLambda = value; } }
		public float AngularLambda { set { _angularLambda = value; } }

		public void SetSphereMass(float mass, float radius)
		{
			float i = 0.4f * mass * radius * radius;
			SetMass(mass, new Vector3(i, i, i));
		}

		public void SetBoxMass(float mass, float sizeX, float sizeY, float sizeZ)
		{
			float k = mass / 12.0f;
			SetMass(mass, new Vector3(k * (sizeY * sizeY + sizeZ * sizeZ), k * (sizeX * sizeX + sizeZ * sizeZ), k * (sizeX * sizeX + sizeY * sizeY)));
		}

		/// <summary>
		/// A cylinder standing along the body's y axis.
		/// </summary>
		public void SetCylinderMass(float mass, float radius, float height)
		{
			float side = mass * (3.0f * radius * radius + height * height) / 12.0f;
			SetMass(mass, new Vector3(side, 0.5f * mass * radius * radius, side));
		}

		public void SetInfiniteMass()
		{
			_invMass = 0.0f;
			_invInertia = Vector3.zero;
		}

		public void ApplyAccel(Vector3 accel, float dt)
		{
			if (_invMass > 0.0f) _velocity += accel * dt;
		}

		public void ApplyForce(Vector3 force, float dt)
		{
			_velocity += force * (_invMass * dt);
		}

		public void ApplyImpulse(Vector3 impulse)
		{
			_velocity += impulse * _invMass;
		}

		public void Update(float dt)
		{
			_velocity *= (float)Math.Exp(-_linearLambda * dt);
			_angularVelocity *= (float)Math.Exp(-_angularLambda * dt);
			_position += _velocity * dt;

			float angle = _angularVelocity.magnitude * dt;
			if (angle > 0.0f)
			{
				_rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, _angularVelocity) * _rotation;
			}
		}

		/// <summary>
		/// Resolves a contact at one point. The normal points from b toward a; depth is how far they
		/// overlap, shared out by inverse mass to push them apart.
		/// </summary>
		public static void DoCollisionResponse(RigidBody3d a, RigidBody3d b, Vector3 normal, Vector3 position, float depth, float bounce, float friction)
		{
			Separate(a, b, normal, depth);
			ResolveImpulse(a, b, normal, position, bounce, friction);
		}

		/// <summary>
		/// As DoCollisionResponse over the first numPoints contact points, one impulse after another.
		/// </summary>
		public static void DoCollisionResponse2(RigidBody3d a, RigidBody3d b, Vector3 normal, Vector3[] points, int numPoints, float depth, float bounce, float friction)
		{
			Separate(a, b, normal, depth);
			for (int i = 0; i < numPoints; i++)
			{
				ResolveImpulse(a, b, normal, points[i], bounce, friction);
			}
		}

		private void SetMass(float mass, Vector3 inertia)
		{
			_invMass = mass > 0.0f ? 1.0f / mass : 0.0f;
			_invInertia = new Vector3(Invert(inertia.x), Invert(inertia.y), Invert(inertia.z));
		}

		private static float Invert(float value)
		{
			return value > 0.0f ? 1.0f / value : 0.0f;
		}

		private Vector3 InvInertiaWorld(Vector3 v)
		{
			Vector3 local = Quaternion.Inverse(_rotation) * v;
			return _rotation * Vector3.Scale(_invInertia, local);
		}

		private Vector3 PointVelocity(Vector3 offset)
		{
			return _velocity + Vector3.Cross(_angularVelocity, offset);
		}

		private void ApplyImpulseAt(Vector3 impulse, Vector3 offset)
		{
			_velocity += impulse * _invMass;
			_angularVelocity += InvInertiaWorld(Vector3.Cross(offset, impulse));
		}

		/// <summary>
		/// How hard the contact resists an impulse along dir: the inverse of its effective mass.
		/// </summary>
		private static float InvEffectiveMass(RigidBody3d a, Vector3 offsetA, RigidBody3d b, Vector3 offsetB, Vector3 dir)
		{
			return a._invMass + b._invMass
				+ Vector3.Dot(dir, Vector3.Cross(a.InvInertiaWorld(Vector3.Cross(offsetA, dir)), offsetA))
				+ Vector3.Dot(dir, Vector3.Cross(b.InvInertiaWorld(Vector3.Cross(offsetB, dir)), offsetB));
		}

		private static void Separate(RigidBody3d a, RigidBody3d b, Vector3 normal, float depth)
		{
			float invMassSum = a._invMass + b._invMass;
			if (invMassSum <= 0.0f || depth <= 0.0f) return;
			a._position += normal * (depth * a._invMass / invMassSum);
			b._position -= normal * (depth * b._invMass / invMassSum);
		}

		/// <summary>
		/// The normal impulse stops the approach at the point (with bounce); friction then takes off
		/// sliding speed, at most friction × the normal impulse.
		/// </summary>
		private static void ResolveImpulse(RigidBody3d a, RigidBody3d b, Vector3 normal, Vector3 position, float bounce, float friction)
		{
			Vector3 offsetA = position - a._position, offsetB = position - b._position;
			Vector3 relVel = a.PointVelocity(offsetA) - b.PointVelocity(offsetB);
			float normalSpeed = Vector3.Dot(relVel, normal);
			float invMassN = InvEffectiveMass(a, offsetA, b, offsetB, normal);
			if (normalSpeed >= 0.0f || invMassN <= 0.0f) return;

			float normalImpulse = -(1.0f + bounce) * normalSpeed / invMassN;
			a.ApplyImpulseAt(normalImpulse * normal, offsetA);
			b.ApplyImpulseAt(-normalImpulse * normal, offsetB);

			relVel = a.PointVelocity(offsetA) - b.PointVelocity(offsetB);
			Vector3 slide = relVel - Vector3.Dot(relVel, normal) * normal;
			float slideSpeed = slide.magnitude;
			if (slideSpeed <= 1e-6f || friction <= 0.0f) return;

			Vector3 tangent = slide / slideSpeed;
			float invMassT = InvEffectiveMass(a, offsetA, b, offsetB, tangent);
			if (invMassT <= 0.0f) return;
			float frictionImpulse = Mathf.Min(slideSpeed / invMassT, friction * normalImpulse);
			a.ApplyImpulseAt(-frictionImpulse * tangent, offsetA);
			b.ApplyImpulseAt(frictionImpulse * tangent, offsetB);
		}
	}
}
