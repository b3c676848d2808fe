/*
 * Data shapes passed between the client, the server and the page. Newtonsoft fills them from JSON
 * by field name, so the lower-case field names are the wire names. Tracking records get their own
 * id when they are constructed. PostTrackingData wraps one of these records, as meta, together
 * with the space and info key.
 */
using System;
using System.Collections.Generic;

namespace BRAMENEX
{
    [Serializable]
    public class MaterialItem
    {
        public string id;
        public string scene_id;
        public string name;
        public string mediaType;
        public string url;
        public string area;
        public int show;
        /// <summary>
        /// The @ only escapes the C# keyword; the member name, and so the JSON key, is "params".
        /// </summary>
        public Dictionary<string, string> @params;
    }

    [Serializable]
    public class CollectObjectData
    {
        /// <summary>
        /// spot_key is the key MaterialManager.GetCollectObjectByKey matches on.
        /// </summary>
        public string spot_key;
        public string object_url;
        public string object_key;
        public string good_id;
    }

    public class GoodData
    {
        public string product_id;
    }

    public class ProductData
    {
        public string name;
        public string price;
        public string shop_good_id;
    }

    public class JsonData<T>
    {
        public T data;
    }

    public class Tap
    {
        public TapData tap;
    }

    public class TapData
    {
        public string id;
        public string type;
        public string img_url;
    }

    public class RichTextData
    {
        public string scene_id;
        public string id;
    }

    public class OnMaterialDataChangedData
    {
        public string id;
        public string url;
    }

    public class ChangeSceneData
    {
        public string name;
    }

    [Serializable]
    public class TrackingDataBase
    {
        /// <summary>
        /// Each new record draws a fresh counter value. "x2" formats it as lowercase hex with at
        /// least two digits; a tick-sized number gives about fifteen digits.
        /// </summary>
        public string id = IDGenerate.NextID().ToString("x2");
        public string programName;
        public string sceneName;
    }

    [Serializable]
    public class ClickEventData : TrackingDataBase
    {
        /// <summary>
        /// Plain DateTime, so the time zone is whatever the code filling it uses.
        /// </summary>
        public DateTime reportTime;
    }

    [Serializable]
    public class AreaStayEventData : TrackingDataBase
    {
        public DateTime startTime;
        public StayStatus stayStatus;
        public float stayDuration;
    }

    /// <summary>
    /// A watch record is an area-stay record plus the media being watched.
    /// </summary>
    [Serializable]
    public class WatchEventData : AreaStayEventData
    {
        public string url;
        public string materialName;
        public string materialType;
    }

    public class PostTrackingData<T> where T : TrackingDataBase
    {
        public string space_id;
        public string info_key;
        /// <summary>
        /// meta is the event record itself; T is limited to TrackingDataBase types, so every record
        /// sent carries an id, program name and scene name.
        /// </summary>
        public T meta;
    }

    public enum StayStatus
    {
        /// <summary>
        /// The values keep their declared order, so they number from 0 for Enter to 3 for Dura.
        /// </summary>
        Enter,
        Exit,
        Start,
        Dura
    }

    public class SpaceData
    {
        public List<MaterialItem> materials;
        public List<CollectObjectData> collect_objects;
    }

    public class UserData
    {
    }

    public class InitInfo
    {
        public string point_name;
    }

    public class ScenesItem
    {
    }

    public enum ClientType
    {
        CLIENT,
        PORTAL
    }

    public enum GameState
    {
        Login
    }

    public enum PlayMode
    {
        FreeWalk,
        Task
    }

    public enum CameraType
    {
        Person1
    }

    public enum Orientation
    {
        Landscape,
        Portrait
    }

    public enum Command
    {
        EDIT_MATERIAL,
        CHANGE_MATERIAL_URL
    }
}
