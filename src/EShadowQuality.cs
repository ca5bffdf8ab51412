/// <summary>
/// Shadow quality levels, spaced 0, 5 and 10 so they compare in order.
/// </summary>
public enum EShadowQuality
{	
	None = 0,
	
	Blob = 5,
	
	Realtime = 10
}
