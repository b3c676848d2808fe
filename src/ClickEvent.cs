/*
 * Reports a click on an object. When the ray-cast interface calls RayCast, the current time is
 * stamped into the click data and the data is posted through the shared tracking upload as
 * clickEvent. Program and scene names are filled in Start when left empty.
 */
using System;
using UnityEngine;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class ClickEvent:DataTrackingEvent,IRayCastObj
    {
        public ClickEventData data;
        
        private void Reset()
        {
            data.sceneName = gameObject.scene.name;
        }
        
        protected override void Start()
        {
            base.Start();
            eventType = "clickEvent";
            data.programName = string.IsNullOrEmpty(data.programName) ? Application.productName : data.programName;
            data.sceneName = string.IsNullOrEmpty(data.sceneName)? gameObject.scene.name : data.sceneName;
        }
        
        public override TrackingDataBase GetTrackingData()
        {
            return data;
        }

        public override void OnDuplicate()
        {
            data.id = IDGenerate.NextID().ToString("x2");
            // Duplication also resets the scene name to the scene that holds the copy.
            data.sceneName = gameObject.scene.name;
        }

        private void Click()
        {
            data.reportTime = DateTime.Now;
            this.UploadData(data);
        }

        public void RayCast()
        {
            Click();
        }
    }
}
