/*
 * Base for social buttons that show a reward. A subclass fills _rewardValue and _isRewardMoolah in
 * OnRefreshReward, and RefreshAppearance then shows the amount with one currency icon. Subclasses
 * call OnActionDone after acting so the display re-reads the reward.
 */
using UnityEngine;

public abstract class FacebookActionButton : MonoBehaviour
{
    private const string LOG_TAG = "[FacebookActionButton] ";

    public UILabel _rewardValueLabel;
    public UISprite _rewardCowbellIcon;
    public UISprite _rewardMoolahIcon;


    protected int _rewardValue;
    protected bool _isRewardMoolah;


    protected abstract void OnRefreshReward();


    /// <summary>
    /// Order matters: the subclass updates the reward fields before the widgets read them.
    /// </summary>
    public void RefreshReward()
    {
        OnRefreshReward();
        RefreshAppearance();
    }


    protected void OnActionDone()
    {
        RefreshReward();
    }


    private void RefreshAppearance()
    {
        // A reward of zero or less hides the label and both icons; for example, 5 in moolah shows
        // "+5" with only the moolah icon.
        bool hasReward = _rewardValue > 0;

        if (_rewardValueLabel != null)
        {
            _rewardValueLabel.text = "+" + _rewardValue.ToString();
            _rewardValueLabel.gameObject.SetActive(hasReward);
        }

        if (_rewardCowbellIcon != null)
        {
            _rewardCowbellIcon.gameObject.SetActive(hasReward && !_isRewardMoolah);
        }

        if (_rewardMoolahIcon != null)
        {
            _rewardMoolahIcon.gameObject.SetActive(hasReward && _isRewardMoolah);
        }
    }
}
