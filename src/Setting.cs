/*
 * Startup settings asset covering logging, connection, display, player, social limits and tracking
 * timers. SettingExtends.Export writes it as indented JSON to StreamingAssets/Setting.json, the
 * same file SettingManager.Init reads back, so an exported asset becomes the runtime config. Field
 * initializers act as defaults, and a field missing from that JSON keeps its initializer value.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using QFramework;

namespace BRAMENEX
{
    [CreateAssetMenu(fileName = "Setting", menuName = "Config/Setting", order = 1)]
    public class Setting : ScriptableObject
    {
        /// <summary>
        /// Applied to LogKit.Level by SettingManager after loading.
        /// </summary>
        public LogKit.LogLevel LogLevel;
        /// <summary>
        /// 选择房间
        /// </summary>
        public string roomName;
        /// <summary>
        /// 默认地址-->ip
        /// </summary>
        public string ip;
        /// <summary>
        /// 端口
        /// </summary>
        public int port;
        /// <summary>
        /// 全屏
        /// </summary>
        public bool fullScreen = true;
        /// <summary>
        /// 分辨率--》w
        /// </summary>
        public int width = 1920;
        /// <summary>
        /// 分辨率--》h
        /// </summary>
        public int height = 1080;
        /// <summary>
        /// 开启白名单。默认为true
        /// </summary>
        public bool urlWhiteList = true;
        /// <summary>
        /// 打开调试输出
        /// </summary>
        public bool debugConsole = false;
        /// <summary>
        /// 屏幕旋转
        /// </summary>
        public bool screenRotate = true;
        public bool changePerson = true;
        ///<summary>
        ///开启检查上传用户时间的测试按钮--Debug.JoinReport()
        ///</summary>
        public bool showTestButton = false;
        /// <summary>
        /// 测试版本
        /// </summary>
        public bool test = false;
        public bool autoJoin = false;
        public string nickName;
        public string spaceId = "1";
        public string avatarName = "Male_Casual";
        public string start_scene_name;
        public string project_name;
        public bool isMultiple = true;
        public bool voice = true;
        public bool showNickName = true;
        public float playerScale = 1f;
        public string asset_bundle_path;
        /// <summary>
        /// 在scene1场景中默认显示的UI窗口
        /// </summary>
        [Header("默认显示的UI面板")]
        public List<string> openPanel;
        /// <summary>
        /// Lists UI panels to initialize while hidden; openPanel above lists the panels shown by
        /// default.
        /// </summary>
        [Header("默认隐藏需要初始化的UI面板")]
        public List<string> initPanel;

        public bool useSettingPlayerControllerSetting;
        public PlayerControllerSetting playerControllerSetting;
        /// <summary>
        /// 开启NavMesh引导
        /// </summary>
        public bool enableNavMeshGuide = true;
        /// <summary>
        /// 默认发送实现交互
        /// </summary>
        public bool isDefaultSendFinish;
        /// <summary>
        /// 语音最大传输距离
        /// </summary>
        public int audioRecvRange = 10;
        /// <summary>
        /// 开启社交
        /// </summary>
        public bool social = true;
        /// <summary>
        /// 用户交互最大能力
        /// </summary>
        public float maxUserInteractDistance = 20f;
        /// <summary>
        /// 聊天最大交互范围
        /// </summary>
        public float maxChatDistance = 10f;
        /// <summary>
        /// 跟随最大交互范围
        /// </summary>
        public float maxFollowDistance = 20f;
        /// <summary>
        /// 团队最大人数
        /// </summary>
        public float maxTeamSize = 8;
        /// <summary>
        /// 聊天室最大人数
        /// </summary>
        public float maxChatRoomSize = 5;


        public CameraType liveModeDefaultCamera = CameraType.Person1;
        public float LiveModeBlackListTime = 30f;
        public float uploadUserBehaviourTime = 60f;
        public bool humanoidAvatar = true;
        public float dataTrackingInterval = 60f;
        public float dataTrackingStartSkipTime = 3f;
        public Orientation orientation;
    }
    public static class SettingExtends
    {
        /// <summary>
        /// Newtonsoft writes the asset's public members, so the file mirrors the values set in the
        /// inspector.
        /// </summary>
        public static void Export(this Setting self)
        {
            var value = JsonConvert.SerializeObject(self, Formatting.Indented);
            Debug.Log(value);
            // Overwrites any existing Setting.json in StreamingAssets, which SettingManager.Init
            // reads at startup.
            System.IO.File.WriteAllText(Application.streamingAssetsPath + "/Setting.json", value);
        }
    }

    /// <summary>
    /// Movement and camera values for the player controller, serialized inside Setting.
    /// </summary>
    [Serializable]
    public class PlayerControllerSetting
    {
        public float fov = 60;
        public bool firstPerson = false;
        public float moveSpeed = 2f;
        public float jumpHeight = 1.2f;
        public float YLowClampAngle = -30;
        public float YClampRange = -30;
        public float stepOffset = 0.4f;
    }
}
