// Stand-in for the NGUI library's tweens (UITweener, TweenColor, EventDelegate): a tween runs on the
// stand-in's clock (unscaled, as NGUI's RealTime) and calls its onFinished delegates at the end.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	Callback _callback;
	public bool oneShot;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		_callback = call;
	}

	/// <summary>
	/// A delegate to a public method of a script, as a scene's button names its handler.
	/// </summary>
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		_callback = (Callback)Delegate.CreateDelegate(typeof(Callback), target, methodName);
	}

	public MonoBehaviour target { get { return _callback != null ? _callback.Target as MonoBehaviour : null; } }

	public string methodName { get { return _callback != null ? _callback.Method.Name : null; } }

	public static EventDelegate Add(List<EventDelegate> list, EventDelegate del, bool oneShot)
	{
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	/// <summary>
	/// Calls each delegate of the list, dropping the one-shot ones.
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate del in list.ToArray())
		{
			if (del.oneShot)
				list.Remove(del);
			if (del._callback != null)
				del._callback();
		}
	}
}

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1.0f;
	public int tweenGroup;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float _factor;

	public float tweenFactor { get { return _factor; } }

	public void ResetToBeginning()
	{
		_factor = 0.0f;
		OnUpdate(0.0f);
	}

	public void PlayForward()
	{
		enabled = true;
	}

	void Update()
	{
		_factor = duration > 0.0f ? Mathf.Clamp01(_factor + RealTime.deltaTime / duration) : 1.0f;
		OnUpdate(_factor);
		if (_factor >= 1.0f)
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	protected abstract void OnUpdate(float factor);
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float factor)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
			widget.color = Color.Lerp(from, to, factor);
	}
}
