using UnityEngine;

/// <summary>
/// The grass of the garden's lawn (the PolyArea beside it), as a grid of square cells of _cellSize
/// metres, each holding its area of grass. While a mission plays, the mower's blade cuts the cells
/// under it (within the blade's radius of the mower) and the grass cut is reported through
/// GameplayEvents._pGrassCollected. ResetGrass grows it all back.
/// </summary>
public class GrassManager : MonoBehaviour
{
	private static GrassManager _instance;
	private static bool _doUpdates = true;

	public float _cellSize = 0.5f;

	private PolyArea _area;
	private Vector3 _origin;
	private int _numX;
	private int _numZ;
	private bool[,] _hasGrass;
	private bool[,] _isCut;
	private float _totalGrass;

	public static GrassManager Instance { get { return _instance; } }

	/// <summary>
	/// While off, no grass is cut (a debug option).
	/// </summary>
	public static bool DoUpdates
	{
		get { return _doUpdates; }
		set { _doUpdates = value; }
	}

	/// <summary>
	/// All the grass of the lawn, in square metres.
	/// </summary>
	public float _pTotalGrass
	{
		get
		{
			BuildCells();
			return _totalGrass;
		}
	}

	void Awake()
	{
		_area = GetComponent<PolyArea>();
	}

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

	public void ResetGrass()
	{
		BuildCells();
		_isCut = new bool[_numX, _numZ];
	}

	/// <summary>
	/// Lays the grid over the lawn once its area can be asked (the garden has initialised it).
	/// </summary>
	private void BuildCells()
	{
		if (_hasGrass != null || _area == null || _area.NumVertices == 0)
		{
			return;
		}
		PolyArea.Vertex[] vertices = _area.Vertices;
		Vector3 min = vertices[0].ScenePos, max = vertices[0].ScenePos;
		foreach (PolyArea.Vertex vertex in vertices)
		{
			min = new Vector3(Mathf.Min(min.x, vertex.ScenePos.x), 0.0f, Mathf.Min(min.z, vertex.ScenePos.z));
			max = new Vector3(Mathf.Max(max.x, vertex.ScenePos.x), 0.0f, Mathf.Max(max.z, vertex.ScenePos.z));
		}
		_origin = min;
		_numX = Mathf.CeilToInt((max.x - min.x) / _cellSize);
		_numZ = Mathf.CeilToInt((max.z - min.z) / _cellSize);
		_hasGrass = new bool[_numX, _numZ];
		_isCut = new bool[_numX, _numZ];
		_totalGrass = 0.0f;
		for (int x = 0; x < _numX; x++)
		{
			for (int z = 0; z < _numZ; z++)
			{
				_hasGrass[x, z] = _area.DoesContainScenePoint(CellCentre(x, z));
				if (_hasGrass[x, z])
				{
					_totalGrass += _cellSize * _cellSize;
				}
			}
		}
	}

	private Vector3 CellCentre(int x, int z)
	{
		return _origin + new Vector3((x + 0.5f) * _cellSize, 0.0f, (z + 0.5f) * _cellSize);
	}

	void FixedUpdate()
	{
		MowerFacade mower = Facades<MowerFacade>.Instance;
		if (!_doUpdates || _hasGrass == null || mower == null || MissionManager._pInstance == null || !MissionManager._pInstance._pIsMissionPlaying)
		{
			return;
		}

		float cut = CutGrass(mower._pMowerPosition, mower._pVortexRadius);
		if (cut > 0.0f)
		{
			GameplayEvents._pGrassCollected.OnEvent(cut, Time.fixedDeltaTime);
		}
	}

	/// <summary>
	/// Cuts the uncut cells whose centres lie within radius of the point; returns the grass cut.
	/// </summary>
	private float CutGrass(Vector3 centre, float radius)
	{
		int x0 = Mathf.Max(0, Mathf.FloorToInt((centre.x - radius - _origin.x) / _cellSize));
		int x1 = Mathf.Min(_numX - 1, Mathf.FloorToInt((centre.x + radius - _origin.x) / _cellSize));
		int z0 = Mathf.Max(0, Mathf.FloorToInt((centre.z - radius - _origin.z) / _cellSize));
		int z1 = Mathf.Min(_numZ - 1, Mathf.FloorToInt((centre.z + radius - _origin.z) / _cellSize));
		float cut = 0.0f;
		for (int x = x0; x <= x1; x++)
		{
			for (int z = z0; z <= z1; z++)
			{
				if (!_hasGrass[x, z] || _isCut[x, z])
				{
					continue;
				}
				Vector3 offset = CellCentre(x, z) - centre;
				offset.y = 0.0f;
				if (offset.magnitude <= radius)
				{
					_isCut[x, z] = true;
					cut += _cellSize * _cellSize;
				}
			}
		}
		return cut;
	}
}
