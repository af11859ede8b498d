// Stand-in for Unity's Component, Behaviour, MonoBehaviour and ScriptableObject.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject.transform; }
		}

		public override string name
		{
			get { return m_gameObject.name; }
			set { m_gameObject.name = value; }
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		public T GetComponent<T>() where T : Component
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(System.Type _type)
		{
			return m_gameObject.GetComponent(_type);
		}

		public void SendMessage(string _methodName, object _value, SendMessageOptions _options)
		{
			m_gameObject.SendMessage(_methodName, _value, _options);
		}

		/// <summary>
		/// Sends to this object, then to each parent in turn.
		/// </summary>
		public void SendMessageUpwards(string _methodName, object _value, SendMessageOptions _options)
		{
			bool received = false;
			for (Transform current = transform; current != null; current = current.parent)
			{
				received |= current.gameObject.ReceiveMessage(_methodName, _value);
			}
			if (!received && _options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError(string.Format("SendMessage {0} has no receiver!", _methodName), this);
			}
		}

		/// <summary>
		/// The copy Instantiate makes of this component; engine parts with state of their own
		/// override OnCloned to stop sharing it.
		/// </summary>
		internal Component CloneFor(GameObject _gameObject)
		{
			Component copy = (Component)MemberwiseClone();
			copy.m_gameObject = _gameObject;
			copy.OnCloned();
			return copy;
		}

		internal virtual void OnCloned()
		{
		}

		internal void RemapReferences(Dictionary<Object, Object> _map)
		{
			for (System.Type type = GetType(); type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Object value = field.GetValue(this) as Object;
					Object mapped;
					if ((object)value != null && _map.TryGetValue(value, out mapped))
					{
						field.SetValue(this, mapped);
					}
				}
			}
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Coroutine
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal readonly float m_startTime = Time.time;

		internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			m_owner = _owner;
			m_stack.Push(_routine);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;

		/// <summary>
		/// Calls the named method after the delay, on a later pass of the host loop.
		/// </summary>
		public void Invoke(string _methodName, float _time)
		{
			Host.ScheduleInvoke(this, _methodName, _time);
		}

		/// <summary>
		/// Runs the routine up to its first yield at once, then resumes it each frame after Update.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator _routine)
		{
			Coroutine coroutine = new Coroutine(this, _routine);
			if (Host.Step(coroutine))
			{
				Host.AddCoroutine(coroutine);
			}
			return coroutine;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			T instance = new T();
			instance.name = typeof(T).Name;
			return instance;
		}
	}
}
