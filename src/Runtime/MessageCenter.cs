/*
 * A static registry that maps each notice name to its list of handlers. AddListenerEvent returns a
 * Listener that can remove its handler, or have it removed when a GameObject is destroyed.
 * SendNotice calls the handlers in the order they were added. Every list is dropped when
 * EngineHost raises ResetHooks.
 */
using System;
using System.Collections.Generic;
using QFramework;
using UnityEngine;

namespace BRAMENEX
{
    /// <summary>
    /// Named notices inside the client: listeners get (data, sender).
    /// </summary>
    public static class MessageCenter
    {
        static readonly Dictionary<string, List<Action<object, object>>> listeners =
            new Dictionary<string, List<Action<object, object>>>();

        static MessageCenter()
        {
            // Clears every name on reset, so a listener from before the reset never fires
            // afterwards.
            EngineHost.ResetHooks += listeners.Clear;
        }

        public static Listener AddListenerEvent(string name, Action<object, object> handler)
        {
            if (!listeners.TryGetValue(name, out var list))
            {
                listeners[name] = list = new List<Action<object, object>>();
            }

            // Duplicates are kept: a handler added twice runs twice per notice.
            list.Add(handler);
            return new Listener(name, handler);
        }

        public static void RemoveListenerEvent(string name, Action<object, object> handler)
        {
            if (listeners.TryGetValue(name, out var list))
            {
                // List.Remove takes out only the first matching handler, so a handler added twice
                // needs two removals.
                list.Remove(handler);
            }
        }

        public static void SendNotice(string name, object data = null, object sender = null)
        {
            // With no listener for the name, the notice is simply dropped.
            if (!listeners.TryGetValue(name, out var list)) return;
            // Handlers run over a copy of the list, so they can add or remove listeners while it
            // runs. One removed during the send still gets this notice.
            foreach (var handler in list.ToArray())
            {
                handler(data, sender);
            }
        }

        public class Listener : IUnRegister
        {
            readonly string name;
            readonly Action<object, object> handler;

            public Listener(string name, Action<object, object> handler)
            {
                this.name = name;
                this.handler = handler;
            }

            public void UnRegister()
            {
                RemoveListenerEvent(name, handler);
            }

            public IUnRegister UnRegisterWhenGameObjectDestroyed(GameObject gameObject)
            {
                return UnRegisterExtension.UnRegisterWhenGameObjectDestroyed<IUnRegister>(this, gameObject);
            }
        }
    }
}
