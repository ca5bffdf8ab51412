using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The initialisation hooks of a scene component, built in the component's constructor so that a
/// garden can find every target under its root and initialise them in its own order (GardenInfo).
/// </summary>
public class ManagedInitTarget
{
	private const string LOG_TAG = "[ManagedInitTarget] ";

	private static readonly List<ManagedInitTarget> _targets = new List<ManagedInitTarget>();

	private readonly MonoBehaviour _owner;
	private readonly Action _onPreInitialize;
	private readonly Action _onInitialize;
	private readonly Action _onPostInitialize;
	private readonly Action _onReset;

	public bool _pIsInitialized { get; set; }

	public ManagedInitTarget(MonoBehaviour owner, Action onPreInitialize, Action onInitialize, Action onPostInitialize, Action onReset)
	{
		_owner = owner;
		_onPreInitialize = onPreInitialize;
		_onInitialize = onInitialize;
		_onPostInitialize = onPostInitialize;
		_onReset = onReset;
		_targets.Add(this);
	}

	/// <summary>
	/// To be called from the owner's OnDestroy: the target is no longer found.
	/// </summary>
	public void OnDestroy()
	{
		_targets.Remove(this);
	}

	/// <summary>
	/// FULL runs the pre, main and post hooks; RESET runs the reset hook.
	/// </summary>
	public void Initialize(EManagedInitType type)
	{
		if (type == EManagedInitType.RESET)
		{
			Call(_onReset);
			return;
		}
		Call(_onPreInitialize);
		Call(_onInitialize);
		Call(_onPostInitialize);
	}

	public void SafeFullInitializeWrapper()
	{
		SafeInititialize(this, EManagedInitType.FULL);
	}

	/// <summary>
	/// Initialises a target, skipping a null or destroyed one; an exception is logged so that the
	/// other targets still initialise.
	/// </summary>
	public static void SafeInititialize(ManagedInitTarget target, EManagedInitType type)
	{
		if (target == null || target._owner == null)
		{
			return;
		}
		try
		{
			target.Initialize(type);
		}
		catch (Exception e)
		{
			Debug.LogError(LOG_TAG + "Failed to initialise " + target._owner.name + ": " + e);
		}
	}

	/// <summary>
	/// The targets whose owners are on the root or, when includeChildren is set, below it; owners
	/// on inactive objects only when includeInactive is set.
	/// </summary>
	public static ManagedInitTarget[] FindTargets(GameObject root, bool includeInactive, bool includeChildren)
	{
		List<ManagedInitTarget> found = new List<ManagedInitTarget>();
		if (root == null)
		{
			return found.ToArray();
		}
		foreach (ManagedInitTarget target in _targets)
		{
			if (target._owner == null || target._owner.gameObject == null
				|| (!includeInactive && !target._owner.gameObject.activeInHierarchy))
			{
				continue;
			}
			Transform t = target._owner.transform;
			if (t == root.transform || (includeChildren && IsBelow(t, root.transform)))
			{
				found.Add(target);
			}
		}
		return found.ToArray();
	}

	private static void Call(Action action)
	{
		if (action != null)
		{
			action();
		}
	}

	private static bool IsBelow(Transform t, Transform root)
	{
		for (Transform p = t.parent; p != null; p = p.parent)
		{
			if (p == root)
			{
				return true;
			}
		}
		return false;
	}
}
