/*
 * Covers CRMediaPoint and the Net components it adds, following each through content loading,
 * scene volume, music switching, page clicks, url whitelisting and the portal's select and update
 * requests. Point builds an inactive object, sets its data and then activates it. Q turns
 * single-quoted JSON into double-quoted JSON. Request, Answer and WaitSent send requests to the
 * client and wait for its replies among the messages StandInServer received after a recorded
 * count.
 */
using BRAMENEX;
using Cinemachine;
using QFramework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Tests;

public class MediaTests : EngineTest
{
    /// <summary>
    /// The text that follows hide or show in the message toggling these page components around a 3D
    /// media focus.
    /// </summary>
    const string Bar = "_components:['functionalBar','social','model','settingCommonBar','billboard']";
    static readonly string Files = StandInServer.Url + "/files/", Local = Application.streamingAssetsPath + "/Video/clip.mp4";

    static GameObject Point(string type, string id, float x, Action<GameObject> prepare = null)
    {
        var go = Make<BoxCollider>(type + id, x, 1.6f).gameObject;
        // Unity runs Awake only once a GameObject is active, so keeping it inactive until Data and
        // materialProperties are set lets the components see them from their first callback.
        go.SetActive(false);
        if (type == "text") go.AddComponent<Text>();
        var point = go.AddComponent<CRMediaPoint>();
        // The own url is Own plus the id, so text still showing it proves that no space material
        // replaced it.
        point.Data = new MaterialItem { id = id, scene_id = "Demo", mediaType = type, url = "Own " + id };
        point.materialProperties = new[] { "_BaseMap" };
        prepare?.Invoke(go);
        go.SetActive(true);
        return go;
    }

    static string Q(string s) => s.Replace('\'', '"');
    static List<string> SentSince(int n) => StandInServer.Sent().Skip(n).ToList();
    static void WaitSent(int n, string part) => EngineHost.RunUntil(() => SentSince(n).Any(m => m.Contains(Q(part))));
    /// <summary>
    /// For example, Answer("m7sel", 200) gives {"response":{"uuid":"m7sel","code":200}}.
    /// </summary>
    static string Answer(string uuid, int code) => Q($"{{'response':{{'uuid':'{uuid}','code':{code}}}}}");
    static void Request(string function, string @params, string uuid) =>
        StandInServer.ToClient(Q($"{{'request':{{'function':'{function}','params':{@params},'uuid':'{uuid}'}}}}"));
    static AudioSource Src(GameObject go) => go.GetComponent<AudioSource>();
    static VideoPlayer Vp(GameObject go) => go.GetComponent<VideoPlayer>();
    /// <summary>
    /// The null-conditional check lets the wait begin before any AudioSource exists on the object.
    /// </summary>
    static void WaitPlaying(GameObject go) => EngineHost.RunUntil(() => Src(go)?.isPlaying == true);

    static CinemachineVirtualCamera FocusCamera()
    {
        var focus = Make<CinemachineVirtualCamera>("FocusCamera", 0, 1.6f, -10);
        focus.Priority = 0;
        focus.gameObject.AddComponent<FocusOnCamera>();
        return focus;
    }

    [Fact]
    public void MediaPointAddsItsTypesComponentWithData()
    {
        StartClient();
        var types = "NetImage NetVideo NetText NetRichText NetImages NetAudio".Split(' ');
        var points = new[] { "image", "video", "text", "rich_text", "images", "audio" }.Select((t, i) => Point(t, "own" + i, i)).ToList();
        EngineHost.RunFrames(3);

        for (var i = 0; i < types.Length; i++)
        {
            // Single proves there is exactly one Net component per point, and Same proves it holds
            // the point's own MaterialItem object.
            var net = points[i].GetComponents<NetDataBase>().Single();
            Assert.Equal(types[i], net.GetType().Name);
            Assert.Same(points[i].GetComponent<CRMediaPoint>().Data, net.data);
        }
        // The image and the video point both get a VideoPlayer aimed at the material property
        // given in Point.
        Assert.All(points.Take(2), p => Assert.Equal("_BaseMap", Vp(p).targetMaterialProperty));
    }

    [Fact]
    public void MediaLoadsContentAtSceneVolumeAndFollowsNotices()
    {
        var client = StartClient();
        // Scene volume 30 is set before the media exist; the video still starts at 0.3, while the
        // audio source is at 0.6.
        StandInServer.ToClient("SetSceneVolume:30");
        EngineHost.RunUntil(() => client.SceneVolume < 0.5f);
        var (video, text, own, audio) = (Point("video", "vid1", 0), Point("text", "txt1", 2), Point("text", "ownText", 4), Point("audio", "aud1", 6));
        WaitPlaying(audio);

        // vid1 and txt1 take their content from the space's materials, while ownText keeps its own
        // url as its text.
        Assert.Equal((Files + "film.mp4", true, 0.3f), (Vp(video).url, Vp(video).isPlaying, Vp(video).GetDirectAudioVolume(0)));
        Assert.Equal(("Welcome to the hall", "Own ownText"), (text.GetComponent<Text>().text, own.GetComponent<Text>().text));
        Assert.Equal(0.6f, Src(audio).volume, 3);

        // A bare file name such as clip.mp4 resolves to the Video folder under StreamingAssets.
        MessageCenter.SendNotice("MaterialItemBtnClick", new MaterialItem { id = "vid1", url = "clip.mp4", show = 1 });
        own.SetActive(false);
        // The change notice reaches the text while its object is inactive and activates it again.
        MessageCenter.SendNotice("OnMaterialChanged", new OnMaterialDataChangedData { id = "ownText", url = "Changed" });
        EngineHost.Frame();
        Assert.Equal(Local, Vp(video).url);
        Assert.Equal(("Changed", true), (own.GetComponent<Text>().text, own.activeSelf));

        own.GetComponent<Text>().text = "stale";
        // UpdateMaterial reloads the materials and puts the text back to Changed over the local
        // edit.
        StandInServer.ToClient("UpdateMaterial");
        EngineHost.RunUntil(() => own.GetComponent<Text>().text == "Changed");
    }

    [Fact]
    public void PageSetsVolumeAndSwitchesMusic()
    {
        StartClient();
        var (video, audio) = (Point("video", "vid1", 0), Point("audio", "aud1", 2));
        WaitPlaying(audio);

        StandInServer.ToClient("SetSceneVolume:40");
        StandInServer.ToClient("BGMSwitch:false");
        EngineHost.RunUntil(() => !Src(audio).isPlaying);
        // Scene volume 40 gives 0.4 on both video and audio, and BGMSwitch:false stops the audio
        // until BGMSwitch:true restarts it.
        Assert.Equal((0.4f, 0.4f), (Vp(video).GetDirectAudioVolume(0), Src(audio).volume));

        StandInServer.ToClient("BGMSwitch:true");
        WaitPlaying(audio);
    }

    [Fact]
    public void PortalSelectsEditsUpdatesAndClears()
    {
        StartClient(ClientType.PORTAL);
        var focus = FocusCamera();
        GameObject outline = null;
        var audio = Point("audio", "aud1", 0, go => go.AddComponent<ModelOutline>().model = outline = new GameObject("outline"));
        var video = Point("video", "vid1", 3);
        WaitPlaying(audio);
        Assert.True(outline.activeSelf);
        var edits = 0;
        MessageCenter.AddListenerEvent("DisablePlayerCamera", (_, _) => edits++);
        var n = StandInServer.Sent().Count;

        // In the portal, a click selects the material: the client sends admin/material/select,
        // focuses the camera and raises DisablePlayerCamera once.
        Click(audio.transform.position);
        WaitSent(n, "'function':'admin/material/select','params':{'id':'aud1'}");
        Assert.Equal((10, 1), (focus.Priority, edits));
        focus.Priority = 0;
        // The same select arriving from the page focuses vid1 and is answered with code 200.
        Request("admin/material/select", "{'id':'vid1'}", "m7sel");
        WaitSent(n, Answer("m7sel", 200));
        Assert.Equal((10, 2), (focus.Priority, edits));

        Request("admin/material/update", $"{{'id':'vid1','url':'{Files}new.mp4'}}", "m7url");
        Request("admin/material/update", "{'id':'aud1','volume':25}", "m7vol");
        WaitSent(n, Answer("m7vol", 200));
        Assert.Contains(Answer("m7url", 200), SentSince(n));
        // A volume of 25 is applied as 0.25, and both updates are answered with 200.
        Assert.Equal((Files + "new.mp4", 0.25f), (Vp(video).url, Src(audio).volume));

        focus.Priority = 0;
        Request("admin/camera/reset", "{}", "m7cam");
        EngineHost.RunUntil(() => focus.Priority == 10);

        focus.Priority = 0;
        Request("admin/area/select", "{}", "m7area");
        Request("admin/material/update", "{'id':'vid1'}", "m7after");
        // Waiting for m7after's answer ensures both earlier requests were handled before the edit
        // command is sent.
        WaitSent(n, Answer("m7after", 200));
        // The upper-case VID1 still matches vid1 and opens it for editing.
        EnumEventSystem.Global.Send(Command.EDIT_MATERIAL, "VID1");
        Assert.Equal((10, 3), (focus.Priority, edits));

        // The url in CHANGE_MATERIAL_URL resolves like any bare file name, to the local clip.
        EnumEventSystem.Global.Send(Command.CHANGE_MATERIAL_URL, Q("{'id':'vid1','url':'clip.mp4'}"));
        Assert.Equal(Local, Vp(video).url);
    }

    [Fact]
    public void PortalBadUpdateIs400OtherIdIgnoredRichTextNoClick()
    {
        StartClient(ClientType.PORTAL);
        var (audio, rich) = (Point("audio", "aud1", 3), Point("rich_text", "rich1", 0));
        WaitPlaying(audio);
        var n = StandInServer.Sent().Count;

        // An update for an id no point holds gets no answer at all, while a non-numeric volume
        // gets 400 and leaves the volume at 0.6.
        Request("admin/material/update", "{'id':'other','volume':5}", "m7other");
        Request("admin/material/update", "{'id':'aud1','volume':'loud'}", "m7bad");
        // A rich text click in the portal sends a select with its id but no click: message.
        Click(rich.transform.position);
        WaitSent(n, Answer("m7bad", 400));
        WaitSent(n, "'params':{'id':'rich1'}");
        Assert.DoesNotContain(SentSince(n), m => m.Contains("m7other") || m.StartsWith("click:"));
        Assert.Equal(0.6f, Src(audio).volume, 3);
    }

    [Fact]
    public void RichTextAndImagesClicksGoToPage()
    {
        StartClient();
        var (rich, images) = (Point("rich_text", "rich1", 0), Point("images", "imgs1", 3));
        EngineHost.RunFrames(3);
        var n = StandInServer.Sent().Count;

        Click(rich.transform.position);
        Click(images.transform.position);
        // Outside the portal, clicks on rich text and images send click: with the scene and the
        // id.
        WaitSent(n, "click:{'scene_id':'Demo','id':'rich1'}");
        WaitSent(n, "click:{'scene_id':'Demo','id':'imgs1'}");
    }

    [Fact]
    public void Focused3dMediaHidesUntilViewItemEnd()
    {
        StartClient();
        FocusCamera();
        var media = Make<BoxCollider>("Media3D", 0, 1.6f, 0).gameObject;
        media.AddComponent<Net3dMedia>().data = new MaterialItem { id = "m3d1", scene_id = "Demo", mediaType = "video" };
        // The FocusOnTarget that comes with Net3dMedia gets a camera target 2 units in front.
        media.GetComponent<FocusOnTarget>().CameraTarget = Make<Transform>("Target", 0, 1.6f, -2);
        EngineHost.RunFrames(3);
        var n = StandInServer.Sent().Count;

        Click(media.transform.position);
        WaitSent(n, "click:{'scene_id':'Demo','id':'m3d1'}");
        // Focusing a 3D media hides the bar components until the page sends view_item_end for its
        // id.
        WaitSent(n, "hide" + Bar);
        Request("view_item_end", "{'id':'m3d1'}", "m10end");
        WaitSent(n, "show" + Bar);
    }

    [Fact]
    public void WhitelistAndLocalFilePaths()
    {
        StartClient();
        var (video, audio) = (Point("video", "ownVid", 0), Point("audio", "ownAud", 2));
        EngineHost.RunFrames(3);
        string Open(string url) { video.GetComponent<NetVideo>().SetUrl(url); EngineHost.Frame(); return Vp(video).url; }

        Assert.Equal(Local, Open("clip.mp4"));
        // With the whitelist on, an http or protocol-relative url off the list leaves the player
        // on the previous local url and logs a line with the given ending.
        Assert.Equal(Local, Open("http://media.invalid/a.mp4"));
        Assert.Equal(Local, Open("//media.invalid/a.mp4"));
        Assert.Contains(logs, l => l.EndsWith("不在白名单中"));
        // An absolute path is used unchanged.
        Assert.Equal("/srv/clip.mp4", Open("/srv/clip.mp4"));
        audio.GetComponent<NetAudio>().SetUrl("song.mp3");
        // Audio file names resolve to the Audio folder instead and are written back into data.url.
        Assert.Equal(Application.streamingAssetsPath + "/Audio/song.mp3", audio.GetComponent<NetAudio>().data.url);

        CRSingleton<SettingManager>.Instance.setting.urlWhiteList = false;
        // With urlWhiteList off, the same http url is used as given.
        Assert.Equal("http://media.invalid/a.mp4", Open("http://media.invalid/a.mp4"));
    }
}
