/// <summary>
/// Contract for a game service with sign-in, achievements and leaderboards.
/// </summary>
public interface GameServiceInterface 
{
	bool _pIsSignedIn { get; }
	bool _pIsSigningIn { get; }
	bool _pIsSignOutSupported { get; }
	bool _pIsInitialising { get; }
	
	void initialise ();
	/// <summary>
	/// Sign-in and sign-out report back through onComplete rather than returning a result.
	/// </summary>
	void signIn (System.Action onComplete);
	void signOut (System.Action onComplete);
	
	void openAchievementsUI ();
	
	void openLeaderboardUI (string leaderboardKey);
	void reportNewScore (string leaderboardKey, int newScore);
	
	/// <summary>
	/// Progress is passed as a decimal fraction of the achievement.
	/// </summary>
	void reportAchievement (string achievementKey, float decimalProgress);
}
