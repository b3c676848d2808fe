// Stand-in for QFramework: written for this project from its callers; not the library's code.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace QFramework
{
    public interface IUIData { }
    public class UIPanelData : IUIData { }
    public enum PanelOpenType { Single, Multiple }

    public abstract class UIPanel : MonoBehaviour
    {
        protected IUIData mUIData;
        bool kitInited;
        internal bool kitClosed;

        protected virtual void OnInit(IUIData uiData = null) { }
        protected virtual void OnOpen(IUIData uiData = null) { }
        protected virtual void OnShow() { }
        protected virtual void OnHide() { }
        protected virtual void OnClose() { }
        protected virtual void ClearUIComponents() { }

        public void CloseSelf() => UIKit.ClosePanel(this);

        internal void KitOpen(IUIData data)
        {
            if (data != null) mUIData = data;
            if (!kitInited) { kitInited = true; OnInit(data); }
            OnOpen(data);
            OnShow();
        }

        internal void KitClose()
        {
            kitClosed = true;
            try { OnClose(); ClearUIComponents(); }
            finally { Destroy(gameObject); }
        }
    }

    // Panels are instances of PrefabFactory.Build(type) under a persistent "UIRoot" object.
    public static class UIKit
    {
        static GameObject root;
        static readonly Dictionary<Type, GameObject> templates = new Dictionary<Type, GameObject>();
        static readonly Dictionary<string, Type> byName = new Dictionary<string, Type>();
        static readonly List<UIPanel> panels = new List<UIPanel>();

        public static T OpenPanel<T>(IUIData uiData = null, PanelOpenType openType = PanelOpenType.Single) where T : UIPanel
            => (T)Open(typeof(T), uiData, openType);

        public static UIPanel OpenPanel(string panelName, IUIData uiData = null, PanelOpenType openType = PanelOpenType.Single)
        {
            Type type = FindPanelType(panelName);
            if (type != null) return Open(type, uiData, openType);
            Debug.LogError("UIKit: no panel type named " + panelName);
            return null;
        }

        public static void ClosePanel<T>() where T : UIPanel
        {
            UIPanel p = panels.FindLast(x => x is T && x != null);
            if (p != null) ClosePanel(p);
        }

        public static void ClosePanel(UIPanel panel)
        {
            if (panel == null || panel.kitClosed) return;
            panels.Remove(panel);
            panel.KitClose();
        }

        static UIPanel Open(Type type, IUIData data, PanelOpenType openType)
        {
            panels.RemoveAll(p => p == null || p.kitClosed);
            UIPanel panel = openType == PanelOpenType.Single ? panels.Find(p => p.GetType() == type) : null;
            if (panel == null)
            {
                // The root is a bare GameObject with no Canvas, whereas UIKit's own UIRoot carries
                // the canvas and the layer objects that panels are placed under.
                if (root == null) { root = new GameObject("UIRoot"); UnityEngine.Object.DontDestroyOnLoad(root); }
                if (!templates.TryGetValue(type, out GameObject template) || template == null)
                    templates[type] = template = PrefabFactory.Build(type);
                GameObject go = UnityEngine.Object.Instantiate(template, root.transform);
                go.name = type.Name;
                panel = (UIPanel)go.GetComponent(type);
                panels.Add(panel);
            }
            else if (!panel.gameObject.activeSelf) panel.gameObject.SetActive(true);
            panel.KitOpen(data);
            return panel;
        }

        /// <summary>
        /// Maps a name to a non-abstract UIPanel subclass whose short or full name matches,
        /// scanning every loaded assembly and caching hits; UIKit itself loads a panel prefab by
        /// that name.
        /// </summary>
        static Type FindPanelType(string name)
        {
            lock (byName)
            {
                if (byName.TryGetValue(name, out Type found)) return found;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (Type t in types)
                        if (t != null && !t.IsAbstract && typeof(UIPanel).IsAssignableFrom(t) && (t.Name == name || t.FullName == name))
                            return byName[name] = t;
                }
                return null;
            }
        }
    }
}
