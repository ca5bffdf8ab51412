// Stand-in for the game's start-up of the Unibill store (UnibillInitialiser): purchasing is possible
// when the Unibill stand-in lists items.
/// <summary>
/// Whether the store can take purchases.
/// </summary>
public static class UnibillInitialiser
{
	public static bool _pCanPurchase { get { return Unibiller.AllPurchasableItems.Length > 0; } }
}
