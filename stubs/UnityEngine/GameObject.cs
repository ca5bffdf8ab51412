// Stand-in for the Unity engine (UnityEngine.GameObject): a named, activatable holder of components,
// placed in the hierarchy through its Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _dontDestroyOnLoad;
		Transform _transform;

		public int layer;
		public string tag = "Untagged";

		public GameObject()
			: this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			StandInPlayer.Register(this);
		}

		public GameObject(string name, params Type[] components)
			: this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (_destroyed || !_activeSelf)
					return false;
				Transform parent = _transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			StandInPlayer.OnHierarchyActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c._gameObject = this;
			_components.Add(c);
			StandInPlayer.OnComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components)
				if (!c._destroyed && c is T)
					return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
				if (!c._destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach (Component c in _components)
				if (!c._destroyed && c is T)
					result.Add((T)(object)c);
			return result.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			CollectInChildren(result, includeInactive);
			return result.ToArray();
		}

		void CollectInChildren<T>(List<T> result, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			result.AddRange(GetComponents<T>());
			foreach (Transform child in _transform._children)
				child.gameObject.CollectInChildren(result, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null);
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in _components.ToArray())
				if (c is MonoBehaviour && !c._destroyed)
					StandInPlayer.CallMessage(c, methodName, value == null ? new object[0] : new object[] { value });
		}

		/// <summary>
		/// Matches an object's whole name only. Unity's GameObject.Find also accepts a path such as
		/// Parent/Child and walks the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (Object o in StandInPlayer.FindAll(typeof(GameObject)))
				if (o.name == name)
					return (GameObject)o;
			return null;
		}
	}
}
