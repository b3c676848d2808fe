// Stand-in for the Unity engine (UnityEngine...): written for this project from its callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public sealed class GameObject : Object
{
	internal readonly List<Component> comps = new();
	internal Transform tr;
	internal bool self = true, template, persistent;
	public GameObject() : this("New Game Object") { }
	public GameObject(string name, params Type[] components)
	{
		n = name;
		template = Life.MakeTemplate;
		comps.Add(tr = new Transform { go = this });
		if (!template) Life.all.Add(this);
		foreach (var t in components) AddComponent(t);
	}
	public Transform transform => tr;
	public GameObject gameObject => this;
	/// <summary>
	/// Any string is stored as the tag here; Unity throws when the tag is not defined in the Tag
	/// Manager.
	/// </summary>
	public string tag { get; set; } = "Untagged";
	/// <summary>
	/// Any int is stored here; Unity keeps layers within 0 to 31 and logs an error for other
	/// values.
	/// </summary>
	public int layer { get; set; }
	public bool activeSelf => self;
	public bool activeInHierarchy => self && !destroyed && (tr.p is null || tr.p.go.activeInHierarchy);
	public Scene scene => template ? default : new(tr.root.go.persistent ? "DontDestroyOnLoad" : SceneManager.active);
	public void SetActive(bool value)
	{
		if (self == value) return;
		bool was = activeInHierarchy;
		self = value;
		if (was != activeInHierarchy) Life.Propagate(this, !was);
	}
	public bool CompareTag(string t) => tag == t;
	public T AddComponent<T>() where T : Component => (T)Life.Add(this, typeof(T));
	public Component AddComponent(Type componentType) => Life.Add(this, componentType);
	public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
	public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
	public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
	public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
	public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(l, includeInactive); return l.ToArray(); }
	void Collect<T>(List<T> l, bool inc)
	{
		if (!inc && !activeInHierarchy) return;
		l.AddRange(comps.OfType<T>());
		foreach (var k in tr.kids) k.go.Collect(l, inc);
	}
	public static GameObject Find(string name)
	{
		var parts = name.TrimStart('/').Split('/', 2);
		foreach (var g in Life.Live())
			if (g.n == parts[0] && (!name.StartsWith("/") || g.tr.p is null))
			{
				var t = parts.Length == 1 ? g.tr : g.tr.Find(parts[1]);
				if (t != null && t.go.activeInHierarchy) return t.go;
			}
		return null;
	}
	public static GameObject FindWithTag(string tag) => Life.Live().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
	// Host: a blank model.
	public static GameObject CreatePlaceholder(string name)
	{
		var g = new GameObject(name);
		g.AddComponent<MeshRenderer>().sharedMaterial = new Material("_MainTex");
		return g;
	}
}

public class Component : Object
{
	internal GameObject go;
	public GameObject gameObject => go;
	public Transform transform => go?.tr;
	public string tag { get => go.tag; set => go.tag = value; }
	public bool CompareTag(string t) => go.CompareTag(t);
	public T GetComponent<T>() => go.GetComponent<T>();
	public Component GetComponent(Type type) => go.GetComponent(type);
	public T[] GetComponents<T>() => go.GetComponents<T>();
	public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
	public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
	internal bool en = true, awoken, onEn, started;
	public bool enabled
	{
		get => en;
		set
		{
			if (en == value) return;
			en = value;
			if (go != null && Life.Live(go) && go.activeInHierarchy) { if (value) Life.Activate(this); else Life.Deactivate(this); }
		}
	}
	public bool isActiveAndEnabled => en && go != null && !destroyed && go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
	public void Invoke(string methodName, float time) => Life.timers.Add((this, methodName, Time.timeAsDouble + time));
}

static class Life
{
	internal static readonly List<GameObject> all = new();
	internal static readonly List<MonoBehaviour> mbs = new();
	internal static readonly List<Object> doomed = new();
	internal static readonly List<(Object o, double due)> later = new();
	internal static readonly List<(MonoBehaviour mb, string name, double due)> timers = new();
	internal static int quiet;
	internal static bool MakeTemplate;
	internal static bool Live(GameObject g) => !g.template && !g.destroyed;
	internal static GameObject[] Live() => all.Where(g => !g.destroyed).ToArray();

	// Builds with callbacks held back; template: the new objects stay outside the scene.
	internal static GameObject Quietly(bool template, Func<GameObject> build)
	{
		bool mt = MakeTemplate;
		quiet++; MakeTemplate = template;
		try { return build(); }
		finally { quiet--; MakeTemplate = mt; }
	}

	internal static Component Add(GameObject g, Type t)
	{
		if (g.destroyed) return null;
		if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) { Debug.LogError($"AddComponent: bad type {t}"); return null; }
		if (typeof(Transform).IsAssignableFrom(t)) return t == typeof(RectTransform) ? ToRect(g) : g.tr;
		if (t.IsDefined(typeof(DisallowMultipleComponent), true) && g.comps.Any(c => c.GetType() == t))
		{ Debug.LogError($"Can't add a second {t.Name} to {g.n}"); return null; }
		foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
			foreach (var x in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				if (x != null && g.GetComponent(x) == null) Add(g, x);
		var c = (Component)Activator.CreateInstance(t, true);
		c.go = g;
		Ser.Fill(c, 0);
		g.comps.Add(c);
		if (c is MonoBehaviour m && !g.template) mbs.Add(m);
		if (c is Behaviour b && quiet == 0 && Live(g))
		{
			if (!Application.isPlaying) Msg.Send(b, "Reset");
			else if (g.activeInHierarchy) Activate(b);
		}
		return c;
	}

	internal static RectTransform ToRect(GameObject g)
	{
		if (g.tr is RectTransform rt) return rt;
		var o = g.tr;
		var r = new RectTransform { go = g, lp = o.lp, lr = o.lr, ls = o.ls, p = o.p };
		r.kids.AddRange(o.kids);
		r.kids.ForEach(k => k.p = r);
		if (o.p != null) o.p.kids[o.p.kids.IndexOf(o)] = r;
		g.comps[0] = g.tr = r;
		o.destroyed = true;
		return r;
	}

	internal static void Activate(Behaviour b)
	{
		if (!Application.isPlaying || b.destroyed) return;
		if (!b.awoken) { b.awoken = true; Msg.Send(b, "Awake"); }
		if (b.en && !b.onEn && !b.destroyed && b.go.activeInHierarchy) { b.onEn = true; Msg.Send(b, "OnEnable"); }
	}
	internal static void Deactivate(Behaviour b) { if (b.onEn) { b.onEn = false; Msg.Send(b, "OnDisable"); } }
	internal static void Propagate(GameObject g, bool on)
	{
		if (quiet > 0 || !Live(g) || on != g.activeInHierarchy) return;
		foreach (var b in g.comps.OfType<Behaviour>().ToArray()) if (on) Activate(b); else Deactivate(b);
		foreach (var k in g.tr.kids.ToArray()) if (k.go.self) Propagate(k.go, on);
	}

	internal static void Destroy(Object o, float t)
	{
		if (o is null || o.destroyed) return;
		if (o is Transform) Debug.LogError("Can't destroy a Transform");
		else if (t > 0) later.Add((o, Time.timeAsDouble + t));
		else if (!doomed.Contains(o)) doomed.Add(o);
	}
	static IEnumerable<GameObject> Tree(GameObject g) => g.tr.kids.ToArray().SelectMany(k => Tree(k.go)).Prepend(g);

	internal static void Kill(Object o)
	{
		if (o is null || o.destroyed || o is Transform) return;
		var objs = o is GameObject g ? Tree(g).ToList() : new List<GameObject>();
		var bs = o is Component c ? new List<Component> { c } : objs.SelectMany(x => x.comps).ToList();
		foreach (var b in bs.OfType<Behaviour>()) Deactivate(b);
		foreach (var b in bs.OfType<Behaviour>()) if (b.awoken && !b.destroyed) { b.awoken = false; Msg.Send(b, "OnDestroy"); }
		foreach (var x in bs) { x.destroyed = true; if (!(x is Transform)) x.go?.comps.Remove(x); }
		foreach (var x in objs) x.destroyed = true;
		if (o is GameObject r) { r.tr.p?.kids.Remove(r.tr); r.tr.p = null; all.RemoveAll(x => x.destroyed); }
		o.destroyed = true;
		mbs.RemoveAll(x => x.destroyed);
	}

	internal static void Timers()
	{
		var now = Time.timeAsDouble + 1e-6;
		foreach (var t in timers.ToArray())
			if (t.mb.destroyed) timers.Remove(t);
			else if (now >= t.due && timers.Remove(t) && !Msg.Send(t.mb, t.name))
				Debug.LogError($"Invoke: no method {t.mb.GetType().Name}.{t.name}");
		foreach (var l in later.ToArray()) if (now >= l.due) { later.Remove(l); Destroy(l.o, 0); }
	}

	internal static void EndOfFrame()
	{
		for (int guard = 0; doomed.Count > 0 && guard < 100; guard++)
		{
			var a = doomed.ToArray();
			doomed.Clear();
			foreach (var o in a) Kill(o);
		}
	}

	internal static Object Clone(Object o, Transform parent, bool world, Vector3? pos, Quaternion? rot)
	{
		if (o is null || o.destroyed || !(o is GameObject || o is Component)) throw new ArgumentException("The Object you want to instantiate is null or not a GameObject/Component.");
		var src = o as GameObject ?? ((Component)o).go;
		var map = new Dictionary<Object, Object>();
		var root = Quietly(false, () =>
		{
			var pairs = new List<(Component, Component)>();
			var r = Dup(src, map, pairs);
			foreach (var (s, d) in pairs) Ser.Copy(s, d, map, true, 0);
			r.n = src.n + "(Clone)";
			var t = r.tr;
			if (world) { t.position = src.tr.position; t.rotation = src.tr.rotation; t.ls = src.tr.lossyScale; }
			if (parent != null) t.SetParent(parent, world);
			if (pos.HasValue) t.SetPositionAndRotation(pos.Value, rot.Value);
			return r;
		});
		Propagate(root, true);
		return map[o];
	}

	static GameObject Dup(GameObject s, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
	{
		var d = new GameObject(s.n) { tag = s.tag, layer = s.layer, self = s.self };
		map[s] = d;
		if (s.tr is RectTransform sr)
		{
			var dr = ToRect(d);
			dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta; dr.anchoredPosition = sr.anchoredPosition;
		}
		d.tr.lp = s.tr.lp; d.tr.lr = s.tr.lr; d.tr.ls = s.tr.ls;
		map[s.tr] = d.tr;
		foreach (var c in s.comps.Where(c => !(c is Transform)))
		{
			var x = (Component)Activator.CreateInstance(c.GetType(), true);
			x.go = d;
			d.comps.Add(x);
			if (x is Behaviour xb) xb.en = ((Behaviour)c).en;
			if (x is MonoBehaviour m) mbs.Add(m);
			map[c] = x;
			pairs.Add((c, x));
		}
		foreach (var k in s.tr.kids) { var dk = Dup(k.go, map, pairs).tr; dk.p = d.tr; d.tr.kids.Add(dk); }
		return d;
	}
}

// Templates are outside the scene and get no callbacks; Instantiate makes the live copy.
public static class PrefabFactory
{
	public static GameObject Build(Type componentType) => Life.Quietly(true, () =>
	{
		var g = new GameObject(componentType.Name);
		g.AddComponent<RectTransform>();
		var c = g.AddComponent(componentType);
		foreach (var f in Ser.Fields(componentType, false).Where(f => typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract))
		{
			var ft = f.FieldType;
			var k = new GameObject(f.Name);
			k.tr.SetParent(g.tr, false);
			if (ft == typeof(CanvasGroup) || ft.Namespace == "UnityEngine.UI") k.AddComponent<RectTransform>();
			f.SetValue(c, k.AddComponent(ft));
		}
		return g;
	});
	public static GameObject Placeholder(string name) => Life.Quietly(true, () => GameObject.CreatePlaceholder(name));
}
