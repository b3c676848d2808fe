/*
 * Small shared pieces used across the client. A process-wide counter hands out unique increasing
 * ids, a generic base gives each type one lazily made instance, and the API address is built from
 * SettingManager's setting on every read. Extension methods measure distance on the ground plane
 * and pull the command name or request uuid out of a page message. The base component classes only
 * require editor texts from their subclasses.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BRAMENEX
{
    public static class IDGenerate
    {
        /// <summary>
        /// The counter starts at the current UTC tick count, so ids also grow from one run to the
        /// next.
        /// </summary>
        static long last = DateTime.UtcNow.Ticks;

        public static long NextID()
        {
            // Interlocked makes the increment atomic, so callers on different threads never
            // receive the same id.
            return Interlocked.Increment(ref last);
        }
    }

    public class CRSingleton<T> where T : CRSingleton<T>, new()
    {
        static T instance;

        /// <summary>
        /// The instance is made on first access and reused after that.
        /// </summary>
        public static T Instance => instance ??= new T();
    }

    /// <summary>
    /// Base of the components a space's author places; the texts describe them in the editor.
    /// </summary>
    public abstract class WelvoVexComponentBase : MonoBehaviour
    {
        public abstract string prettyName { get; }
        public abstract string tooltip { get; }
        public abstract string documentationURL { get; }
    }

    public abstract class CRealComponentBase : WelvoVexComponentBase
    {
    }

    public static class API
    {
        public static string BASE_URL
        {
            get
            {
                var setting = CRSingleton<SettingManager>.Instance.setting;
                return $"http://{setting.ip}:{setting.port}/api/";
            }
        }
    }

    public static class LocalFilePath
    {
        public static string AssetsFolder => Application.streamingAssetsPath + "/";
        public const string VideoFolder = "Video/";
        public const string AudioFolder = "Audio/";
    }

    public static class Tools
    {
        public static bool IsPointerOverUIObject()
        {
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        }
    }

    public static class Extensions
    {
        public static float DistanceXZ(this Vector3 a, Vector3 b)
        {
            // Height is ignored: (0,5,0) and (3,0,4) are 5 apart.
            return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
        }

        /// <summary>
        /// A request's function, "response" for a response, else the text before the first ':'.
        /// </summary>
        public static string GetCommand(this string msg)
        {
            // A JSON message with a "request" object gives request.function, or null if that field
            // is missing. Any other JSON message counts as "response".
            if (msg.StartsWith("{"))
            {
                var json = JObject.Parse(msg);
                return json["request"] != null ? json.SelectToken("request.function")?.ToString() : "response";
            }

            var ix = msg.IndexOf(':');
            // "login:abc" gives "login"; text with no ':' is returned whole.
            return ix < 0 ? msg : msg.Substring(0, ix);
        }

        public static string GetRequestUuid(this JObject json)
        {
            return json.SelectToken("request.uuid")?.ToString();
        }
    }
}
