// Stand-in for the Unity engine's object model (UnityEngine.Object): names, instance ids, destruction
// and the lookups the game's scripts call. Unity itself cannot run here; see Host.cs for the loop.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int s_nextInstanceID = 0;

		private readonly int m_instanceID = ++s_nextInstanceID;
		internal bool m_destroyed;

		public virtual string name { get; set; }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_instanceID;
		}

		public override bool Equals(object _other)
		{
			return this == (_other as Object);
		}

		public override int GetHashCode()
		{
			return m_instanceID;
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		/// <summary>
		/// As in Unity, a destroyed object compares equal to null.
		/// </summary>
		public static bool operator ==(Object _lhs, Object _rhs)
		{
			bool lhsNull = ((object)_lhs == null) || _lhs.m_destroyed;
			bool rhsNull = ((object)_rhs == null) || _rhs.m_destroyed;
			if (lhsNull || rhsNull)
			{
				return lhsNull && rhsNull;
			}
			return ReferenceEquals(_lhs, _rhs);
		}

		public static bool operator !=(Object _lhs, Object _rhs)
		{
			return !(_lhs == _rhs);
		}

		public static void Destroy(Object _object)
		{
			if (_object == null)
			{
				return;
			}

			GameObject gameObject = _object as GameObject;
			Component component = _object as Component;
			if (gameObject != null)
			{
				gameObject.DestroyHierarchy();
			}
			else if (component != null)
			{
				component.gameObject.DestroyComponent(component);
			}
			else
			{
				_object.m_destroyed = true;
			}
		}

		public static void DontDestroyOnLoad(Object _target)
		{
			GameObject gameObject = (_target is Component) ? ((Component)_target).gameObject : _target as GameObject;
			if (gameObject != null)
			{
				gameObject.transform.root.gameObject.m_dontDestroyOnLoad = true;
			}
		}

		/// <summary>
		/// Copies a GameObject with its children and components; references inside the copied
		/// hierarchy are pointed at the copies, and each copied behaviour gets Awake.
		/// </summary>
		public static Object Instantiate(Object _original)
		{
			GameObject original = (_original is Component) ? ((Component)_original).gameObject : _original as GameObject;
			if (original == null)
			{
				throw new System.ArgumentException("Instantiate expects a GameObject or a Component");
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = original.CloneHierarchy(null, map);
			copy.name = original.name + "(Clone)";
			foreach (Object cloned in map.Values)
			{
				Component component = cloned as Component;
				if (component != null)
				{
					component.RemapReferences(map);
				}
			}
			foreach (Object cloned in map.Values)
			{
				if (cloned is MonoBehaviour)
				{
					Host.CallMessage((MonoBehaviour)cloned, "Awake", null, false);
				}
			}
			return (_original is Component) ? map[_original] : copy;
		}

		/// <summary>
		/// Every live component of the type on an active object, as an array of that element type.
		/// </summary>
		public static Object[] FindObjectsOfType(System.Type _type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject gameObject in Host.AllGameObjects())
			{
				if (!gameObject.activeInHierarchy)
				{
					continue;
				}
				if (_type.IsInstanceOfType(gameObject))
				{
					found.Add(gameObject);
				}
				foreach (Component component in gameObject.m_components)
				{
					if (_type.IsInstanceOfType(component))
					{
						found.Add(component);
					}
				}
			}
			Object[] result = (Object[])System.Array.CreateInstance(_type, found.Count);
			found.CopyTo(result);
			return result;
		}
	}

	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSave = 4,
		NotEditable = 8,
		HideAndDontSave = 13
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class AddComponentMenu : System.Attribute
	{
		public AddComponentMenu(string _menuName)
		{
		}
	}

	[System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : System.Attribute
	{
		public readonly System.Type m_Type0;

		public RequireComponent(System.Type _requiredComponent)
		{
			m_Type0 = _requiredComponent;
		}
	}

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class HideInInspector : System.Attribute
	{
	}

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class SerializeField : System.Attribute
	{
	}
}
