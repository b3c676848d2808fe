/*
 * Checks how SettingManager loads the streaming-assets Setting.json, the DanMu command export, and
 * several small helpers: ray-cast events, product screen positions, anchor presets and the local
 * player. Tests that change the shared Setting.json put it back in a finally block, because the
 * server setup and other tests read the same file.
 */
using System.Reflection;
using BRAMENEX;
using Newtonsoft.Json.Linq;
using QFramework;
using UnityEngine;

namespace Tests;

public class SettingsAndHelpersTests : EngineTest
{
    /// <summary>
    /// Writes a private static field of SettingManager by name through reflection; because of the
    /// null-forgiving operator, a misspelt name throws. Passing null clears the value again.
    /// </summary>
    static void SetOverride(string name, object value) =>
        typeof(SettingManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);

    [Fact]
    public void ExportedSettingsAreReadBackWithOverridesAndApplied()
    {
        // Export overwrites this file, so its text is kept here and written back at the end.
        var original = File.ReadAllText(Application.streamingAssetsPath + "/Setting.json");
        try
        {
            var setting = ScriptableObject.CreateInstance<Setting>();
            setting.width = 2560;
            setting.height = 1440;
            setting.fullScreen = true;
            setting.nickName = "file";
            setting.LogLevel = LogKit.LogLevel.Error;
            setting.Export();
            Assert.Contains("\n  \"width\": 2560", File.ReadAllText(Application.streamingAssetsPath + "/Setting.json"));

            // These are set after the export, so the file still holds height 1440 and fullScreen
            // true while Init reads 720 and false; width and nickName still come from the file.
            SetOverride("height", 720);
            SetOverride("fullScreen", false);
            var manager = new SettingManager();
            manager.Init();

            Assert.Equal(2560, manager.setting.width);
            Assert.Equal(720, manager.setting.height);
            Assert.Equal("file", manager.setting.nickName);
            // Screen shows the applied result: the file's width 2560, the overridden height 720,
            // and fullScreen false becoming Windowed.
            Assert.Equal((2560, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
            Assert.Equal(LogKit.LogLevel.Error, LogKit.Level);
        }
        finally
        {
            SetOverride("height", null);
            SetOverride("fullScreen", null);
            File.WriteAllText(Application.streamingAssetsPath + "/Setting.json", original);
        }
    }

    [Fact]
    public void MissingSettingsFileLeavesSettingNullAndScreenAlone()
    {
        var path = Application.streamingAssetsPath + "/Setting.json";
        // Renaming the file makes it absent for Init; the finally block renames it back.
        File.Move(path, path + ".bak");
        try
        {
            var manager = new SettingManager();
            manager.Init();
            Assert.Null(manager.setting);
            // Init applies no resolution here, so the width stays at 1920.
            Assert.Equal(1920, Screen.width);
        }
        finally
        {
            File.Move(path + ".bak", path);
        }
    }

    [Fact]
    public void DanMuExportWritesOnlyDataAndKeywordsSplitOnce()
    {
        var setting = ScriptableObject.CreateInstance<DanMuCommandSetting>();
        var item = new DanMuCommandItem { type = "t", name = "wave", keywords = "hi, hello", tips = "say hi" };
        setting.data = new List<DanMuCommandItem> { item };
        // The export path climbs out of dataPath with "..", so that folder must exist for the path
        // to resolve.
        Directory.CreateDirectory(Application.dataPath);
        setting.Export();

        var json = JObject.Parse(File.ReadAllText(Application.dataPath + "/../DanMuCommandSetting.json"));
        Assert.Equal(new[] { "data" }, json.Properties().Select(p => p.Name));
        // Keywords are split on commas without trimming, so " hello" keeps its space. The list is
        // built once, so changing keywords afterwards leaves it unchanged.
        Assert.Equal(new[] { "hi", " hello" }, item.KeywordList);
        item.keywords = "other";
        Assert.Equal(new[] { "hi", " hello" }, item.KeywordList);
        Assert.Empty(new DanMuCommandItem().KeywordList);
    }

    [Fact]
    public void RayCastObjFiresItsEventAndProductsLogScreenPosition()
    {
        var target = Make<RayCastObj>("target");
        var fired = 0;
        target.rayCastEvent.AddListener(() => fired++);
        target.RayCast();
        Assert.Equal(1, fired);

        var camera = Make<Camera>("Main Camera");
        camera.gameObject.tag = "MainCamera";
        var products = Make<Products>("product", 0, 0, 10);
        // The product at z 10 sits straight ahead of the camera tagged MainCamera, so CalcPos logs
        // the screen centre, 960 by 540.
        products.CalcPos();
        Assert.Contains(logs, l => l.Contains("960") && l.Contains("540"));
    }

    [Fact]
    public void SetAnchorPlacesAnchorsAndOffsetPerPreset()
    {
        var rect = new GameObject("rect").AddComponent<RectTransform>();
        // TopRight puts both anchors at (1, 1), and the two offsets become the anchored position.
        rect.SetAnchor(AnchorPresets.TopRight, 5, -7);
        Assert.Equal((new Vector2(1, 1), new Vector2(1, 1), new Vector2(5, -7)), (rect.anchorMin, rect.anchorMax, rect.anchoredPosition));
        // VertStretchCenter centres x at 0.5 and stretches y from 0 to 1; with no offsets given,
        // the position returns to zero.
        rect.SetAnchor(AnchorPresets.VertStretchCenter);
        Assert.Equal((new Vector2(0.5f, 0), new Vector2(0.5f, 1), Vector2.zero), (rect.anchorMin, rect.anchorMax, rect.anchoredPosition));
    }

    [Fact]
    public void SingleLocalPlayerAnnouncesItselfAndMoves()
    {
        var body = new GameObject("player").transform;
        object joined = null;
        // The listener is added before construction because the constructor broadcasts
        // LocalPlayerJoin with the body transform as its data.
        MessageCenter.AddListenerEvent("LocalPlayerJoin", (data, sender) => joined = data);
        var player = new SingleLocalPlayer(body);
        Assert.Same(body, joined);

        player.Teleport(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
        Assert.Equal(new Vector3(1, 2, 3), body.position);
        Assert.Equal(90, body.eulerAngles.y, 3);

        // MoveTo with a point completes at once with false, and the body is already there.
        Assert.False(player.MoveTo(new Vector3(4, 0, 4)).GetAwaiter().GetResult());
        Assert.Equal(new Vector3(4, 0, 4), body.position);
        var target = new GameObject("target").transform;
        target.SetPositionAndRotation(new Vector3(9, 0, 9), Quaternion.Euler(0, 45, 0));
        // MoveTo with a transform takes the target's position but not its 45-degree yaw, so the
        // body keeps the 90 degrees it got from the teleport.
        player.MoveTo(target);
        Assert.Equal(new Vector3(9, 0, 9), body.position);
        Assert.Equal(90, body.eulerAngles.y, 3);
    }
}
