/*
 * Adds GUI sound helpers and null-tolerant label setters to ScreenBase. PlaySound fires at once
 * when delay is zero; otherwise it queues the sound, and Update counts it down and fires it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectScreenBase : ScreenBase
{
	class SoundPlayDelay
	{
		public string soundName;
		public float currentTime;
	}
	List<SoundPlayDelay> delayedSounds = new List<SoundPlayDelay>();
	

	protected override void Update()
	{
		base.Update();

		var delayedCount = delayedSounds.Count;

		// The loop stops after one removal because Remove shifts the list and delayedCount is
		// stale, so at most one delayed sound fires per frame.
		for (int i = 0; i < delayedCount; i++)
		{
			delayedSounds[i].currentTime -= RealTime.deltaTime;
			if (delayedSounds[i].currentTime <= 0)
			{
				SFXTriggerManager.Instance.Fire2d(delayedSounds[i].soundName);
				delayedSounds.Remove(delayedSounds[i]);
				break;
			}
		}
	}

	
	public void PlaySoundGUINext()
	{
		if (SFXTriggerManager.Instance == null)
			return;
		
		SFXTriggerManager.Instance.Fire2d("Gui_Press");
	}

	
	public void PlaySoundGUIBack()
	{
		if (SFXTriggerManager.Instance == null)
			return;
		
		SFXTriggerManager.Instance.Fire2d("Gui_Back");
	}

	// add sounds from the gui
	public void PlaySound(string soundName, float delay = 0)
	{
		if(SFXTriggerManager.Instance == null)
			return;		
		
		// Only an exact zero plays immediately; any other delay, even a negative one, is queued
		// and fires on the next Update.
		if(delay == 0)
			SFXTriggerManager.Instance.Fire2d(soundName);
		else
		{
			SoundPlayDelay newSound = new SoundPlayDelay();
			newSound.currentTime = delay;
			newSound.soundName = soundName;
			delayedSounds.Add(newSound);
		}

	}
	/// <summary>
	/// Looks up the localised string and passes it through SetText, so a null label is ignored.
	/// </summary>
	public static void SetLocalText(UILabel obj, string path)
	{
		SetText(obj, LocalisationFacade.Instance.GetString(path));
	}

	public static void SetText(UILabel obj, string text)
	{
		if (obj != null)
		{
			obj.text = text;
		}
	}
}
