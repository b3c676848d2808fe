/*
 * Holds the shared focus virtual camera that FocusOnTarget moves and raises. Awake publishes the
 * newest instance as Instance and keeps it across scene loads, while dedicated server builds
 * destroy it so Instance stays unset.
 */
#nullable disable
using UnityEngine;
using Cinemachine;

namespace BRAMENEX
{
    //焦点相机，挂载在FocusCamera上
    [AddComponentMenu("")]
    public class FocusOnCamera : MonoBehaviour
    {
        public static FocusOnCamera Instance;

        private CinemachineVirtualCamera _virtualCamera;

        /// <summary>
        /// Looked up on first access and cached after that.
        /// </summary>
        public CinemachineVirtualCamera VirtualCamera
        {
            get
            {
                if (_virtualCamera == null)
                {
                    _virtualCamera = GetComponent<CinemachineVirtualCamera>();
                }

                return _virtualCamera;
            }
        }

        private void Awake()
        {
            if (Application.platform == RuntimePlatform.WindowsServer || Application.platform == RuntimePlatform.LinuxServer)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
