/// <summary>
/// Names the kinds of goal a mission can have, with Null meaning no goal.
/// </summary>
public enum EMissionGoal
{
	Null,
	Mow,
	Exit,
	Health,
	Destroy,
	Collect,
	Points,
	Combo,
	Boost,
	Time
}
