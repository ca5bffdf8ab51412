using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the initialisation of every InitialisationObject, in the order they woke: each is started
/// once, then stepped every frame until it reports FINISHED, before the next one starts, so a
/// manager can rely on those before it. Objects that wake later (a garden scene's) are run when
/// they appear. Survives scene loads.
/// </summary>
public class InitialisationRunner : MonoBehaviour
{
	private const string LOG_TAG = "[InitialisationRunner] ";

	private static InitialisationRunner _instance;

	private readonly HashSet<InitialisationObject> _started = new HashSet<InitialisationObject>();
	private readonly HashSet<InitialisationObject> _finished = new HashSet<InitialisationObject>();

	public static InitialisationRunner _pInstance
	{
		get { return _instance; }
	}

	/// <summary>
	/// True once every live InitialisationObject has finished.
	/// </summary>
	public bool _pIsFinished
	{
		get { return CountFinished() == InitialisationObject._pObjects.Count; }
	}

	/// <summary>
	/// The fraction of live InitialisationObjects that have finished, for the loading screens.
	/// </summary>
	public float _pProgress
	{
		get
		{
			int count = InitialisationObject._pObjects.Count;
			return count > 0 ? (float)CountFinished() / count : 1.0f;
		}
	}

	private void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void Update()
	{
		Step();
	}

	/// <summary>
	/// Starts and steps the objects in order, stopping at the first that has not finished.
	/// </summary>
	public void Step()
	{
		InitialisationObject[] objects = InitialisationObject._pObjects.ToArray();
		foreach (InitialisationObject obj in objects)
		{
			if (obj == null || _finished.Contains(obj))
			{
				continue;
			}
			if (_started.Add(obj))
			{
				Debug.Log(LOG_TAG + "Initialising " + obj.GetType().Name);
				obj.startInitialising();
			}
			if (obj.updateInitialisation() != InitialisationState.FINISHED)
			{
				return;
			}
			_finished.Add(obj);
		}
	}

	private int CountFinished()
	{
		_started.RemoveWhere(o => o == null);
		_finished.RemoveWhere(o => o == null);
		return _finished.Count;
	}
}
