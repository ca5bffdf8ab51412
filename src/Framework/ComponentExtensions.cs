using System;
using UnityEngine;

/// <summary>
/// EnsureComponent: the component of that type on the object, added when there is none.
/// </summary>
public static class ComponentExtensions
{
	public static T EnsureComponent<T>(this Component component, Action<T> onAdded = null) where T : Component
	{
		return component.gameObject.EnsureComponent<T>(onAdded);
	}

	/// <summary>
	/// onAdded is called only when the component had to be added.
	/// </summary>
	public static T EnsureComponent<T>(this GameObject gameObject, Action<T> onAdded = null) where T : Component
	{
		T existing = gameObject.GetComponent<T>();
		if (existing != null)
		{
			return existing;
		}
		T added = gameObject.AddComponent<T>();
		if (onAdded != null)
		{
			onAdded(added);
		}
		return added;
	}
}
