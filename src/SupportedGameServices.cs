/// <summary>
/// The kind of user account in use, which has a single option.
/// </summary>
public enum EUserAccountType
{
	LEGOID
}

/// <summary>
/// Rules for merging a new statistic value with the stored one.
/// </summary>
public enum EStatisticsRule
{
	OVERRIDE_ALWAYS,
	INCREMENT,
	KEEP_HIGHEST,
	KEEP_LOWEST,
	MULTIPLY,
	KEEP_IF_DIRTY,
	NO_RULE
}
