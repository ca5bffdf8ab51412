using UnityEngine;

/// <summary>
/// Makes its widget glow on and off: its alpha follows a slow wave.
/// </summary>
public class PeriodicGlow : MonoBehaviour
{
	public float _period = 1.0f;

	void Update()
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null && _period > 0.0f)
			widget.alpha = 0.5f + 0.5f * Mathf.Cos(RealTime.time * 2.0f * Mathf.PI / _period);
	}
}
