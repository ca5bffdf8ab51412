/// <summary>
/// Switches for the garden items' dynamics, set from the debug options.
/// </summary>
public static class GardenItemDynamics
{
	private static bool _isEnabled = true;

	/// <summary>
	/// While off, garden items ignore what overlaps them: no damage, no overlap events.
	/// </summary>
	public static bool IsEnabled
	{
		get { return _isEnabled; }
		set { _isEnabled = value; }
	}

	public static bool IsForceFastFindGroundMaterial { get; set; }
}
