using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// A touching pair of colliders in a CollisionWorld2d, seen from either side: the position is
	/// the deepest point on the other collider's surface, and the normal points from the other
	/// collider toward the one asking (the way it is pushed out).
	/// </summary>
	public class Contact2d
	{
		private Collider2d _colliderA;
		private Collider2d _colliderB;
		private Collision2d.Result _result = new Collision2d.Result();
		internal bool _isTouching;

		internal Contact2d(Collider2d colliderA, Collider2d colliderB)
		{
			_colliderA = colliderA;
			_colliderB = colliderB;
		}

		internal Collider2d _pColliderA { get { return _colliderA; } }
		internal Collider2d _pColliderB { get { return _colliderB; } }
		internal Collision2d.Result _pResult { get { return _result; } }

		public Collider2d GetOtherCollider(Collider2d collider)
		{
			return collider == _colliderA ? _colliderB : (collider == _colliderB ? _colliderA : null);
		}

		public Vector2 GetPosition(Collider2d collider)
		{
			return collider == _colliderA ? _result._pointB : _result._pointA;
		}

		public Vector2 GetNormal(Collider2d collider)
		{
			return collider == _colliderA ? -_result._normal : _result._normal;
		}
	}
}
