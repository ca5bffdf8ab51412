// Stand-in for the Prime31 Facebook plug-in for Android (Prime31.FacebookSessionLoginBehavior): how a
// login may use the Facebook app; the stand-in only logs it.
namespace Prime31
{
	/// <summary>
	/// Session login behaviours; also read by name from the Facebook config.
	/// </summary>
	public enum FacebookSessionLoginBehavior
	{
		SSO_WITH_FALLBACK,
		SSO_ONLY,
		SUPPRESS_SSO,
	}
}
