// Stand-in for the Unity engine: the player loop that Unity runs, as an API for the host and tests
// (not Unity's API). It keeps every live object, calls the scripts' messages by name, runs frames on
// the fixed clock, destroys at the end of a frame, loads scenes through registered builders and places
// scene objects the way a scene file would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class StandInPlayer
	{
		internal class PendingInvoke
		{
			public string _method;
			public float _time;
			public float _repeat;

			public PendingInvoke(string method, float time, float repeat)
			{
				_method = method;
				_time = time;
				_repeat = repeat;
			}
		}

		const BindingFlags ALL_INSTANCE = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		static readonly List<Object> _destroyQueue = new List<Object>();
		static readonly List<MonoBehaviour> _pendingAwake = new List<MonoBehaviour>();
		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, MethodInfo> _methodCache = new Dictionary<string, MethodInfo>();
		static int _buildDepth;
		internal static int _exceptionCount;

		/// <summary>
		/// The name of the scene loaded last.
		/// </summary>
		public static string CurrentScene { get; private set; }

		/// <summary>
		/// How many exceptions the scripts have thrown (each is logged, and the frame goes on, as in Unity).
		/// </summary>
		public static int ExceptionCount { get { return _exceptionCount; } }

		#region Frames

		/// <summary>
		/// Runs one frame: Start, FixedUpdate per fixed step, Update, Invoke, coroutines, LateUpdate, then
		/// the destroys queued during the frame.
		/// </summary>
		public static void Step()
		{
			Time._frameCount++;
			Time._realtime += Time.FRAME_SECONDS;
			Time._deltaTime = Time.FRAME_SECONDS * Time.timeScale;
			Time._time += Time._deltaTime;

			MonoBehaviour[] snapshot = _behaviours.ToArray();
			foreach (MonoBehaviour mb in snapshot)
				if (IsRunning(mb) && !mb._started)
				{
					mb._started = true;
					CallMessage(mb, "Start", new object[0]);
				}

			while (Time.fixedDeltaTime > 0.0f && Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-6f)
			{
				Time._fixedTime += Time.fixedDeltaTime;
				Time._inFixedUpdate = true;
				try
				{
					CallAll(snapshot, "FixedUpdate");
				}
				finally
				{
					Time._inFixedUpdate = false;
				}
			}

			CallAll(snapshot, "Update");
			foreach (MonoBehaviour mb in snapshot)
			{
				if (mb._destroyed || !mb.gameObject.activeInHierarchy)
					continue;
				RunInvokes(mb);
				foreach (Coroutine c in mb._coroutines.ToArray())
					c.Advance();
				mb._coroutines.RemoveAll(c => c._done);
			}
			CallAll(snapshot, "LateUpdate");

			while (_destroyQueue.Count > 0)
			{
				Object[] queued = _destroyQueue.ToArray();
				_destroyQueue.Clear();
				foreach (Object o in queued)
					DestroyNow(o);
			}
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Step();
		}

		/// <summary>
		/// Runs frames until the given seconds of game time have passed.
		/// </summary>
		public static void Wait(float seconds)
		{
			Frames(Mathf.CeilToInt(seconds / Time.FRAME_SECONDS - 1e-3f));
		}

		static bool IsRunning(MonoBehaviour mb)
		{
			return !mb._destroyed && mb._awoken && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		static void CallAll(MonoBehaviour[] snapshot, string message)
		{
			foreach (MonoBehaviour mb in snapshot)
				if (mb._started && IsRunning(mb))
					CallMessage(mb, message, new object[0]);
		}

		static void RunInvokes(MonoBehaviour mb)
		{
			foreach (PendingInvoke inv in mb._invokes.ToArray())
			{
				if (inv._time > Time.time || !mb._invokes.Contains(inv))
					continue;
				if (inv._repeat > 0.0f)
					inv._time += inv._repeat;
				else
					mb._invokes.Remove(inv);
				CallMessage(mb, inv._method, new object[0]);
			}
		}

		/// <summary>
		/// Sends a message (for example OnApplicationFocus) to every running script.
		/// </summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
				if (IsRunning(mb))
					CallMessage(mb, message, args);
		}

		#endregion

		#region Messages

		/// <summary>
		/// Calls the method of that name on the most-derived type that declares one, private ones
		/// included; an exception is logged and counted, as Unity does. Returns what the method returns.
		/// </summary>
		public static object CallMessage(object target, string message, object[] args)
		{
			MethodInfo method = FindMessage(target.GetType(), message, args.Length);
			if (method == null)
				return null;
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static MethodInfo FindMessage(Type type, string message, int argCount)
		{
			string key = type.FullName + ":" + message + ":" + argCount;
			MethodInfo found;
			if (_methodCache.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(ALL_INSTANCE))
					if (m.Name == message && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
			_methodCache[key] = found;
			return found;
		}

		#endregion

		#region Object lifetime

		internal static void Register(GameObject go)
		{
			_objects.Add(go);
		}

		internal static void OnComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
				return;
			_behaviours.Add(mb);
			if (c.gameObject.activeInHierarchy)
				Activate(mb);
		}

		static void Activate(MonoBehaviour mb)
		{
			if (_buildDepth > 0)
			{
				if (!_pendingAwake.Contains(mb))
					_pendingAwake.Add(mb);
				return;
			}
			if (!mb._awoken)
			{
				mb._awoken = true;
				CallMessage(mb, "Awake", new object[0]);
			}
			if (mb.enabled && !mb._onEnableCalled && !mb._destroyed && mb.gameObject.activeInHierarchy)
			{
				mb._onEnableCalled = true;
				CallMessage(mb, "OnEnable", new object[0]);
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (!mb._onEnableCalled)
				return;
			mb._onEnableCalled = false;
			CallMessage(mb, "OnDisable", new object[0]);
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb._destroyed || !mb.gameObject.activeInHierarchy)
				return;
			if (mb.enabled)
				Activate(mb);
			else
				Deactivate(mb);
		}

		internal static void OnHierarchyActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now != wasActive)
				SetSubtreeActive(go, now, true);
		}

		static void SetSubtreeActive(GameObject go, bool active, bool isRoot)
		{
			if (!isRoot && !go._activeSelf)
				return;
			foreach (Component c in go._components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb._destroyed)
					continue;
				if (active)
					Activate(mb);
				else
				{
					Deactivate(mb);
					foreach (Coroutine co in mb._coroutines)
						co._done = true;
					mb._coroutines.Clear();
				}
			}
			foreach (Transform child in go.transform._children.ToArray())
				SetSubtreeActive(child.gameObject, active, false);
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj != null && !_destroyQueue.Contains(obj))
				_destroyQueue.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyTree(go);
				if (go.transform.parent != null)
					go.transform.parent._children.Remove(go.transform);
				return;
			}
			Component c = obj as Component;
			if (c != null && !(c is Transform))
			{
				DestroyComponent(c);
				c.gameObject._components.Remove(c);
				return;
			}
			if (!(c is Transform))
			{
				CallMessage(obj, "OnDestroy", new object[0]);
				obj._destroyed = true;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform._children.ToArray())
				DestroyTree(child.gameObject);
			foreach (Component c in go._components.ToArray())
				DestroyComponent(c);
			go._destroyed = true;
			_objects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c._destroyed)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Deactivate(mb);
				if (mb._awoken)
					CallMessage(mb, "OnDestroy", new object[0]);
				_behaviours.Remove(mb);
				_pendingAwake.Remove(mb);
			}
			c._destroyed = true;
		}

		internal static List<Object> FindAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in _objects)
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go._components)
					if (!c._destroyed && type.IsInstanceOfType(c))
						found.Add(c);
			}
			return found;
		}

		#endregion

		#region Scenes

		public static void RegisterScene(string name, Action build)
		{
			_scenes[name] = build;
		}

		public static bool HasScene(string name)
		{
			return _scenes.ContainsKey(name);
		}

		/// <summary>
		/// Destroys every object that is not kept with DontDestroyOnLoad, then builds the named scene.
		/// </summary>
		public static void LoadScene(string name)
		{
			Action build;
			if (!_scenes.TryGetValue(name, out build))
			{
				Debug.LogError("StandInPlayer: no scene named " + name);
				return;
			}
			foreach (GameObject go in _objects.ToArray())
				if (go.transform.parent == null && !go._dontDestroyOnLoad)
					DestroyNow(go);
			CurrentScene = name;
			BuildScene(build);
		}

		/// <summary>
		/// Runs a scene builder: the scripts it places wake (Awake, OnEnable) only once it has returned,
		/// as those of a loaded scene do.
		/// </summary>
		public static void BuildScene(Action build)
		{
			_buildDepth++;
			try
			{
				build();
			}
			finally
			{
				_buildDepth--;
			}
			if (_buildDepth > 0)
				return;
			while (_pendingAwake.Count > 0)
			{
				MonoBehaviour[] pending = _pendingAwake.ToArray();
				_pendingAwake.Clear();
				foreach (MonoBehaviour mb in pending)
					if (!mb._destroyed && mb.gameObject.activeInHierarchy)
						Activate(mb);
			}
		}

		/// <summary>
		/// Creates a scene object as a scene file would: a GameObject holding T, whose serialized fields
		/// are filled: null strings, arrays, lists and serializable classes get empty values, and null
		/// references to a GameObject, Transform or engine or UI stand-in component get a blank child
		/// object named after the field.
		/// </summary>
		public static T Place<T>(string name, Transform parent = null) where T : Component
		{
			GameObject go = new GameObject(name);
			go._activeSelf = false;
			if (parent != null)
				go.transform.SetParent(parent, false);
			T c = go.AddComponent<T>();
			FillSerialized(c, go, 0);
			go.SetActive(true);
			return c;
		}

		/// <summary>
		/// The engine's and the UI library's stand-in types, as opposed to the game's own.
		/// </summary>
		static bool IsStandInType(Type t)
		{
			return t.Namespace == "UnityEngine" || (t.Namespace == null && NGUI_BASES.Exists(b => b.IsAssignableFrom(t)));
		}

		static readonly List<Type> NGUI_BASES = new List<Type>
		{
			typeof(UIWidget), typeof(UIButton), typeof(UIToggle), typeof(UIPopupList), typeof(UIPanel), typeof(UIRoot),
			typeof(UIGrid), typeof(UIDragObject), typeof(UIScrollView), typeof(UIProgressBar), typeof(UICamera),
			typeof(UITweener), typeof(UIAtlas)
		};

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(ALL_INSTANCE))
					if ((f.IsPublic && !f.IsInitOnly && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false))
						yield return f;
		}

		static void FillSerialized(object target, GameObject owner, int depth)
		{
			if (depth > 4)
				return;
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null)
					continue;
				Type ft = f.FieldType;
				object value = null;
				if (ft == typeof(string))
					value = "";
				else if (ft.IsArray)
					value = Array.CreateInstance(ft.GetElementType(), 0);
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					value = Activator.CreateInstance(ft);
				else if (owner != null && (ft == typeof(GameObject) || ft == typeof(Transform) || (typeof(Component).IsAssignableFrom(ft) && IsStandInType(ft) && !ft.IsAbstract)))
				{
					GameObject child = new GameObject(f.Name);
					child.transform.SetParent(owner.transform, false);
					value = ft == typeof(GameObject) ? (object)child : (ft == typeof(Transform) ? (object)child.transform : child.AddComponent(ft));
				}
				else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.IsSerializable && ft.GetConstructor(Type.EmptyTypes) != null)
				{
					value = Activator.CreateInstance(ft);
					FillSerialized(value, null, depth + 1);
				}
				if (value != null)
					f.SetValue(target, value);
			}
		}

		/// <summary>
		/// Ends every object and clears the clock, the scenes and the counts, for a fresh start.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject go in _objects.ToArray())
				if (go.transform.parent == null)
					DestroyNow(go);
			_objects.Clear();
			_behaviours.Clear();
			_destroyQueue.Clear();
			_pendingAwake.Clear();
			_scenes.Clear();
			_buildDepth = 0;
			_exceptionCount = 0;
			CurrentScene = null;
			Time.Reset();
			Input.StandInPressKey(KeyCode.None);
			Random.InitState(Random.SEED);
		}

		#endregion

		#region Instantiate

		/// <summary>
		/// Deep-copies an object: a GameObject with its whole tree, components and serialized fields,
		/// references into the copied tree pointing at the copies. The copy wakes as a new object does.
		/// </summary>
		internal static Object Clone(Object original)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcGo == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			GameObject rootCopy = CloneTree(srcGo, null, map);
			rootCopy.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			rootCopy._activeSelf = srcGo._activeSelf;
			if (rootCopy.activeInHierarchy)
				SetSubtreeActive(rootCopy, true, true);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(src.name);
			copy._activeSelf = parent == null ? false : src._activeSelf;
			copy.layer = src.layer;
			copy.tag = src.tag;
			if (parent != null)
				copy.transform.SetParent(parent, false);
			copy.transform.localPosition = src.transform.localPosition;
			copy.transform.localRotation = src.transform.localRotation;
			copy.transform.localScale = src.transform.localScale;
			map[src] = copy;
			map[src.transform] = copy.transform;
			foreach (Component c in src._components)
			{
				if (c is Transform || c._destroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc._gameObject = copy;
				copy._components.Add(cc);
				if (cc is MonoBehaviour)
				{
					_behaviours.Add((MonoBehaviour)cc);
					((Behaviour)cc).enabled = ((Behaviour)c).enabled;
				}
				else if (cc is Behaviour)
					((Behaviour)cc).enabled = ((Behaviour)c).enabled;
				map[c] = cc;
			}
			foreach (Transform child in src.transform._children)
				CloneTree(child.gameObject, copy.transform, map);
			return copy;
		}

		/// <summary>
		/// Copies the serialized fields of the game's types, and every field of the stand-ins' own types.
		/// </summary>
		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				bool all = IsStandInType(t);
				foreach (FieldInfo f in t.GetFields(ALL_INSTANCE))
				{
					if (f.IsInitOnly && !all)
						continue;
					bool serialized = (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false);
					if (!all && !serialized)
						continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
				}
			}
		}

		static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
				return null;
			object mapped;
			if (value is Object)
				return map.TryGetValue(value, out mapped) ? mapped : value;
			Type t = value.GetType();
			if (t.IsValueType || value is string || value is Delegate || depth > 6)
				return value;
			if (value is Array)
			{
				Array src = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++)
					copy.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)value;
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object o in src)
					copy.Add(CopyValue(o, map, depth + 1));
				return copy;
			}
			if (t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null)
			{
				object copy = Activator.CreateInstance(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}

		#endregion
	}
}
