/*
 * Invokes the enter or exit UnityEvent only for colliders in the local player's transform
 * hierarchy; while no local player or player transform is set, every collider is ignored.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BRAMENEX
{
    /// <summary>
    /// Raises its events when the local player's collider enters or leaves this trigger.
    /// </summary>
    [AddComponentMenu("")]
    public class TriggerEvent : MonoBehaviour
    {
        public UnityEvent triggerEnterEvent = new UnityEvent();
        public UnityEvent triggerExitEvent = new UnityEvent();

        static bool IsLocalPlayer(Collider other)
        {
            // IsChildOf is also true for the player transform itself, so a collider on the player
            // root counts too.
            return LocalPlayer.Instance != null && LocalPlayer.Instance.Transform != null &&
                   other.transform.IsChildOf(LocalPlayer.Instance.Transform);
        }

        void OnTriggerEnter(Collider other)
        {
            if (IsLocalPlayer(other)) triggerEnterEvent.Invoke();
        }

        void OnTriggerExit(Collider other)
        {
            if (IsLocalPlayer(other)) triggerExitEvent.Invoke();
        }
    }
}
