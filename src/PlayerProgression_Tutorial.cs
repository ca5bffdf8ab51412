/// <summary>
/// The tutorial levels at which the tutorial's dialogues wait for the player.
/// </summary>
public static class PlayerProgression_Tutorial
{
	/// <summary>
	/// At this level the dialogue asks the player to get moolah from the shop.
	/// </summary>
	public const int DialogueAchieveMoolah = 2;
}
