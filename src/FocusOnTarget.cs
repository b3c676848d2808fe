/*
 * Lets a visitor click this exhibit to view it through the shared focus camera. Update keeps
 * interactable current while the local player is within ClickableDistance. RayCast calls MoveCam,
 * which snaps the focus camera to CameraTarget, gives it priority 10, hides movement UI and pauses
 * background music for videos. While focused, Update handles Escape, a double click that restores
 * CameraTarget's starting pose, and a click elsewhere, each leading to CancelLookAt, which undoes
 * MoveCam. The lookAt flag ties these paths together.
 */
#nullable disable
using System;
using System.Threading.Tasks;
using WelvoVex;
using Cinemachine;
using Cysharp.Threading.Tasks;
using QFramework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using DG.Tweening;
using UnityEngine.Video;

namespace BRAMENEX
{
    /// <summary>
    /// 挂载此组件的物体，点击后相机会移动到目标位置看向物体
    /// </summary>
    public class FocusOnTarget : BRAMENEX.WelvoVexComponentBase, IRayCastObj
    {
        public override string prettyName => "Focus On Target";

        public override string tooltip => $"The player clicks the mounted object will trigger the interactive effect of moving the camera to focus on it.";
        public override string documentationURL => "https://docs.example/dgptu6/gsgxu5/sd816faedg3z8n9k";
        /// <summary>
        /// Reach in world units within which a click on the exhibit is accepted.
        /// </summary>
        public float ClickableDistance = 20;

        [CreateChildAttribute("FocusOnTarget", "Create", "")]
        public Transform CameraTarget;

        /// <summary>
        /// Shown in the Inspector only for video exhibits. When set, the exhibit's own AudioSource
        /// turns fully 2D while focused and back to 3D afterwards.
        /// </summary>
        [ConditionalField("IsVideo", hideInInspector: true)] public bool onFocus2dAudio;

        [CreateChildAttribute("Prompt", "Create", "CRClickPrompt")]
        public GameObject clickPrompt;

        protected bool lookAt = false;
        bool isVideo;

        static IVideoPlayer mainVideoPlayer;
        IVideoPlayer videoPlayer;
        GameObject player;

        /// <summary>
        /// In edit mode this checks for NetVideo each time, because isVideo is cached only in
        /// Start.
        /// </summary>
        bool IsVideo => Application.isPlaying ? isVideo : TryGetComponent<NetVideo>(out _);
        private bool Zoomable = false;

        //滑动查看
        private float doubleClickInterval = 0.3f; //双击间隔
        /// <summary>
        /// Set by the first press of a double click. It is cleared by the second press, or once
        /// doubleClickInterval seconds (0.3) pass without one.
        /// </summary>
        private bool oneClick = false;

        void Start()
        {
            // Corners lie five local-scale units out along right and forward. With scale x 2 and z
            // 3, leftTop is position plus right times 10 minus forward times 15; gizmos draw two
            // of them when selected.
            leftTop = transform.position + transform.right * transform.localScale.x * 5 -
                      transform.forward * transform.localScale.z * 5;
            rightTop = transform.position - transform.right * transform.localScale.x * 5 -
                       transform.forward * transform.localScale.z * 5;
            leftBottom = transform.position + transform.right * transform.localScale.x * 5 +
                         transform.forward * transform.localScale.z * 5;
            rightBottom = transform.position - transform.right * transform.localScale.x * 5 +
                          transform.forward * transform.localScale.z * 5;
            //默认信息
            if (CameraTarget != null)
            {
                // The starting pose is kept so a double click while focused can put CameraTarget
                // back.
                _defaultPos = CameraTarget.transform.position;
                _defaultRot = CameraTarget.transform.rotation;
                cameraTargetEulerAngle = CameraTarget.transform.eulerAngles;
            }

            MessageCenter.AddListenerEvent("Orientation", SetCameraTargetRotate);

            // The flag is static, so every Start rearms it for all instances, and the first
            // MoveCam afterwards on any exhibit plays its timeline.
            playTimeline = true;
            var hint = GameObject.Find("Canvas 1/Hint");
            isVideo = transform.TryGetComponent<NetVideo>(out _);
            timeline = GetComponent<PlayableDirector>();
            hintParticle = GameObject.Find("HintParticle");

            if (GameObject.Find("BGM"))
            {
                bgm = GameObject.Find("BGM").GetComponent<AudioSource>();
            }

            if (clickPrompt != null)
                clickPrompt.SetActive(false);

            // FocusOnCamera.Instance must be set before this Start; the lens FOV read here is put
            // back on cancel and on destroy.
            defaultFOV = FocusOnCamera.Instance.VirtualCamera.m_Lens.FieldOfView;
        }

        Vector3 leftTop;
        Vector3 rightTop;
        Vector3 leftBottom;
        Vector3 rightBottom;

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(leftTop, 0.1f);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(rightBottom, 0.1f);
        }

        /// <summary>
        /// On an "Orientation" message, resets CameraTarget's angles and, in portrait, rolls it by
        /// -90 degrees about its own forward axis.
        /// </summary>
        void SetCameraTargetRotate(object data, object sender)
        {
            CameraTarget.transform.eulerAngles = cameraTargetEulerAngle;
            if (ClientManager.Instance.isPortrait)
            {
                CameraTarget.transform.Rotate(Vector3.forward, -90, Space.Self);
            }
        }

        void OnDestroy()
        {
            MessageCenter.RemoveListenerEvent("Orientation", SetCameraTargetRotate);
            // If destroyed while focused, puts back the FOV, hands the view back from the focus
            // camera, shows the local player again and gives back player control.
            if (lookAt)
            {
                FocusOnCamera.Instance.VirtualCamera.m_Lens.FieldOfView = defaultFOV;
                FocusOnCamera.Instance.VirtualCamera.Priority = 0;
                LocalPlayer.Instance.Transform.gameObject.SetActive(true);
                StringEventSystem.Global.Send<bool>("SetPlayerCtrlAct", true);
            }
        }

        void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape) && lookAt)
            {
                CancelLookAt();
            }

            // Reach is re-evaluated only while not focused, so interactable keeps its last value
            // during a focus, and the click prompt follows it.
            if (LocalPlayer.Instance != null && null != LocalPlayer.Instance.Transform && !lookAt)
            {
                interactable = transform.position.DistanceXZ(LocalPlayer.Instance.Transform.position) <
                               ClickableDistance;
                if (clickPrompt != null)
                    clickPrompt.SetActive(interactable);
            }

            if (lookAt)
            {
                //双击回到初始位置
                if (Input.GetMouseButtonDown(0))
                {
                    if (!oneClick)
                    {
                        oneClick = true;
                        timerForDoubleClick = Time.time;
                    }
                    else
                    {
                        // A second press before the timeout restores the saved pose. The time gap
                        // is not checked here but by the else branch on frames without a press.
                        oneClick = false;
                        CameraTarget.transform.position = _defaultPos;
                        CameraTarget.transform.rotation = _defaultRot;
                    }
                }
                else if (oneClick && (Time.time - timerForDoubleClick > doubleClickInterval))
                    oneClick = false;

                if (Input.GetMouseButtonDown(0))
                {
                    lastFrameMousePos = mouseDownPos = Input.mousePosition;
                }
                else if (Input.GetMouseButton(0))
                {
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    // Only a release within 20 screen pixels of the press, and not over UI, counts
                    // as a click, so drags never leave focus. A 20-unit ray from the main camera
                    // that misses, or that hits another object without NetImages, cancels the
                    // focus. Hits on this exhibit or on a NetImages object keep it.
                    if (!Tools.IsPointerOverUIObject() && Vector3.Distance(mouseDownPos, Input.mousePosition) < 20)
                    {
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        if (Physics.Raycast(ray, out RaycastHit hit, 20))
                        {
                            if ((hit.transform != transform && !hit.transform.TryGetComponent<NetImages>(out _)))
                            {
                                CancelLookAt();
                            }
                        }
                        else
                        {
                            CancelLookAt();
                        }
                    }
                }
            }
        }


        private AudioSource bgm;
        private PlayableDirector timeline;

        private static bool playTimeline;
        private GameObject hintParticle;

        /// <summary>
        /// OnCancelLookAt runs first, then UI and person switching return, the FOV resets and
        /// priority 0 hands the view back to other virtual cameras. For videos, BGM resumes and,
        /// with onFocus2dAudio, the exhibit's AudioSource returns to fully 3D (spatialBlend 1).
        /// Player control is restored last.
        /// </summary>
        public void CancelLookAt()
        {
            OnCancelLookAt?.Invoke();
            ClientManager.Instance.changePerson = true;
            ClientManager.Instance.ShowComponents("billboard", "chat");
            MessageCenter.SendNotice("SetPlayModeUI", null, null);
            FocusOnCamera.Instance.VirtualCamera.m_Lens.FieldOfView = defaultFOV;
            FocusOnCamera.Instance.VirtualCamera.Priority = 0;
            Debug.Log("CancelLookAt");
            lookAt = false;
            if (isVideo)
            {
                if (bgm != null)
                    bgm.Play();
                if (onFocus2dAudio)
                {
                    GetComponent<AudioSource>().spatialBlend = 1;
                }
            }

            StringEventSystem.Global.Send<bool>("SetPlayerCtrlAct", true);
        }

        public async UniTask MoveCam()
        {
            // Both early returns leave all state unchanged when the exhibit is already focused or
            // out of reach.
            if (lookAt)
            {
                Debug.Log("CancelLookAt");
                return;
            }

            if (!interactable)
            {
                Debug.Log("不可交互");
                return;
            }

            StringEventSystem.Global.Send<bool>("SetPlayerCtrlAct", false);
            OnLookAt?.Invoke();
            ClientManager.Instance.changePerson = false;
            if (playTimeline)
            {
                playTimeline = false;
                if (timeline != null)
                    timeline.Play();
            }

            if (clickPrompt != null)
                clickPrompt.SetActive(false);
            if (isVideo)
            {
                if (bgm != null)
                    bgm.Pause();
                if (onFocus2dAudio)
                {
                    GetComponent<AudioSource>().spatialBlend = 0;
                }
            }

            // lookAt is set before the camera moves, so another MoveCam during the delay below
            // returns early.
            lookAt = true;
            //直接赋值视角，不移动
            FocusOnCamera.Instance.transform.position = CameraTarget.position;
            FocusOnCamera.Instance.transform.rotation = CameraTarget.rotation;
            // Priority 10 makes the focus camera live over lower-priority virtual cameras.
            FocusOnCamera.Instance.VirtualCamera.Priority = 10;
            Debug.Log("Look At " + gameObject.name);
            ClientManager.Instance.HideComponents("joystick", "motions", "billboard", "chat", "nextLensButton",
                "lastLensButton");
            // Waits one second of real time, not scaled game time, before OnLookAtDone.
            await Task.Delay(1000);
            OnLookAtDone?.Invoke();
        }

        /// <summary>
        /// OnLookAt fires at the start of a focus, OnLookAtDone one second after the snap, and
        /// OnCancelLookAt at the start of CancelLookAt.
        /// </summary>
        public Action OnLookAt, OnCancelLookAt, OnLookAtDone;

        /// <summary>
        /// MoveCam's task is not awaited, so this returns before OnLookAtDone fires.
        /// </summary>
        public void RayCast()
        {
            Debug.Log("RayCast");
            MoveCam();
        }

        bool interactable;
        Vector3 cameraTargetEulerAngle;
        Vector3 mouseDownPos;
        Vector3 lastFrameMousePos;
        private float timerForDoubleClick;

        private float defaultFOV;
        Vector3 _defaultPos;
        Quaternion _defaultRot;

        static Tweener moveTweener;
        static Tweener rotateTweener;
    }
}
