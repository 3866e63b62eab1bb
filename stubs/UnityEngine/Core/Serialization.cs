/* Stand-in for UnityEngine's serialization: which fields are serialized,
   filling them from JSON data, wiring the references the data leaves empty, building assets from their JSON, and the
   deep copy that Instantiate makes. The one place where this is done. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.Events;

#pragma warning disable SYSLIB0050 // Unity's [Serializable]/[NonSerialized] rule, not formatter serialization

namespace UnityEngine
{
	/// <summary>
	/// Resources passes a file's JSON to LoadAsset, which builds the whole GameObject tree first
	/// and collects each component with its data. It registers the asset and only then fills the
	/// fields, so a name in the data can point anywhere in the tree. Clone copies a tree into a map
	/// from originals to copies, then CopyFields redirects references through that map.
	/// </summary>
	internal static class Serialization
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(Object).Assembly;
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
		static int depth;

		/* Unity's rule: public or [SerializeField] fields of a serializable type, not static, readonly or [NonSerialized];
		   in the engine's own types every field not [NonSerialized]. Private fields of base classes are included. */
		internal static List<FieldInfo> Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out List<FieldInfo> list))
				return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!f.IsInitOnly && !f.IsNotSerialized && (t.Assembly == engine || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && CanSerialize(f.FieldType)))
						list.Add(f);
			return fieldCache[type] = list;
		}

		static bool CanSerialize(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType());
			if (IsList(t))
				return CanSerialize(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsValueClass(t) || t.IsValueType && (t.Assembly == engine || (t.Attributes & TypeAttributes.Serializable) != 0);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		/* A class serialized by value: an engine class (AnimationCurve, Gradient, UnityEvent...) or a game [Serializable] one. */
		static bool IsValueClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string)
				&& !t.IsArray && !IsList(t) && (t.Assembly == engine || (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly);
		}

		static object New(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}

		internal static Transform Root(Transform t)
		{
			while (t.parent != null)
				t = t.parent;
			return t;
		}

		/* Values from the data by field (or engine property) name; then, for the game's serialized fields still empty
		   and not given (a null given in the data stays null), references found in the tree or made, empty arrays and
		   lists, made [Serializable] objects, "" for strings. */
		internal static void Fill(object target, JsonElement data, Transform root, GameObject owner)
		{
			HashSet<string> given = new HashSet<string>();
			if (data.ValueKind == JsonValueKind.Object)
				foreach (JsonProperty p in data.EnumerateObject())
				{
					Set(target, p.Name, p.Value, root, owner);
					given.Add(p.Name);
				}
			if (target.GetType().Assembly == engine || depth > 8)
				return;
			depth++;
			try
			{
				foreach (FieldInfo f in Fields(target.GetType()))
				{
					if (f.DeclaringType.Assembly == engine)
						continue;
					object v = f.GetValue(target);
					if (v == null && !given.Contains(f.Name) && (v = Default(f.FieldType, f.Name, target, root, owner)) != null)
						f.SetValue(target, v);
					else if (v != null && IsValueClass(v.GetType()) && v.GetType().Assembly != engine)
						Fill(v, default(JsonElement), root, owner);
				}
			}
			finally
			{
				depth--;
			}
		}

		static object Default(Type t, string name, object target, Transform root, GameObject owner)
		{
			if (t == typeof(string))
				return "";
			if (t.IsArray)
				return Array.CreateInstance(t.GetElementType(), 0);
			if (IsList(t))
				return Activator.CreateInstance(t);
			if (typeof(Object).IsAssignableFrom(t))
				return Wire(t, name, target, root, owner);
			if (IsValueClass(t))
			{
				object o = t == typeof(AnimationCurve) || t == typeof(Gradient) ? RuntimeHelpers.GetUninitializedObject(t) : New(t);
				if (t.Assembly != engine)
					Fill(o, default(JsonElement), root, owner);
				return o;
			}
			return t.IsValueType ? Activator.CreateInstance(t) : null;
		}

		/* An empty reference as the editor would have it: a game component from the same tree (else the scene), a child
		   object named after the field holding what it needs, or a blank asset. */
		static Object Wire(Type t, string name, object target, Transform root, GameObject owner)
		{
			// Unity leaves an unset reference null at run time; this stub instead fills it with a
			// matching game component from the tree or scene, an object found by the field's name,
			// a new child object or a blank asset.
			bool component = typeof(Component).IsAssignableFrom(t);
			if (component || t == typeof(GameObject))
			{
				Object found = null;
				if (component && t.Assembly != engine)
				{
					found = Search(root, t, target);
					if (found == null && owner != null && !owner.isAsset)
						foreach (GameObject g in PlayerLoop.RootGameObjects())
							if ((found = Search(g.transform, t, target)) != null)
								break;
				}
				else if (root != null && FindByName(root, name) is GameObject g)
					found = t == typeof(GameObject) ? g : g.GetComponent(t);
				if (found != null || t.IsAbstract)
					return found;
				bool asset = owner == null || owner.isAsset;
				if (asset)
					PlayerLoop.loadingAssets++;
				try
				{
					GameObject child = new GameObject(name, owner?.transform is RectTransform || t == typeof(RectTransform) || GameObject.UiType(t));
					if (owner != null)
						child.transform.SetParent(owner.transform, false);
					return t == typeof(GameObject) ? child : (Object)child.AddComponent(t);
				}
				finally
				{
					if (asset)
						PlayerLoop.loadingAssets--;
				}
			}
			if (t.IsAbstract || t == typeof(Object))
				return null;
			if (typeof(ScriptableObject).IsAssignableFrom(t))
				return Make(t, name);
			Object blank = (Object)New(t);
			blank.name = name;
			return blank;
		}

		static Object Search(Transform root, Type t, object self)
		{
			if (root == null)
				return null;
			foreach (Component c in root.gameObject.components)
				if (t.IsInstanceOfType(c) && !ReferenceEquals(c, self) && !c.destroyed)
					return c;
			foreach (Transform child in root.children)
				if (Search(child, t, self) is Object o)
					return o;
			return null;
		}

		static GameObject FindByName(Transform t, string name)
		{
			if (t.gameObject.name == name)
				return t.gameObject;
			foreach (Transform child in t.children)
				if (FindByName(child, name) is GameObject g)
					return g;
			return null;
		}

		internal static Object Make(Type t, string name)
		{
			Object o = (Object)New(t);
			o.name = name ?? t.Name;
			Fill(o, default(JsonElement), null, null);
			return o;
		}

		static void Set(object target, string name, JsonElement v, Transform root, GameObject owner)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				if (t.GetField(name, Declared) is FieldInfo f)
				{
					f.SetValue(target, Convert(v, f.FieldType, f.GetValue(target), name, root, owner));
					return;
				}
				if (t.GetProperty(name, Declared) is PropertyInfo p && p.CanWrite)
				{
					p.SetValue(target, Convert(v, p.PropertyType, p.CanRead ? p.GetValue(target) : null, name, root, owner));
					return;
				}
			}
			Debug.LogWarning("Data: no field " + name + " in " + target.GetType().FullName);
		}

		static object Convert(JsonElement v, Type t, object current, string name, Transform root, GameObject owner)
		{
			switch (v.ValueKind)
			{
				case JsonValueKind.Null:
					return null;
				case JsonValueKind.True:
				case JsonValueKind.False:
					return v.GetBoolean();
				case JsonValueKind.String when t == typeof(string):
					return v.GetString();
				case JsonValueKind.String when t.IsEnum:
					return Enum.Parse(t, v.GetString(), true);
				case JsonValueKind.String when typeof(Object).IsAssignableFrom(t):
					return Ref(v.GetString(), t, root);
				case JsonValueKind.Number when t.IsEnum:
					return Enum.ToObject(t, v.GetInt64());
				case JsonValueKind.Number when t.IsPrimitive:
					return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
			}
			if (typeof(UnityEvent).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.Array)
			{
				UnityEvent e = (UnityEvent)(current ?? New(t));
				foreach (JsonElement call in v.EnumerateArray())
				{
					object arg = call.TryGetProperty("argument", out JsonElement a) ? Plain(a) : null;
					e.AddPersistentCall(Ref(call.GetProperty("target").GetString(), typeof(Object), root), call.GetProperty("method").GetString(), arg);
				}
				return e;
			}
			if (t.IsArray || IsList(t))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<object> items = new List<object>();
				if (v.ValueKind == JsonValueKind.Number)
					for (int i = 0; i < v.GetInt32(); i++)
						items.Add(Default(et, name + i, null, root, owner));
				else
					foreach (JsonElement item in v.EnumerateArray())
						items.Add(Convert(item, et, null, name, root, owner));
				IList list = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++)
					if (t.IsArray)
						list[i] = items[i];
					else
						list.Add(items[i]);
				return list;
			}
			if (v.ValueKind == JsonValueKind.Array)
			{
				int n = v.GetArrayLength();
				foreach (ConstructorInfo c in t.GetConstructors())
				{
					ParameterInfo[] ps = c.GetParameters();
					if (ps.Length == n && Array.TrueForAll(ps, p => p.ParameterType.IsPrimitive))
					{
						object[] args = new object[n];
						for (int i = 0; i < n; i++)
							args[i] = Convert(v[i], ps[i].ParameterType, null, name, root, owner);
						return c.Invoke(args);
					}
					if (ps.Length == 1 && ps[0].ParameterType.IsArray)
						return c.Invoke(new[] { Convert(v, ps[0].ParameterType, null, name, root, owner) });
				}
			}
			if (v.ValueKind == JsonValueKind.Object)
			{
				object o = current ?? New(t);
				Fill(o, v, root, owner);
				return o;
			}
			throw new FormatException("Data: cannot read " + v.GetRawText() + " as " + t.Name + " for " + name);
		}

		static object Plain(JsonElement v)
		{
			return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Number ? v.GetDouble() : (object)(v.ValueKind == JsonValueKind.True);
		}

		/* A reference in the data: the name of an object in the same prefab, else the path of a Resources asset. */
		static Object Ref(string s, Type t, Transform root)
		{
			if (root != null && FindByName(root, s) is GameObject g)
			{
				Object o = t == typeof(GameObject) || t == typeof(Object) ? g : g.GetComponent(t);
				if (o != null)
					return o;
			}
			Object a = Resources.Load(s, t);
			if (a == null)
				Debug.LogWarning("Data: no " + t.Name + " named " + s);
			return a;
		}

		internal static Type FindType(string name)
		{
			if (typeCache.TryGetValue(name, out Type t))
				return t;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				if ((t = a.GetType(name)) != null)
					break;
			return typeCache[name] = t;
		}

		/* An asset from its JSON: a ScriptableObject (or other asset) {"type","fields"}, else a prefab {"components","children"}.
		   register is called before the fields are filled, so that assets may refer to each other. */
		internal static Object LoadAsset(JsonElement json, string name, Action<Object> register)
		{
			PlayerLoop.loadingAssets++;
			try
			{
				if (json.TryGetProperty("type", out JsonElement type))
				{
					Type t = FindType(type.GetString()) ?? throw new TypeLoadException("Data: unknown type " + type.GetString());
					Object o = (Object)New(t);
					o.name = name;
					register(o);
					Fill(o, json.TryGetProperty("fields", out JsonElement f) ? f : default(JsonElement), null, null);
					return o;
				}
				List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
				GameObject go = Build(json, name, null, pending);
				register(go);
				foreach (KeyValuePair<Component, JsonElement> p in pending)
					Fill(p.Key, p.Value, go.transform, p.Key.gameObject);
				return go;
			}
			finally
			{
				PlayerLoop.loadingAssets--;
			}
		}

		static GameObject Build(JsonElement node, string name, Transform parent, List<KeyValuePair<Component, JsonElement>> pending)
		{
			bool rect = parent is RectTransform;
			List<KeyValuePair<Type, JsonElement>> types = new List<KeyValuePair<Type, JsonElement>>();
			if (node.TryGetProperty("components", out JsonElement comps))
				foreach (JsonElement c in comps.EnumerateArray())
				{
					string tn = c.GetProperty("type").GetString();
					Type t = FindType(tn) ?? throw new TypeLoadException("Data: unknown type " + tn);
					rect |= t == typeof(RectTransform) || GameObject.UiType(t);
					types.Add(new KeyValuePair<Type, JsonElement>(t, c.TryGetProperty("fields", out JsonElement f) ? f : default(JsonElement)));
				}
			GameObject g = new GameObject(name, rect);
			if (node.TryGetProperty("active", out JsonElement active))
				g.active = active.GetBoolean();
			if (parent != null)
			{
				g.transform.parentT = parent;
				parent.children.Add(g.transform);
			}
			foreach (KeyValuePair<Type, JsonElement> p in types)
			{
				Component c = typeof(Transform).IsAssignableFrom(p.Key) ? g.transform : (Component)New(p.Key);
				if (c != g.transform)
					g.Attach(c);
				pending.Add(new KeyValuePair<Component, JsonElement>(c, p.Value));
			}
			if (node.TryGetProperty("children", out JsonElement children))
				foreach (JsonProperty child in children.EnumerateObject())
					Build(child.Value, child.Name, g.transform, pending);
			return g;
		}

		/* Instantiate: a GameObject (or a component's) is copied with its whole hierarchy, serialized fields deep-copied and
		   references into the copied tree pointed at the copies; the clone's scripts wake once it is whole. */
		internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				// An object without a GameObject, such as a ScriptableObject, is copied
				// memberwise, so its arrays, lists and nested objects stay shared with the
				// original; Unity's Instantiate copies its serialized data instead.
				Object o = original.CloneShallow();
				o.name = original.name + "(Clone)";
				return (T)o;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy;
			PlayerLoop.building++;
			try
			{
				copy = Copy(src, map);
				foreach (KeyValuePair<Object, Object> p in map)
					if (p.Key is Component)
						CopyFields(p.Key, p.Value, map, 0);
				foreach (Object o in map.Values)
					if (o is Component c && !(c is Transform))
						PlayerLoop.Added(c);
				Transform t = copy.transform, s = src.transform;
				t.SetParent(parent, false);
				if (parent == null || worldPositionStays)
				{
					t.position = s.position;
					t.rotation = s.rotation;
				}
				copy.name = src.name + "(Clone)";
			}
			finally
			{
				PlayerLoop.building--;
			}
			PlayerLoop.Activate(copy);
			return (T)map[original];
		}

		static GameObject Copy(GameObject src, Dictionary<Object, Object> map)
		{
			Transform s = src.transform;
			GameObject g = new GameObject(src.name, s is RectTransform) { layer = src.layer };
			g.active = src.active;
			g.transform.localPos = s.localPos;
			g.transform.localRot = s.localRot;
			g.transform.localScl = s.localScl;
			map[src] = g;
			map[s] = g.transform;
			foreach (Component c in src.components)
				if (!(c is Transform) && !c.destroyed)
				{
					Component n = (Component)New(c.GetType());
					if (n is Behaviour nb)
						nb.isEnabled = ((Behaviour)c).isEnabled;
					g.Attach(n);
					map[c] = n;
				}
			foreach (Transform child in s.children)
			{
				Transform ct = Copy(child.gameObject, map).transform;
				ct.parentT = g.transform;
				g.transform.children.Add(ct);
			}
			return g;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int level)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, level));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int level)
		{
			if (v is Object o)
				return map.TryGetValue(o, out Object m) ? m : o;
			// Values nested past level eight are passed on unchanged, so the clone shares them
			// with the original; Unity's Instantiate gives the copy its own serialized arrays and
			// lists.
			if (v == null || level > 8)
				return v;
			Type t = v.GetType();
			if (v is Array a)
			{
				Array b = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					b.SetValue(CopyValue(a.GetValue(i), map, level + 1), i);
				return b;
			}
			if (IsList(t))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v)
					n.Add(CopyValue(x, map, level + 1));
				return n;
			}
			// A nested object is copied as its own runtime type, subclass included, while Unity's
			// serializer copies it as the field's declared type.
			if (IsValueClass(t))
			{
				object n = New(t);
				CopyFields(v, n, map, level + 1);
				return n;
			}
			return v;
		}
	}
}
