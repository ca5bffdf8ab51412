using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// Per-surface properties filled from config by GardenMaterialManager.
/// </summary>
[Serializable]
public class GardenMaterial
{
	public GardenMaterialId _id;
	public GardenMaterialId Id
	{
		get {
			return _id;
		}
		set {
			_id = value;
		}
	}

	public float _friction;
	public float Friction
	{
		get { return _friction; }
		set { _friction = value; }
	}

	public float _drag;
	public float Drag
	{
		get { return _drag; }
		set { _drag = value; }
	}

	public GardenInfo.BumpSpec _bumpSpec = null;
	public GardenInfo.BumpSpec BumpSpec
	{
		get { return _bumpSpec; }
	}
}

/// <summary>
/// Store material properties and look-up them up via GardenMaterialId.
/// </summary>

[ExecuteInEditMode]
public class GardenMaterialManager : MonoBehaviour, ConfigData.ITarget
{
	#region " Privates "
	static GardenMaterialManager _instance = null;

	private ConfigFiles _configFiles = null;
	private bool _configuring = false;
	#endregion

	#region " Serialised "
	public GardenMaterial[] _materials;

	[Serializable]
	public class MaterialColourPair
	{
		public GardenMaterialId _materialId;
		public Color _colour;
	}
	public MaterialColourPair[] _materialColours;
	#endregion

	#region " Non-serialised "
	Dictionary<GardenMaterialId, GardenMaterial> _materialDict;
	Dictionary<GardenMaterialId, Color> _materialColourDict;
	#endregion

	#region " ITarget implementation "

	/// <summary>
	/// Called when a config value has been sucessfully read.
	/// </summary>
	/// <param name="path"> The path from prev Begin() call. </param>
	void ConfigData.ITarget.SetValue(ConfigData.IPath path, LitJson.JsonData valueData)
	{
		// Accepts only paths of the form materials/<index>/<field>. Anything else is ignored
		// quietly.
		if (path._pElements.Count < 3 || path._pElements[0] != "materials")
			return;

		int materialIndex;
		if (!Int32.TryParse(path._pElements[1], out materialIndex))
		{
			Debug.LogWarning("[GardenMaterialManager] Unexpected path: " + path._pFullPath, gameObject);
			return;
		}
		// The array must already have been sized by SetArrayLength, or every value is dropped with
		// a warning.
		if (_materials == null || materialIndex < 0 || materialIndex >= _materials.Length)
		{
			Debug.LogWarning("[GardenMaterialManager] Material index '" + materialIndex + "' out of range", gameObject);
			return;
		}

		switch (path._pElements[2])
		{
			case "name":
				ConfigData.ReadEnum<GardenMaterialId>(valueData, (value) => { _materials[materialIndex].Id = value; });
				break;

			case "friction":
				ConfigData.ReadFloat(valueData, (value) => { _materials[materialIndex].Friction = value; });
				break;

			case "drag":
				ConfigData.ReadFloat(valueData, (value) => { _materials[materialIndex].Drag = value; });
				break;

			case "bumps":
				// The rest of the path after the field is passed to the bump spec.
				_materials[materialIndex].BumpSpec.SetConfigValue(path.Subpath(3), valueData);
				break;
		}
	}

	/// <summary>
	/// Called when a config value is being queried.
	/// </summary>
	/// <param name="path"> The path from prev Begin() call. </param>
	/// <returns> The value to be written. </returns>
	LitJson.JsonData ConfigData.ITarget.GetValue(ConfigData.IPath path)
	{
		if (path._pElements.Count < 3 || path._pElements[0] != "materials")
			return null;

		int materialIndex;
		LitJson.JsonData result = null;

		if (!Int32.TryParse(path._pElements[1], out materialIndex))
		{
			Debug.LogWarning("[GardenMaterialManager] Unexpected path: " + path._pFullPath, gameObject);
			return null;
		}
		if (_materials == null || materialIndex < 0 || materialIndex >= _materials.Length)
		{
			Debug.LogWarning("[GardenMaterialManager] Material index '" + materialIndex + "' out of range", gameObject);
			return null;
		}

		switch (path._pElements[2])
		{
			case "name":
				result = new LitJson.JsonData(_materials[materialIndex].Id.ToString());
				break;
			case "friction":
				result = new LitJson.JsonData(_materials[materialIndex].Friction);
				break;
			case "drag":
				result = new LitJson.JsonData(_materials[materialIndex].Drag);
				break;
			case "bumps":
				result = _materials[materialIndex].BumpSpec.GetConfigValue(path.Subpath(3));
				break;
		}

		return result;
	}

	/// <summary>
	/// Called when an array needs to have its length initialised. This function should create/delete array elements
	///  as appropriate to achieve the desired length.
	/// </summary>
	/// <param name="path"> The path from prev Begin() call. </param>
	void ConfigData.ITarget.SetArrayLength(ConfigData.IPath path, int length)
	{
		switch (path._pFullPath)
		{
			case "materials":
				// Replaces the whole array, discarding serialized materials. Each entry gets a
				// fresh BumpSpec so that "bumps" values have somewhere to go.
				_materials = new GardenMaterial[length];
				for (int i = 0; i < length; ++i)
				{
					_materials[i] = new GardenMaterial();
					_materials[i]._bumpSpec = new GardenInfo.BumpSpec();
				}
				break;
		}
	}

	/// <summary>
	/// Called when the length of an array needs to be determined so enumeration can take place.
	/// </summary>
	/// <param name="path"> The path from prev Begin() call. </param>
	/// <returns> The array length that has been determined. If number of items is in doubt, return system max int value. </returns>
	int ConfigData.ITarget.GetArrayLength(ConfigData.IPath path)
	{
		int result = 0;

		switch (path._pFullPath)
		{
			case "materials":
				result = (_materials != null ? _materials.Length : 0);
				break;
		}

		return result;
	}

	/// <summary>
	/// Called when a begin to reading a config section.
	/// </summary>
	/// <param name="path"> The path from prev Begin() call. </param>
	void ConfigData.ITarget.BeginRead(ConfigData.IPath path)
	{
	}

	/// <summary>
	/// Called when an end to reading a config section.
	/// </summary>
	/// <param name="path"> The path from prev Begin() call. </param>
	void ConfigData.ITarget.EndRead(ConfigData.IPath path)
	{
	}

	/// <summary>
	/// Get self for path.
	/// </summary>
	ConfigData.ITarget ConfigData.ITarget.GetTarget(ConfigData.IPath path)
	{
		return this;
	}
	#endregion

	#region " Public properties "
	public static GardenMaterialManager Instance { get { return _instance; } }
	public static bool Exists { get { return _instance != null; } }

	int _numMaterials { get { return _materials != null ? _materials.Length : 0; } }
	#endregion

	#region " MonoBehaviour overridables "
	void Awake()
	{
		_configFiles = GetComponent<ConfigFiles>();
		_configFiles.Initialise();
	}

	void OnEnable()
	{
		// The first enabled instance wins. A later one warns but still builds its own
		// dictionaries.
		if (_instance == null)
		{
			_instance = this;
		}
		else
		{
			Debug.LogWarning("[GardenMaterialManager] Singleton instance already exists");
		}

		BuildDictionaries();

		// Try read config:
		if (!_configuring)
		{
			ReadConfig();
			_configuring = true;
		}
	}

	void OnDisable()
	{
		if (_configuring)
		{
			_configuring = false;
		}

		if (_instance == this)
		{
			_instance = null;
		}
	}
	#endregion

	#region " Public methods "
	public void Rebuild()
	{
		BuildDictionaries();
	}
	#endregion

	#region " Private methods "
	/// <summary>
	/// Call again after editing _materials or _materialColours, since lookups use the dictionaries,
	/// not the arrays.
	/// </summary>
	private void BuildDictionaries()
	{
		// Build lookup dictionary for speed, based on array:
		_materialDict = new Dictionary<GardenMaterialId, GardenMaterial>(_numMaterials);
		if (_materials != null)
		{
			foreach (GardenMaterial material in _materials)
			{
				// Materials with id Null are left out. On duplicate ids the later entry replaces
				// the earlier one.
				if (material.Id != GardenMaterialId.Null)
				{
					_materialDict[material.Id] = material;
				}
			}
		}

		// Build lookup dictionary for speed, based on array:
		_materialColourDict = new Dictionary<GardenMaterialId, Color>(_numMaterials);
		if (_materialColours != null)
		{
			foreach (MaterialColourPair pair in _materialColours)
			{
				_materialColourDict[pair._materialId] = pair._colour;
			}
		}
	}

	/// <summary> Retrieve material by id from dictionary. </summary>
	public GardenMaterial GetMaterial(GardenMaterialId materialId)
	{
		// Unknown ids return null, so callers must handle a missing material.
		return ((_materialDict != null) && _materialDict.ContainsKey(materialId)) ? _materialDict[materialId] : null;
	}

	/// <summary> Retrieve debug colour by id from dictionary. </summary>
	public Color GetMaterialColour(GardenMaterialId materialId)
	{
		// Unknown ids fall back to grey.
		return ((_materialColourDict != null) && _materialColourDict.ContainsKey(materialId)) ? _materialColourDict[materialId] : Color.grey;
	}

	#region " Config data "

	/// <summary>
	/// Values are read into the arrays first, then the dictionaries are rebuilt so lookups see
	/// them.
	/// </summary>
	private void ReadConfig()
	{
		if (_configFiles == null)
			return;

		// Get json data object:
		if (_configFiles._pDefaultConfigData == null)
			return;
		LitJson.JsonData json = _configFiles._pDefaultConfigData;

		// Read from json into this component:
		ConfigData.ReadConfig(this, json);

		// Rebuild dictionaries:
		BuildDictionaries();
	}

	private LitJson.JsonData WriteConfig()
	{
		Debug.Log("[GardenMaterialManager] Writing materials config");

		if (_configFiles == null)
		{
			Debug.LogWarning("[GardenMaterialManager] No config schema, so can't write config");
			return null;
		}

		return ConfigData.WriteConfig(this, _configFiles);
	}

	#endregion

	#endregion
}
