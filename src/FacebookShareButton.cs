/*
 * Share button: DoShare passes its five arguments to the Facebook share call, reports the share to
 * player progression and refreshes the reward display from the share reward and currency.
 */
using UnityEngine;

public class FacebookShareButton : FacebookActionButton
{
    private const string LOG_TAG = "[FacebookShareButton] ";


    public void DoShare(string name, string caption, string summary, string url, string image)
    {
        // Each service is skipped when its instance is missing, but the reward refresh runs either
        // way.
        if (Facades<FacebookFacade>.Instance != null)
        {
            Facades<FacebookFacade>.Instance.Share(name, caption, summary, url, image, null);
        }

        if (playerProgressionFacade.Instance != null)
        {
            playerProgressionFacade.Instance.OnFacebookShare();
        }

        OnActionDone();
    }


    protected override void OnRefreshReward()
    {
        if (playerProgressionFacade.Instance != null)
        {
            Currencies currency;

            playerProgressionFacade.Instance.GetFacebookShareReward(out _rewardValue, out currency);

            _isRewardMoolah = (currency == Currencies.POUND_NOTES);
        }
    }
}
