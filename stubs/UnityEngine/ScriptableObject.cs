// Stand-in for the Unity engine (UnityEngine.ScriptableObject): a data object outside the hierarchy.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			StandInPlayer.CallMessage(so, "Awake", new object[0]);
			StandInPlayer.CallMessage(so, "OnEnable", new object[0]);
			return so;
		}
	}
}
