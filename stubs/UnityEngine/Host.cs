// Stand-in for the Unity player's loop: the one entry the example and the tests call to run frames,
// pause, resume, quit and start again, sending the messages in the order Unity's player sends them.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		private class Invocation
		{
			public MonoBehaviour m_behaviour;
			public string m_methodName;
			public float m_time;
		}

		private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		private static readonly List<Invocation> s_invokes = new List<Invocation>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
		private static string s_pendingLevel;

		/// <summary>
		/// Seconds each frame lasts.
		/// </summary>
		public static float FrameTime = 1f / 30f;

		/// <summary>
		/// The host's part of Application.LoadLevel: builds the objects of the named level.
		/// </summary>
		public static System.Action<string> LevelBuilder;

		/// <summary>
		/// What a camera shows at each pixel, before its image effects run.
		/// </summary>
		public static System.Func<int, int, Color> ScreenImage = (x, y) => new Color((float)x / Screen.width, (float)y / Screen.height, 0.5f, 1f);

		/// <summary>
		/// Raised when the player starts again, so stand-ins drop what lived in the old process.
		/// </summary>
		internal static event System.Action Restarted;

		public static void RunFrames(int _count)
		{
			for (int i = 0; i < _count; ++i)
			{
				Frame();
			}
		}

		public static void Frame()
		{
			Time.deltaTime = FrameTime;
			Time.time += FrameTime;

			List<MonoBehaviour> behaviours = Behaviours(true);
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (!behaviour.m_started && IsRunning(behaviour))
				{
					behaviour.m_started = true;
					CallMessage(behaviour, "Start", null, false);
				}
			}
			RunMessage(behaviours, "Update");

			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (coroutine.m_startTime == Time.time)
				{
					continue;
				}
				if (coroutine.m_owner == null || !coroutine.m_owner.gameObject.activeInHierarchy || !Step(coroutine))
				{
					s_coroutines.Remove(coroutine);
				}
			}

			foreach (Invocation invocation in s_invokes.ToArray())
			{
				if (invocation.m_time <= Time.time)
				{
					s_invokes.Remove(invocation);
					if (invocation.m_behaviour != null)
					{
						CallMessage(invocation.m_behaviour, invocation.m_methodName, null, false);
					}
				}
			}

			foreach (ParticleEmitter emitter in Object.FindObjectsOfType(typeof(ParticleEmitter)))
			{
				emitter.Age(Time.deltaTime);
			}

			RunMessage(Behaviours(true), "LateUpdate");
			Render();

			if (s_pendingLevel != null)
			{
				string level = s_pendingLevel;
				s_pendingLevel = null;
				LoadLevelNow(level);
			}
		}

		/// <summary>
		/// The device pausing the app: OnApplicationPause(true) to every behaviour.
		/// </summary>
		public static void Pause()
		{
			SendToAll("OnApplicationPause", true);
		}

		public static void Resume()
		{
			SendToAll("OnApplicationPause", false);
		}

		/// <summary>
		/// The app closing: OnApplicationQuit to every behaviour, then every object is destroyed.
		/// </summary>
		public static void Quit()
		{
			SendToAll("OnApplicationQuit", null);
			foreach (GameObject gameObject in AllGameObjects())
			{
				if (gameObject.transform.parent == null)
				{
					Object.Destroy(gameObject);
				}
			}
		}

		/// <summary>
		/// Quits, then starts the player again as a new process would: time, pending calls and the
		/// game scripts' static state begin afresh; what the outside services hold stays.
		/// </summary>
		public static void Restart()
		{
			Quit();
			s_gameObjects.Clear();
			s_invokes.Clear();
			s_coroutines.Clear();
			s_pendingLevel = null;
			Time.time = 0f;
			Time.deltaTime = 0f;
			Application.loadedLevelName = string.Empty;
			ResetStatics();
			if (Restarted != null)
			{
				Restarted();
			}
		}

		/// <summary>
		/// The game scripts' static fields as they stand when the player first starts, taken before
		/// any of its code runs; an empty collection is made anew at each restart.
		/// </summary>
		private static readonly List<KeyValuePair<FieldInfo, object>> s_initialStatics = TakeInitialStatics();

		private static List<KeyValuePair<FieldInfo, object>> TakeInitialStatics()
		{
			List<KeyValuePair<FieldInfo, object>> statics = new List<KeyValuePair<FieldInfo, object>>();
			Assembly game;
			try
			{
				game = Assembly.Load("Assembly-CSharp");
			}
			catch (System.IO.IOException)
			{
				return statics;
			}
			foreach (System.Type type in game.GetTypes())
			{
				if (type.ContainsGenericParameters)
				{
					continue;
				}
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsInitOnly && !field.IsLiteral)
					{
						statics.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(null)));
					}
				}
			}
			return statics;
		}

		private static void ResetStatics()
		{
			foreach (KeyValuePair<FieldInfo, object> initial in s_initialStatics)
			{
				object value = initial.Value;
				if (value is ICollection && ((ICollection)value).Count == 0 && !(value is System.Array))
				{
					value = System.Activator.CreateInstance(value.GetType());
				}
				initial.Key.SetValue(null, value);
			}
		}

		internal static void Register(GameObject _gameObject)
		{
			s_gameObjects.Add(_gameObject);
		}

		internal static void Unregister(GameObject _gameObject)
		{
			s_gameObjects.Remove(_gameObject);
		}

		internal static List<GameObject> AllGameObjects()
		{
			return new List<GameObject>(s_gameObjects);
		}

		internal static void LoadLevel(string _name)
		{
			s_pendingLevel = _name;
		}

		private static void LoadLevelNow(string _name)
		{
			foreach (GameObject gameObject in AllGameObjects())
			{
				if (gameObject.transform.parent == null && !gameObject.m_dontDestroyOnLoad)
				{
					Object.Destroy(gameObject);
				}
			}
			Application.loadedLevelName = _name;
			if (LevelBuilder != null)
			{
				LevelBuilder(_name);
			}
			else
			{
				Debug.LogError(string.Format("Level '{0}' couldn't be loaded", _name));
			}
		}

		internal static void ScheduleInvoke(MonoBehaviour _behaviour, string _methodName, float _delay)
		{
			s_invokes.Add(new Invocation() { m_behaviour = _behaviour, m_methodName = _methodName, m_time = Time.time + _delay });
		}

		internal static void AddCoroutine(Coroutine _coroutine)
		{
			s_coroutines.Add(_coroutine);
		}

		/// <summary>
		/// Runs the routine to its next yield; a yielded routine runs nested. False once it ends.
		/// </summary>
		internal static bool Step(Coroutine _coroutine)
		{
			while (_coroutine.m_stack.Count > 0)
			{
				IEnumerator routine = _coroutine.m_stack.Peek();
				bool moved;
				try
				{
					moved = routine.MoveNext();
				}
				catch (System.Exception e)
				{
					Debug.LogError(e.ToString());
					return false;
				}
				if (!moved)
				{
					_coroutine.m_stack.Pop();
					continue;
				}
				if (routine.Current is IEnumerator)
				{
					_coroutine.m_stack.Push((IEnumerator)routine.Current);
					continue;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Calls the named method of any visibility, the most derived first; a method that returns
		/// an IEnumerator runs as a coroutine. False when the behaviour has no such method.
		/// </summary>
		internal static bool CallMessage(MonoBehaviour _behaviour, string _methodName, object _value, bool _hasValue)
		{
			MethodInfo method = FindMethod(_behaviour.GetType(), _methodName, 1);
			if (method == null)
			{
				return false;
			}
			object[] arguments = (method.GetParameters().Length == 0) ? null : new object[] { _hasValue ? _value : null };
			try
			{
				IEnumerator routine = method.Invoke(_behaviour, arguments) as IEnumerator;
				if (routine != null)
				{
					_behaviour.StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.ToString(), _behaviour);
			}
			return true;
		}

		/// <summary>
		/// The named method taking at most the given number of arguments: one for a message, two for
		/// OnRenderImage's source and destination.
		/// </summary>
		private static MethodInfo FindMethod(System.Type _type, string _methodName, int _maxParameters)
		{
			string key = _type.FullName + ":" + _methodName + ":" + _maxParameters;
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found))
			{
				return found;
			}
			for (System.Type type = _type; type != null && found == null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == _methodName && method.GetParameters().Length <= _maxParameters)
					{
						found = method;
						break;
					}
				}
			}
			s_methods[key] = found;
			return found;
		}

		private static List<MonoBehaviour> Behaviours(bool _runningOnly)
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject gameObject in AllGameObjects())
			{
				foreach (Component component in gameObject.m_components)
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (behaviour != null && (!_runningOnly || IsRunning(behaviour)))
					{
						behaviours.Add(behaviour);
					}
				}
			}
			return behaviours;
		}

		private static bool IsRunning(MonoBehaviour _behaviour)
		{
			return _behaviour != null && _behaviour.enabled && _behaviour.gameObject.activeInHierarchy;
		}

		private static void RunMessage(List<MonoBehaviour> _behaviours, string _methodName)
		{
			foreach (MonoBehaviour behaviour in _behaviours)
			{
				if (behaviour.m_started && IsRunning(behaviour))
				{
					CallMessage(behaviour, _methodName, null, false);
				}
			}
		}

		private static void SendToAll(string _methodName, object _value)
		{
			foreach (MonoBehaviour behaviour in Behaviours(false))
			{
				if (behaviour != null && behaviour.gameObject.activeInHierarchy)
				{
					CallMessage(behaviour, _methodName, _value, true);
				}
			}
		}

		/// <summary>
		/// Each enabled camera's frame is what ScreenImage shows; its enabled image effects then
		/// run in turn, the last one writing to the screen (a null destination).
		/// </summary>
		private static void Render()
		{
			foreach (Camera camera in Object.FindObjectsOfType(typeof(Camera)))
			{
				if (!camera.enabled)
				{
					continue;
				}
				List<MonoBehaviour> effects = new List<MonoBehaviour>();
				foreach (Component component in camera.gameObject.m_components)
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (IsRunning(behaviour) && FindMethod(behaviour.GetType(), "OnRenderImage", 2) != null)
					{
						effects.Add(behaviour);
					}
				}
				RenderTexture source = new RenderTexture(Screen.width, Screen.height, 24);
				source.Fill(ScreenImage);
				for (int i = 0; i < effects.Count; ++i)
				{
					RenderTexture destination = (i == effects.Count - 1) ? null : new RenderTexture(Screen.width, Screen.height, 24);
					MethodInfo method = FindMethod(effects[i].GetType(), "OnRenderImage", 2);
					try
					{
						method.Invoke(effects[i], new object[] { source, destination });
					}
					catch (TargetInvocationException e)
					{
						Debug.LogError(e.InnerException.ToString(), effects[i]);
					}
					source = destination;
				}
			}
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	/// <summary>
	/// The device's screen; the host sets its size.
	/// </summary>
	public static class Screen
	{
		public static int width = 480;
		public static int height = 320;
	}

	public static class Application
	{
		private static string s_persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UnityPersistentData");

		/// <summary>
		/// A folder the host sets; it is created on first use.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				System.IO.Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			set
			{
				s_persistentDataPath = value;
			}
		}

		public static string loadedLevelName { get; internal set; }

		/// <summary>
		/// At the end of the frame the current scene's objects are destroyed (but those kept by
		/// DontDestroyOnLoad) and the host builds the named level.
		/// </summary>
		public static void LoadLevel(string _name)
		{
			Host.LoadLevel(_name);
		}
	}

	public static class Debug
	{
		public static void Log(object _message)
		{
			Write("Log", _message, null);
		}

		public static void Log(object _message, Object _context)
		{
			Write("Log", _message, _context);
		}

		public static void LogWarning(object _message)
		{
			Write("Warning", _message, null);
		}

		public static void LogWarning(object _message, Object _context)
		{
			Write("Warning", _message, _context);
		}

		public static void LogError(object _message)
		{
			Write("Error", _message, null);
		}

		public static void LogError(object _message, Object _context)
		{
			Write("Error", _message, _context);
		}

		private static void Write(string _kind, object _message, Object _context)
		{
			string context = ((object)_context != null) ? " [" + _context.name + "]" : string.Empty;
			System.Console.WriteLine("{0}: {1}{2}", _kind, _message, context);
		}
	}
}
