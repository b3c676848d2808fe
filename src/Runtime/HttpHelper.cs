using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace BRAMENEX
{
    public static class HttpHelper
    {
        static readonly HttpClient client = new HttpClient();

        public static async UniTask<T> Get<T>(string url, Dictionary<string, string> headers = null)
        {
            var (ok, code, text) = await Send(HttpMethod.Get, url, null, headers);
            // Only a success status gets its body parsed; a failed status or an exception gives
            // default, which is null for classes.
            return ok ? JsonConvert.DeserializeObject<T>(text) : default;
        }

        /// <summary>
        /// Posts a JSON body; callback gets success, status code and the answer's text.
        /// </summary>
        public static async UniTask<T> Post<T>(string url, string body, Dictionary<string, string> headers,
            Action<bool, int, string> callback)
        {
            var (ok, code, text) = await Send(HttpMethod.Post, url, body, headers);
            // The callback runs before parsing, with the error text as well on failure, and status
            // 0 when an exception stopped the call.
            callback?.Invoke(ok, code, text);
            return ok ? JsonConvert.DeserializeObject<T>(text) : default;
        }

        public static async UniTask<GameObject> GetModel(string url)
        {
            var bytes = await Download(url);
            // The file name without extension names the object, so "a/b/chair.fbx" gives "chair".
            return bytes == null ? null : GameObject.CreatePlaceholder(Path.GetFileNameWithoutExtension(url));
        }

        public static async UniTask<AudioClip> DownLoadAudio(string url)
        {
            var bytes = await Download(url);
            // The clip has one sample per downloaded byte, one channel at 44100 Hz. 88200 bytes
            // make a clip of 2 seconds.
            return bytes == null ? null : AudioClip.Create(Path.GetFileNameWithoutExtension(url), bytes.Length, 1, 44100, false);
        }

        static async UniTask<(bool, int, string)> Send(HttpMethod method, string url, string body,
            Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(method, url);
                // A body is sent only when one is given, as UTF-8 JSON; Get passes null, so it
                // sends none.
                if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                if (headers != null)
                    foreach (var header in headers)
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                var response = await client.SendAsync(request);
                var text = await response.Content.ReadAsStringAsync();
                // A failed status is logged with the body but still returned, so callers see the
                // code.
                if (!response.IsSuccessStatusCode) Debug.LogError($"{method} {url}: {(int)response.StatusCode} {text}");
                return (response.IsSuccessStatusCode, (int)response.StatusCode, text);
            }
            catch (Exception e)
            {
                Debug.LogError($"{method} {url}: {e.Message}");
                // Status 0 marks a call that never got an HTTP answer.
                return (false, 0, e.Message);
            }
        }

        /// <summary>
        /// Bytes of an http(s) address or of a local file; null when it can't be had.
        /// </summary>
        static async UniTask<byte[]> Download(string url)
        {
            try
            {
                // Anything that isn't an http or https address is read as a local file path.
                if (url.StartsWith("http://") || url.StartsWith("https://")) return await client.GetByteArrayAsync(url);
                return await File.ReadAllBytesAsync(url);
            }
            catch (Exception e)
            {
                Debug.LogError($"download {url}: {e.Message}");
                return null;
            }
        }
    }
}
