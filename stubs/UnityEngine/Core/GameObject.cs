/* Stand-in for UnityEngine's GameObject: a named holder of components with its own active flag; activation runs the life cycle through PlayerLoop. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		internal readonly bool isAsset = PlayerLoop.loadingAssets > 0;
		Transform trans;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool rect)
		{
			this.name = name;
			Attach(rect ? new RectTransform() : new Transform());
			PlayerLoop.Register(this);
		}

		public Transform transform { get { return trans; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (trans.parent == null || trans.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (value == active || destroyed)
				return;
			bool was = activeInHierarchy;
			active = value;
			PlayerLoop.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform))
				return trans;
			if (type == typeof(RectTransform) || UiType(type))
			{
				if (!(trans is RectTransform))
					trans.BecomeRect();
				if (type == typeof(RectTransform))
					return trans;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Serialization.Fill(c, default(System.Text.Json.JsonElement), Serialization.Root(trans), this);
			PlayerLoop.Added(c);
			return c;
		}

		internal static bool UiType(Type t)
		{
			for (; t != null; t = t.BaseType)
				if (t.Namespace == "UnityEngine.UI" || t.Namespace == "UnityEngine.EventSystems" || t.Name.StartsWith("Canvas"))
					return true;
			return false;
		}

		internal void Attach(Component c)
		{
			c.go = this;
			if (c is Transform t)
			{
				if (trans != null)
					components.Remove(trans);
				trans = t;
				components.Insert(0, t);
			}
			else
				components.Add(c);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (c is T t && !c.destroyed)
					list.Add(t);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}
		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			list.AddRange(GetComponents<T>());
			foreach (Transform child in trans.children)
				child.gameObject.Collect(list, includeInactive);
		}
	}
}
