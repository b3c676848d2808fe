/*
 * Marks a tour stop. When the required TriggerEvent fires its enter event, OnArrivePoint makes
 * this the current point in GuidePointManager and sends a "guide_mode/arrive_point" request keyed
 * by data.id. A duplicated point gets a new id, so its arrival reports differ from the original's.
 */
using Newtonsoft.Json.Linq;
using QFramework;
using UnityEngine;

namespace BRAMENEX
{
    /// <summary>
    /// 导览点脚本
    /// </summary>
    [RequireComponent(typeof(TriggerEvent))]
    [AddComponentMenu("")]
    public class GuidePoint : MonoBehaviour
    {
        /// <summary>
        /// 是否锁定相机
        /// </summary>
        public bool lockCameraRotation = false;

        //下一导览点
        public GuidePoint Next;
        public GuidePoint Last;
        public GuidePointData data;
        IDataChannel dataChannel;

        void Start()
        {
            dataChannel = QFramework.Example.MainContainer.Container.Resolve<IDataChannel>();
            TriggerEvent trigger;
            if (TryGetComponent<TriggerEvent>(out trigger))
            {
                trigger.triggerEnterEvent.AddListener(OnArrivePoint);
            }
        }

        void OnArrivePoint()
        {
            GuidePointManager.Instance.SetPoint(this);

            JObject p = new JObject();
            p.Add("key", data.id);
            dataChannel.SendRequest<JObject>("guide_mode/arrive_point", p, null);
        }

        [OnDuplicateEvent]
        void OnPaste()
        {
            // A copy may have no data yet, so one is created before the new hex id is assigned.
            if (data == null)
            {
                data = new GuidePointData();
            }

            data.id = IDGenerate.NextID().ToString("x2");
        }
        
    }
}
