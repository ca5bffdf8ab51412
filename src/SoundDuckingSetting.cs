/// <summary>
/// Which sounds are lowered when ducking, from none to all.
/// </summary>
public enum SoundDuckingSetting
{
	DoNotDuck,
	OnlyDuckSFX,
	OnlyDuckMusic,
	DuckAll,
}
