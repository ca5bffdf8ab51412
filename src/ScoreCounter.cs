using UnityEngine;

/// <summary>
/// Shows a score on its label, counting from the score shown to a new one over a given time.
/// </summary>
public class ScoreCounter : MonoBehaviour
{
	public UILabel _label;

	private float _shown;
	private float _from;
	private int _target;
	private float _time;
	private float _timer;

	/// <summary>
	/// Counts to the score over the seconds given; without isAnimate it is shown at once.
	/// </summary>
	public void SetScore(int score, float seconds, bool isAnimate = true)
	{
		_from = _shown;
		_target = score;
		_time = isAnimate ? seconds : 0.0f;
		_timer = 0.0f;
		Show();
	}

	void Update()
	{
		if (_shown != _target)
		{
			_timer += RealTime.deltaTime;
			Show();
		}
	}

	private void Show()
	{
		_shown = _time > 0.0f ? Mathf.Lerp(_from, _target, _timer / _time) : _target;
		if (_label != null)
			_label.text = Mathf.RoundToInt(_shown).ToString();
	}
}
