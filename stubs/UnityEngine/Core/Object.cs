/* Stand-in for UnityEngine's Object: name, instance id, Instantiate (deep hierarchy clone), deferred Destroy, and Unity's null semantics (a destroyed object equals null). */
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		internal int id = ++lastId;
		internal bool destroyed;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }
		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return id; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static T Instantiate<T>(T original) where T : Object { return Serialization.Clone(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Serialization.Clone(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return Serialization.Clone(original, parent, worldPositionStays); }
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) PlayerLoop.Destroy(obj, t); }
		public static void DontDestroyOnLoad(Object target) { }

		/* A fresh copy of this object's fields with its own instance id; cloning of hierarchies is in Serialization. */
		internal virtual Object CloneShallow()
		{
			Object o = (Object)MemberwiseClone();
			o.id = ++lastId;
			return o;
		}
	}
}
