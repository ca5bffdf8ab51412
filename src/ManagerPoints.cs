using UnityEngine;

/// <summary>
/// Keeps the mission's score. Cutting grass while a mission plays scores into a combo, whose
/// multiplier rises the longer the mowing goes on without a break; a break of COMBO_BREAK_TIME banks
/// the combo. When the session ends, the achieved goals' scores are added; the trophy adds its own.
/// A score game changer scales the points scored.
/// </summary>
public class ManagerPoints : MonoBehaviour
{
	private const string LOG_TAG = "[ManagerPoints] ";

	public const float POINTS_PER_GRASS = 10.0f;
	public const float COMBO_BREAK_TIME = 1.0f;
	public const float COMBO_STEP_TIME = 3.0f;
	public const int MAX_COMBO_MULTIPLIER = 5;

	private static ManagerPoints _instance;

	private float _bankedComboScore;
	private float _currentCombo;
	private float _bestCombo;
	private int _comboMultiplier = 1;
	private float _comboStartTime;
	private float _comboBreakTimer;
	private float _goalScore;
	private float _trophyScore;
	private float _pointsScale = 1.0f;
	private float _oldHighScore;
	private bool _isHighScoreAchieved;

	public static ManagerPoints _pInstance { get { return _instance; } }

	/// <summary>
	/// Combos banked so far.
	/// </summary>
	public float _pTotalComboScore { get { return _bankedComboScore * _pointsScale; } }

	/// <summary>
	/// Everything scored by playing: the banked combos and the one running.
	/// </summary>
	public float _pTotalGameplayScore { get { return (_bankedComboScore + _currentCombo) * _pointsScale; } }

	/// <summary>
	/// The mission's score: play, achieved goals and trophy.
	/// </summary>
	public float _pTotalMissionScore { get { return _pTotalGameplayScore + _goalScore * _pointsScale + _trophyScore; } }

	public float _pTrophyScore { get { return _trophyScore; } }

	/// <summary>
	/// The biggest single combo of the mission.
	/// </summary>
	public float _pBestComboScore { get { return Mathf.Max(_bestCombo, _currentCombo) * _pointsScale; } }

	void Awake()
	{
		_instance = this;
	}

	void OnEnable()
	{
		GameplayEvents._pGrassCollected._pCallbacks += OnGrassCollected;
		GameplayEvents._pMissionSessionEnded._pCallbacks += OnMissionSessionEnded;
	}

	void OnDisable()
	{
		GameplayEvents._pGrassCollected._pCallbacks -= OnGrassCollected;
		GameplayEvents._pMissionSessionEnded._pCallbacks -= OnMissionSessionEnded;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	void Update()
	{
		if (_currentCombo <= 0.0f)
		{
			return;
		}
		_comboBreakTimer += Time.deltaTime;
		if (_comboBreakTimer >= COMBO_BREAK_TIME)
		{
			BankCombo();
		}
	}

	/// <summary>
	/// Clears the scores for a new mission, and notes the high score to beat.
	/// </summary>
	public void OnLevelStart()
	{
		_bankedComboScore = _currentCombo = _bestCombo = 0.0f;
		_comboMultiplier = 1;
		_comboBreakTimer = 0.0f;
		_goalScore = _trophyScore = 0.0f;
		_pointsScale = 1.0f;
		_isHighScoreAchieved = false;
		_oldHighScore = playerProgressionFacade.Instance != null ? playerProgressionFacade.Instance._pCurrentMissionHighScore : 0.0f;
		RefreshHud();
	}

	public void MultiplyPointsScored(float multiplier)
	{
		_pointsScale *= multiplier;
		RefreshHud();
	}

	public void ScoreTrophyAchieved(int points)
	{
		_trophyScore += points;
	}

	private void OnGrassCollected(float grass, float dt)
	{
		if (MissionManager._pInstance == null || !MissionManager._pInstance._pIsMissionPlaying || grass <= 0.0f)
		{
			return;
		}

		if (_currentCombo <= 0.0f)
		{
			_comboStartTime = Time.time;
		}
		_comboBreakTimer = 0.0f;
		_comboMultiplier = Mathf.Min(MAX_COMBO_MULTIPLIER, 1 + (int)((Time.time - _comboStartTime) / COMBO_STEP_TIME));
		_currentCombo += grass * POINTS_PER_GRASS * _comboMultiplier;
		RefreshHud();
		CheckHighScore();
	}

	private void BankCombo()
	{
		_bestCombo = Mathf.Max(_bestCombo, _currentCombo);
		_bankedComboScore += _currentCombo;
		_currentCombo = 0.0f;
		_comboMultiplier = 1;
		_comboBreakTimer = 0.0f;
		RefreshHud();
		Screen_HUD.FlashScore();
	}

	/// <summary>
	/// The running combo is banked, and the achieved goals' scores counted, whenever the session
	/// ends (again after a game changer).
	/// </summary>
	private void OnMissionSessionEnded(MissionSession session)
	{
		if (_currentCombo > 0.0f)
		{
			BankCombo();
		}
		float goalScore = 0.0f;
		session.ForEachGoal(delegate(MissionGoal goal)
		{
			if (goal._pIsAchieved)
			{
				goalScore += goal._pScore;
			}
		}, false);
		_goalScore = goalScore;
		Debug.Log(LOG_TAG + "Mission score " + _pTotalMissionScore + " (play " + _pTotalGameplayScore + ", goals " + _goalScore + ")");
		CheckHighScore();
	}

	private void CheckHighScore()
	{
		if (!_isHighScoreAchieved && _pTotalMissionScore > _oldHighScore)
		{
			_isHighScoreAchieved = true;
			GameplayEvents._pMissionHighScoreAchieved.OnEvent(_pTotalMissionScore, _oldHighScore);
		}
	}

	private void RefreshHud()
	{
		Screen_HUD._pScoreTotal = _pTotalGameplayScore;
		Screen_HUD._pScoreCombo = _currentCombo * _pointsScale;
		Screen_HUD._pScoreMultip = _comboMultiplier;
	}
}
