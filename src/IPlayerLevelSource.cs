/*
 * Contract that supplies a player's level and experience points.
 */
using LitJson;
using MoreLinq;

public interface IPlayerLevelSource
{
	int _pPlayerLevel{get;}
	int _pPlayerXP{get;}
}
