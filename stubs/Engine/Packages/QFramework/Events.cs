// Stand-in for QFramework: written for this project from its callers; not the library's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QFramework
{
    public interface IUnRegister { void UnRegister(); }

    public class CustomUnRegister : IUnRegister
    {
        Action onUnRegister;
        public CustomUnRegister(Action onUnRegister) { this.onUnRegister = onUnRegister; }
        public void UnRegister() { Action a = onUnRegister; onUnRegister = null; a?.Invoke(); }
    }

    public class UnRegisterOnDestroyTrigger : MonoBehaviour
    {
        [NonSerialized] readonly List<IUnRegister> unRegisters = new List<IUnRegister>();
        public void Add(IUnRegister u) => unRegisters.Add(u);
        void OnDestroy()
        {
            foreach (IUnRegister u in unRegisters.ToArray()) u.UnRegister();
            unRegisters.Clear();
        }
    }

    public static class UnRegisterExtension
    {
        public static T UnRegisterWhenGameObjectDestroyed<T>(this T self, GameObject gameObject) where T : IUnRegister
        {
            UnRegisterOnDestroyTrigger trigger = gameObject.GetComponent<UnRegisterOnDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<UnRegisterOnDestroyTrigger>();
            trigger.Add(self);
            return self;
        }
    }

    public class EnumEventSystem
    {
        public static readonly EnumEventSystem Global = new EnumEventSystem();
        readonly Dictionary<int, List<Action<int, object[]>>> handlers = new Dictionary<int, List<Action<int, object[]>>>();
        /// <summary>
        /// In this stub, every handler in Global is dropped when EngineHost.ResetHooks fires;
        /// QFramework's event systems have no such reset.
        /// </summary>
        static EnumEventSystem() => EngineHost.ResetHooks += () => Global.handlers.Clear();

        public IUnRegister Register<T>(T key, Action<int, object[]> onEvent) where T : IConvertible
        {
            int k = Convert.ToInt32(key);
            if (!handlers.TryGetValue(k, out var list)) handlers[k] = list = new List<Action<int, object[]>>();
            list.Add(onEvent);
            return new CustomUnRegister(() => UnRegister(key, onEvent));
        }

        public void UnRegister<T>(T key, Action<int, object[]> onEvent) where T : IConvertible
        {
            if (handlers.TryGetValue(Convert.ToInt32(key), out var list)) list.Remove(onEvent);
        }

        public void Send<T>(T key, params object[] args) where T : IConvertible
        {
            int k = Convert.ToInt32(key);
            if (handlers.TryGetValue(k, out var list))
                foreach (Action<int, object[]> h in list.ToArray()) h(k, args);
        }
    }

    public class StringEventSystem
    {
        public static readonly StringEventSystem Global = new StringEventSystem();
        readonly Dictionary<string, List<Delegate>> handlers = new Dictionary<string, List<Delegate>>();
        /// <summary>
        /// Global's handlers are likewise cleared on EngineHost.ResetHooks.
        /// </summary>
        static StringEventSystem() => EngineHost.ResetHooks += () => Global.handlers.Clear();

        public IUnRegister Register(string key, Action onEvent) => Add(key, onEvent);
        public IUnRegister Register<T>(string key, Action<T> onEvent) => Add(key, onEvent);

        IUnRegister Add(string key, Delegate d)
        {
            if (!handlers.TryGetValue(key, out var list)) handlers[key] = list = new List<Delegate>();
            list.Add(d);
            return new CustomUnRegister(() => list.Remove(d));
        }

        public void Send(string key) => Send<object>(key, null);

        public void Send<T>(string key, T data)
        {
            if (!handlers.TryGetValue(key, out var list)) return;
            foreach (Delegate d in list.ToArray())
                if (d is Action<T> a) a(data);
                else if (d is Action a0) a0();
        }
    }
}
