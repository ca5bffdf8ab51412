// Stand-in for the Unity engine (UnityEngine.Camera): the projection maths between world, viewport and
// screen space, with nothing drawn.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60.0f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000.0f;
		public bool orthographic;
		public float orthographicSize = 5.0f;

		/// <summary>
		/// The active camera tagged MainCamera, else the first active camera.
		/// </summary>
		public static Camera main
		{
			get
			{
				Object[] cameras = FindObjectsOfType(typeof(Camera));
				foreach (Camera c in cameras)
					if (c.tag == "MainCamera")
						return c;
				// Falls back to the first active camera when none is tagged MainCamera. Unity's
				// Camera.main gives null in that case.
				return cameras.Length > 0 ? (Camera)cameras[0] : null;
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 q = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = orthographic ? orthographicSize : q.z * TanHalfFov;
			float halfW = halfH * aspect;
			return new Vector3(q.x / halfW * 0.5f + 0.5f, q.y / halfH * 0.5f + 0.5f, q.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfH = orthographic ? orthographicSize : position.z * TanHalfFov;
			float halfW = halfH * aspect;
			Vector3 q = new Vector3((position.x - 0.5f) * 2.0f * halfW, (position.y - 0.5f) * 2.0f * halfH, position.z);
			return transform.position + transform.rotation * q;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}
	}

	public static class GeometryUtility
	{
		/// <summary>
		/// The six planes of a camera's view, normals pointing inwards: left, right, bottom, top, near, far.
		/// </summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			float ty = camera.orthographic ? 0.0f : (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float tx = ty * camera.aspect;
			float ox = camera.orthographic ? camera.orthographicSize * camera.aspect : 0.0f;
			float oy = camera.orthographic ? camera.orthographicSize : 0.0f;
			Vector3[] normals =
			{
				new Vector3(1, 0, tx), new Vector3(-1, 0, tx), new Vector3(0, 1, ty), new Vector3(0, -1, ty),
				new Vector3(0, 0, 1), new Vector3(0, 0, -1)
			};
			Vector3[] points =
			{
				new Vector3(-ox, 0, 0), new Vector3(ox, 0, 0), new Vector3(0, -oy, 0), new Vector3(0, oy, 0),
				new Vector3(0, 0, camera.nearClipPlane), new Vector3(0, 0, camera.farClipPlane)
			};
			Plane[] planes = new Plane[6];
			Transform t = camera.transform;
			for (int i = 0; i < 6; i++)
				planes[i] = new Plane(t.rotation * normals[i], t.position + t.rotation * points[i]);
			return planes;
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				float r = Math.Abs(n.x) * bounds.extents.x + Math.Abs(n.y) * bounds.extents.y + Math.Abs(n.z) * bounds.extents.z;
				if (p.GetDistanceToPoint(bounds.center) < -r)
					return false;
			}
			return true;
		}
	}
}
