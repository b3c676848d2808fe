/*
 * Drives the client through the engine host to check its data-tracking events, where it places the
 * player at start, and how ids and scene names are set on duplication and on edit-mode reset.
 * Uploads are read from the client's own log lines or from the server's logs and channel. Most
 * tests start the client first and then advance simulated time with Frame, RunFor and RunUntil.
 */
using BRAMENEX;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using static BRAMENEX.StayStatus;

namespace Tests;

public class TrackingTests : EngineTest
{
    // The client's uploads for one id, logged in order as it posts them.
    List<JObject> Uploads(string id) =>
        logs.Where(l => l.StartsWith("上传事件") && l.Contains(id)).Select(l => JObject.Parse(l[l.IndexOf('{')..])).ToList();

    /// <summary>
    /// Reads meta.stayStatus as an int and casts it to StayStatus, keeping upload order.
    /// </summary>
    List<StayStatus> Statuses(string id) => Uploads(id).Select(u => (StayStatus)(int)u["meta"]!["stayStatus"]!).ToList();

    /// <summary>
    /// Read from the live settings on each use, so it follows whatever interval the client is
    /// configured with.
    /// </summary>
    static float Interval => CRSingleton<SettingManager>.Instance.setting.dataTrackingInterval;

    /// <summary>
    /// Trigger boxes get their centre raised by 1.5, so a box 3 high spans from the ground up to 3;
    /// solid boxes stay centred on their position.
    /// </summary>
    static T Box<T>(string name, float x, float y, float z, Vector3 size, bool trigger = false) where T : Component
    {
        var box = Make<BoxCollider>(name, x, y, z);
        (box.size, box.center, box.isTrigger) = (size, trigger ? new Vector3(0, 1.5f, 0) : Vector3.zero, trigger);
        return box.gameObject.AddComponent<T>();
    }

    static T Area<T>(string name, float x, float z) where T : Component => Box<T>(name, x, 0, z, new Vector3(2, 3, 2), true);

    /// <summary>
    /// One frame after the move lets trigger enter and exit run before the next assertion.
    /// </summary>
    static void Walk(float x, float z)
    {
        LocalPlayer.Instance.Transform.position = new Vector3(x, 0, z);
        EngineHost.Frame();
    }

    [Fact]
    public void ClickOnClickEventPostsIt()
    {
        StartClient();
        var click = Box<ClickEvent>("ClickBox", 0, 1.6f, 0, Vector3.one);
        Click(click.transform.position);
        JToken p = null;
        EngineHost.RunUntil(() => (p = StandInServer.Logs().FirstOrDefault(l => (string)l["meta"]!["id"]! == click.data.id)) != null);
        Assert.Equal("1 clickEvent Main Exhibition", $"{p["space_id"]} {p["info_key"]} {p["meta"]!["sceneName"]} {p["meta"]!["programName"]}");
    }

    [Fact]
    public void AreaStayUploadsAfterSkipThenEachIntervalAndOnExit()
    {
        StartClient();
        var id = Area<AreaStayEvent>("Area", 5, 0).data.id;
        // One frame first, so the area is set up before the player walks in.
        EngineHost.Frame();
        Walk(5, 0);
        // There is no upload by 2.9 seconds but there is one by 3.1, so the start skip falls
        // between them. One more interval adds the second Enter, and leaving gives Exit with a
        // positive stay.
        EngineHost.RunFor(2.9f);
        Assert.Empty(Uploads(id));
        EngineHost.RunFor(0.2f);
        EngineHost.RunFor(Interval);
        Walk(0, -10);
        Assert.Equal(new[] { Enter, Enter, Exit }, Statuses(id));
        Assert.True((float)Uploads(id)[2]["meta"]!["stayDuration"]! > 0);
    }

    [Fact]
    public void SightUploadsWhileLookedAtAndOnLookingAwayUnlessShort()
    {
        StartClient();
        var sight = Box<SightEvent>("Board", 0, 1.6f, 5, new Vector3(4, 3, 0.2f));
        EngineHost.Frame();
        // The board is moved away after one frame and kept away for 4 seconds, so it is never
        // looked at and nothing is uploaded.
        sight.transform.position = new Vector3(100, 0, 0);
        EngineHost.RunFor(4);
        Assert.Empty(Uploads(sight.data.id));

        // Lowering the skip to 0.2 lets 0.25 seconds of looking count as Enter.
        CRSingleton<SettingManager>.Instance.setting.dataTrackingStartSkipTime = 0.2f;
        sight.transform.position = new Vector3(0, 1.6f, 5);
        EngineHost.RunFor(0.25f);
        EngineHost.RunFor(Interval);
        Thread.Sleep(300);
        sight.transform.position = new Vector3(100, 0, 0);
        EngineHost.RunFor(Interval);
        Assert.Equal(new[] { Enter, Enter, Exit }, Statuses(sight.data.id));
        sight.transform.position = new Vector3(0, 1.6f, 5);
        EngineHost.RunFor(0.25f);
        Assert.Equal(Enter, Statuses(sight.data.id)[3]);
    }

    (WatchEvent, string) Watched()
    {
        // The text sits on a one-unit box at y 1.6, so a click at its position hits it. NetText
        // supplies the media id, and the click after one frame starts the watch.
        var go = Box<Text>("Screen", 0, 1.6f, 0, Vector3.one).gameObject;
        var media = go.AddComponent<NetText>();
        media.data = new MaterialItem { id = "media" + IDGenerate.NextID(), scene_id = "Main", mediaType = "text" };
        var watch = go.AddComponent<WatchEvent>();
        EngineHost.Frame();
        Click(go.transform.position);
        return (watch, media.data.id);
    }

    static string ViewItemEnd(string id)
    {
        var uuid = "u" + IDGenerate.NextID();
        // The request carries the id and a fresh uuid, which is returned so the answer can be
        // matched.
        StandInServer.ToClient("{\"request\":{\"function\":\"view_item_end\",\"params\":{\"id\":\"" + id + "\"},\"uuid\":\"" + uuid + "\"}}");
        return uuid;
    }

    /// <summary>
    /// Matches a response by its uuid prefix; with an empty code, any code matches.
    /// </summary>
    static bool Answered(string uuid, string code = "") => StandInServer.Sent().Any(m => m.StartsWith("{\"response\":{\"uuid\":\"" + uuid + "\",\"code\":" + code));

    [Fact]
    public void ViewItemEndWithItsMediaIdAloneStopsTheWatchWithDuraAndAnswers200()
    {
        StartClient();
        var (watch, media) = Watched();
        Click(watch.transform.position);
        var heard = 0;
        MessageCenter.AddListenerEvent("view_item_end", (d, s) => heard++);
        // An id that only starts with the media id is still broadcast to listeners but does not
        // stop the watch, and the second click does not stop it either, so only Start uploads
        // follow.
        var other = ViewItemEnd(media + "x");
        EngineHost.RunUntil(() => heard == 1);
        EngineHost.RunFor(Interval);
        Assert.Equal(new[] { Start, Start, Start }, Statuses(watch.data.id));

        var end = ViewItemEnd(media);
        // The exact media id is answered with 200 and gives one Dura upload. Two more intervals
        // add nothing, and the Dura duration exceeds the last Start's.
        EngineHost.RunUntil(() => Answered(end, "200"));
        EngineHost.RunFor(Interval * 2);
        Assert.Equal(new[] { Start, Start, Start, Dura }, Statuses(watch.data.id));
        var durations = Uploads(watch.data.id).Select(u => (float)u["meta"]!["stayDuration"]!).ToList();
        Assert.True(durations[3] > durations[2]);
        Assert.False(Answered(other));
    }

    [Fact]
    public void TaskModeSpawnsAtNearestTourPointWhichSetsItAndTellsThePage()
    {
        StartClient().playMode = BRAMENEX.PlayMode.Task;
        // Near is closer to the origin (about 7.2 against 28.3), while Far is closer to the spawn
        // point at z 30 (about 22.4 against 36.2). Landing at Near therefore shows that distances
        // are not measured from the spawn point.
        Area<GuidePoint>("Far", 20, 20);
        var near = Area<GuidePoint>("Near", -4, -6);
        Make<PlayerSpawnPoint>("Spawn", 0, 0, 30);
        EngineHost.RunFrames(3);
        Assert.Equal(near.transform.position, LocalPlayer.Instance.Transform.position);
        Assert.Same(near, GuidePointManager.Instance.CurrentPoint);
        // The page learns of the arrival through an arrive_point message keyed by the point's id.
        EngineHost.RunUntil(() => StandInServer.Sent().Any(m => m.Contains("arrive_point\",\"params\":{\"key\":\"" + near.data.id + "\"")));
    }

    [Fact]
    public void PlayerSpawnsWithinRadiusOnGroundAndSwitchSceneTeleports()
    {
        var client = StartClient();
        // The ground's top face is at y 0: centre -0.05, height 0.1.
        Box<MeshRenderer>("Ground", 0, -0.05f, 0, new Vector3(40, 0.1f, 40));
        // Counted first, so the wait below needs a new unity_finish rather than an earlier one.
        var finished = StandInServer.Sent().Count(m => m == "unity_finish");
        var spawn = Make<PlayerSpawnPoint>("Spawn", 3, 1, 4);
        EngineHost.RunFrames(2);
        var at = LocalPlayer.Instance.Transform.position;
        // The player lands within 3 of (3, 4) on x and z and drops from the spawn's y 1 to the
        // ground at 0.
        Assert.True(Mathf.Abs(at.x - 3) <= 3 && Mathf.Abs(at.z - 4) <= 3 && at.y == 0, at.ToString());
        Assert.Equal("Main", client.savedSceneName);
        EngineHost.RunUntil(() => StandInServer.Sent().Count(m => m == "unity_finish") > finished);

        // switchScene with the name spawnPoint moves the player exactly onto the spawn point.
        StandInServer.ToClient("switchScene:{\"name\":\"spawnPoint\"}");
        EngineHost.RunUntil(() => LocalPlayer.Instance.Transform.position == spawn.transform.position);
    }

    [Fact]
    public void NegativeRadiusCountsAsPositiveAndNoGroundKeepsHeight()
    {
        StartClient();
        var spawn = Make<PlayerSpawnPoint>("Spawn", 3, 1, 4);
        spawn._Radius = -0.5f;
        EngineHost.RunFrames(2);
        var at = LocalPlayer.Instance.Transform.position;
        // The radius is stored as 0.5, and with no ground below, the height stays at the spawn's
        // 1.
        Assert.True(spawn._Radius == 0.5f && Mathf.Abs(at.x - 3) <= 0.5f && Mathf.Abs(at.z - 4) <= 0.5f && at.y == 1, at.ToString());
    }

    /// <summary>
    /// Takes one id from each tracking event, guide point or media point; other components give
    /// null, which OfType drops.
    /// </summary>
    static string[] Ids(GameObject go) => go.GetComponents<MonoBehaviour>().Select(c =>
        c is DataTrackingEvent e ? e.GetTrackingData().id : c is GuidePoint g ? g.data.id : (c as CRMediaPoint)?.Data.id).OfType<string>().ToArray();

    [Fact]
    public void DuplicateGivesEachMarkedComponentAFreshHexId()
    {
        var go = Make<ClickEvent>("Orig").gameObject;
        go.GetComponent<ClickEvent>().data.sceneName = "Old";
        foreach (var t in new[] { typeof(AreaStayEvent), typeof(SightEvent), typeof(WatchEvent), typeof(GuidePoint), typeof(CRMediaPoint) })
            go.AddComponent(t);
        var before = Ids(go);
        var copy = UnityEngine.Object.Instantiate(go);
        DuplicateHelper.OnDuplicate(copy);

        // The original keeps its ids, while the copy gets six new, distinct hex ids (the
        // ClickEvent plus the five added here) and its sceneName resets to Main.
        Assert.Equal(before, Ids(go));
        Assert.All(Ids(copy), id => Assert.Matches("^[0-9a-f]{2,}$", id));
        Assert.Equal(6, Ids(copy).Except(before).Distinct().Count());
        Assert.Equal("Main", copy.GetComponent<ClickEvent>().data.sceneName);
    }

    [Fact]
    public void EditModeResetSetsSceneNameIdAndBaseMap()
    {
        // With isPlaying false, each component added below fills in its scene name, id and
        // material list as it is added.
        Application.isPlaying = false;
        var go = Make<MeshRenderer>("Media");
        go.sharedMaterial = new Material("_BaseMap", "_MainTex");
        foreach (var t in new[] { typeof(ClickEvent), typeof(AreaStayEvent), typeof(SightEvent), typeof(WatchEvent) })
            Assert.Equal("Main", ((DataTrackingEvent)go.gameObject.AddComponent(t)).GetTrackingData().sceneName);
        var point = go.gameObject.AddComponent<CRMediaPoint>();
        Assert.Matches("^[0-9a-f]{2,}$", point.Data.id);
        // Of the material's two properties, only _BaseMap is listed; a material with only _MainTex
        // gives an empty list.
        Assert.Equal(new[] { "_BaseMap" }, point.materialProperties);
        Assert.Equal(new[] { "_BaseMap" }, go.gameObject.AddComponent<NetVideo>().materialPropertys);
        go.sharedMaterial = new Material("_MainTex");
        Assert.Empty(go.gameObject.AddComponent<CRMediaPoint>().materialProperties);
    }
}
