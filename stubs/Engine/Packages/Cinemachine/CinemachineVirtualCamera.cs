// Stand-in for Cinemachine: written for this project from its callers; not the library's code.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
        public static LensSettings Default => new LensSettings { FieldOfView = 60f };
    }

    // Each FrameLateUpdate the main camera takes the pose and lens of the live virtual camera with the
    // highest Priority (ties: the one enabled last).
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int Priority = 10;
        public LensSettings m_Lens = LensSettings.Default;

        static readonly List<CinemachineVirtualCamera> live = new List<CinemachineVirtualCamera>();
        static long enableCount;
        long enabledAt;

        void OnEnable()
        {
            enabledAt = ++enableCount;
            if (!live.Contains(this)) live.Add(this);
            EngineHost.FrameLateUpdate -= Drive; EngineHost.FrameLateUpdate += Drive;
        }

        void OnDisable() => live.Remove(this);

        static void Drive()
        {
            live.RemoveAll(v => v == null);
            CinemachineVirtualCamera best = null;
            foreach (CinemachineVirtualCamera v in live)
                if (v.isActiveAndEnabled && (best == null || v.Priority > best.Priority ||
                                             v.Priority == best.Priority && v.enabledAt > best.enabledAt))
                    best = v;
            Camera cam = Camera.main;
            if (best == null || cam == null) return;
            cam.transform.position = best.transform.position;
            cam.transform.rotation = best.transform.rotation;
            cam.fieldOfView = best.m_Lens.FieldOfView;
        }
    }
}
