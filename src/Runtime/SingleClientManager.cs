/*
 * Awake makes this the shared instance kept across scene loads, indexes the map settings by scene
 * name, and registers the material manager, WebSocket data channel and other services in
 * MainContainer before injecting into itself. Start connects the channel, fetches the space data
 * over HTTP, loads the materials, opens the configured panels and then loads the main scene, whose
 * sceneLoaded callback calls JoinRoom. HandleCommand turns incoming command strings into
 * MessageCenter notices, and HideComponents and ShowComponents answer over the same channel.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QFramework;
using QFramework.Example;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BRAMENEX
{
    /// <summary>
    /// The client's start: reads the settings, registers the services, joins the page's data
    /// channel, loads the space from the server, opens the panels and creates the local player.
    /// </summary>
    [AddComponentMenu("")]
    public class SingleClientManager : ClientManager
    {
        /// <summary>
        /// Awake copies its entries into mapSettings keyed by sceneName, so a later entry with the
        /// same sceneName replaces an earlier one.
        /// </summary>
        public MapSetting mapSetting;
        WebSocketDataChannel dataChannel;
        MaterialManager materials;

        static Setting setting => CRSingleton<SettingManager>.Instance.setting;

        protected override void Awake()
        {
            _Instance = this;
            // Keeps this object, its data channel and its sceneLoaded handler alive through the
            // LoadScene call in Start.
            DontDestroyOnLoad(gameObject);
            CRSingleton<SettingManager>.Instance.Init();
            spaceId = setting.spaceId;
            initInfo = new InitInfo();
            if (mapSetting != null && mapSetting.sceneMapSettings != null)
                foreach (var sceneMapSetting in mapSetting.sceneMapSettings)
                    mapSettings[sceneMapSetting.sceneName] = sceneMapSetting;

            materialManager = materials = new MaterialManager();
            dataChannel = new WebSocketDataChannel(OnTextMessage);
            MainContainer.Container.RegisterInstance<IDataChannel>(dataChannel);
            MainContainer.Container.RegisterInstance<IMaterialManager>(materials);
            MainContainer.Container.RegisterInstance<IAssetComponent>(new AssetComponent(setting.asset_bundle_path));
            MainContainer.Container.Register<IVideoPlayer, MediaVideoPlayer>();
            // Runs after every registration above, so any [Inject] member of this class can be
            // filled from them.
            MainContainer.Container.Inject(this);
            gameObject.AddComponent<ScreenShot>();
            StringEventSystem.Global.Register<bool>("SetPlayerCtrlAct", on => { if (on) LocalPlayer.Instance?.UnlockInput(); else LocalPlayer.Instance?.LockInput(); })
                .UnRegisterWhenGameObjectDestroyed(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        protected override async void Start()
        {
            dataChannel.Connect($"ws://{setting.ip}:{setting.port}/channel");
            // With no main scene, no scene load follows, so the player is joined in the current
            // scene here; otherwise OnSceneLoaded does it after LoadScene.
            if (string.IsNullOrEmpty(mainSceneName)) JoinRoom();
            var space = await HttpHelper.Get<JsonData<SpaceData>>(API.BASE_URL + "spaces/" + spaceId);
            // A null response leaves _spaceData null, and that null is still passed to Load.
            _spaceData = space?.data;
            materials.Load(_spaceData);
            MessageCenter.SendNotice("UpdateMaterial");
            MessageCenter.SendNotice("UpdateCollectObject");
            foreach (var panel in setting.openPanel ?? new System.Collections.Generic.List<string>())
                UIKit.OpenPanel(panel);
            if (!string.IsNullOrEmpty(mainSceneName)) SceneManager.LoadScene(mainSceneName);
        }

        protected override void OnDestroy()
        {
            // sceneLoaded is a static event, so the handler must be removed here or it would still
            // be called after this object is gone.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            dataChannel.Close();
        }

        protected override void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            JoinRoom();
        }

        /// <summary>
        /// Makes the object tagged Player the local player and lets the main camera take clicks.
        /// </summary>
        public override void JoinRoom()
        {
            var camera = Camera.main;
            if (camera != null && camera.GetComponent<RayCaster>() == null) camera.gameObject.AddComponent<RayCaster>();
            var player = GameObject.FindWithTag("Player");
            // When no object is tagged Player, LocalPlayer.Instance keeps whatever value it had
            // before.
            if (player != null) LocalPlayer.Instance = new SingleLocalPlayer(player.transform);
        }

        protected override void HandleCommand(string command, string msg)
        {
            // Only a message whose first character is '{' takes the JSON path; "response" JSON
            // goes to the data channel, and any other JSON becomes a notice named by the command.
            if (msg.StartsWith("{"))
            {
                var json = JObject.Parse(msg);
                if (command == "response") dataChannel.OnResponse(json);
                else MessageCenter.SendNotice(command, json);
                return;
            }

            var value = SubString(msg);
            switch (command)
            {
                case "orientation":
                    // Any value other than exactly "portrait" counts as landscape.
                    isPortrait = value == "portrait";
                    MessageCenter.SendNotice("Orientation", isPortrait);
                    MessageCenter.SendNotice("RotateScreen", isPortrait);
                    break;
                case "viewport":
                    // The value is a JSON object, so {"x":375,"y":812} gives Vector2(375, 812).
                    var size = JObject.Parse(value);
                    viewport = new Vector2(size.Value<float>("x"), size.Value<float>("y"));
                    MessageCenter.SendNotice("SetSafeArea", viewport);
                    break;
                default:
                    // Integers are tried before booleans: "75" with SetSceneVolume sets
                    // sceneVolume to 0.75 and sends 75, "true" sends a bool, and anything else is
                    // sent as the string.
                    if (int.TryParse(value, out var number))
                    {
                        if (command == "SetSceneVolume") sceneVolume = number / 100f;
                        MessageCenter.SendNotice(command, number);
                    }
                    else if (bool.TryParse(value, out var flag)) MessageCenter.SendNotice(command, flag);
                    else MessageCenter.SendNotice(command, value);
                    break;
            }
        }

        public override void HideComponents(params string[] components)
        {
            dataChannel.Send("hide_components:" + JsonConvert.SerializeObject(components));
        }

        public override void ShowComponents(params string[] components)
        {
            dataChannel.Send("show_components:" + JsonConvert.SerializeObject(components));
        }

        /// <summary>
        /// With the whitelist on, only local files and the server's own host may be opened.
        /// </summary>
        public override async Task<bool> CheckUrlWhiteList(string url)
        {
            // True when the whitelist is off, when the URL does not parse as absolute, when it is
            // a local non-UNC file, or when its host equals setting.ip. There is no await, so the
            // task is already complete when it is returned.
            return !setting.urlWhiteList || !Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.IsFile && !uri.IsUnc ||
                   uri.Host == setting.ip;
        }

        public override void SaveData(string key, string value)
        {
            // Only the key "scene" is kept; every other key is ignored.
            if (key == "scene") savedSceneName = value;
        }
    }
}
