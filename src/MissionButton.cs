/*
 * Drives one mission node on the map. OnShow fills the lock, medal, goal count and number for a
 * progression index, and select, play and leaderboard taps are forwarded to the owning Screen_Map.
 * Play and leaderboard act only while the button is selected, and the _pSelected setter tweens
 * those two widgets in or out. A friend's Facebook picture can load asynchronously into the
 * profile sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionButton : MonoBehaviour
{
    /// <summary>
    /// Holds the progression order index rather than the mission id within its zone; OnShow
    /// overwrites it.
    /// </summary>
    [HideInInspector]
    public int _missionIndex;

    /// <summary>
    /// Set by the owning map; every tap handler calls back into it.
    /// </summary>
    [HideInInspector]
    public Screen_Map _map;

    public UILabel _number;
    public UILabel _secGoals;
    public UISprite _lock;
    public UISprite _profile;
    public UISprite _goalPanel;
    public GameObject _playButton;
    public GameObject _leaderboardButton;
    public UIButton _selectButton;
    public UIButton _selectButton2;
    public UISprite _goldBackground;
    public UISprite _tutorialArrow;

    public ScreenObjectTransitionWidget _leaderboardWidget;
    public ScreenObjectTransitionWidget _playWidget;

    private bool _selected = false;

    public ScreenButton _pPlayButton
    {
        get
        {
            return _playButtonInt;
        }
    }
    private ScreenButton _playButtonInt;

    static Color _deselectedColor = new Color(0.8f, 0.8f, 0.8f);


    void Awake()
    {
        if (_playButton != null)
        {
            // Ensures the play object has a ScreenButton so _pPlayButton can return it; it stays
            // null when _playButton is unassigned.
            _playButtonInt = _playButton.EnsureComponent<ScreenButton>();
        }
    }

    public void OnSelect()
    {
        _map.SelectMission(_missionIndex, true, this);
    }

    public void OnPlay()
    {
        // Taps are ignored until _pSelected is true.
        if (!_selected)
            return;

        _map.OnNextPressed();
    }

    public void OnPlayPressed()
    {
    }

    public void OnPlayReleased()
    {
    }

    public void OnLeaderboard()
    {
        if (!_selected)
            return;

        _map.OnLeaderBoardPressed();
    }

    public void OnShow(int progressionIndex)
    {
        // The progression index maps to a zone and a mission id, and the id is later turned into
        // an index within that zone's mission list.
        GameDefines.ZoneMissionPair pair = GameDefines.GlobalDefines.GetZoneAndMissionAtProgressionOrderIndex(progressionIndex);
        int zoneIndex = pair.zoneIndex;
        int missionIndex = pair.missionId;

        _missionIndex = progressionIndex;

        playerProgressionFacade.MissionStats missionStats;

        GameDefines.ZoneData zone = GameDefines.GlobalDefines.GetZoneData(zoneIndex);

        if (zone == null)
        {
            Debug.LogWarning("no zone found");
            return;
        }

        playerProgressionFacade progressionFacade = playerProgressionFacade.Instance;

        if (progressionFacade == null)
        {
            Debug.LogWarning("no progression facade found");
            return;
        }

        missionStats = progressionFacade.getMissionStats(_missionIndex);
        // Progression index 0 never shows the lock; any later mission stays locked until its stats
        // say unlocked.
        _lock.enabled = (progressionIndex > 0) && !missionStats._unlocked;

        _profile.gameObject.SetActive(false);

        // Resetting selection re-enables both select buttons and tweens out the play and
        // leaderboard widgets if they were in.
        _pSelected = false;        

        _goldBackground.enabled = missionStats._proMedal;
        // A pro medal swaps the goal panel for the gold background, and a locked mission shows
        // neither the goal panel nor the play widget.
        _goalPanel.gameObject.SetActive(!missionStats._proMedal && !_lock.enabled);

        _playWidget.gameObject.SetActive(!_lock.enabled);

        // Goal count for this mission
        if (_goalPanel.gameObject.activeInHierarchy)
        {
            // activeInHierarchy also depends on parent objects, so an inactive parent skips this
            // count.
            int missionIndexInZone = zone.GetMissionIndex(missionIndex);

            List<MissionGoal> missionGoals = zone._missionDefs[missionIndexInZone]._pGoalList;
            int numGoals = 0;
            int numGoalsAchieved = 0;

            int numPrimaryGoals = 0;
            int numPrimaryGoalsAchieved = 0;

            for (int goalIndex = 0; goalIndex < missionGoals.Count; ++goalIndex)
            {
                MissionGoal missionGoal = missionGoals[goalIndex];

                // Goals hidden from the brief are skipped. Goals required for a win are tallied
                // apart, and the label counts only the other brief goals; for example, three such
                // goals with one achieved gives "1/3".
                if (!missionGoals[goalIndex]._pIsShowBrief)
                    continue;

                if (missionGoals[goalIndex]._pIsRequiredForWin)
                {
                    ++numPrimaryGoals;

                    bool achieved = progressionFacade.IsAchieved(missionGoal, _missionIndex);

                    if (achieved)
                    {
                        ++numPrimaryGoalsAchieved;
                    }
                }
                else if (missionGoal._pIsShowBrief)
                {
                    bool achieved = progressionFacade.IsAchieved(missionGoal, _missionIndex);

                    if (achieved)
                    {
                        ++numGoalsAchieved;
                    }

                    ++numGoals;
                }
            }

            _secGoals.text = numGoalsAchieved + "/" + numGoals;
        }


        // The number is one-based: progression index 0 shows "1".
        _number.text = (progressionIndex + 1).ToString();

        // Both widgets go back to their tween-in start scale and are marked not tweened in, so the
        // next selection tweens them in from the start.
        _playWidget.SetToTweenInStartScale();
        _leaderboardWidget.SetToTweenInStartScale();
        _playWidget.SetStateConsideredTweenedIn(false);
        _leaderboardWidget.SetStateConsideredTweenedIn(false);
    }


    public void ShowFacebookProfile(string facebookId)
    {
        if (facebookId != null)
        {
            SetProfilePic(facebookId);
        }
    }


    /// <summary>
    /// The picture arrives later through OnProfilePictureDownloaded, and the sprite stays hidden
    /// until then.
    /// </summary>
    bool SetProfilePic(string friendProfileId)
    {
        _profile.gameObject.SetActive(false);

        Facades<FacebookFacade>.Instance.GetProfilePic(
            friendProfileId,
            "square",
            OnProfilePictureDownloaded,
            null);

        return true;
    }


    private void OnProfilePictureDownloaded(Texture profilePicture)
    {
        if (profilePicture == null)
        {
            return;
        }

        _profile.gameObject.SetActive(true);
        // Expects a child named ProfilePic carrying a UITexture under the profile sprite.
        _profile.transform.FindChild("ProfilePic").GetComponent<UITexture>().mainTexture = profilePicture;
    }


    public void OnHide()
    {

    }

    public bool _pSelected
    {
        get
        {
            return _selected;
        }
        set
        {
            // While selected, both select buttons are disabled so further select taps do nothing;
            // deselecting enables them again.
            _selectButton.enabled = !value;
            _selectButton2.enabled = !value;
            _selected = value;

            // Each widget tweens only when its state differs from the target, so nothing tweens
            // twice in a row.
            if (value == false)
            {
                if (_playWidget._pConsideredTweenedIn)
                {
                    _playWidget.TweenOut(false);
                }

                if (_leaderboardWidget._pConsideredTweenedIn)
                {
                    _leaderboardWidget.TweenOut(false);
                }
            }
            else
            {
                if (!_playWidget._pConsideredTweenedIn)
                {
                    _playWidget.TweenIn(false);
                }

                if (!_leaderboardWidget._pConsideredTweenedIn)
                {
                    _leaderboardWidget.TweenIn(false);
                }
            }
        }
    }
}
