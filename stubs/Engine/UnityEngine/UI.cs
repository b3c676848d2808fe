// Stand-in for the Unity engine (UnityEngine...): written for this project from its callers; not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	// Runtime listeners only (not serialized, so copies start empty).
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal readonly List<Delegate> calls = new();
		internal void Remove(Delegate d) => calls.RemoveAll(x => x.Equals(d));
		public void RemoveAllListeners() => calls.Clear();
	}
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => calls.Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
	public class EventSystem : UIBehaviour
	{
		static EventSystem cur;
		/// <summary>
		/// With none set, current creates an EventSystem on first use, unlike Unity, where it stays
		/// null until one is enabled in the scene.
		/// </summary>
		public static EventSystem current { get => cur ??= new EventSystem(); set => cur = value; }
		public bool IsPointerOverGameObject() => Input.pointerOverUI;
	}
}

namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : UIBehaviour { }
	public class Image : Graphic { }
	public class RawImage : Graphic { }
	public class Text : Graphic { public string text { get; set; } = ""; }
	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour { public bool interactable { get; set; } = true; }
	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new();
		// Host: a click.
		public void Press() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
	}
}
