/*
 * Reports a visitor's time on this object's media to the data channel. StartWatch stamps the start
 * time, copies media details from the sibling NetDataBase and starts a loop that uploads the
 * record on a timer with a growing stayDuration. A "view_item_end" message carrying the same id
 * cancels that loop and sends one final upload. These steps share the cancellation source, the
 * start time and the data record.
 */
#nullable disable
using System;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QFramework;
using UnityEngine;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class WatchEvent : DataTrackingEvent, IRayCastObj
    {
        protected System.DateTime startTime;
        NetDataBase netDataBase;

        System.Threading.CancellationTokenSource cts;
        public WatchEventData data;
        IDataChannel dataChannel;

        private void Reset()
        {
            data.sceneName = gameObject.scene.name;
        }

        /// <summary>
        /// Resolves the channel and fills programName and sceneName only when they are left empty,
        /// so values set in the Inspector win.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            dataChannel = QFramework.Example.MainContainer.Container.Resolve<IDataChannel>();
            eventType = "watchEvent";
            data.programName = string.IsNullOrEmpty(data.programName) ? Application.productName : data.programName;
            data.sceneName = string.IsNullOrEmpty(data.sceneName) ? gameObject.scene.name : data.sceneName;
            netDataBase = GetComponent<BRAMENEX.NetDataBase>();
            //监听查看结束
            MessageCenter.AddListenerEvent("view_item_end", EndWatch).UnRegisterWhenGameObjectDestroyed(gameObject);
        }

        public override TrackingDataBase GetTrackingData()
        {
            return data;
        }

        /// <summary>
        /// Gives a copy a fresh id in lowercase hex with at least two digits; a NextID of 5 becomes
        /// "05".
        /// </summary>
        public override void OnDuplicate()
        {
            data.id = IDGenerate.NextID().ToString("x2");
        }

        /// <summary>
        /// Only a JObject whose request.params.id equals the NetDataBase id ends the watch and gets
        /// a 200 reply. A missing or different id gets no reply, and any exception is logged and
        /// answered with 400.
        /// </summary>
        void EndWatch(object data, object sender)
        {
            var jData = data as JObject;
            if (jData != null)
            {
                try
                {
                    var paramsId = jData.SelectToken("request.params.id");
                    if (paramsId != null)
                    {
                        if (paramsId.ToString() == netDataBase.data.id)
                        {
                            //结束监听
                            EndWatch();
                            dataChannel.SendResponse(jData.GetRequestUuid(), 200);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    dataChannel.SendResponse(jData.GetRequestUuid(), 400);
                }
            }
        }


        void OnDestroy()
        {
            cts?.Cancel();
        }

        /// <summary>
        /// The loop is cancelled before the final upload, so no further timed upload with status
        /// Start follows the Dura one.
        /// </summary>
        void EndWatch()
        {
            cts?.Cancel();
            lookingAt = false;
            data.stayStatus = StayStatus.Dura;
            data.stayDuration = (float)(System.DateTime.Now - startTime).TotalSeconds;
            UploadData(data);
        }

        protected bool lookingAt = false;

        public void RayCast()
        {
            StartWatch();
        }

        void StartWatch()
        {
            lookingAt = true;
            data.stayStatus = StayStatus.Start;
            data.startTime = startTime = System.DateTime.Now;
            data.stayDuration = 0;

            if (netDataBase)
            {
                data.url = netDataBase.data.url;
                data.materialName = netDataBase.data.name;
                data.materialType = netDataBase.data.mediaType;
            }

            cts?.Cancel();
            cts = new System.Threading.CancellationTokenSource();
            UploadAsync(cts.Token).Forget();
        }

        async UniTask UploadAsync(System.Threading.CancellationToken token)
        {
            while (true)
            {
                // Duration is wall-clock time since StartWatch, while the wait below runs on the
                // Update loop in scaled game time. The first pass uploads at once with about 0
                // seconds; with an interval of 5 at normal time scale, uploads carry roughly 0, 5
                // and 10 seconds.
                data.stayDuration = (float)(System.DateTime.Now - startTime).TotalSeconds;
                UploadData(data);
                await UniTask.Delay(TimeSpan.FromSeconds(CRSingleton<SettingManager>.Instance.setting.dataTrackingInterval), false, PlayerLoopTiming.Update, token);
                token.ThrowIfCancellationRequested();
            }
        }
    }
}
