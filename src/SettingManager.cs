/*
 * Loads runtime settings at startup. Init reads StreamingAssets/Setting.json into a Setting, and
 * any non-null static override takes precedence over the file's value. It then applies resolution,
 * fullscreen mode and log level. Every override except ip and port starts null, so by default the
 * file's values win.
 */
using UnityEngine;
using UnityEngine.UI;
using QFramework;
using System.IO;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using JetBrains.Annotations;

namespace BRAMENEX
{
    public class SettingManager : CRSingleton<SettingManager>
    {
        #region 原生可选命令行没写文件配置
        [CanBeNull] private static string roomName = null;

        [CanBeNull] private static string ip = "localhost";

        [CanBeNull] private static string port = "9999";

        [CanBeNull] private static string nickName = null;

        [CanBeNull] private static string avatarName = null;

        private static bool? fullScreen = null;

        private static int? width = null;

        private static int? height = null;

        private static bool? debugConsole = null;

        private static bool? showNickName = null;

        private static bool? voice = null;

        private static float? playerScale = null;

        [CanBeNull] private static bool? isMultiple = null;
        #endregion

        /// <summary>
        /// Stays null when the file is missing or deserializes to null, and then no display or log
        /// settings are applied.
        /// </summary>
        public Setting setting { get; private set; }

        //从json里读取设置数据是原生可选命令行存在的字段优先使用命令行字段赋值setting
        public void Init()
        {
            Debug.Log("setting manager init");

            //json路径
            //这里获取Setting config文件只读取StreamingAssets/Setting.json
            var path = Application.streamingAssetsPath + "/Setting.json";
            if (File.Exists(path))
            {
                var str = File.ReadAllText(path);
                if (!string.IsNullOrEmpty(path))
                {
                    setting = JsonConvert.DeserializeObject<Setting>(str);
                    if (setting != null)
                    {
                        // Each line keeps the file value unless the override is set; with width
                        // still null a file width of 2560 stays, while an override of 1280
                        // replaces it.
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


            // Unity's bool conversion on the ScriptableObject, so this is false when setting is
            // null.
            if (setting)
            {
                // Uses FullScreenWindow when fullScreen is true and Windowed otherwise, at the
                // merged width and height.
                Screen.SetResolution(setting.width, setting.height,
                    setting.fullScreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
                QFramework.LogKit.Level = setting.LogLevel;

            }
        }
    }
}
