// Stand-in for the Unity engine (UnityEngine.GUI, GUISkin, GUIStyle): the immediate-mode GUI, with
// nothing drawn.
namespace UnityEngine
{
	public static class GUI
	{
		public static GUISkin skin;

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}

	public class GUISkin : ScriptableObject
	{
	}

	public class GUIStyle
	{
		public string name = "";

		public static implicit operator GUIStyle(string name)
		{
			return new GUIStyle { name = name };
		}
	}
}
