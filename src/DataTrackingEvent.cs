/*
 * Base class for tracking components. Each subclass supplies its data object and sets eventType in
 * Start. UploadData wraps the data with the current space id and the event type, serializes it
 * with a fixed date format and posts it to the logs endpoint.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BRAMENEX
{
    public abstract class DataTrackingEvent : MonoBehaviour
    {
        protected string eventType;
        public abstract TrackingDataBase GetTrackingData();
        [OnDuplicateEvent]public abstract void OnDuplicate();
        protected virtual void Start()
        {
        }
        
        protected void UploadData<T>(T data) where T : TrackingDataBase
        {
            // Dates in the payload are written as year-month-day and 24-hour time, down to
            // seconds.
            var settings = new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd HH:mm:ss",
            };
            PostTrackingData<T> td = new PostTrackingData<T>
            {
                space_id = ClientManager.Instance.spaceId,
                info_key = eventType,
                meta = data
            };
            Debug.Log("上传事件 "+JsonConvert.SerializeObject(td,settings));
            HttpHelper.Post<JObject>(API.BASE_URL + "info/logs",JsonConvert.SerializeObject(td,settings)
                , null, (res, code, msg) =>
                {
                    if (!res)
                    {
                    }
                });
        }
    }
}
