/// <summary>
/// Which side an entity is on: player, enemy or neutral.
/// </summary>
public enum eAllegiance
{
	PLAYER,
	ENEMY,
	NEUTRAL
}
