using UnityEngine;

/// <summary>
/// A pick-up in the garden: when the mower comes within _collectRadius of it, it is collected, awards
/// its currency and goes from the garden until Reset (also when the garden resets its items).
/// </summary>
public class CollectableItem : MonoBehaviour
{
	private static bool _doUpdates = true;

	public float _collectRadius = 0.5f;
	public int _gameCurrencyValue;
	public int _premiumCurrencyValue;

	private bool _isCollected;
	private ManagedInitTarget _managedInitTarget;

	public CollectableItem()
	{
		_managedInitTarget = new ManagedInitTarget(this, null, null, null, Reset);
	}

	/// <summary>
	/// While off, no item is collected (a debug option).
	/// </summary>
	public static bool _pDoUpdates
	{
		get { return _doUpdates; }
		set { _doUpdates = value; }
	}

	public bool _pIsCollected { get { return _isCollected; } }

	void OnDestroy()
	{
		_managedInitTarget.OnDestroy();
	}

	public void Reset()
	{
		_isCollected = false;
		gameObject.SetActive(true);
	}

	void Update()
	{
		MowerFacade mower = Facades<MowerFacade>.Instance;
		if (!_doUpdates || _isCollected || mower == null)
		{
			return;
		}
		Vector3 offset = transform.position - mower._pMowerPosition;
		offset.y = 0.0f;
		if (offset.magnitude <= _collectRadius + mower._pCollisionRadius)
		{
			Collect();
		}
	}

	private void Collect()
	{
		_isCollected = true;
		if (_gameCurrencyValue > 0)
		{
			GameplayEvents._pGameCurrencyAwarded.OnEvent(_gameCurrencyValue);
		}
		if (_premiumCurrencyValue > 0)
		{
			GameplayEvents._pPremiumCurrencyAwarded.OnEvent(_premiumCurrencyValue);
		}
		gameObject.SetActive(false);
	}
}
