using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quick purchases of moolah when the player has too little: the smallest pack that covers what is
/// missing (the biggest when none does) is offered through the shop's purchase flow.
/// </summary>
public static class MoolahBundles
{
	private const string LOG_TAG = "[MoolahBundles] ";

	/// <summary>
	/// When the player has less moolah than moolahNeeded: with isOfferPackAtOnce the pack is bought
	/// straight away (the purchase screen, over the game's own background when isHideBackground is
	/// set); without it the shop opens, saying how much more is needed. metricName names the offer in
	/// the tracking.
	/// </summary>
	public static void CheckQuickPurchase(int moolahNeeded, bool isHideBackground, bool isOfferPackAtOnce, string metricName)
	{
		int moolah = playerProgressionFacade.Instance._pPlayerPremiumCurrency;

		if (!UnibillInitialiser._pCanPurchase)
		{
			Screen_NoInternetPopUp.ManualShow(Screen_NoInternetPopUp.EMode.NO_PURCHASES);
			return;
		}

		Screen_WaitingForShop.SelectMoolahBundle(moolah, moolahNeeded, delegate(bool isSelected, bool isEnough)
		{
			if (!isSelected)
			{
				return;
			}

			string packId = Unibiller.AllPurchasableItems[Screen_WaitingForShop.PURCHASE_INDEX].Id;
			Debug.Log(LOG_TAG + (moolahNeeded - moolah) + " moolah short: offering " + packId + (isEnough ? "" : ", which is not enough"));
			if (Facades<TrackingFacade>.Instance != null)
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("Package", packId);
				Facades<TrackingFacade>.Instance.LogParameterMetric(metricName, parameters);
			}

			if (isOfferPackAtOnce)
			{
				Screen_WaitingForShop.TEST_PURCHASE = packId;
				Screen_WaitingForShop._pIsRequestHideBackground = isHideBackground;
				Facades<FlowFacade>.Instance.FollowLink("OnBuy");
			}
			else
			{
				Screen_WaitingForShop.PURCHASE_INDEX = -1;
				Screen_InGameShop.Instance.setNeedMoolahAmount(moolahNeeded - moolah);
				Facades<FlowFacade>.Instance.FollowLink("Shop");
			}
		});
	}
}
