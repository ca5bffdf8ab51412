/*
 * Runs the in-game currency shop screen. Each frame it clamps a sideways-dragged row of shop
 * slots, and it sends buy-button presses into a purchase flow. It also exposes toggles that
 * tutorial code can call on the free-currency button, its pointer and the exit button.
 * OnRegisterScreen publishes the instance through the static Instance. OnShowScreen caches
 * playerProgressionFacade in _ppf, so it must run before OnFreeMoolah. setNeedMoolahAmount raises
 * a one-shot flag: the next OnShowScreen uses it to show the "need more" widget, then clears it. A
 * purchase is logged to tracking, blocked when purchasing is unavailable, and otherwise handed to
 * Screen_WaitingForShop as an item id and index.
 */
using UnityEngine;
using System.Collections.Generic;














public class Screen_InGameShop : ProjectScreenBase
{

	/// <summary>
	/// OnShowScreen appends each slot's 1-based number to this prefix, so the slot at index 0 gets
	/// "MOOLAH1".
	/// </summary>
	public const string CURRENCY_CODE = "MOOLAH";

	/// <summary>
	/// Local-x bounds for the dragged row. Update clamps to them, and OnShowScreen resets the row
	/// to the MAX value each time the screen opens.
	/// </summary>
	private const float CLIP_AREA_MAX_X = 32f;
	private const float CLIP_AREA_MIN_X = -220f;

	#region Properties

	private static Screen_InGameShop _instance;
	public static Screen_InGameShop Instance
	{
		get {return _instance;} 
	}
	private playerProgressionFacade _ppf;
	/// <summary>
	/// Set by setNeedMoolahAmount and cleared at the end of the next OnShowScreen.
	/// </summary>
	private bool _showNeedMoolah;

	#endregion




	#region UI Components

	public UIWidget 	_needMoolahRef;
	public UILabel 		_needMoolahLabel;
	public UIButton 	_freeMoolahButton;

	public UIButton _freeButton;
	public GameObject _freeButtonRef;
	public UISprite _freePointer;


	public UIButton _exitBtnRef;
	public UISprite _exitPointer;

	public GameObject 			_69pButtonRef;

	public ShopPanel[] 			_shopSlotsRef;

	public UIDragObject _dragRef;
	public UIButton _freeShopBTN;

	#endregion


	#region Game Loop

	#region MonoBehaviour


	/// <summary>
	/// Runs the base frame update first, then keeps the row's x inside [-220, 32]. For example, a
	/// fling ending at x = -250 is snapped to -220.
	/// </summary>
	private void Update()
	{
		base.Update ();

		// Item scrolling
		if (_dragRef == null)
			return;

		Vector3 pos = _dragRef.transform.localPosition;

		if (pos.x <= CLIP_AREA_MIN_X)
		{
			pos.x = CLIP_AREA_MIN_X;
			// Stopping the drag's leftover motion keeps it from pushing past the bound again on
			// later frames.
			_dragRef.CancelMovement();
		}
		else if (pos.x >= CLIP_AREA_MAX_X)
		{
			pos.x = CLIP_AREA_MAX_X;
			_dragRef.CancelMovement();
		}

		_dragRef.transform.localPosition = pos;
	}



	#endregion

	#endregion




	#region Tutorial management

	/// <summary>
	/// Swaps the paid button object for the free one. hideFreeBtn reverses the swap and also hides
	/// the pointer.
	/// </summary>
	public void showFreeBtn()
	{
		_69pButtonRef.SetActive(false);
		_freeButtonRef.SetActive(true);
	}

	public void hideFreeBtn()
	{
		_69pButtonRef.SetActive(true);
		_freeButtonRef.SetActive(false);
		_freePointer.enabled = false;
	}

	/// <summary>
	/// These change only whether the button can be pressed; its visibility is left to showFreeBtn
	/// and hideFreeBtn.
	/// </summary>
	public void disableFreeButton()
	{
		_freeButton.isEnabled = false;
	}

	public void enableFreeButton()
	{
		_freeButton.isEnabled = true;
	}

	public void showFreePointer()
	{
		_freePointer.enabled = true;
	}

	public void hideFreePointer()
	{
		_freePointer.enabled = false;

	}

	public void showOkpointer()
	{
		_exitPointer.enabled = true;
	}

	public void hideOkpointer()
	{
		_exitPointer.enabled = false;
	}

	public void disableOk()
	{
		_exitBtnRef.isEnabled = false;
	}

	public void enableOk()
	{
		_exitBtnRef.isEnabled = true;
	}

	#endregion



	#region UI event handlers
	/// <summary>
	/// The five handlers map to zero-based indexes 0–4. buyMoolah checks each index against the
	/// purchasable item list.
	/// </summary>
	public void OnBuy01Pressed()
	{
		buyMoolah(0);
	}

	public void OnBuy02Pressed()
	{
		buyMoolah(1);
	}

	public void OnBuy03Pressed()
	{
		buyMoolah(2);
	}

	public void OnBuy04Pressed()
	{
		buyMoolah(3);
	}

	public void OnBuy05Pressed()
	{
		buyMoolah(4);
	}

	public void OnFreeMoolahPressed()
	{
		PlaySoundGUINext();
		Navigate("FreeMoolah", false);
	}

	/// <summary>
	/// Awards the first SHOPMOOLAH amount as POUND_NOTES, puts the paid button back and refreshes
	/// the resource bar. It then saves and advances the dialogue overlay. Relies on _ppf, which is
	/// set in OnShowScreen.
	/// </summary>
	public void OnFreeMoolah()
	{
		_ppf.awardCurrency(GameDefines.GlobalDefines.SHOPMOOLAH[0], Currencies.POUND_NOTES);
		hideFreeBtn();
		Screen_ResourceBar.Instance.Refresh();
		hideFreePointer ();
		_ppf.SavePlayerData(true,null);
		Screen_DialogueOverlay._pInstance.OnNextPressed();
	}

	public void OnBackPressed()
	{
		PlaySoundGUIBack();

		// The back sound plays even when no FlowFacade instance exists to go back with.
		if (Facades<FlowFacade>.Instance != null)
			Facades<FlowFacade>.Instance.GoBack();
	}

	#endregion


	#region UI management

	/// <summary>
	/// _freeMoolahButton must be assigned; _freeShopBTN and _dragRef may be null and are then
	/// skipped.
	/// </summary>
	public void disableBuyButtons()
	{
		for(int i = 0; i<_shopSlotsRef.Length; i++)
		{
			_shopSlotsRef[i].SetButtonState(false);
		}
		
		_freeMoolahButton.isEnabled = false;

		if(_freeShopBTN!=null)
			_freeShopBTN.isEnabled = false;

		if(_dragRef!=null)
			_dragRef.enabled = false;
	}




	/// <summary>
	/// Mirror of disableBuyButtons. OnShowScreen calls it whenever the shop tutorial is not being
	/// started.
	/// </summary>
	public void enableBuyButtons()
	{
		for(int i = 0; i<_shopSlotsRef.Length; i++)
		{
			_shopSlotsRef[i].SetButtonState(true);
		}

		_freeMoolahButton.isEnabled = true;

		if(_freeShopBTN!=null)
			_freeShopBTN.isEnabled = true;

		if (_dragRef!=null)
			_dragRef.enabled = true;
	}

	public void setNeedMoolahAmount(int amount)
	{
		//Report that you need more Moolah

		var need = LocalisationFacade.Instance.GetString("Shop.YouNeedMore");
		// For an amount of 150, the [AMOUNT] token in the localised text becomes "150". The widget
		// only appears the next time the screen is shown.
		need = need.Replace("[AMOUNT]", amount.ToString());

		_needMoolahLabel.text = need;
		_showNeedMoolah = true;
	}
	#endregion


	#region Purchasing
	/// <summary>
	/// Tracking comes before the availability check, so attempts are logged even when purchases are
	/// blocked. For example, index 2 is logged as "Pack 2".
	/// </summary>
	private void buyMoolah(int index)
	{
		PlaySoundGUINext();

		// Ask facade to track purchase
		if (Facades<TrackingFacade>.Instance != null)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("Package", "Pack " + index);

			Facades<TrackingFacade>.Instance.LogParameterMetric("Purchase: Moolah", parameters);
		}

		if (!UnibillInitialiser._pCanPurchase)
		{
			Screen_NoInternetPopUp.ManualShow(Screen_NoInternetPopUp.EMode.NO_PURCHASES);
			return;
		}

		// An index past the end of the list, or a null entry, ends the call quietly after the
		// sound and tracking.
		var moolahPurchases = Unibiller.AllPurchasableItems;
		if (moolahPurchases == null || moolahPurchases.Length <= index || moolahPurchases[index] == null)
			return;

		// Switch over to the purchasing screen
		Screen_WaitingForShop.TEST_PURCHASE = moolahPurchases[index].Id;
		// PURCHASE_INDEX is assigned only after Navigate returns, so anything that reads it during
		// that call sees the earlier value.
		Navigate ("OnBuy",false);

		Screen_WaitingForShop.PURCHASE_INDEX = index;
	}

	#endregion




	#region Screen Callbacks

	protected override void OnRegisterScreen ()
	{
		base.OnRegisterScreen ();

		_instance = this;
	}

	/// <summary>
	/// Resets the row's scroll before the base show runs, then reflects the one-shot flag on the
	/// need-more widget.
	/// </summary>
	protected override void OnShowScreen ()
	{
		//Ensure that the scrollack is at the farthest left
		var pos = _dragRef.transform.localPosition;
		pos.x = CLIP_AREA_MAX_X;
		_dragRef.transform.localPosition = pos;

		base.OnShowScreen ();

		if (_showNeedMoolah)
			_needMoolahRef.gameObject.SetActive (true);
		else
			_needMoolahRef.gameObject.SetActive (false);

		// Cached here for OnFreeMoolah and the tutorial check below.
		_ppf = playerProgressionFacade.Instance;

		for(int i =0; i<_shopSlotsRef.Length; i++)
		{
			// Each slot shows its remove-ads tag only while the player has not removed ads.
			_shopSlotsRef[i].SetShopData (CURRENCY_CODE+(i+1));
			_shopSlotsRef[i].SetShowRemoveAdsTag(!_ppf._pHasRemovedAds);
		}

		// If I'm in the tutorial , Point to Ok button to highlight new boosts
		if (_ppf._pTutorialLevel == 2 && TutorialManager.Instance._tut3ShopDone ==0)
		{
			// When the tutorial starts, pointers and buy buttons are left as they are rather than
			// reset.
			TutorialManager.Instance.startTutorial("Tutorial3_shopScreen");
		}
		else
		{
			hideFreePointer();
			hideOkpointer();
			
			enableBuyButtons();
		}

		// Cleared so the need-more widget appears only on the first showing after
		// setNeedMoolahAmount.
		_showNeedMoolah = false;
	}

	#endregion
}
