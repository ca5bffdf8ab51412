// Stand-in for the Unity engine (UnityEngine.Plane): the points p with Dot(normal, p) + distance == 0.
namespace UnityEngine
{
	public struct Plane
	{
		Vector3 _normal;
		float _distance;

		public Plane(Vector3 inNormal, float d)
		{
			_normal = inNormal.normalized;
			_distance = d;
		}

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			_normal = inNormal.normalized;
			_distance = -Vector3.Dot(_normal, inPoint);
		}

		public Vector3 normal { get { return _normal; } set { _normal = value; } }
		public float distance { get { return _distance; } set { _distance = value; } }

		public float GetDistanceToPoint(Vector3 p)
		{
			return Vector3.Dot(_normal, p) + _distance;
		}
	}
}
