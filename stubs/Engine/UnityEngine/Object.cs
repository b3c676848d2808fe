// Stand-in for the Unity engine (UnityEngine...): written for this project from its callers; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine;

public class Object
{
	static int ids;
	internal readonly int id = Interlocked.Increment(ref ids);
	internal bool destroyed;
	internal string n;
	public string name
	{
		get => this is Component c && c.go != null ? c.go.n : n;
		set { if (this is Component c && c.go != null) c.go.n = value; else n = value; }
	}
	public override string ToString() => $"{name} ({GetType().FullName})";
	static bool Dead(Object o) => o is null || o.destroyed;
	public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
	public static bool operator !=(Object a, Object b) => !(a == b);
	public static implicit operator bool(Object o) => !Dead(o);
	public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
	public override int GetHashCode() => id;

	public static void Destroy(Object obj, float t = 0) => Life.Destroy(obj, t);
	/// <summary>
	/// Any object marks its whole root hierarchy persistent, unlike Unity, which acts only on root
	/// GameObjects or components on them and warns for others.
	/// </summary>
	public static void DontDestroyOnLoad(Object target) { var g = target as GameObject ?? (target as Component)?.go; if (g != null) g.tr.root.go.persistent = true; }
	public static T Instantiate<T>(T original) where T : Object => (T)Life.Clone(original, null, true, null, null);
	public static T Instantiate<T>(T original, Transform parent, bool worldSpace = false) where T : Object => (T)Life.Clone(original, parent, worldSpace, null, null);
	public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object => (T)Life.Clone(original, parent, true, position, rotation);
	public static Object[] FindObjectsOfType(Type type) => Life.Live().Where(g => g.activeInHierarchy)
		.SelectMany(g => type.IsInstanceOfType(g) ? new Object[] { g } : g.comps.Where(type.IsInstanceOfType).ToArray<Object>()).ToArray();
	public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
	public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
}

public class ScriptableObject : Object
{
	public static T CreateInstance<T>() where T : ScriptableObject { var s = (T)Activator.CreateInstance(typeof(T), true); s.n = ""; Ser.Fill(s, 0); return s; }
}

// Serialized: public or [SerializeField] fields; when copying components, all fields of engine types.
static class Ser
{
	static readonly object Skip = new();
	const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	internal static IEnumerable<FieldInfo> Fields(Type t, bool engineAll)
	{
		for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
		{
			bool e = engineAll && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
			foreach (var f in t.GetFields(All))
				if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (e || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) yield return f;
		}
	}
	static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
	static bool IsClass(Type t) => t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
		&& !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
	internal static object New(Type t) => t.GetConstructor(All & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
		? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

	internal static void Fill(object o, int depth)
	{
		if (depth > 7) return;
		foreach (var f in Fields(o.GetType(), false))
		{
			var ft = f.FieldType;
			var v = f.GetValue(o);
			if (v == null)
			{
				if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
				else if (IsList(ft) || IsClass(ft)) v = New(ft);
				else continue;
				f.SetValue(o, v);
			}
			if (IsClass(v.GetType())) Fill(v, depth + 1);
		}
	}

	internal static void Copy(object src, object dst, Dictionary<Object, Object> map, bool engineAll, int depth)
	{
		foreach (var f in Fields(src.GetType(), engineAll)) { var r = Value(f.GetValue(src), map, depth); if (r != Skip) f.SetValue(dst, r); }
	}
	static object Value(object v, Dictionary<Object, Object> map, int depth)
	{
		if (v == null || v is string || v.GetType().IsValueType) return v;
		if (v is Object u) return map != null && map.TryGetValue(u, out var m) ? m : u;
		var t = v.GetType();
		if (v is Array a && a.Rank == 1)
		{
			var r = Array.CreateInstance(t.GetElementType(), a.Length);
			for (int i = 0; i < a.Length; i++) r.SetValue(Elem(a.GetValue(i), map, depth), i);
			return r;
		}
		if (IsList(t)) { var l = (IList)Activator.CreateInstance(t); foreach (var x in (IList)v) l.Add(Elem(x, map, depth)); return l; }
		if (!IsClass(t) || depth > 7) return Skip;
		var c = New(t);
		Copy(v, c, map, false, depth + 1);
		return c;
	}
	static object Elem(object x, Dictionary<Object, Object> map, int depth) { var r = Value(x, map, depth); return r == Skip ? x : r; }
}

// Messages: most-derived class first, any visibility.
static class Msg
{
	static readonly Dictionary<(Type, string, int), MethodInfo> cache = new();
	internal static bool Send(object target, string name, params object[] args)
	{
		var key = (target.GetType(), name, args.Length);
		MethodInfo m;
		lock (cache)
			if (!cache.TryGetValue(key, out m))
			{
				for (var b = key.Item1; b != null && m == null; b = b.BaseType)
					m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length == args.Length);
				cache[key] = m;
			}
		if (m == null) return false;
		try { m.Invoke(target, args.Length == 0 ? null : args); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
		catch (Exception e) { Debug.LogException(e); }
		return true;
	}
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
	public Type m_Type0, m_Type1, m_Type2;
	public RequireComponent(Type a, Type b = null, Type c = null) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
}
public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName, int order = 0) { } }
[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
public abstract class PropertyAttribute : Attribute { }
/// <summary>
/// These attributes drop their arguments, unlike Unity's HeaderAttribute, RangeAttribute and
/// TooltipAttribute, which keep them in public fields (header, min and max, tooltip).
/// </summary>
public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
public sealed class HideInInspector : Attribute { }
public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
public sealed class DisallowMultipleComponent : Attribute { }
