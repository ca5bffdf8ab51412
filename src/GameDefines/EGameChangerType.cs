namespace GameDefines
{
	/// <summary>
	/// The game changers: extra grass, extra time and a score multiplier.
	/// </summary>
	public enum EGameChangerType
	{
		GRASS,
		TIME,
		SCORE
	}
}
