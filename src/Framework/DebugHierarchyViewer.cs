/// <summary>
/// The developer's scene hierarchy viewer switch. There is no renderer here, so it only keeps
/// whether it is shown.
/// </summary>
public class DebugHierarchyViewer
{
	public static bool IsEnabled { get; set; }
}
