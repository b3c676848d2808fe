// Stand-in for the Unity engine (UnityEngine...): written for this project from its callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public struct RaycastHit
{
	public Vector3 point, normal;
	public float distance;
	public Collider collider { get; internal set; }
	public Transform transform => collider?.transform;
}

public struct LayerMask
{
	static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Player" };
	public int value;
	public static implicit operator int(LayerMask m) => m.value;
	public static implicit operator LayerMask(int v) => new() { value = v };
	public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(names, layerName);
}

public abstract class Collider : Component
{
	public bool enabled { get; set; } = true;
	public bool isTrigger { get; set; }
	internal abstract (Vector3 c, Vector3 s) Box { get; }
	public Bounds bounds => Physics.Aabb(transform, Box.c, Box.s);
	public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
	{
		hitInfo = default;
		var t = transform;
		Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformPoint(ray.origin + ray.direction) - o, c = Box.c, s = Box.s;
		float[] O = { o.x, o.y, o.z }, D = { d.x, d.y, d.z }, lo = { c.x - s.x / 2, c.y - s.y / 2, c.z - s.z / 2 }, hi = { c.x + s.x / 2, c.y + s.y / 2, c.z + s.z / 2 };
		float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
		var n = Vector3.zero;
		for (int i = 0; i < 3; i++)
		{
			if (MathF.Abs(D[i]) < 1e-9f) { if (O[i] < lo[i] || O[i] > hi[i]) return false; continue; }
			float t1 = (lo[i] - O[i]) / D[i], t2 = (hi[i] - O[i]) / D[i], a = MathF.Min(t1, t2);
			if (a > tmin) { tmin = a; n = new Vector3(i == 0 ? 1 : 0, i == 1 ? 1 : 0, i == 2 ? 1 : 0) * -MathF.Sign(D[i]); }
			tmax = MathF.Min(tmax, MathF.Max(t1, t2));
		}
		if (tmin > tmax || tmin < 0 || tmin > maxDistance) return false;
		hitInfo = new RaycastHit { point = ray.GetPoint(tmin), normal = (t.rotation * n).normalized, distance = tmin, collider = this };
		return true;
	}
}
public class BoxCollider : Collider
{
	public Vector3 center { get; set; }
	public Vector3 size { get; set; } = Vector3.one;
	internal override (Vector3 c, Vector3 s) Box => (center, size);
}
public class MeshCollider : Collider
{
	/// <summary>
	/// Always a unit box at the transform's origin, whatever its mesh, unlike Unity's MeshCollider,
	/// which tests the mesh itself.
	/// </summary>
	internal override (Vector3 c, Vector3 s) Box => (Vector3.zero, Vector3.one);
}

public static class Physics
{
	public const int DefaultRaycastLayers = -5, AllLayers = -1;
	static Dictionary<(int, int), (Collider, Collider)> touching = new();
	internal static Bounds Aabb(Transform t, Vector3 c, Vector3 s)
	{
		var ps = Enumerable.Range(0, 8).Select(i => t.TransformPoint(c + Vector3.Scale(s, new Vector3((i & 1) - .5f, (i >> 1 & 1) - .5f, (i >> 2 & 1) - .5f)))).ToArray();
		Vector3 lo = new(ps.Min(p => p.x), ps.Min(p => p.y), ps.Min(p => p.z)), hi = new(ps.Max(p => p.x), ps.Max(p => p.y), ps.Max(p => p.z));
		return new Bounds((lo + hi) * 0.5f, hi - lo);
	}
	static Collider[] Colliders() => Life.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<Collider>()).Where(c => c.enabled).ToArray();

	/// <summary>
	/// Trigger colliders are always skipped, whereas Unity hits them by default, and hits come
	/// sorted by distance, whereas Unity gives them in no set order.
	/// </summary>
	public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
	{
		var l = new List<RaycastHit>();
		foreach (var c in Colliders())
			if (!c.isTrigger && (layerMask & 1 << c.gameObject.layer) != 0 && c.Raycast(ray, out var h, maxDistance)) l.Add(h);
		return l.OrderBy(h => h.distance).ToArray();
	}
	public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
	{
		hitInfo = RaycastAll(ray, maxDistance, layerMask).FirstOrDefault();
		return hitInfo.collider is not null;
	}
	public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Raycast(ray, out _, maxDistance, layerMask);
	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
		Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
	public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
		Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

	/// <summary>
	/// Any pair with a trigger whose world bounding boxes overlap counts as touching, with no
	/// Rigidbody needed as in Unity, and only enter and exit are sent, never OnTriggerStay.
	/// </summary>
	internal static void Triggers()
	{
		var cs = Colliders().OrderBy(c => c.id).ToArray();
		var bs = cs.Select(c => c.bounds).ToArray();
		var now = new Dictionary<(int, int), (Collider, Collider)>();
		for (int i = 0; i < cs.Length; i++)
			for (int j = i + 1; j < cs.Length; j++)
				if ((cs[i].isTrigger || cs[j].isTrigger) && cs[i].go != cs[j].go && bs[i].Intersects(bs[j])) now[(cs[i].id, cs[j].id)] = (cs[i], cs[j]);
		var old = touching;
		touching = now;
		foreach (var p in now) if (!old.ContainsKey(p.Key)) Tell(p.Value, "OnTriggerEnter");
		foreach (var p in old) if (!now.ContainsKey(p.Key)) Tell(p.Value, "OnTriggerExit");
	}
	static void Tell((Collider a, Collider b) p, string message)
	{
		foreach (var (self, other) in new[] { p, (p.b, p.a) })
			if (!self.destroyed)
				foreach (var m in self.go.GetComponents<MonoBehaviour>()) if (!m.destroyed) Msg.Send(m, message, other);
	}
	internal static void Clear() => touching = new();
}

public class Renderer : Component
{
	Material shared;
	bool own;
	public bool enabled { get; set; } = true;
	public Material sharedMaterial { get => shared; set { shared = value; own = false; } }
	public Material material
	{
		get { if (!own && shared != null) { shared = new Material(shared) { name = shared.name + " (Instance)" }; own = true; } return shared; }
		set => sharedMaterial = value;
	}
	/// <summary>
	/// Always a unit box around the transform, not the bounds of any mesh as in Unity.
	/// </summary>
	public Bounds bounds => Physics.Aabb(transform, Vector3.zero, Vector3.one);
}
public class MeshRenderer : Renderer { }

public class Material : Object
{
	readonly List<string> props;
	public Color color { get; set; } = Color.white;
	public Material(Material source) { props = new(source.props); color = source.color; n = source.name; }
	// Host constructor.
	public Material(params string[] texturePropertyNames) { props = new(texturePropertyNames); n = ""; }
	public List<string> texturePropertyNames => props;
	public string[] GetTexturePropertyNames() => props.ToArray();
}
