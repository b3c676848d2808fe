using System.Reflection;
using UnityEngine;

namespace BRAMENEX
{
    /// <summary>
    /// The editor's part after a copy is made: calls each [OnDuplicateEvent] method of the copy.
    /// </summary>
    public static class DuplicateHelper
    {
        public static void OnDuplicate(GameObject copy)
        {
            foreach (var component in copy.GetComponentsInChildren<MonoBehaviour>(true))
            {
                foreach (var method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.GetParameters().Length == 0 && System.Attribute.IsDefined(method, typeof(OnDuplicateEventAttribute), true))
                        method.Invoke(component, null);
                }
            }
        }
    }
}
