/*
 * Invite button: DoInvite sends a Facebook invite with a localised title, reports it to player
 * progression and refreshes the reward shown. OnRefreshReward reads the invite reward amount and
 * currency from progression.
 */
using UnityEngine;

public class FacebookInviteButton : FacebookActionButton
{
    private const string LOG_TAG = "[FacebookInviteButton] ";


    public void DoInvite(string message)
    {
        if (Facades<FacebookFacade>.Instance != null)
        {
            Facades<FacebookFacade>.Instance.Invite(
                LocalisationFacade.Instance.GetString("facebook.invite.title"),
                message,
                null);
        }

        if (playerProgressionFacade.Instance != null)
        {
            playerProgressionFacade.Instance.OnFacebookInvite();
        }

        OnActionDone();
    }


    protected override void OnRefreshReward()
    {
        if (playerProgressionFacade.Instance != null)
        {
            Currencies currency;

            // POUND_NOTES shows the moolah icon and any other currency shows the cowbell icon.
            // With no progression facade, the fields keep their last values.
            playerProgressionFacade.Instance.GetFacebookInviteReward(out _rewardValue, out currency);

            _isRewardMoolah = (currency == Currencies.POUND_NOTES);
        }
    }
}
