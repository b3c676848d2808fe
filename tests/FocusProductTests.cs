/*
 * Exercises focusing the camera on clickable exhibits and the product panels shown for
 * collectibles. Scene starts the client and adds a view camera at priority 5 and a FocusOnCamera
 * at priority 0. A focus therefore shows as the focus camera's priority reaching 10 and winning
 * over the view. Exhibit and Collect build clickable objects with a camera target, Panel waits for
 * a product panel by its name, and Sent searches the messages StandInServer received after a
 * recorded count.
 */
using BRAMENEX;
using Cinemachine;
using Newtonsoft.Json.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.Events;

namespace Tests;

public class FocusProductTests : EngineTest
{
    /// <summary>
    /// Records LockInput as false and UnlockInput as true; ctrl stays null until either is called,
    /// so a test can tell a lock from no call at all.
    /// </summary>
    class Player(Transform t) : SingleLocalPlayer(t)
    {
        public bool? ctrl;
        public override void LockInput() => ctrl = false;
        public override void UnlockInput() => ctrl = true;
    }

    SingleClientManager client;
    CinemachineVirtualCamera view;
    static int Priority => FocusOnCamera.Instance.VirtualCamera.Priority;

    void Scene()
    {
        client = StartClient();
        view = Make<CinemachineVirtualCamera>("View", 0, 1.6f, -10);
        // Priority 5 sits between the focus camera's idle 0 and focused 10, so the main camera
        // follows this view unless a focus is active.
        view.Priority = 5;
        Make<FocusOnCamera>("FocusCamera").gameObject.AddComponent<CinemachineVirtualCamera>().Priority = 0;
    }

    static FocusOnTarget Exhibit<T>(float x = 0, float z = 0) where T : Component
    {
        var go = Make<BoxCollider>("Exhibit", x, 1.6f, z).gameObject;
        go.AddComponent<MeshRenderer>();
        go.AddComponent<T>();
        // When T is FocusOnTarget itself, or brings one with it, the existing component is reused
        // instead of adding a second.
        var focus = go.GetComponent<FocusOnTarget>() ?? go.AddComponent<FocusOnTarget>();
        focus.CameraTarget = new GameObject("CameraTarget").transform;
        // The camera target stands 2 units in front of the exhibit, on the player's side, and a
        // focus moves the main camera onto it.
        focus.CameraTarget.position = new Vector3(x, 1.6f, z - 2);
        focus.CameraTarget.SetParent(go.transform);
        focus.clickPrompt = new GameObject("Prompt");
        return focus;
    }

    static CollectObject Collect(string spot, float x = 0, string good = null)
    {
        // Collectibles stand at z -4, 6 units from the player at z -10, close enough for their
        // panels to show.
        var c = Exhibit<CollectObject>(x, -4).GetComponent<CollectObject>();
        c.data = new CollectObjectData { spot_key = spot, good_id = good };
        return c;
    }

    static ProductPanel Panel(string name)
    {
        ProductPanel panel = null;
        // Includes inactive panels and repeats the search each frame until a panel shows the
        // wanted product name, because the name is filled in only after the product arrives.
        EngineHost.RunUntil(() => (panel = GameObject.Find("UIRoot").GetComponentsInChildren<ProductPanel>(true).FirstOrDefault(p => p.CommodityNameText?.text == name)) != null);
        return panel;
    }

    static string Sent(int before, string start) => StandInServer.Sent().Skip(before).FirstOrDefault(m => m.StartsWith(start));

    [Fact]
    public void ClickInReachFocusesCameraAndEscapeCancels()
    {
        // Music is already playing before the client starts, so the test can see the focus pause
        // it and the cancel resume it.
        var bgm = Make<AudioSource>("BGM");
        bgm.clip = AudioClip.Create("music", 1, 1, 44100, false);
        bgm.Play();
        Scene();
        var focus = Exhibit<NetVideo>();
        focus.GetComponent<NetVideo>().data = new MaterialItem { id = "v9" };
        var player = (Player)(LocalPlayer.Instance = new Player(LocalPlayer.Instance.Transform));
        var (done, before) = (false, StandInServer.Sent().Count);
        focus.OnLookAtDone += () => done = true;
        EngineHost.Frame();
        Assert.True(focus.clickPrompt.activeSelf);
        Click(focus.transform.position);
        // Right after the click the focus camera is at 10, input is locked and the music is
        // paused, while OnLookAtDone has not fired yet; the look-at ends on later frames.
        Assert.Equal((10, false, false, false), (Priority, player.ctrl, bgm.isPlaying, done));
        Assert.Equal(focus.CameraTarget.position, Camera.main.transform.position);
        EngineHost.RunUntil(() => done && Sent(before, "hide_components:[\"joystick\"") != null);
        // Releasing Escape cancels the focus: priority returns to 0, input unlocks, music resumes
        // and the main camera follows the view again.
        Input.QueueKeyUp(KeyCode.Escape);
        EngineHost.Frame();
        Assert.Equal((0, true, true), (Priority, player.ctrl, bgm.isPlaying));
        Assert.Equal(view.transform.position, Camera.main.transform.position);
        EngineHost.RunUntil(() => Sent(before, "show_components:[\"billboard\",\"chat\"]") != null);

        Click(focus.transform.position);
        // Destroying the focused exhibit also ends the focus and unlocks input.
        UnityEngine.Object.Destroy(focus.gameObject);
        EngineHost.Frame();
        Assert.Equal((0, true), (Priority, player.ctrl));
    }

    [Fact]
    public void OutOfReachNoFocusOtherObjectCancelsNetImagesKeeps()
    {
        Scene();
        var focus = Exhibit<FocusOnTarget>();
        Make<BoxCollider>("Images", -1, 1.6f, 0).gameObject.AddComponent<NetImages>().data = new MaterialItem { id = "i9" };
        Make<BoxCollider>("Other", 1, 1.6f, 0);
        var player = LocalPlayer.Instance.Transform;
        // At 40 units the exhibit is out of reach, so its prompt hides and a click does not focus.
        player.position = new Vector3(0, 0, -40);
        EngineHost.Frame();
        Assert.False(focus.clickPrompt.activeSelf);
        Click(focus.transform.position);
        Assert.Equal(0, Priority);
        player.position = new Vector3(0, 0, -10);
        EngineHost.Frame();
        Click(focus.transform.position);
        // Half a second between clicks keeps the next click from pairing with this one as a double
        // click.
        EngineHost.RunFor(0.5f);
        // A click on a NetImages object keeps the focus at 10, while the following click on a
        // plain collider cancels it.
        Click(new Vector3(-1, 1.6f, 0));
        Assert.Equal(10, Priority);
        Click(new Vector3(1, 1.6f, 0));
        Assert.Equal(0, Priority);
    }

    [Fact]
    public void PortraitRollsTargetKeepingItsAnglesAndDoubleClickRestoresIt()
    {
        Scene();
        var focus = Exhibit<FocusOnTarget>();
        var target = focus.CameraTarget;
        target.eulerAngles = new Vector3(5, 10, 0);
        StandInServer.ToClient("orientation:portrait");
        EngineHost.RunUntil(() => client.isPortrait);
        // Portrait sets the target's roll to 270 while keeping its pitch of 5 and yaw of 10.
        Assert.True(new Vector3(5, 10, 270) == target.eulerAngles);
        Click(focus.transform.position);
        Assert.Equal(target.rotation, Camera.main.transform.rotation);
        EngineHost.RunFor(0.5f);
        // Two clicks with no wait between them act as a double click, which restores the roll to 0
        // while the focus stays at 10.
        Click(focus.transform.position);
        Click(focus.transform.position);
        Assert.True(new Vector3(5, 10, 0) == target.eulerAngles && Priority == 10);
    }

    [Fact]
    public void CollectiblePutsModelUnderItselfOpensPanelAndDetailsAfterFocus()
    {
        Scene();
        var chair = Collect("spot1");
        var panel = Panel("Chair");
        var model = chair.obj;
        // The model loaded for spot1 is named chair and is parented under the collectible.
        Assert.Equal(("chair", chair.transform), (model.name, model.transform.parent));
        Assert.True(model.GetComponent<RayCastObj>() && model.GetComponent<MeshCollider>() && panel.gameObject.activeSelf);
        // The price 99 is shown with two decimals after a resized currency sign.
        Assert.Equal("<size=40>￥</size>99.00", panel.Price.text);
        Click(chair.transform.position);
        EngineHost.RunUntil(() => panel.DetailsBG.gameObject.activeSelf);
        // UpdateCollectObject reloads collectibles: the old model and panel are destroyed, which
        // Unity's null comparison reveals, and a new model and a new Chair panel take their place.
        StandInServer.ToClient("UpdateCollectObject");
        EngineHost.RunUntil(() => chair.obj != model && panel == null);
        Assert.True(model == null && chair.obj.transform.parent == chair.transform && Panel("Chair"));
    }

    [Fact]
    public void CollectibleDestroyedBeforeItsGoodArrivesOpensNoPanel()
    {
        Scene();
        // Good g3 is requested when the collectible starts, so destroying it first means the late
        // reply must open nothing.
        var lamp = Collect("none", 0, "g3");
        EngineHost.Frame();
        UnityEngine.Object.Destroy(lamp.gameObject);
        EngineHost.Frame();
        // The sleep lets the reply arrive off the frame loop, and the three frames let any queued
        // handling run.
        Thread.Sleep(500);
        EngineHost.RunFrames(3);
        Assert.Empty(GameObject.Find("UIRoot").GetComponentsInChildren<ProductPanel>(true));
    }

    [Fact]
    public void PanelReopenedForAMissingProductClearsThePrice()
    {
        Scene();
        var panel = UIKit.OpenPanel<ProductPanel>(new ProductPanelData { product_id = "p1" });
        EngineHost.RunUntil(() => panel.Price.text != "");
        // The same panel instance is reused, and a product that is not found clears the price left
        // over from p1.
        UIKit.OpenPanel<ProductPanel>(new ProductPanelData { product_id = "none" });
        EngineHost.RunUntil(() => panel.Price.text == "");
    }

    [Fact]
    public void PanelHiddenWhenFarOrBehindAndGoodWithoutProductOpensNone()
    {
        Directory.CreateDirectory(Application.streamingAssetsPath + "/AssetBundles");
        File.WriteAllText(Application.streamingAssetsPath + "/AssetBundles/vase.prefab", "");
        Scene();
        var vase = Collect("spot2", 3);
        Collect("spot1");
        var panel = Panel("Chair");
        Assert.Equal(vase.transform, vase.obj.transform.parent);
        // Only spot1 gets a panel; spot2 gets a model but no panel.
        Assert.Single(GameObject.Find("UIRoot").GetComponentsInChildren<ProductPanel>(true));
        // At z -30 the collectible at z -4 is 26 units away, which hides the panel; back at -10,
        // turning the view 180 degrees puts the collectible behind the camera, which hides it too.
        LocalPlayer.Instance.Transform.position = new Vector3(0, 0, -30);
        EngineHost.Frame();
        Assert.False(panel.gameObject.activeSelf);
        LocalPlayer.Instance.Transform.position = new Vector3(0, 0, -10);
        view.transform.eulerAngles = new Vector3(0, 180, 0);
        EngineHost.RunFrames(2);
        Assert.False(panel.gameObject.activeSelf);
    }

    [Fact]
    public void ProductPanelOpensStoreShowsDetailsAndTapsWithUploadedScreenshot()
    {
        Scene();
        var chair = Collect("spot1");
        var panel = Panel("Chair");
        // The panel's anchor follows the collectible's screen point as seen from the main camera.
        Assert.True(panel.Pos.anchoredPosition == (Vector2)Camera.main.WorldToScreenPoint(chair.transform.position));
        var before = StandInServer.Sent().Count;
        panel.ShowWindowButton.Press();
        panel.ProductBtn.Press();
        Assert.True(panel.DetailsBG.gameObject.activeSelf && !panel.ShowWindowButton.gameObject.activeSelf);
        panel.DetailsBtn1.Press();
        // DetailsBtn1 sends a tap message whose img_url can be fetched from the server, and it
        // also sends open_store.
        EngineHost.RunUntil(() => Sent(before, "{\"tap\"") != null);
        var tap = JObject.Parse(Sent(before, "{\"tap\""))["tap"];
        Assert.Equal(("p1", "product"), ((string)tap["id"], (string)tap["type"]));
        Assert.True(new HttpClient().GetAsync((string)tap["img_url"]).Result.IsSuccessStatusCode);
        Assert.NotNull(Sent(before, "open_store"));
        panel.DetailsBG.Press();
        Assert.True(!panel.DetailsBG.gameObject.activeSelf && panel.ShowWindowButton.gameObject.activeSelf);
        StandInServer.ToClient("orientation:portrait");
        EngineHost.RunUntil(() => client.isPortrait);
        EngineHost.Frame();
        // In portrait the panel is scaled to 0.7 and turned 90 degrees, applied on the frame after
        // isPortrait becomes true.
        Assert.True(panel.Pos.localScale == Vector3.one * 0.7f && panel.Pos.localEulerAngles == new Vector3(0, 0, 90));
    }

    [Fact]
    public void EmptyPriceShowsNoneAndInteractionButtonCyclesInteractions()
    {
        Scene();
        Collect("none", 0, "g3");
        Assert.Equal("", Panel("Lamp").Price.text);
        var (hits, e) = (0, new UnityEvent());
        e.AddListener(() => hits++);
        // Each step lasts 0.05 seconds, and the button hides while a step runs. It then returns
        // showing the next key, so presses show open and then turn again, invoking the event once
        // per press.
        ProductInteraction Step(string key) => new() { key = key, time = 0.05f, interactiveEvent = e };
        var panel = UIKit.OpenPanel<ProductPanel>(new ProductPanelData { interactions = [Step("turn"), Step("open")] }, PanelOpenType.Multiple);
        foreach (var next in new[] { "open", "turn" })
        {
            panel.InteractiveButton.Press();
            Assert.False(panel.InteractiveButton.gameObject.activeSelf);
            EngineHost.RunUntil(() => panel.InteractiveButton.gameObject.activeSelf);
            Assert.Equal(next, panel.InteractiveText.text);
        }
        Assert.Equal(2, hits);
    }
}
