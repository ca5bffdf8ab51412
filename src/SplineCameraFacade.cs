using UnityEngine;

/// <summary>
/// Moves the garden's camera on set paths: the intro camera flies along a named LinePath (a child of
/// this object) over _introDuration seconds, and the orbit camera circles a point for a number of
/// turns. Both run on the game's clock and count as finished once their time is up.
/// </summary>
public class SplineCameraFacade : MonoBehaviour
{
	private static SplineCameraFacade _instance;

	public Camera _camera;
	public float _introDuration = 3.0f;
	public float _orbitHeight = 4.0f;

	private LinePath _currentSpline;
	private bool _isIntroPlaying;
	private float _introTimer;

	private bool _isOrbiting;
	private Camera _orbitCamera;
	private Vector3 _orbitCentre;
	private float _orbitRadius;
	private float _orbitSpeed;
	private float _orbitDuration;
	private float _orbitTimer;

	public static SplineCameraFacade Instance { get { return _instance; } }

	void OnEnable()
	{
		_instance = this;
	}

	void OnDisable()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	void LateUpdate()
	{
		float dt = Time.deltaTime;
		if (_isIntroPlaying)
		{
			_introTimer += dt;
			if (_currentSpline != null && _camera != null)
			{
				_camera.transform.position = PointOnPath(_currentSpline, Mathf.Clamp01(_introTimer / _introDuration));
			}
		}
		if (_isOrbiting)
		{
			_orbitTimer += dt;
			if (_orbitCamera != null)
			{
				float angle = 2.0f * Mathf.PI * _orbitSpeed * _orbitTimer;
				_orbitCamera.transform.position = _orbitCentre + new Vector3(_orbitRadius * Mathf.Sin(angle), _orbitHeight, -_orbitRadius * Mathf.Cos(angle));
				_orbitCamera.transform.rotation = Quaternion.Euler(Mathf.Atan2(_orbitHeight, _orbitRadius) * Mathf.Rad2Deg, -angle * Mathf.Rad2Deg, 0.0f);
			}
		}
	}

	#region Intro camera

	public void SetCurrentSpline(string splineId)
	{
		_currentSpline = null;
		foreach (LinePath path in GetComponentsInChildren<LinePath>(true))
		{
			if (path.name == splineId)
			{
				_currentSpline = path;
			}
		}
		if (_currentSpline == null)
		{
			Debug.LogWarning("[SplineCameraFacade] No camera path named " + splineId);
		}
	}

	public void PlayIntroCam()
	{
		_isIntroPlaying = true;
		_introTimer = 0.0f;
	}

	public bool IsFinished()
	{
		return !_isIntroPlaying || _introTimer >= _introDuration;
	}

	public void StopIntroCam()
	{
		_isIntroPlaying = false;
	}

	#endregion

	#region Orbit camera

	/// <summary>
	/// Circles the camera round centre at radius, speed turns a second, for the given turns.
	/// </summary>
	public void playOrbitCam(Vector3 centre, float radius, float speed, int turns, Camera camera)
	{
		_isOrbiting = true;
		_orbitCentre = centre;
		_orbitRadius = radius;
		_orbitSpeed = speed;
		_orbitDuration = speed > 0.0f ? turns / speed : 0.0f;
		_orbitTimer = 0.0f;
		_orbitCamera = camera;
	}

	public bool isOrbiting()
	{
		return _isOrbiting;
	}

	public bool isOrbitFinished()
	{
		return _orbitTimer >= _orbitDuration;
	}

	public void stopOrbitCam()
	{
		_isOrbiting = false;
	}

	#endregion

	/// <summary>
	/// The point at fraction t of the path's length.
	/// </summary>
	private static Vector3 PointOnPath(LinePath path, float t)
	{
		LinePath.Vertex[] vertices = path.Vertices;
		if (vertices.Length == 0)
		{
			return path.transform.position;
		}
		float length = 0.0f;
		for (int i = 1; i < vertices.Length; i++)
		{
			length += (vertices[i].ScenePos - vertices[i - 1].ScenePos).magnitude;
		}
		float along = t * length;
		for (int i = 1; i < vertices.Length; i++)
		{
			float segment = (vertices[i].ScenePos - vertices[i - 1].ScenePos).magnitude;
			if (along <= segment && segment > 0.0f)
			{
				return Vector3.Lerp(vertices[i - 1].ScenePos, vertices[i].ScenePos, along / segment);
			}
			along -= segment;
		}
		return vertices[vertices.Length - 1].ScenePos;
	}
}
