/*
 * Measures how long an object is looked at and reports it through the shared tracking upload as
 * sightEvent. OnDetected stamps a start time and copies the url, name and media type from a
 * NetDataBase on the same object when one is present. It then starts a cancellable loop that waits
 * the start skip time and uploads the running duration every interval with status Enter. OnLost
 * cancels the loop and sends a final Exit record, but only when the look lasted longer than the
 * skip time.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class SightEvent:DataTrackingEvent
    {
        protected DateTime startTime;

        private CancellationTokenSource cts;
        protected bool lookingAt = false;
        private NetDataBase netDataBase;
        public WatchEventData data;

        private void Reset()
        {
            data.sceneName = gameObject.scene.name;
        }
        
        protected override void Start()
        {
            base.Start();
            eventType = "sightEvent";
            data.programName = string.IsNullOrEmpty(data.programName) ? Application.productName : data.programName;
            data.sceneName = string.IsNullOrEmpty(data.sceneName)? gameObject.scene.name : data.sceneName;
            netDataBase = GetComponent<NetDataBase>();
        }

        public override TrackingDataBase GetTrackingData()
        {
            return data;
        }

        public override void OnDuplicate()
        {
            data.id = IDGenerate.NextID().ToString("x2");
        }

        private void OnDestroy()
        {
            cts?.Cancel();
        }

        public void OnLost()
        {
            cts?.Cancel();
            data.stayDuration = (float)(DateTime.Now - startTime).TotalSeconds;
            data.stayStatus = StayStatus.Exit;
            // Example with skip time 5: a 3-second look sends nothing here, and a 12-second look
            // sends Exit with 12. The duration is reset to 0 afterwards in both cases.
            if (data.stayDuration > CRSingleton<SettingManager>.Instance.setting.dataTrackingStartSkipTime)
            {
                this.UploadData(data);
            }

            data.stayDuration = 0;
        }
        
        
        
        public void OnDetected()
        {
            // Cancels the loop from an earlier detection, so only one loop posts at a time.
            cts?.Cancel();
            cts = new CancellationTokenSource();
            lookingAt = true;
            data.stayStatus = StayStatus.Enter;
            data.startTime = startTime = DateTime.Now;
            if (netDataBase)
            {
                data.url = netDataBase.data.url;
                data.materialName = netDataBase.data.name;
                data.materialType = netDataBase.data.mediaType;
            }
            UploadDataAsync(cts.Token).Forget();
        }

        protected async UniTask UploadDataAsync(CancellationToken token)
        {
            // Cancelling the token during either delay throws and ends the loop, which otherwise
            // never stops.
            await UniTask.Delay(TimeSpan.FromSeconds(CRSingleton<SettingManager>.Instance.setting.dataTrackingStartSkipTime), cancellationToken:token);
            token.ThrowIfCancellationRequested();
            while (true)
            {
                data.stayDuration = (float)(DateTime.Now - startTime).TotalSeconds;
                this.UploadData(data);
                await UniTask.Delay(TimeSpan.FromSeconds(CRSingleton<SettingManager>.Instance.setting.dataTrackingInterval),cancellationToken:token);
                token.ThrowIfCancellationRequested();
            }
        }
    }
}
