using UnityEngine;

/// <summary>
/// Shakes its object about its place for a while, then puts it back.
/// </summary>
public class BuzzElement : MonoBehaviour
{
	public float _amplitude = 5.0f;

	private float _timeLeft;
	private Vector3 _restPos;

	public void BuzzForSeconds(float seconds)
	{
		if (_timeLeft <= 0.0f)
			_restPos = transform.localPosition;
		_timeLeft = seconds;
	}

	void Update()
	{
		if (_timeLeft <= 0.0f)
			return;
		_timeLeft -= RealTime.deltaTime;
		transform.localPosition = _timeLeft > 0.0f
			? _restPos + new Vector3(Random.Range(-_amplitude, _amplitude), Random.Range(-_amplitude, _amplitude), 0)
			: _restPos;
	}
}
