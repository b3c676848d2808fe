/*
 * Concrete services. WebSocketDataChannel connects to the page, gathers incoming frames into whole
 * text messages for its handler, and sends one message at a time by chaining each send after the
 * connect and the previous send. Requests carry a uuid, and the callback stored under it runs when
 * OnResponse receives the matching response. MaterialManager answers lookups from the SpaceData it
 * was last given, AssetComponent loads from an optional asset bundle, and MediaVideoPlayer drives
 * the engine's VideoPlayer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Video;

namespace BRAMENEX
{
    /// <summary>
    /// The data channel: a WebSocket to the page, one text message a frame. What arrives goes to
    /// the handler given (the client manager); page responses to our requests go to their callbacks.
    /// </summary>
    public class WebSocketDataChannel : IDataChannel
    {
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly Action<string> onMessage;
        /// <summary>
        /// Maps a request uuid to the callback awaiting its response. Its lock also guards the
        /// sending chain.
        /// </summary>
        readonly Dictionary<string, Action<JObject>> callbacks = new Dictionary<string, Action<JObject>>();
        /// <summary>
        /// The tail of the send chain; it starts completed so a send before Connect can run at
        /// once.
        /// </summary>
        Task sending = Task.CompletedTask;

        public WebSocketDataChannel(Action<string> onMessage)
        {
            this.onMessage = onMessage;
        }

        public void Connect(string url)
        {
            // Sends made after this wait for the connection attempt to finish.
            lock (callbacks) sending = ConnectAsync(url);
        }

        async Task ConnectAsync(string url)
        {
            try
            {
                await socket.ConnectAsync(new Uri(url), CancellationToken.None).ConfigureAwait(false);
                Debug.Log("data channel connected " + url);
                // Receive is not awaited: the connect task completes once the receive loop starts.
                // Because of ConfigureAwait(false), messages may reach onMessage on a thread-pool
                // thread.
                Receive();
            }
            catch (Exception e)
            {
                Debug.LogError("data channel " + url + ": " + e.Message);
            }
        }

        public void Close()
        {
            socket.Abort();
        }

        async void Receive()
        {
            var buffer = new byte[8192];
            var text = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    // A message larger than the 8192-byte buffer arrives in pieces. 20000 bytes
                    // come as 8192 + 8192 + 3616 and are decoded once, after EndOfMessage.
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    text.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    // Decoding only the whole message keeps a UTF-8 character split across pieces
                    // intact.
                    onMessage(Encoding.UTF8.GetString(text.ToArray()));
                    // The buffer is emptied after each message so the next one starts clean.
                    text.SetLength(0);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("data channel closed: " + e.Message);
            }
        }

        public void Send(string msg)
        {
            Debug.Log("数据通道发送: " + msg);
            lock (callbacks)
            {
                // Each send starts after the previous one finishes, faulted or not, so messages go
                // out in call order. While the socket isn't open, the message is skipped without
                // error.
                sending = sending.ContinueWith(_ => socket.State == WebSocketState.Open
                    ? socket.SendAsync(Encoding.UTF8.GetBytes(msg), WebSocketMessageType.Text, true, CancellationToken.None)
                    : Task.CompletedTask).Unwrap();
            }
        }

        public void SendRequest(JObject request)
        {
            Send(request.ToString(Formatting.None));
        }

        public void SendRequest<T>(string function, T @params, Action<JObject> callback)
        {
            // Each request's uuid is the next counter value in decimal.
            var uuid = IDGenerate.NextID().ToString();
            // With a null callback nothing is stored, and the page's response is dropped by
            // OnResponse.
            if (callback != null) lock (callbacks) callbacks[uuid] = callback;
            SendRequest(new JObject
            {
                ["request"] = new JObject { ["function"] = function, ["params"] = JToken.FromObject(@params), ["uuid"] = uuid }
            });
        }

        public void SendResponse(string uuid, int code = 200)
        {
            Send(new JObject { ["response"] = new JObject { ["uuid"] = uuid, ["code"] = code } }.ToString(Formatting.None));
        }

        /// <summary>
        /// Gives a page response to the callback of the request it answers.
        /// </summary>
        public void OnResponse(JObject response)
        {
            // A response without a uuid is looked up under "" and finds no callback.
            var uuid = response.SelectToken("response.uuid")?.ToString() ?? "";
            Action<JObject> callback;
            // Removing the entry means a callback runs at most once, even if the same uuid is
            // answered twice.
            lock (callbacks) callbacks.Remove(uuid, out callback);
            callback?.Invoke(response);
        }
    }

    /// <summary>
    /// The materials and collect objects of the space, as the server gave them.
    /// </summary>
    public class MaterialManager : IMaterialManager
    {
        SpaceData space = new SpaceData();

        public void Load(SpaceData data)
        {
            // A null load leaves empty data, so lookups return nothing instead of throwing.
            space = data ?? new SpaceData();
        }

        public bool TryGetMaterial(string id, string sceneId, out MaterialItem item)
        {
            // A null scene id on either side counts as "", so it matches a null or empty one on
            // the other.
            item = space.materials?.Find(m => m.id == id && (m.scene_id ?? "") == (sceneId ?? ""));
            return item != null;
        }

        public CollectObjectData GetCollectObjectByKey(string key)
        {
            // Returns the first object with that key, or null when there is none or no list was
            // loaded.
            return space.collect_objects?.Find(c => c.spot_key == key);
        }
    }

    /// <summary>
    /// Loads assets from the space's asset bundle.
    /// </summary>
    public class AssetComponent : IAssetComponent
    {
        readonly AssetBundle bundle;

        public AssetComponent(string bundlePath)
        {
            // An empty path loads no bundle, and every later Load returns null. The path is taken
            // relative to StreamingAssets.
            if (!string.IsNullOrEmpty(bundlePath))
                bundle = AssetBundle.LoadFromFile(System.IO.Path.Combine(Application.streamingAssetsPath, bundlePath));
        }

        public T Load<T>(string path) where T : UnityEngine.Object
        {
            return bundle == null ? null : bundle.LoadAsset<T>(path);
        }
    }

    /// <summary>
    /// Plays a media point's url on its object through the engine's VideoPlayer.
    /// </summary>
    public class MediaVideoPlayer : IVideoPlayer
    {
        VideoPlayer player;

        public void Init(GameObject target, string[] materialProperties)
        {
            // An existing VideoPlayer on the target is reused.
            player = target.GetComponent<VideoPlayer>() ?? target.AddComponent<VideoPlayer>();
            if (materialProperties != null && materialProperties.Length > 0)
                player.targetMaterialProperty = materialProperties[0];
        }

        public void Open(string url)
        {
            player.url = url;
            player.Play();
        }

        public void Stop()
        {
            player.Stop();
        }

        public void SetVolume(int volume)
        {
            // The 0–100 volume becomes 0–1 on audio track 0; 50 gives 0.5.
            player.SetDirectAudioVolume(0, volume / 100f);
        }

        public void Dispose()
        {
            if (player) player.Stop();
        }
    }
}
