/*
 * Abstract base for the client's central manager. It holds session state such as the space id,
 * user data, init info, play mode, viewport and saved position. It also declares virtual hooks for
 * startup, command handling, room joining and component visibility, which subclasses fill in.
 * Incoming text messages pass through OnTextMessage, which parses the command and forwards it to
 * HandleCommand on the main thread. Other components read this state through the static Instance:
 * the spawn point uses savedPos and initInfo, and the safe area uses viewport.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using QFramework;
using System.Threading.Tasks;

namespace BRAMENEX
{
    [AddComponentMenu("")]
    public abstract class ClientManager : MonoBehaviour
    {
        /// <summary>
        /// Backing field for Instance, which outside code can only read.
        /// </summary>
        protected static ClientManager _Instance;

        public static ClientManager Instance => _Instance;

        public bool changePerson;

        public bool useTestMsg;
        public string mainSceneName;
        public IMaterialManager materialManager;
        
        protected SpaceData _spaceData;
        public string testMsg;
        public string testCollectObjMsg;
        public bool lockCameraRotation;
        public bool lookAtPlayerForward;
        /// <summary>
        /// Read from the settings singleton on every access, so a changed setting shows up right
        /// away.
        /// </summary>
        public float playerScale => CRSingleton<SettingManager>.Instance.setting.playerScale;
        public bool SceneStealing { get; protected set; }
        public bool enableGME => CRSingleton<SettingManager>.Instance.setting.voice;
        public bool EnterScene { get; protected set; }
        public bool autoRefreshVideoStream;
        public bool initBundles;

        public SceneMapSetting SceneMapSetting
        {
            get
            {
                // Keyed by the active scene's name. An unknown scene gets a fresh default object
                // on each call, so edits to that result are not kept.
                if (mapSettings.TryGetValue(SceneManager.GetActiveScene().name, out var info))
                {
                    return info;
                }
                return new SceneMapSetting();
            }
        }

        public string spaceId { get; protected set; } //空间编号

        public UserData userData { get; protected set; }

        public float Volume { get; protected set; } = 1;
        protected float sceneVolume = 1;
        protected float userVolume;

        /// <summary>
        /// Both volumes are scaled by the master Volume: sceneVolume 0.5 with Volume 0.8 gives a
        /// SceneVolume of 0.4. userVolume starts at 0, so UserVolume stays 0 until it is set.
        /// </summary>
        public float SceneVolume => sceneVolume * Volume;

        public float UserVolume => userVolume * Volume;

        public DanMuCommandSetting danMuCommandSetting;

        public bool isPureMode;
        public InitInfo initInfo { get; protected set; }

        public ClientType clientType; 
        public SpaceData spaceData => _spaceData;
        public string avatarCreationData;
        public string avatarCreationUuid;
        public string savedSceneName;
        /// <summary>
        /// Nullable. The spawn point moves to savedPos and savedRot when savedSceneName matches its
        /// scene and savedPos has a value.
        /// </summary>
        public Vector3? savedPos;
        public Vector3? savedRot;


        [Inject]
        public IAssetComponent assetComponent;
        

        protected virtual void Awake()
        {
            
        }

        protected virtual async void Start()
        {
            
        }

        protected virtual void OnDestroy()
        {
            
        }

        protected virtual async UniTask Init(string msg)
        {
        }

        protected async void OnTextMessage(string msg)
        {
            // This method is async void, so failures are logged here instead of propagating.
            // Exceptions inside an async void HandleCommand override surface through the
            // synchronization context, not through this catch.
            try
            {
                string command = msg.GetCommand();
                Debug.Log("数据通道接收: " + msg + " Command=" + command);
                // Parsing runs on the thread that delivered the message; this switch makes
                // HandleCommand run on Unity's main thread, where scene and component APIs are
                // usable.
                await UniTask.SwitchToMainThread();
                HandleCommand(command, msg);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        protected virtual async void HandleCommand(string command, string msg)
        {
        }

        protected virtual void CheckClientType(InitInfo info)
        {
        }

        public virtual void JoinRoom()
        {
        }

        protected virtual string SubString(string str)
        {
            // Returns the text after the first colon, so "play:intro" gives "intro". With no
            // colon, IndexOf returns -1, so the whole string comes back.
            return str.Substring(str.IndexOf(':') + 1);
        }

        public virtual void HideComponents(params string[] components)
        {
        }

        public virtual void ShowComponents(params string[] components)
        {
        }

        protected bool joinRoom = false;
        protected bool createPlayer = false;
        protected bool downloadAsset = false;

        public GameState state = GameState.Login;

        public virtual async Task<bool> CheckUrlWhiteList(string url)
        {
            // The default accepts every url; overrides can restrict it.
            return true;
        }

        public bool isPortrait = false;
        public bool isFirstPerson = false;
        protected bool init = false;

        /// <summary>
        /// Null means no size is set. SafeArea adjusts its rect only when viewport has a value.
        /// </summary>
        public Vector2? minimapSize = null;
        public Vector2? viewport = null;
        public bool showGuider = true;

        protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode arg1)
        {
        }

        public string DeleteUUID;
        public PlayMode playMode = PlayMode.FreeWalk;

        public virtual void UploadData()
        {
        }

        /// <summary>
        /// Per-scene map settings, looked up by scene name in SceneMapSetting.
        /// </summary>
        protected Dictionary<string, SceneMapSetting> mapSettings = new Dictionary<string, SceneMapSetting>();

        public virtual async void Test(string spaceId, string roomName, string avatarName)
        {
        }

        public string avatarCreationSceneName = "AvatarCreation";
        
        public virtual void SaveData(string key, string value)
        {
        }
        private int i = 0;
    }
}
