/* Stand-in for UnityEngine's player loop: the live objects, the life-cycle messages (found by name whatever their access), the frame (Start, Update, coroutines, LateUpdate, deferred Destroy) and the entry points the host calls. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
		internal static int building, loadingAssets;
		static bool updating;

		/* The live GameObjects without a parent, in creation order. */
		public static List<GameObject> RootGameObjects() { return objects.FindAll(g => !g.destroyed && g.transform.parent == null); }

		/* One frame of dt seconds (unscaled): advances Time, then Start, Update, coroutines, LateUpdate, and the destroys that are due. */
		public static void RunFrame(float dt)
		{
			Time.Advance(dt);
			MonoBehaviour[] now = behaviours.ToArray();
			foreach (MonoBehaviour b in now)
				if (b.enableSent && !b.started)
				{
					b.started = true;
					Send(b, "Start");
				}
			updating = true;
			foreach (MonoBehaviour b in now)
				if (b.enableSent && b.started)
					Send(b, "Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.owner.destroyed && c.startFrame != Time.frameCount)
					StepCoroutine(c);
			coroutines.RemoveAll(c => c.done);
			foreach (MonoBehaviour b in now)
				if (b.enableSent && b.started)
					Send(b, "LateUpdate");
			updating = false;
			foreach (KeyValuePair<Object, float> d in doomed.ToArray())
				if (d.Value <= Time.time)
				{
					doomed.Remove(d);
					DestroyNow(d.Key);
				}
		}

		/* Sends a message (OnApplicationPause with a bool, OnApplicationQuit) to every active and enabled script. */
		public static void SendToAll(string message, object arg = null)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.enableSent)
					Send(b, message, arg == null ? Array.Empty<object>() : new[] { arg });
		}

		static MethodInfo Find(Type type, string name, int args)
		{
			if (messages.TryGetValue((type, name, args), out MethodInfo m))
				return m;
			for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (c.Name == name && c.GetParameters().Length == args)
						m = c;
			return messages[(type, name, args)] = m;
		}

		/* Calls a message method; an exception is logged, as Unity does, and the loop goes on. */
		static void Send(MonoBehaviour b, string name, params object[] args)
		{
			MethodInfo m = Find(b.GetType(), name, args.Length);
			if (m == null)
				return;
			try
			{
				m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void Register(GameObject go)
		{
			if (!go.isAsset)
				objects.Add(go);
		}

		/* A component was added: a script on an active object wakes at once unless a hierarchy is being built. */
		internal static void Added(Component c)
		{
			if (c is MonoBehaviour b && !c.go.isAsset)
			{
				behaviours.Add(b);
				if (building == 0 && c.go.activeInHierarchy)
					Wake(b);
			}
		}

		static void Wake(MonoBehaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.isEnabled && !b.enableSent && !b.destroyed && b.go.activeInHierarchy)
			{
				b.enableSent = true;
				Send(b, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour b)
		{
			if (!b.enableSent)
				return;
			b.enableSent = false;
			Send(b, "OnDisable");
		}

		/* Wakes the scripts of a new hierarchy once it is whole (Instantiate, new objects made while filling fields). */
		internal static void Activate(GameObject root)
		{
			if (!root.isAsset && root.activeInHierarchy)
				Walk(root, true);
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			if (!go.isAsset && building == 0 && go.activeInHierarchy != was)
				Walk(go, !was);
		}

		static void Walk(GameObject go, bool on)
		{
			foreach (Component c in go.components.ToArray())
				if (on && !go.activeInHierarchy)
					return;
				else if (c is MonoBehaviour b && !b.destroyed)
				{
					if (on)
						Wake(b);
					else
					{
						Disable(b);
						StopCoroutines(b);
					}
				}
			foreach (Transform t in go.transform.children.ToArray())
				if (t.gameObject.active)
					Walk(t.gameObject, on);
		}

		internal static void EnabledChanged(Behaviour c)
		{
			if (c is MonoBehaviour b && b.awoken && !b.destroyed && b.go.activeInHierarchy)
			{
				if (b.isEnabled)
					Wake(b);
				else
					Disable(b);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine) { startFrame = updating ? Time.frameCount : -1 };
			if (StepCoroutine(c))
				coroutines.Add(c);
			return c;
		}

		static bool StepCoroutine(Coroutine c)
		{
			try
			{
				return c.Step();
			}
			catch (Exception e)
			{
				c.done = true;
				Debug.LogException(e);
				return false;
			}
		}

		internal static void StopCoroutines(MonoBehaviour b)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner == (object)b)
					c.done = true;
		}

		internal static void Destroy(Object obj, float t) { doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		/* Destroys at once: OnDisable and OnDestroy of the scripts, then the object (and a GameObject's children) equal null. */
		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed || obj is Transform)
				return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy)
					Walk(go, false);
				Kill(go);
				go.transform.parentT?.children.Remove(go.transform);
				go.transform.parentT = null;
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour b)
				{
					Disable(b);
					StopCoroutines(b);
				}
				End(c);
				c.go.components.Remove(c);
			}
			else
				obj.destroyed = true;
		}

		static void Kill(GameObject go)
		{
			foreach (Transform t in go.transform.children.ToArray())
				Kill(t.gameObject);
			foreach (Component c in go.components.ToArray())
				End(c);
			go.destroyed = true;
			objects.Remove(go);
		}

		static void End(Component c)
		{
			if (c is MonoBehaviour b)
			{
				if (b.awoken)
					Send(b, "OnDestroy");
				behaviours.Remove(b);
			}
			c.destroyed = true;
		}
	}
}
