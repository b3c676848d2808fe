/*
 * Loads startup settings from Setting.json in StreamingAssets, keeps them on a singleton that
 * survives scene loads, and applies the window resolution. Awake sets Instance, marks the object
 * to persist, runs Init, and sets the resolution only if Init produced a setting object. Init lays
 * each static nullable override over the deserialized values: a non-null static replaces the file
 * value, and a null one keeps it.
 */
using System.IO;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public class ClientSettingManager : MonoBehaviour
    {
        public static ClientSettingManager Instance;

        /// <summary>
        /// Static overrides, applied with ??. Example: width set to 1280 here and 1920 in the file
        /// gives 1280; width left null gives 1920.
        /// </summary>
        static string roomName = null;
        public Setting setting { get; private set; }
        static string ip = "localhost";
        static string port = "9999";
        [CanBeNull] static string nickName = null;
        static string avatarName = null;
        static bool? fullScreen = null;
        static int? width = null;
        static int? height = null;
        static bool? debugConsole = null;
        static bool? showNickName = null;
        static bool? voice = null;
        static float? playerScale = null;
        static bool? isMultiple = null;


        void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(this);
            Init();
            // Skipped when the file is missing, empty or deserializes to null; the current
            // resolution is then left as it is.
            if (setting)
            {
                Screen.SetResolution(setting.width, setting.height, setting.fullScreen? UnityEngine.FullScreenMode.FullScreenWindow : UnityEngine.FullScreenMode.Windowed );
            }
        }

        void Init()
        {
            string path = Application.streamingAssetsPath + "/Setting.json";
            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                if (!string.IsNullOrEmpty(json))
                {
                    setting = JsonConvert.DeserializeObject<Setting>(json);
                    if (setting != null)
                    {
                        // Overrides are applied only after a successful parse, so without a file
                        // the statics have no effect.
                        setting.fullScreen = fullScreen ?? setting.fullScreen;
                        setting.width = width ?? setting.width;
                        setting.height = height ?? setting.height;
                        setting.debugConsole = debugConsole ?? setting.debugConsole;
                        setting.roomName = roomName ?? setting.roomName;
                        setting.nickName = nickName ?? setting.nickName;
                        setting.avatarName = avatarName ?? setting.avatarName;
                        setting.showNickName = showNickName ?? setting.showNickName;
                        setting.voice = voice ?? setting.voice;
                        setting.playerScale = playerScale ?? setting.playerScale;
                        setting.isMultiple = isMultiple ?? setting.isMultiple;
                    }
                }
            }
        }
    }
}
