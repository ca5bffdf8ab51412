using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flat area of the ground bounded by a polygon edited in the scene, its points kept in the
/// object's local space. Radius widens its edge for collision.
/// </summary>
public class PolyArea : MonoBehaviour
{
	public struct Vertex
	{
		public Vector3 ScenePos;
	}

	public List<Vector3> _points = new List<Vector3>();
	public float _radius;

	public int NumVertices { get { return _points.Count; } }
	public float Radius { get { return _radius; } }

	/// <summary>
	/// The points in scene space, where the object now stands.
	/// </summary>
	public Vertex[] Vertices
	{
		get
		{
			Vertex[] vertices = new Vertex[_points.Count];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i].ScenePos = transform.TransformPoint(_points[i]);
			}
			return vertices;
		}
	}

	/// <summary>
	/// True when the point lies inside the polygon, seen from above (its height is ignored).
	/// </summary>
	public virtual bool DoesContainScenePoint(Vector3 point)
	{
		Vertex[] vertices = Vertices;
		bool isInside = false;
		for (int i = 0, j = vertices.Length - 1; i < vertices.Length; j = i++)
		{
			Vector3 a = vertices[i].ScenePos, b = vertices[j].ScenePos;
			if ((a.z > point.z) != (b.z > point.z) && point.x < a.x + (point.z - a.z) * (b.x - a.x) / (b.z - a.z))
			{
				isInside = !isInside;
			}
		}
		return isInside;
	}

	/// <summary>
	/// Cuts the polygon (seen from above; it may be concave, not self-crossing) into triangles by
	/// clipping ears, and hands each one's vertex indices to the callback.
	/// </summary>
	public void ProcessTriangles(Action<int, int, int> onTriangle)
	{
		List<int> remaining = new List<int>();
		for (int i = 0; i < _points.Count; i++) remaining.Add(i);
		float winding = 0.0f;
		for (int i = 0, j = _points.Count - 1; i < _points.Count; j = i++)
		{
			winding += Cross(_points[j], _points[i]);
		}

		while (remaining.Count >= 3)
		{
			bool isClipped = false;
			for (int i = 0; i < remaining.Count && !isClipped; i++)
			{
				int prev = remaining[(i + remaining.Count - 1) % remaining.Count], curr = remaining[i], next = remaining[(i + 1) % remaining.Count];
				if (IsEar(prev, curr, next, winding, remaining))
				{
					onTriangle(prev, curr, next);
					remaining.RemoveAt(i);
					isClipped = true;
				}
			}
			// Only a degenerate polygon has no ear: the rest is left out.
			if (!isClipped) break;
		}
	}

	private bool IsEar(int prev, int curr, int next, float winding, List<int> remaining)
	{
		Vector3 a = _points[prev], b = _points[curr], c = _points[next];
		if (Cross(b - a, c - b) * winding <= 0.0f) return false;
		foreach (int other in remaining)
		{
			if (other == prev || other == curr || other == next) continue;
			Vector3 p = _points[other];
			if (Cross(b - a, p - a) * winding > 0.0f && Cross(c - b, p - b) * winding > 0.0f && Cross(a - c, p - c) * winding > 0.0f)
			{
				return false;
			}
		}
		return true;
	}

	private static float Cross(Vector3 a, Vector3 b)
	{
		return a.x * b.z - a.z * b.x;
	}
}
