using UnityEngine;

/// <summary>
/// Maths helpers for the mower, the debris and the UI.
/// </summary>
public static class MathHelper
{
	private const string LOG_TAG = "[MathHelper] ";

	/// <summary>
	/// Maps x from [x0, x1] onto [y0, y1], not clamped. An empty range (x0 == x1) gives y0.
	/// </summary>
	public static float Lerp(float x0, float y0, float x1, float y1, float x)
	{
		if (x0 == x1)
		{
			return y0;
		}
		return y0 + (y1 - y0) * (x - x0) / (x1 - x0);
	}

	/// <summary>
	/// v less its part along dir.
	/// </summary>
	public static Vector3 ClipVector3(Vector3 v, Vector3 dir)
	{
		float lengthSq = dir.sqrMagnitude;
		if (lengthSq == 0.0f)
		{
			return v;
		}
		return v - dir * (Vector3.Dot(v, dir) / lengthSq);
	}

	public static Vector3 RotateVector3(Vector3 v, Vector3 axis, float radians)
	{
		return Quaternion.AngleAxis(radians * Mathf.Rad2Deg, axis) * v;
	}

	public static bool ApproxEquals(Vector3 a, Vector3 b, float tolerance)
	{
		return (a - b).sqrMagnitude <= tolerance * tolerance;
	}

	/// <summary>
	/// True, with an error logged under the name, when any of the values is NaN.
	/// </summary>
	public static bool DebugIsAnyNaN(string name, float x, float y, float z)
	{
		if (float.IsNaN(x) || float.IsNaN(y) || float.IsNaN(z))
		{
			Debug.LogError(LOG_TAG + name + " is NaN: (" + x + ", " + y + ", " + z + ")");
			return true;
		}
		return false;
	}

	public static void InvertTransform(Vector3 position, Quaternion rotation, out Vector3 invPosition, out Quaternion invRotation)
	{
		invRotation = Quaternion.Inverse(rotation);
		invPosition = invRotation * -position;
	}

	/// <summary>
	/// The transform b applied inside a: a's position plus b's rotated by a, and a's rotation then b's.
	/// </summary>
	public static void CombineTransforms(Vector3 aPosition, Quaternion aRotation, Vector3 bPosition, Quaternion bRotation,
		out Vector3 position, out Quaternion rotation)
	{
		position = aPosition + aRotation * bPosition;
		rotation = aRotation * bRotation;
	}

	/// <summary>
	/// One step of a damped spring pulling value to zero. The per-step spring and damping factors
	/// (spring * dt, damping * dt) are clamped to [min, max], so a long step cannot overshoot.
	/// </summary>
	public static void StepSpring(ref float value, ref float velocity, float spring, float damping, float min, float max, float dt)
	{
		float springStep = Mathf.Clamp(spring * dt, min, max);
		float dampingStep = Mathf.Clamp(damping * dt, min, max);
		velocity -= springStep * value + dampingStep * velocity;
		value += velocity * dt;
	}
}
