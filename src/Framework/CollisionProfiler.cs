/// <summary>
/// The developer's collision profiler switch. There is no renderer here, so it only keeps whether
/// it is shown.
/// </summary>
public class CollisionProfiler
{
	public static bool IsEnabled { get; set; }
}
