/*
 * Tests the map panel, teleport buttons, mini map anchoring, toast, listener, safe area, outlines
 * and focus camera lifetime. StartInMapScene registers a builder for scene Map and gives an
 * inactive client manager a map setting for that scene. It then activates the manager, waits for
 * Map plus one frame, and returns the MapPanel under UIRoot. The remaining tests build their own
 * objects and drive frames through EngineHost.
 */
using BRAMENEX;
using Cinemachine;
using QFramework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tests;

public class PanelTests : EngineTest
{
    // The client starts into scene "Map" whose map setting is given, as the example's start does.
    static MapPanel StartInMapScene(MapType type, bool extras = true)
    {
        StandInServer.Start();
        // The builder runs when the client loads Map. It places the player at x 4, a map camera 30
        // up with size 20, a mini map camera and a teleport point named Garden.
        SceneManager.RegisterScene("Map", () =>
        {
            Make<Camera>("Main Camera", 0, 1.6f, -10).tag = "MainCamera";
            Make<BoxCollider>("Player", 4, 0, -10).tag = "Player";
            var map = Make<Camera>("MapCamera", 0, 30, 0);
            map.orthographicSize = 20;
            map.gameObject.AddComponent<MapCamera>();
            Make<MiniMap>("MiniMapCamera");
            Make<TeleportPoint>("Garden", -12, 0, 10);
        });
        var boot = new GameObject("ClientManager");
        // Kept inactive until mapSetting and mainSceneName are set, so both are in place before
        // the manager's Awake runs.
        boot.SetActive(false);
        var client = boot.AddComponent<SingleClientManager>();
        client.mapSetting = ScriptableObject.CreateInstance<MapSetting>();
        client.mapSetting.sceneMapSettings = new() { new SceneMapSetting { sceneName = "Map", mapType = type,
            miniMap = extras ? MiniMapType.打开 : MiniMapType.关闭, birdViewMap = extras ? BirdViewType.默认模式 : BirdViewType.关闭 } };
        client.mainSceneName = "Map";
        boot.SetActive(true);
        EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Map");
        EngineHost.Frame();
        return GameObject.Find("UIRoot").GetComponentInChildren<MapPanel>();
    }

    static Camera Cam(string name) => GameObject.Find(name).GetComponent<Camera>();

    [Fact]
    public void MapPanelButtonsOpenCloseBirdViewAndZoom()
    {
        var panel = StartInMapScene(MapType.默认模式);
        var map = Cam("MapCamera");
        var mini = Cam("MiniMapCamera");
        // The mini map camera sits 10 units above the player at (4, 0, -10).
        Assert.Equal(new Vector3(4, 10, -10), mini.transform.position);

        panel.MapBtn.Press();
        Assert.True(map.enabled && panel.CloseMapBtn.gameObject.activeSelf && panel.MapBtns.gameObject.activeSelf);
        Assert.False(panel.MiniMap.gameObject.activeSelf);
        // the close button sits over the player on the map: x 4 of 20*16/9 wide halves, z -10 of 20
        Assert.Equal(new Vector2(108, -270), panel.CloseMapBtn.GetComponent<RectTransform>().anchoredPosition);

        panel.CloseMapBtn.Press();
        Assert.False(map.enabled || panel.CloseMapBtn.gameObject.activeSelf);
        panel.BirdViewBtn.Press();
        Assert.True(map.enabled && panel.CloseMapBtn.gameObject.activeSelf);

        // Zoom steps the mini map size by 5: ZoomIn gives 5, and two ZoomOut presses bring it to
        // 15.
        panel.ZoomIn.Press();
        Assert.Equal(5, mini.orthographicSize);
        panel.ZoomOut.Press();
        panel.ZoomOut.Press();
        Assert.Equal(15, mini.orthographicSize);
    }

    [Fact]
    public void TeleportButtonMovesThePlayerAndClosesTheMapWithFade()
    {
        var panel = StartInMapScene(MapType.文字提示模式);
        var btn = panel.MapBtns.GetComponentInChildren<MapTeleportBtn>(true);
        // The Garden teleport point gets a button labelled with its object name.
        Assert.Equal("Garden", btn.Text.text);
        panel.MapBtn.Press();

        // a TeleportToPos notice from someone else's teleport leaves the map open
        MessageCenter.SendNotice("TeleportToPos", null, "other");
        Assert.True(Cam("MapCamera").enabled);

        // The button moves the player to the point, shuts the map and brings back the mini map.
        // The fade is fully opaque at 0.5 seconds, then clears to 0 and deactivates.
        btn.Button.Press();
        Assert.Equal(new Vector3(-12, 0, 10), LocalPlayer.Instance.Transform.position);
        Assert.False(Cam("MapCamera").enabled || panel.MapBtns.gameObject.activeSelf);
        Assert.True(panel.MiniMap.gameObject.activeSelf);
        EngineHost.RunFor(0.5f);
        Assert.Equal(1, panel.Fade.alpha);
        EngineHost.RunUntil(() => !panel.Fade.gameObject.activeSelf);
        Assert.Equal(0, panel.Fade.alpha);
    }

    [Fact]
    public void SceneWithMapOffHidesMiniMapBirdViewAndKeepsTheMapShut()
    {
        var panel = StartInMapScene(MapType.关闭, false);
        // With the map off and extras closed, the mini map and bird view button are hidden,
        // MiniMapCamera is gone and no teleport buttons exist, so MapBtn then opens nothing.
        Assert.False(panel.MiniMap.gameObject.activeSelf || panel.BirdViewBtn.gameObject.activeSelf);
        Assert.False(GameObject.Find("MiniMapCamera") != null);
        Assert.Null(panel.MapBtns.GetComponentInChildren<MapTeleportBtn>(true));

        panel.MapBtn.Press();
        Assert.False(Cam("MapCamera").enabled || panel.CloseMapBtn.gameObject.activeSelf);
    }

    [Fact]
    public void OrientationAnchorsTheMiniMap()
    {
        var panel = StartInMapScene(MapType.默认模式);
        StandInServer.ToClient("orientation:portrait");
        // Portrait anchors the mini map at the top-left corner turned 90 degrees, and landscape
        // anchors it at the top-right with no turn.
        EngineHost.RunUntil(() => panel.MiniMap.anchorMin == new Vector2(0, 1));
        Assert.Equal(90, panel.MiniMap.eulerAngles.z, 3);
        StandInServer.ToClient("orientation:landscape");
        EngineHost.RunUntil(() => panel.MiniMap.anchorMin == Vector2.one);
        Assert.Equal(0, panel.MiniMap.eulerAngles.z, 3);
    }

    [Fact]
    public void ToastShowsItsMessageAndClosesAfterThreeSeconds()
    {
        var toast = UIKit.OpenPanel<Toast>(new ToastData { msg = "Saved" });
        Assert.Equal("Saved", toast.Text.text);
        // The toast still exists at 2.9 seconds and is destroyed by 3.1, which Unity's overloaded
        // == reports as null.
        EngineHost.RunFor(2.9f);
        Assert.True(toast != null);
        EngineHost.RunFor(0.2f);
        Assert.True(toast == null);
    }

    [Fact]
    public void PlayerCameraNoticesTurnTheListenerOffAndOn()
    {
        StartClient();
        var listener = Make<PlayerAudioListener>("Listener");
        EngineHost.Frame();
        // DisablePlayerCamera from the page deactivates the listener's GameObject, and
        // EnablePlayerCamera activates it again.
        StandInServer.ToClient("DisablePlayerCamera");
        EngineHost.RunUntil(() => !listener.gameObject.activeSelf);
        StandInServer.ToClient("EnablePlayerCamera");
        EngineHost.RunUntil(() => listener.gameObject.activeSelf);
    }

    [Fact]
    public void SafeAreaPillarboxesAndLetterboxesToTheViewport()
    {
        StartClient();
        var rect = Make<RectTransform>("Canvas");
        rect.sizeDelta = new Vector2(1920, 1080);
        rect.gameObject.AddComponent<SafeArea>();
        EngineHost.Frame();
        // With no viewport message, the 1920x1080 rect keeps its full extent, with offsets of half
        // its size.
        Assert.Equal(new Vector2(-960, -540), rect.offsetMin);

        StandInServer.ToClient("viewport:{\"x\":300,\"y\":600}");
        // A 300x600 viewport has a ratio of 0.5, so the content is 1080*0.5 = 540 wide and each
        // side bar is (1920-540)/2 = 690.
        EngineHost.RunUntil(() => rect.offsetMin.x == 690);
        Assert.Equal(-690, rect.offsetMax.x);

        StandInServer.ToClient("viewport:{\"x\":3000,\"y\":1000}");
        // A 3000x1000 viewport has a ratio of 3, so the content is 1920/3 = 640 high and each bar
        // is (1080-640)/2 = 220.
        EngineHost.RunUntil(() => rect.offsetMin.y == 220);
        Assert.Equal(-220, rect.offsetMax.y);

        var late = Make<RectTransform>("Late");
        late.sizeDelta = new Vector2(1920, 1080);
        late.gameObject.AddComponent<SafeArea>();
        EngineHost.Frame();
        // A SafeArea added later takes the current viewport on its first frame: y gets the 220 bar
        // while x keeps its starting -960.
        Assert.Equal(new Vector2(-960, 220), late.offsetMin);
    }

    [Fact]
    public void OutlinesShowAndHideWithTheComponent()
    {
        var holder = new GameObject("Highlight");
        // The holder stays inactive until both outline targets are assigned, so activating it
        // shows both.
        holder.SetActive(false);
        var ui = holder.AddComponent<UIOutline>();
        ui.image = Make<Image>("OutlineImage");
        var model = holder.AddComponent<ModelOutline>();
        model.model = new GameObject("OutlineModel");
        holder.SetActive(true);
        Assert.True(ui.image.gameObject.activeSelf && model.model.activeSelf);
        ui.enabled = false;
        model.enabled = false;
        // Disabling each component hides its target object.
        Assert.False(ui.image.gameObject.activeSelf || model.model.activeSelf);
    }

    [Fact]
    public void FocusCameraIsKeptAcrossScenesOrDestroyedOnServers()
    {
        var focus = Make<FocusOnCamera>("FocusCamera");
        focus.gameObject.AddComponent<CinemachineVirtualCamera>();
        SceneManager.LoadScene("Next");
        EngineHost.Frame();
        // The focus camera survives a scene load and remains the instance.
        Assert.True(focus != null && FocusOnCamera.Instance == focus);

        // On a Linux server platform, a new FocusOnCamera destroys itself within a frame and the
        // existing instance is kept.
        Application.platform = RuntimePlatform.LinuxServer;
        var server = Make<FocusOnCamera>("ServerFocus");
        EngineHost.Frame();
        Assert.True(server == null);
        Assert.Same(focus, FocusOnCamera.Instance);
    }
}
