// Stand-in for the Unity engine: game objects, their components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		string _name;
		public virtual string name { get { return _name; } set { _name = value; } }

		/// <summary>
		/// Only null is false here; Unity also treats destroyed objects as false.
		/// </summary>
		public static implicit operator bool(Object o) => o != null;
	}

	public class GameObject : Object
	{
		static readonly List<GameObject> all = new List<GameObject>();
		readonly List<Component> components = new List<Component>();

		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			all.Add(this);
		}

		void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			var c = (Component) Activator.CreateInstance(type);
			Attach(c);
			if (c is MonoBehaviour b)
			{
				Player.behaviours.Add(b);
				if (activeSelf) b.Activate();
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T t) return t;
			return default(T);
		}

		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		/// <summary>
		/// Children are unaffected here; in Unity, deactivating a parent also disables the
		/// behaviours under it.
		/// </summary>
		public void SetActive(bool value)
		{
			if (activeSelf == value) return;
			activeSelf = value;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour b)
				{
					if (value) b.Activate();
					else b.Deactivate();
				}
		}

		/// <summary>
		/// Takes only exact names and checks only activeSelf; Unity also accepts slash paths and
		/// checks the whole hierarchy.
		/// </summary>
		public static GameObject Find(string name) => all.Find(g => g.activeSelf && g.name == name);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Camera : Component { }

	public class Texture2D : Object { }

	public class Coroutine { }

	public class WaitForEndOfFrame { }

	public class MonoBehaviour : Component
	{
		internal bool awake, enabled, started;

		internal void Activate()
		{
			if (!awake)
			{
				awake = true;
				Send("Awake");
			}
			if (!enabled && gameObject.activeSelf)
			{
				enabled = true;
				Send("OnEnable");
			}
		}

		internal void Deactivate()
		{
			if (!enabled) return;
			enabled = false;
			Send("OnDisable");
		}

		// a message as Unity sends it: the method of that name on the class or its bases, private ones included
		internal void Send(string message)
		{
			for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) continue;
				try { m.Invoke(this, null); }
				catch (System.Reflection.TargetInvocationException e) { Console.WriteLine(e.InnerException); }
				return;
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Player.Step(this, routine);
			return new Coroutine();
		}
	}

	public enum Space
	{
		World,
		Self
	}

	public class Transform : Component
	{
		Transform _parent;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent
		{
			get { return _parent; }
			set
			{
				var p = position;
				var r = rotation;
				_parent = value;
				position = p;
				rotation = r;
			}
		}

		public Vector3 position
		{
			get { return _parent ? _parent.TransformPoint(localPosition) : localPosition; }
			set { localPosition = _parent ? Quaternion.Inverse(_parent.rotation) * (value - _parent.position) : value; }
		}

		public Quaternion rotation
		{
			get { return _parent ? _parent.rotation * localRotation : localRotation; }
			set { localRotation = _parent ? Quaternion.Inverse(_parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		/// <summary>
		/// Ignores scale, which this stub lacks; Unity's TransformPoint applies it.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) => position + rotation * p;

		public void Rotate(float x, float y, float z, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.Euler(x, y, z);
			else rotation = Quaternion.Euler(x, y, z) * rotation;
		}
	}
}
