using UnityEngine;

/// <summary>
/// Fires the game's named sound triggers, 2D (interface) sounds and sounds in the world, each as a
/// one-shot on the manager's own source. It lasts across scene loads.
/// </summary>
public class SFXTriggerManager : MonoBehaviour
{
	private static SFXTriggerManager _instance;

	private AudioSource _source;

	public static SFXTriggerManager Instance
	{
		get { return _instance; }
	}

	private void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
		_source = gameObject.EnsureComponent<AudioSource>();
		_source.playOnAwake = false;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void Fire2d(string triggerName)
	{
		Fire(triggerName);
	}

	public void Fire(string triggerName)
	{
		if (GameDefines.GlobalDefines.IS_MUTE)
		{
			return;
		}
		_source.clip = SoundManager.Load(triggerName);
		_source.Play();
	}
}
