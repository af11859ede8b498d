// Stand-in for Unity's GameObject: the components it holds, its children through its Transform,
// activation, tags and layers, the Find lookups and SendMessage.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Holds an object's components and registers it with the Host; children are reached through
	/// its Transform, and Awake, OnDestroy and messages reach its behaviours through
	/// Host.CallMessage.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_dontDestroyOnLoad;
		private bool m_active = true;
		private Transform m_transform;

		public string tag = "Untagged";
		public int layer = 0;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string _name)
		{
			name = _name;
			m_transform = (Transform)AddComponent(typeof(Transform));
			Host.Register(this);
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		/// <summary>
		/// The object's own flag, as Unity 4's <c>active</c> reads and writes it.
		/// </summary>
		public bool active
		{
			get { return m_active; }
			set { m_active = value; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = m_transform.parent;
				return m_active && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActiveRecursively(bool _state)
		{
			m_active = _state;
			foreach (Transform child in m_transform.m_children)
			{
				child.gameObject.SetActiveRecursively(_state);
			}
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// Adds the components named by RequireComponent first, then calls Awake at once, as Unity
		/// does for an active object.
		/// </summary>
		public Component AddComponent(System.Type _type)
		{
			foreach (RequireComponent require in _type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.m_Type0) == null)
				{
					AddComponent(require.m_Type0);
				}
			}

			Component component = (Component)System.Activator.CreateInstance(_type, true);
			component.m_gameObject = this;
			m_components.Add(component);
			// Awake runs here even when the object or a parent is inactive, and OnEnable is never
			// called, unlike Unity, which waits for activation and calls OnEnable after Awake.
			if (component is MonoBehaviour)
			{
				Host.CallMessage((MonoBehaviour)component, "Awake", null, false);
			}
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(System.Type _type)
		{
			foreach (Component component in m_components)
			{
				if (_type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		public void SendMessage(string _methodName)
		{
			SendMessage(_methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string _methodName, object _value)
		{
			SendMessage(_methodName, _value, SendMessageOptions.RequireReceiver);
		}

		/// <summary>
		/// Calls the method on every MonoBehaviour of an active object; RequireReceiver logs an
		/// error when none has it.
		/// </summary>
		public void SendMessage(string _methodName, object _value, SendMessageOptions _options)
		{
			if (!ReceiveMessage(_methodName, _value) && _options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError(string.Format("SendMessage {0} has no receiver!", _methodName), this);
			}
		}

		internal bool ReceiveMessage(string _methodName, object _value)
		{
			bool received = false;
			if (!activeInHierarchy)
			{
				return false;
			}
			foreach (Component component in m_components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && Host.CallMessage(behaviour, _methodName, _value, true))
				{
					received = true;
				}
			}
			return received;
		}

		/// <summary>
		/// A leading slash limits the search to root objects; only active objects are found.
		/// </summary>
		public static GameObject Find(string _name)
		{
			bool rootOnly = _name.StartsWith("/");
			string[] path = _name.TrimStart('/').Split('/');
			foreach (GameObject gameObject in Host.AllGameObjects())
			{
				if (gameObject.name != path[0] || !gameObject.activeInHierarchy ||
					(rootOnly && gameObject.transform.parent != null))
				{
					continue;
				}
				Transform found = gameObject.transform;
				for (int i = 1; i < path.Length && found != null; ++i)
				{
					found = found.FindChild(path[i]);
				}
				if (found != null && found.gameObject.activeInHierarchy)
				{
					return found.gameObject;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string _tag)
		{
			foreach (GameObject gameObject in Host.AllGameObjects())
			{
				// Any tag string is accepted, and an unknown tag gives null in this stub, unlike
				// Unity, which throws for a tag that is not defined.
				if (gameObject.tag == _tag && gameObject.activeInHierarchy)
				{
					return gameObject;
				}
			}
			return null;
		}

		internal void DestroyComponent(Component _component)
		{
			if (m_components.Remove(_component))
			{
				if (_component is MonoBehaviour)
				{
					Host.CallMessage((MonoBehaviour)_component, "OnDestroy", null, false);
				}
				_component.m_destroyed = true;
			}
		}

		internal void DestroyHierarchy()
		{
			if (m_destroyed)
			{
				return;
			}
			foreach (Component component in m_components.ToArray())
			{
				if (component is MonoBehaviour)
				{
					DestroyComponent(component);
				}
			}
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				child.gameObject.DestroyHierarchy();
			}
			foreach (Component component in m_components)
			{
				component.m_destroyed = true;
			}
			m_transform.parent = null;
			m_destroyed = true;
			Host.Unregister(this);
		}

		internal GameObject CloneHierarchy(Transform _parent, Dictionary<Object, Object> o_map)
		{
			GameObject copy = new GameObject(name);
			copy.tag = tag;
			copy.layer = layer;
			copy.m_active = m_active;
			o_map[this] = copy;
			o_map[m_transform] = copy.m_transform;
			copy.m_transform.CopyLocalFrom(m_transform, _parent);
			foreach (Component component in m_components)
			{
				if (component != m_transform)
				{
					Component cloned = component.CloneFor(copy);
					copy.m_components.Add(cloned);
					o_map[component] = cloned;
				}
			}
			foreach (Transform child in m_transform.m_children)
			{
				child.gameObject.CloneHierarchy(copy.m_transform, o_map);
			}
			return copy;
		}
	}
}
