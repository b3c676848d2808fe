/*
 * Checks that a started SingleClientManager applies its settings, registers its services and scene
 * objects, and turns text messages from StandInServer into MessageCenter notices and manager
 * state. Each test first calls StartClient, which runs frames until the space data arrives. It
 * then feeds messages or clicks and drives more frames through EngineHost until the expected
 * result appears.
 */
using BRAMENEX;
using Newtonsoft.Json.Linq;
using QFramework;
using QFramework.Example;
using UnityEngine;

namespace Tests;

public class ClientStartTests : EngineTest
{
    [Fact]
    public void StartReadsSettingsRegistersServicesAndJoins()
    {
        var client = StartClient();

        Assert.Same(client, ClientManager.Instance);
        Assert.Equal("1", client.spaceId);
        Assert.Equal((1920, 1080, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.NotNull(MainContainer.Container.Resolve<IDataChannel>());
        // Two resolves give two different IVideoPlayer objects, so the container hands out a new
        // player per request, while IDataChannel is only checked to exist.
        Assert.NotSame(MainContainer.Container.Resolve<IVideoPlayer>(), MainContainer.Container.Resolve<IVideoPlayer>());
        Assert.True(client.materialManager.TryGetMaterial("txt1", "Demo", out var text) && text.url == "Welcome to the hall");
        Assert.Equal("Player", LocalPlayer.Instance.Transform.name);
        Assert.NotNull(Camera.main.GetComponent<RayCaster>());
        Assert.NotNull(GameObject.Find("UIRoot").GetComponentInChildren<MapPanel>());
    }

    [Fact]
    public void PageMessagesBecomeNoticesOnTheMainThread()
    {
        var client = StartClient();
        var heard = new List<(string, object, bool)>();
        // Each listener records the notice name, its data and whether it ran on the main thread,
        // so the test can prove that messages received off the frame loop are dispatched back onto
        // it.
        foreach (var name in new[] { "view_item_end", "SetSceneVolume", "BGMSwitch", "switchScene", "Orientation", "RotateScreen", "SetSafeArea" })
            MessageCenter.AddListenerEvent(name, (data, sender) => heard.Add((name, data, EngineHost.IsMainThread)));

        StandInServer.ToClient("{\"request\":{\"function\":\"view_item_end\",\"params\":{\"id\":\"m\"},\"uuid\":\"u1\"}}");
        StandInServer.ToClient("SetSceneVolume:40");
        StandInServer.ToClient("BGMSwitch:false");
        StandInServer.ToClient("switchScene:{\"name\":\"spawnPoint\"}");
        StandInServer.ToClient("orientation:portrait");
        StandInServer.ToClient("viewport:{\"x\":300,\"y\":600}");
        // Six messages give seven notices, because the orientation message raises both Orientation
        // and RotateScreen.
        EngineHost.RunUntil(() => heard.Count == 7);

        Assert.All(heard, h => Assert.True(h.Item3));
        Assert.Equal("u1", ((JObject)heard[0].Item2).GetRequestUuid());
        // The number after the colon arrives as the integer 40 and is kept as a fraction of 100,
        // so 40 becomes a SceneVolume of 0.4.
        Assert.Equal(("SetSceneVolume", (object)40), (heard[1].Item1, heard[1].Item2));
        Assert.Equal(0.4f, client.SceneVolume, 3);
        Assert.Equal(false, heard[2].Item2);
        // The switchScene payload is passed on as the raw JSON text, not as a parsed object.
        Assert.Equal("{\"name\":\"spawnPoint\"}", heard[3].Item2);
        Assert.True(client.isPortrait);
        Assert.Equal(new[] { "Orientation", "RotateScreen" }, heard.Skip(4).Take(2).Select(h => h.Item1));
        Assert.Equal(new Vector2(300, 600), client.viewport);
    }

    [Fact]
    public void ClickCallsRayCastOnTheObjectHitUnlessOverUI()
    {
        StartClient();
        var target = Make<RayCastObj>("target", 0, 1.6f, 0);
        target.gameObject.AddComponent<BoxCollider>();
        var hits = 0;
        target.rayCastEvent.AddListener(() => hits++);

        Click(target.transform.position);
        Assert.Equal(1, hits);

        // With the pointer over UI the same click reaches no RayCastObj, so the count stays at
        // one.
        Input.pointerOverUI = true;
        Click(target.transform.position);
        Assert.Equal(1, hits);
    }

    [Fact]
    public void RequestCallbackGetsThePagesResponse()
    {
        StartClient();
        var channel = (WebSocketDataChannel)MainContainer.Container.Resolve<IDataChannel>();
        JObject answer = null;
        channel.SendRequest("guide_mode/arrive_point", new JObject { ["key"] = "k" }, response => answer = response);
        EngineHost.RunUntil(() => StandInServer.Sent().Any(m => m.Contains("\"key\":\"k\"")));
        // The uuid the channel wrote into its outgoing request is read back so the reply can echo
        // it, and that reply is what reaches the callback.
        var uuid = JObject.Parse(StandInServer.Sent().Last(m => m.Contains("\"key\":\"k\""))).SelectToken("request.uuid")!.ToString();

        StandInServer.ToClient("{\"response\":{\"uuid\":\"" + uuid + "\",\"code\":200}}");
        EngineHost.RunUntil(() => answer != null);
        Assert.Equal(200, (int)answer.SelectToken("response.code")!);
    }
}
