using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the managers that need initialising. Each live instance is listed from Awake until
/// OnDestroy; the InitialisationRunner starts each one and steps it until it reports FINISHED.
/// </summary>
public abstract class InitialisationObject : MonoBehaviour
{
	private static readonly List<InitialisationObject> _objects = new List<InitialisationObject>();

	protected InitialisationState _currentState = InitialisationState.WAITING_TO_START;

	/// <summary>
	/// The live instances, in the order they woke.
	/// </summary>
	public static List<InitialisationObject> _pObjects
	{
		get { return _objects; }
	}

	protected virtual void Awake()
	{
		if (!_objects.Contains(this))
		{
			_objects.Add(this);
		}
	}

	protected virtual void OnDestroy()
	{
		_objects.Remove(this);
	}

	/// <summary>
	/// Begins initialising. An object with nothing to do is finished at once.
	/// </summary>
	public virtual void startInitialising()
	{
		_currentState = InitialisationState.FINISHED;
	}

	/// <summary>
	/// Steps an initialisation that takes more than one frame, and gives the state after the step.
	/// </summary>
	public virtual InitialisationState updateInitialisation()
	{
		return _currentState;
	}
}
