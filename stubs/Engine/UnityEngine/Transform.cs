// Stand-in for the Unity engine (UnityEngine...): written for this project from its callers; not Unity's code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Transform : Component
{
	internal Vector3 lp, ls = Vector3.one;
	internal Quaternion lr = Quaternion.identity;
	internal Transform p;
	internal readonly List<Transform> kids = new();
	internal Transform() { }
	internal IEnumerable<Transform> Up() { for (var t = this; t is not null; t = t.p) yield return t; }
	public Transform parent { get => p; set => SetParent(value, true); }
	public Transform root => Up().Last();
	public int childCount => kids.Count;
	public Transform GetChild(int index) => kids[index];
	public Vector3 localPosition { get => lp; set => lp = value; }
	public Quaternion localRotation { get => lr; set => lr = value.normalized; }
	public Vector3 localScale { get => ls; set => ls = value; }
	public Vector3 position { get => p is null ? lp : p.TransformPoint(lp); set => lp = p is null ? value : p.InverseTransformPoint(value); }
	public Quaternion rotation { get => p is null ? lr : p.rotation * lr; set => localRotation = p is null ? value : Quaternion.Inverse(p.rotation) * value; }
	public Vector3 lossyScale => p is null ? ls : Vector3.Scale(p.lossyScale, ls);
	public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
	public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
	public Vector3 right => rotation * Vector3.right;
	public Vector3 up => rotation * Vector3.up;
	public Vector3 forward => rotation * Vector3.forward;
	static Vector3 Div(Vector3 a, Vector3 b) => new(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
	public Vector3 TransformPoint(Vector3 v) { v = lp + lr * Vector3.Scale(ls, v); return p is null ? v : p.TransformPoint(v); }
	public Vector3 InverseTransformPoint(Vector3 v) => Div(Quaternion.Inverse(lr) * ((p is null ? v : p.InverseTransformPoint(v)) - lp), ls);
	public void SetParent(Transform parent) => SetParent(parent, true);
	public void SetParent(Transform parent, bool worldPositionStays)
	{
		if (parent is not null && parent.Up().Contains(this)) { Debug.LogError("SetParent: a transform can't be its own ancestor"); return; }
		Vector3 wp = position, ws = lossyScale;
		Quaternion wr = rotation;
		bool was = go.activeInHierarchy;
		p?.kids.Remove(this);
		(p = parent)?.kids.Add(this);
		if (worldPositionStays) { position = wp; rotation = wr; ls = p is null ? ws : Div(ws, p.lossyScale); }
		if (was != go.activeInHierarchy) Life.Propagate(go, !was);
	}
	public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
	public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);
	public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
	void Turn(Quaternion q, Space s) { if (s == Space.Self) localRotation = lr * q; else rotation = q * rotation; }
	public Transform Find(string n)
	{
		var t = this;
		foreach (var s in n.Split('/')) if ((t = t.kids.FirstOrDefault(k => k.go.n == s)) is null) return null;
		return t;
	}
	public bool IsChildOf(Transform parent) => Up().Contains(parent);
}

public sealed class RectTransform : Transform
{
	/// <summary>
	/// anchoredPosition, anchors and sizeDelta never move localPosition or position here, unlike
	/// Unity, where anchoredPosition and localPosition stay linked.
	/// </summary>
	public Vector2 anchoredPosition { get; set; }
	public Vector2 anchorMin { get; set; } = new(.5f, .5f);
	public Vector2 anchorMax { get; set; } = new(.5f, .5f);
	public Vector2 pivot { get; set; } = new(.5f, .5f);
	public Vector2 sizeDelta { get; set; } = new(100, 100);
	public Vector2 offsetMin
	{
		get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
		set { var o = value - offsetMin; sizeDelta -= o; anchoredPosition += Vector2.Scale(o, Vector2.one - pivot); }
	}
	public Vector2 offsetMax
	{
		get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
		set { var o = value - offsetMax; sizeDelta += o; anchoredPosition += Vector2.Scale(o, pivot); }
	}
}
