namespace GameDefines
{
	/// <summary>
	/// The nine boosts (0 to 8; their names are save keys), then NUM_BOOST_TYPES, which also marks an
	/// empty boost slot, then POWER_PLAY.
	/// </summary>
	public enum EBoostType
	{
		MAGNET,
		SHIELD_MOWER,
		SPEED,
		TIGHT_TURN,
		DAMAGE,
		RADIUS,
		REVERSE_TIME,
		BAR_HEALTH,
		TAIL,
		NUM_BOOST_TYPES,
		POWER_PLAY
	}
}
