// Stand-in for QFramework: written for this project from its callers; not the library's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace QFramework
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InjectAttribute : Attribute { }

    public class IOCContainer
    {
        readonly Dictionary<Type, Func<object>> instances = new Dictionary<Type, Func<object>>();

        public void RegisterInstance<T>(T instance) => instances[typeof(T)] = () => instance;

        // Each Resolve or Inject of TSource gets a new TTarget.
        public void Register<TSource, TTarget>() where TTarget : TSource, new() => instances[typeof(TSource)] = () => new TTarget();

        public T Resolve<T>() => instances.TryGetValue(typeof(T), out var make) && make() is T t ? t : default;

        // Fills [Inject] fields and properties (any visibility, base types too) whose type is registered.
        public void Inject(object obj)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                    if (f.IsDefined(typeof(InjectAttribute), true) && instances.TryGetValue(f.FieldType, out var v))
                        f.SetValue(obj, v());
                foreach (PropertyInfo p in t.GetProperties(flags))
                    if (p.CanWrite && p.IsDefined(typeof(InjectAttribute), true) && instances.TryGetValue(p.PropertyType, out var v))
                        p.SetValue(obj, v());
            }
        }
    }
}
