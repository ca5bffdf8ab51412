using UnityEngine;

namespace MirevexEngine
{
	/// <summary>
	/// Holds the one live instance of a type. A struct, so a static field of it works without being
	/// constructed. Set claims the slot when it is free; Unset frees it only for its holder.
	/// </summary>
	public struct Singleton<T> where T : class
	{
		private const string LOG_TAG = "[Singleton] ";

		private T _instance;
		private string _name;

		public Singleton(string name)
		{
			_instance = null;
			_name = name;
		}

		public T _pInstance
		{
			get { return IsAlive(_instance) ? _instance : null; }
			set { _instance = value; }
		}

		public bool _pExists
		{
			get { return _pInstance != null; }
		}

		/// <summary>
		/// Returns true when the instance holds the slot afterwards; a second live instance is
		/// refused with a warning.
		/// </summary>
		public bool Set(T instance)
		{
			T current = _pInstance;
			if (current != null && current != instance)
			{
				Debug.LogWarning(LOG_TAG + (_name ?? typeof(T).Name) + " instance already exists");
				return false;
			}
			_instance = instance;
			return instance != null;
		}

		/// <summary>
		/// Returns true when the instance held the slot and has now left it.
		/// </summary>
		public bool Unset(T instance)
		{
			if (instance == null || _instance != instance)
			{
				return false;
			}
			_instance = null;
			return true;
		}

		private static bool IsAlive(T instance)
		{
			// A destroyed engine object counts as gone, as Unity's null check says.
			Object unityObject = instance as Object;
			return ReferenceEquals(unityObject, null) ? instance != null : unityObject != null;
		}
	}
}
