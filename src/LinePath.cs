using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Path of points edited in the scene, kept in the object's local space. A 2D path lies flat on the
/// ground; a closed one joins its last point back to its first. Radius thickens it for collision.
/// </summary>
public class LinePath : MonoBehaviour
{
	public struct Vertex
	{
		public Vector3 ScenePos;
	}

	public List<Vector3> _points = new List<Vector3>();
	public bool _is2d = true;
	public bool _isClosed;
	public float _radius;

	public bool Is2d { get { return _is2d; } }
	public bool IsClosed { get { return _isClosed; } }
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
}
