// Stand-in for the Unibill store plug-in (PurchaseEvent): what a completed purchase reports.
/// <summary>
/// A completed purchase.
/// </summary>
public class PurchaseEvent
{
	public PurchasableItem PurchasedItem { get; private set; }

	public PurchaseEvent(PurchasableItem purchasedItem)
	{
		PurchasedItem = purchasedItem;
	}
}
