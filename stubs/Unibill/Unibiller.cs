// Stand-in for the Unibill store plug-in (Unibiller): a billing stand-in with the game's products
// (MOOLAH1..5, TIME, GRASS, SCORE). Nothing is ever paid: every purchase answers, a frame later, with
// onPurchaseFailed. Only a test's own call (StandInApproveNextPurchase) can make one succeed.
using System;
using UnityEngine;

/// <summary>
/// The store: its items, purchases and purchase events.
/// </summary>
public static class Unibiller
{
	const string LOG_TAG = "[Unibiller] ";

	static readonly PurchasableItem[] _items = new PurchasableItem[]
	{
		new PurchasableItem("MOOLAH1", "£0.69", "100"),
		new PurchasableItem("MOOLAH2", "£1.49", "500"),
		new PurchasableItem("MOOLAH3", "£2.49", "1100"),
		new PurchasableItem("MOOLAH4", "£5.49", "2500"),
		new PurchasableItem("MOOLAH5", "£9.99", "7500"),
		new PurchasableItem("TIME", "£0.69", string.Empty),
		new PurchasableItem("GRASS", "£0.69", string.Empty),
		new PurchasableItem("SCORE", "£0.69", string.Empty),
	};

	static bool _isNextPurchaseApproved = false;

	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseCancelled;

	public static PurchasableItem[] AllPurchasableItems { get { return _items; } }

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		return Array.Find(_items, (item) => { return item.Id == id; });
	}

	public static void initiatePurchase(PurchasableItem item, string developerPayload)
	{
		bool isPaid = _isNextPurchaseApproved;
		_isNextPurchaseApproved = false;
		Debug.Log(LOG_TAG + "Purchase of " + item.Id + (isPaid ? " approved by a test" : " not paid"));

		ServiceReplies.Post(() =>
		{
			if (isPaid)
			{
				if (onPurchaseCompleteEvent != null) { onPurchaseCompleteEvent(new PurchaseEvent(item)); }
			}
			else if (onPurchaseFailed != null)
			{
				onPurchaseFailed(item);
			}
		});
	}

	/// <summary>
	/// For tests only: a fresh start of the program, with no purchase approved and no one listening
	/// for the purchase events (the screens of a run before have gone).
	/// </summary>
	public static void StandInReset()
	{
		_isNextPurchaseApproved = false;
		onPurchaseCompleteEvent = null;
		onPurchaseFailed = null;
		onPurchaseCancelled = null;
	}

	/// <summary>
	/// For tests only: the next purchase is paid.
	/// </summary>
	public static void StandInApproveNextPurchase()
	{
		_isNextPurchaseApproved = true;
	}
}
