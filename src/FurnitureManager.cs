/*
 * Keeps a pool of item templates taken from this object's active MowerTailItem children and spawns
 * random copies of them on request. Awake fills the template list before anything can call
 * CreateRandomItem, and each spawned copy is appended to an instance list. Instance points at the
 * first enabled manager and is cleared only when that same manager is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

/* 
 * Furniture manager
 */
public class FurnitureManager : MonoBehaviour
{
	#region Static Variables
	private static FurnitureManager _instance = null;
	#endregion

	#region Instance Variables
	private List<GameObject> _itemPrefabs;
	private List<GameObject> _itemInstances;
	#endregion

	#region Static Properties
	public static FurnitureManager Instance { get { return FurnitureManager._instance; } }
	public static bool Exists { get { return (FurnitureManager._instance != null); } }
	#endregion

	#region Instance Properties
	private int _numItemPrefabs { get { return (_itemPrefabs != null) ? _itemPrefabs.Count : 0; } }
	private int _numItemInstances { get { return (_itemInstances != null) ? _itemInstances.Count : 0; } }
	#endregion

	#region General implementation
	private void Awake()
	{
		_itemPrefabs = new List<GameObject>();
		AddChildItemPrefabs();

		_itemInstances = new List<GameObject>();
	}

	private void OnEnable()
	{
		// A second enabled manager does not replace the first one, so it cannot be reached through
		// Instance.
		if (_instance == null)
		{
			_instance = this;
		}
	}

	private void OnDisable()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
	#endregion

	#region Item prefabs & instances
	private void AddChildItemPrefabs()
	{
		// The false argument skips inactive children, and the search also covers this object's own
		// components.
		MowerTailItem[] itemPrefabs = GetComponentsInChildren<MowerTailItem>(false);
		if (itemPrefabs != null)
		{
			foreach (MowerTailItem curr in itemPrefabs)
			{
				if (curr != null)
				{
					_itemPrefabs.Add(curr.gameObject);
				}
			}
		}
	}

	public GameObject CreateRandomItem(Vector3 pos, Quaternion rot)
	{
		GameObject itemInstance = null;

		if (_numItemPrefabs > 0)
		{
			// Random.Range with int bounds excludes the maximum, so three templates give an index
			// of 0, 1 or 2.
			GameObject itemPrefab = _itemPrefabs[ Random.Range(0, _numItemPrefabs) ];
			if (itemPrefab != null)
			{
				itemInstance = GameObject.Instantiate(itemPrefab, pos, rot) as GameObject;
				if (itemInstance != null)
				{
					if (itemInstance.GetComponent<MowerTailItem>() == null)
					{
						Debug.LogWarning("[FurnitureManager] prefab " + itemPrefab.ToString() + " does not have a MowerTailItem component");
					}

					if (_itemInstances != null)
					{
						_itemInstances.Add(itemInstance);
					}
				}
			}
		}

		return itemInstance;
	}
	#endregion

}
