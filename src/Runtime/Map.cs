/*
 * Map-side components. MapCamera keeps its camera on while the map or the bird view is open; it
 * learns this from the "OpenMap" and "OpenBirdView" notices, each carrying a bool. MiniMap follows
 * the player from above every LateUpdate and zooms on notices. TeleportPoints announce themselves
 * at Start, and MapTeleportBtn moves the player to its point. The listeners are dropped when their
 * object is destroyed.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;

namespace BRAMENEX
{
    /// <summary>
    /// The camera of the opened map and the bird view: on while either is open.
    /// </summary>
    [AddComponentMenu("")]
    [RequireComponent(typeof(Camera))]
    public class MapCamera : MonoBehaviour
    {
        public static MapCamera Instance;
        bool map, birdView;

        public Camera Camera => GetComponent<Camera>();

        void Awake()
        {
            Instance = this;
            // The camera starts off until either notice opens a view.
            Camera.enabled = false;
            // Each notice updates its own flag and keeps the other. With the bird view open,
            // closing the map leaves the camera on.
            MessageCenter.AddListenerEvent("OpenMap", (data, sender) => Show(map = (bool)data, birdView))
                .UnRegisterWhenGameObjectDestroyed(gameObject);
            MessageCenter.AddListenerEvent("OpenBirdView", (data, sender) => Show(map, birdView = (bool)data))
                .UnRegisterWhenGameObjectDestroyed(gameObject);
        }

        void Show(bool openMap, bool openBirdView)
        {
            Camera.enabled = openMap || openBirdView;
            // Opening the map passes the player's transform in a notice so the map's close button
            // can be placed.
            if (openMap && LocalPlayer.Instance != null)
                MessageCenter.SendNotice("SetMapCloseBtnPos", LocalPlayer.Instance.Transform);
        }
    }

    /// <summary>
    /// The minimap's camera: follows the player from above and zooms on the map panel's buttons.
    /// </summary>
    [AddComponentMenu("")]
    [RequireComponent(typeof(Camera))]
    public class MiniMap : MonoBehaviour
    {
        public float zoomStep = 5, minSize = 5, maxSize = 100;

        Camera Camera => GetComponent<Camera>();

        void Awake()
        {
            MessageCenter.AddListenerEvent("ZoomInMiniMap", (data, sender) => Zoom(-zoomStep))
                .UnRegisterWhenGameObjectDestroyed(gameObject);
            MessageCenter.AddListenerEvent("ZoomOutMiniMap", (data, sender) => Zoom(zoomStep))
                .UnRegisterWhenGameObjectDestroyed(gameObject);
        }

        void Zoom(float delta)
        {
            // Zooming in subtracts the step: size 8 minus 5 gives 3, which is clamped up to
            // minSize 5.
            Camera.orthographicSize = Mathf.Clamp(Camera.orthographicSize + delta, minSize, maxSize);
        }

        void LateUpdate()
        {
            if (LocalPlayer.Instance == null || LocalPlayer.Instance.Transform == null) return;
            var position = LocalPlayer.Instance.Transform.position;
            // The camera takes the player's x and z and sits the scene's miniMapCameraHeight above
            // the player's y.
            transform.position = new Vector3(position.x,
                position.y + ClientManager.Instance.SceneMapSetting.miniMapCameraHeight, position.z);
        }
    }

    /// <summary>
    /// A place the map offers to teleport to.
    /// </summary>
    [AddComponentMenu("")]
    public class TeleportPoint : MonoBehaviour
    {
        public string pointName;

        void Start()
        {
            // Sent at Start, so a map that listens for "SetMapTeleportBtn" sees every point that
            // starts after it is listening.
            MessageCenter.SendNotice("SetMapTeleportBtn", this);
        }
    }

    /// <summary>
    /// A map button that teleports the player to its TeleportPoint.
    /// </summary>
    [AddComponentMenu("")]
    public class MapTeleportBtn : MonoBehaviour
    {
        [SerializeField] public Button Button;
        [SerializeField] public Text Text;
        TeleportPoint point;

        public void SetMessage(TeleportPoint teleportPoint)
        {
            point = teleportPoint;
            // An empty pointName falls back to the object's name.
            Text.text = string.IsNullOrEmpty(point.pointName) ? point.name : point.pointName;
            Button.onClick.AddListener(Teleport);
        }

        void Teleport()
        {
            LocalPlayer.Instance.Teleport(point.transform.position, point.transform.rotation);
            // The notice is sent after the move, carrying the point's transform.
            MessageCenter.SendNotice("TeleportToPos", point.transform);
        }
    }
}
