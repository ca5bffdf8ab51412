using UnityEngine;
using MirevexPhysics;

/// <summary>
/// The 3D shape a loose garden object rests on the ground with: a sphere of SphereRadius, or (any
/// other shape) a box of half size Extents, centred on the object's body.
/// </summary>
public class GardenCollider3d : MonoBehaviour
{
	public ColliderShape _shape = ColliderShape.Sphere;
	public float _sphereRadius = 0.1f;
	public Vector3 _extents = new Vector3(0.1f, 0.1f, 0.1f);

	public ColliderShape Shape { get { return _shape; } }
	public float SphereRadius { get { return _sphereRadius; } }
	public Vector3 Extents { get { return _extents; } }

	/// <summary>
	/// The shape's lowest point when its body stands at pos, turned by rot.
	/// </summary>
	public Vector3 GetLowestPoint(Vector3 pos, Quaternion rot)
	{
		Vector3[] points = new Vector3[4];
		GetLowestPoints(pos, rot, points);
		return points[0];
	}

	/// <summary>
	/// Fills points with the shape's lowest points, lowest first (a sphere has one, a box its four
	/// lowest corners), and returns how many. points must hold at least four.
	/// </summary>
	public int GetLowestPoints(Vector3 pos, Quaternion rot, Vector3[] points)
	{
		if (_shape == ColliderShape.Sphere)
		{
			points[0] = pos + _sphereRadius * Vector3.down;
			return 1;
		}

		Vector3[] corners = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			Vector3 corner = new Vector3((i & 1) != 0 ? _extents.x : -_extents.x, (i & 2) != 0 ? _extents.y : -_extents.y, (i & 4) != 0 ? _extents.z : -_extents.z);
			corners[i] = pos + rot * corner;
		}
		System.Array.Sort(corners, (a, b) => a.y.CompareTo(b.y));
		for (int i = 0; i < 4; i++)
		{
			points[i] = corners[i];
		}
		return 4;
	}
}
