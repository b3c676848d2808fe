/*
 * Contracts the components program against. Clicked objects get RayCast, the page channel carries
 * text, requests and responses, material data is looked up by id and scene, assets are loaded by
 * path, and media points drive a video player.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BRAMENEX
{
    public interface IRayCastObj
    {
        void RayCast();
    }

    /// <summary>
    /// Text channel to the web page.
    /// </summary>
    public interface IDataChannel
    {
        void Send(string msg);
        void SendRequest(JObject request);
        void SendRequest<T>(string function, T @params, Action<JObject> callback);
        /// <summary>
        /// code defaults to 200.
        /// </summary>
        void SendResponse(string uuid, int code = 200);
    }

    public interface IMaterialManager
    {
        /// <summary>
        /// Returns false, with item set to null, when nothing matches.
        /// </summary>
        bool TryGetMaterial(string id, string sceneId, out MaterialItem item);
        CollectObjectData GetCollectObjectByKey(string key);
    }

    public interface IAssetComponent
    {
        T Load<T>(string path) where T : UnityEngine.Object;
    }

    public interface IVideoPlayer
    {
        /// <summary>
        /// Init must come before Open, Stop or SetVolume.
        /// </summary>
        void Init(GameObject target, string[] materialProperties);
        void Open(string url);
        void Stop();
        void SetVolume(int volume);
        void Dispose();
    }
}
