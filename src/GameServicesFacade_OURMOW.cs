/*
 * On a successful sign-in, pushes each mission's high score, win and gold-mower results to the
 * game service in progression order. saveLevel and showLeaderboardUI take zero-based mission
 * indices and turn them into one-based identifiers built from the templates.
 */
using UnityEngine;
using GameDefines;

public class GameServicesFacade_OURMOW : GameServicesFacade
{
	private const string WIN_ACHI_TEMPLATE = "level_{0}_complete";
	private const string GOLD_ACHI_TEMPLATE = "level_{0}_golden_mower";
	private const string LEADERBOARD_TEMPLATE = "level_{0}";
	
	public static GameServicesFacade_OURMOW Instance;

	protected override void init()
	{
		base.init();
		
		Instance = this;
	}
	
	public override void onSignInToServiceFinished( bool didSucceed )
	{
		base.onSignInToServiceFinished( didSucceed );
		
		if( !didSucceed )
			return;
		
		for( int i = 0; i < GlobalDefines._pNumElementsInProgressionOrder; ++i )
		{
			playerProgressionFacade.MissionStats missionStats = playerProgressionFacade.Instance.getMissionStats( i );
			
			// The first mission is always reported. The loop ends at the first later mission that
			// is locked, so missions after it are not checked.
			if( i > 0 && !missionStats._unlocked )
				return;

            saveLevel( i, Mathf.FloorToInt(missionStats._highScore), missionStats._mainGoal, missionStats._proMedal );
		}
	}
    
    public void saveLevel(int level, int score, bool didWin, bool didGetGoldMower)
    {
        // Index 0 becomes 1, which produces "level_1" and "level_1_complete".
        ++level;
		
		reportNewScore( string.Format( LEADERBOARD_TEMPLATE, level ), score );
		
		if( didWin )
			reportAchievement( string.Format( WIN_ACHI_TEMPLATE, level ), 1.0f ); 
		
		if( didGetGoldMower )
			reportAchievement( string.Format( GOLD_ACHI_TEMPLATE, level ), 1.0f ); 
    }
	
	public void showLeaderboardUI( int levelIndex )
	{
		++levelIndex;
		
		showLeaderboardUI( string.Format( LEADERBOARD_TEMPLATE, levelIndex ) );
	}
}
