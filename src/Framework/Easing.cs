using UnityEngine;

/// <summary>
/// Easing curves: a value moved from one end to the other over a duration.
/// </summary>
public static class Easing
{
	public enum EaseType
	{
		InCubic,
		OutCubic,
		QuintInOut
	}

	/// <summary>
	/// The value at time t of a move from 'from' to 'to' lasting duration; t is held to the move.
	/// </summary>
	public static float Ease(EaseType type, float t, float duration, float from, float to)
	{
		float p = duration > 0.0f ? Mathf.Clamp01(t / duration) : 1.0f;
		float eased;
		switch (type)
		{
			case EaseType.InCubic:
				eased = p * p * p;
				break;
			case EaseType.OutCubic:
				float q = p - 1.0f;
				eased = q * q * q + 1.0f;
				break;
			case EaseType.QuintInOut:
			default:
				if (p < 0.5f)
				{
					eased = 16.0f * p * p * p * p * p;
				}
				else
				{
					float r = p - 1.0f;
					eased = 16.0f * r * r * r * r * r + 1.0f;
				}
				break;
		}
		return from + (to - from) * eased;
	}
}
