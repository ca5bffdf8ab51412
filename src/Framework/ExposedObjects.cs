using System;
using UnityEngine;

/// <summary>
/// Named groups of scene objects that data can refer to by group id (a mission's game area, start
/// marker, pickups...). The scene sets the groups; the enabled instance is the one found.
/// </summary>
public class ExposedObjects : MonoBehaviour
{
	public interface IObjectList
	{
		int _pCount { get; }
		GameObject this[int index] { get; }
	}

	[Serializable]
	public class ObjectGroup : IObjectList
	{
		public string _id;
		public GameObject[] _objects;

		public int _pCount { get { return _objects != null ? _objects.Length : 0; } }
		public GameObject this[int index] { get { return _objects[index]; } }
	}

	private static ExposedObjects _instance;

	public ObjectGroup[] _groups;

	public static ExposedObjects _pInstance
	{
		get { return _instance; }
	}

	private void OnEnable()
	{
		_instance = this;
	}

	private void OnDisable()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// The group with that id, or null when there is none.
	/// </summary>
	public IObjectList FindObjects(string groupId)
	{
		if (_groups == null)
		{
			return null;
		}
		foreach (ObjectGroup group in _groups)
		{
			if (group != null && group._id == groupId)
			{
				return group;
			}
		}
		return null;
	}
}
