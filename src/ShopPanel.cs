/*
 * Shows one store item's description and localised price and enables the buy button when the item
 * can be bought. A separate call shows or hides a remove-ads tag by alpha.
 */
using UnityEngine;

public class ShopPanel : MonoBehaviour
{
    public UILabel _title;
    public UILabel _price;
    public UIButton _buyButton;
    public UIWidget _removeAdsTag;


    public void SetShopData(string id)
    {
        PurchasableItem item = null;

        // If purchasing is unavailable or the id matches no item, the panel keeps what it showed
        // before.
        if (UnibillInitialiser._pCanPurchase)
        {
            item = Unibiller.GetPurchasableItemById(id);
        }

        if (item != null)
        {
            if (_title != null)
            {
                _title.text = item.description;
            }

            if (_price != null)
            {
                _price.text = item.localizedPriceString;
            }

            SetButtonState(item.AvailableToPurchase);
        }
    }


    public void SetButtonState(bool state)
    {
        if (_buyButton != null)
        {
            _buyButton.enabled = state;
        }
    }


    public void SetShowRemoveAdsTag(bool show)
    {
        if (_removeAdsTag != null)
        {
            // Alpha hides the tag without deactivating its object.
            _removeAdsTag.alpha = show ? 1f : 0f;
        }
    }
}
