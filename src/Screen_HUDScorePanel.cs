/*
 * Shows the HUD score total, combo and multiplier, and pulses the total's scale to flash it. It
 * also shows a high-score tag when the mission high-score event fires. The event is subscribed in
 * Awake and unsubscribed in OnDestroy. The flash timer advances in FixedUpdate, and OnShowScreen
 * hides the tag and cancels any flash.
 */
using UnityEngine;
using System.Globalization;

public class Screen_HUDScorePanel : MonoBehaviour 
{
	const int SCORE_FLASH_COUNT = 2;
	const float SCORE_FLASH_PERIOD = 0.25f;
	const float SCORE_FLASH_SCALE = 1.5f;

	public UILabel _labelScoreTotal;
	public UILabel _labelScoreCombo;
	public UILabel _labelScoreMultiplier;

	public UIWidget _labelHiscoreTag;
	
	float _scoreTotal;
	float _scoreCombo;
	float _scoreMultiplier;
	int _scoreFlashCount;
	float _scoreFlashTimer;

	public float _pScoreTotal
	{
		get{ return _scoreTotal; }
		set{ SetScoreTotal(value); }
	}

	void Awake()
	{
		GameplayEvents._pMissionHighScoreAchieved._pCallbacks += OnHiscore;
	}

	void OnDestroy()
	{
		GameplayEvents._pMissionHighScoreAchieved._pCallbacks -= OnHiscore;
	}

	void FixedUpdate()
	{
		UpdateScoreFlash(Time.fixedDeltaTime);
	}

	void SetScoreTotal(float score)
	{
		// An equal non-zero score is skipped, but zero is always rewritten, so resetting to 0
		// refreshes the label even if it already held 0.
		if(_scoreTotal == score && score != 0)
		{
			return;
		}
		
		_scoreTotal = score;

		if(_labelScoreTotal != null)
		{
			int roundedScore = Mathf.RoundToInt(_scoreTotal);
			// With invariant "N0", 1234.6 rounds to 1235 and shows as "1,235".
			_labelScoreTotal.text = roundedScore.ToString("N0", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Calling again during a flash only restores the count to SCORE_FLASH_COUNT. The timer and
	/// colour carry on.
	/// </summary>
	public void FlashScore()
	{
		if(_scoreFlashCount == 0)
		{
			BeginScoreFlash();
		}
		
		_scoreFlashCount = SCORE_FLASH_COUNT;
	}

	void BeginScoreFlash()
	{
		_scoreFlashTimer = 0.0f;

		if(_labelScoreTotal != null)
		{
			_labelScoreTotal.color = Color.yellow;
			_labelScoreTotal.transform.localScale = Vector3.one;
		}
	}

	void EndScoreFlash()
	{
		_scoreFlashCount = 0;
		_scoreFlashTimer = 0.0f;
		
		if(_labelScoreTotal != null)
		{
			_labelScoreTotal.color = Color.white;
			_labelScoreTotal.transform.localScale = Vector3.one;
		}
	}

	void UpdateScoreFlash(float dt)
	{
		if(_scoreFlashCount == 0)
		{
			return;
		}
		
		_scoreFlashTimer += dt;
		
		// A loop rather than an if, so a long step can use up several periods at once.
		while(_scoreFlashTimer >= SCORE_FLASH_PERIOD)
		{
			_scoreFlashTimer -= SCORE_FLASH_PERIOD;
			_scoreFlashCount--;
		}
		
		if(_scoreFlashCount > 0)
		{
			if(_labelScoreTotal != null)
			{
				float parametric = _scoreFlashTimer / SCORE_FLASH_PERIOD;
				// Over each period the cosine goes 1, -1, 1, which drives one scale pulse per
				// period.
				float cos = Mathf.Cos(parametric * 2.0f * Mathf.PI);
				float scale = MathHelper.Lerp(1.0f, 1.0f, -1.0f, SCORE_FLASH_SCALE, cos);
				
				_labelScoreTotal.transform.localScale = new Vector3(scale, scale, scale);
			}
		}
		else
		{
			_scoreFlashCount = 0;
			EndScoreFlash();
		}
	}

	public void SetScoreCombo(float score)
	{
		_scoreCombo = score;
		
		if(_labelScoreCombo != null)
		{
			_labelScoreCombo.text = Mathf.RoundToInt(_scoreCombo).ToString();
		}
	}
	public void SetScoreMultiplier(float score)
	{
		_scoreMultiplier = score;
		
		if(_labelScoreMultiplier != null)
		{
			_labelScoreMultiplier.text = 'x' + Mathf.RoundToInt(_scoreMultiplier).ToString();
		}
	}

	public Vector3 GetPosScorePanelWorld()
	{
		return transform.position;
	}

	public void OnShowScreen()
	{
		HideHiscoreTag();
		EndScoreFlash();
	}

	void HideHiscoreTag()
	{
		if(_labelHiscoreTag == null)
		{
			return;
		}
		
		_labelHiscoreTag.gameObject.SetActive(false);

		if(playerProgressionFacade.Instance != null)
		{
			float currentHighscore = playerProgressionFacade.Instance._pCurrentMissionHighScore;
		}
	}

	void ShowHiscoreTag()
	{
		if(_labelHiscoreTag == null)
		{
			return;
		}
		
		_labelHiscoreTag.gameObject.SetActive(true);
	}

	void OnHiscore(float newScore, float oldScore)
	{
		// A positive old score is required, so beating no earlier score shows no tag.
		if(oldScore > 0.0f)
		{
			ShowHiscoreTag();
		}
	}
}
