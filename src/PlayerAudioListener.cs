/*
 * Turns the whole GameObject it sits on, and any audio listener with it, off and on in step with
 * the player camera messages. DisablePlayerCamera switches it off and EnablePlayerCamera switches
 * it back on.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using QFramework;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class PlayerAudioListener : MonoBehaviour
    {
        void Start()
        {
            // Unregistration is tied to destruction, not deactivation, so EnablePlayerCamera can
            // still reactivate the object after DisablePlayerCamera turned it off.
            MessageCenter.AddListenerEvent("DisablePlayerCamera", DisableAudioListener).UnRegisterWhenGameObjectDestroyed(gameObject);
            MessageCenter.AddListenerEvent("EnablePlayerCamera", EnableAudioListener).UnRegisterWhenGameObjectDestroyed(gameObject);
        }
        /// <summary>
        /// 开启第三方人称音频检测器 也就是听筒
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sender"></param>
        void EnableAudioListener(object data, object sender)
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// 关闭第三方人称音频检测器 也就是听筒
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sender"></param>
        void DisableAudioListener(object data, object sender)
        {
            gameObject.SetActive(false);
        }

        void Update()
        {
        }
    }
}
