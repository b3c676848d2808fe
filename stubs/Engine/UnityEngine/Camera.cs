// Stand-in for the Unity engine (UnityEngine...): written for this project from its callers; not Unity's code.
using System;
using System.Linq;

namespace UnityEngine;

public sealed class Camera : Behaviour
{
	public float fieldOfView { get; set; } = 60;
	public bool orthographic { get; set; }
	public float orthographicSize { get; set; } = 5;
	public float nearClipPlane { get; set; } = 0.3f;
	public int pixelWidth => Screen.width;
	public int pixelHeight => Screen.height;
	public float aspect => (float)pixelWidth / pixelHeight;
	public static Camera main => Life.Live().Where(g => g.activeInHierarchy && g.CompareTag("MainCamera")).SelectMany(g => g.comps.OfType<Camera>()).FirstOrDefault(c => c.en);
	float TanHalf => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
	public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight));
	public Ray ViewportPointToRay(Vector3 pos)
	{
		float x = pos.x * 2 - 1, y = pos.y * 2 - 1;
		var (p, q) = (transform.position, transform.rotation);
		if (orthographic) return new Ray(p + q * new Vector3(x * orthographicSize * aspect, y * orthographicSize, nearClipPlane), q * Vector3.forward);
		var d = new Vector3(x * TanHalf * aspect, y * TanHalf, 1);
		return new Ray(p + q * d * nearClipPlane, q * d);
	}
	public Vector3 WorldToScreenPoint(Vector3 position)
	{
		var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
		float h = orthographic ? orthographicSize : l.z * TanHalf;
		return new Vector3((l.x / (h * aspect) + 1) / 2 * pixelWidth, (l.y / h + 1) / 2 * pixelHeight, l.z);
	}
}

public static class Gizmos
{
	public static Color color { get; set; }
	/// <summary>
	/// Draws nothing in this stub; Unity draws a solid sphere gizmo in the Scene view in the
	/// current Gizmos.color.
	/// </summary>
	public static void DrawSphere(Vector3 center, float radius) { }
}
