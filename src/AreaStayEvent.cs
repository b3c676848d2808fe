/*
 * Measures how long something stays inside a trigger area and reports it through the shared
 * tracking upload. Start hooks the enter and exit events of the required TriggerEvent. Each enter
 * stamps a start time and starts a cancellable loop that waits the configured skip time, then
 * uploads the running stay duration every interval with status Enter. Exit cancels that loop and
 * sends one final upload with status Exit and the total duration. The same data object is changed
 * and resent each time.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace BRAMENEX
{
    /// <summary>
    /// RequireComponent makes sure GetComponent&lt;TriggerEvent&gt; in Start finds a component to
    /// subscribe to.
    /// </summary>
    [RequireComponent(typeof(TriggerEvent))]
    [AddComponentMenu("")]
    public class AreaStayEvent:DataTrackingEvent
    {
        public AreaStayEventData data;
        private TriggerEvent triggerEvent;

        private AreaStayEvent currentAreaStayEvent;
        private DateTime startTime;
        /// <summary>
        /// Owns the current periodic upload loop; cancelling it is how both exit and destroy stop
        /// the loop.
        /// </summary>
        private CancellationTokenSource cts;

        private void Reset()
        {
            data.sceneName = gameObject.scene.name;
        }

        public override void OnDuplicate()
        {
            // Gives a duplicated component a fresh id, formatted as lowercase hex, so copies don't
            // report under the same id.
            data.id = IDGenerate.NextID().ToString("x2");
        }

        protected override void Start()
        {
            base.Start();
            eventType = "areaStayEvent";
            // Values set in the inspector win; only empty ones fall back to the product name and
            // the containing scene.
            data.programName = string.IsNullOrEmpty(data.programName) ? Application.productName : data.programName;
            data.sceneName = string.IsNullOrEmpty(data.sceneName)? gameObject.scene.name : data.sceneName;
            triggerEvent = GetComponent<TriggerEvent>();
            triggerEvent.triggerEnterEvent.AddListener(TriggerEnter);
            triggerEvent.triggerExitEvent.AddListener(TriggerExit);
        }
        
        public override TrackingDataBase GetTrackingData()
        {
            return data;
        }

        private void OnDestroy()
        {
            // Stops a running upload loop so it doesn't keep posting after the object is gone.
            cts?.Cancel();
            triggerEvent.triggerEnterEvent.RemoveListener(TriggerEnter);
            triggerEvent.triggerExitEvent.RemoveListener(TriggerExit);
        }


        private void TriggerExit()
        {
            // Cancelling first keeps the loop from posting another Enter record after this Exit.
            // Example with skip time 5 and interval 10: a 27-second stay uploads Enter at about 5,
            // 15 and 25 seconds, then Exit with 27 here; a 3-second stay uploads only this Exit.
            cts?.Cancel();
            data.stayStatus = StayStatus.Exit;
            UploadData();
        }

        private void TriggerEnter()
        {
            if (currentAreaStayEvent != null && currentAreaStayEvent != this)
            {
                currentAreaStayEvent.TriggerEnter();
            }

            currentAreaStayEvent = this;
            data.startTime = startTime = DateTime.Now;
            data.stayStatus = StayStatus.Enter;
            // Re-entering cancels any loop still running, so only one loop per component posts at
            // a time.
            cts?.Cancel();
            cts = new CancellationTokenSource();
            UploadDataAsync(cts.Token).Forget();
        }

        private void UploadData()
        {
            // Seconds since the startTime stamped on the last enter, stored as a float.
            data.stayDuration = (float)(DateTime.Now - startTime).TotalSeconds;
            this.UploadData(data);
        }

        private async UniTask UploadDataAsync(CancellationToken token)
        {
            // Cancelling the token during either delay throws and ends the loop, which has no
            // other way out.
            await UniTask.Delay(TimeSpan.FromSeconds(CRSingleton<SettingManager>.Instance.setting.dataTrackingStartSkipTime), cancellationToken:token);
            token.ThrowIfCancellationRequested();
            while (true)
            {
                UploadData();
                await UniTask.Delay(TimeSpan.FromSeconds(CRSingleton<SettingManager>.Instance.setting.dataTrackingInterval), cancellationToken:token);
                token.ThrowIfCancellationRequested();
            }
        }
        
        
    }
}
