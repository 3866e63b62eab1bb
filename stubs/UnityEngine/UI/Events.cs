/* Stand-in for UnityEngine.Events: UnityAction and UnityEvent, which call their runtime listeners and the
   persistent calls that prefab data gives ({"target":"childName","method":"MethodName"}), found by name as Unity does. */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
		public object argument;
	}

	[Serializable]
	public class UnityEvent
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] List<UnityAction> listeners;

		/* For the data loader: a call of method (public or not, no parameter, or one when argument is given) on target;
		   a GameObject target means the first of its components (or itself) that has such a method. */
		public void AddPersistentCall(Object target, string method, object argument = null)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, method = method, argument = argument });
		}
		public int GetPersistentEventCount() { return m_PersistentCalls.Count; }

		public void AddListener(UnityAction call) { (listeners ??= new List<UnityAction>()).Add(call); }
		public void RemoveListener(UnityAction call) { listeners?.Remove(call); }
		public void RemoveAllListeners() { listeners?.Clear(); }

		public void Invoke()
		{
			foreach (PersistentCall p in m_PersistentCalls.ToArray())
				Call(p);
			if (listeners != null)
				foreach (UnityAction a in listeners.ToArray())
					a();
		}

		static void Call(PersistentCall p)
		{
			if (p.target == null)
				return;
			List<object> candidates = new List<object> { p.target };
			GameObject go = p.target as GameObject ?? (p.target as Component)?.gameObject;
			if (go != null)
			{
				candidates.Add(go);
				candidates.AddRange(go.GetComponents<Component>());
			}
			int n = p.argument == null ? 0 : 1;
			foreach (object c in candidates)
				for (Type t = c.GetType(); t != null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == p.method && m.GetParameters().Length == n)
						{
							object[] args = n == 0 ? null : new[] { Convert.ChangeType(p.argument, m.GetParameters()[0].ParameterType) };
							m.Invoke(c, args);
							return;
						}
			Debug.LogError("UnityEvent: no method " + p.method + " on " + p.target.name);
		}
	}
}
