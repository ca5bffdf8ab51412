// Stand-in for the Unibill store plug-in (PurchasableItem): one product of the store.
/// <summary>
/// A product with its id, shown price and description.
/// </summary>
public class PurchasableItem
{
	public string Id { get; private set; }
	public string localizedPriceString { get; private set; }
	public string description { get; private set; }
	public bool AvailableToPurchase { get { return true; } }

	public PurchasableItem(string id, string localizedPriceString, string description)
	{
		Id = id;
		this.localizedPriceString = localizedPriceString;
		this.description = description;
	}
}
