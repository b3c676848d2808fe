// The example plays the engine's part: it builds the demo scene a space's author would make,
// runs frames and turns typed commands into the visitor's input.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using BRAMENEX;
using Cinemachine;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Sets up the engine host before any scene or client object exists. BuildDemo is registered under
// "Demo", the same name the map setting and mainSceneName use below.
EngineHost.Install();
SceneManager.RegisterScene("Demo", BuildDemo);

// The map setting holds a single entry, for scene "Demo", that chooses that scene's minimap, bird
// view and map modes.
var mapSetting = ScriptableObject.CreateInstance<MapSetting>();
mapSetting.sceneMapSettings = new List<SceneMapSetting>
{
    new SceneMapSetting { sceneName = "Demo", miniMap = MiniMapType.打开, birdViewMap = BirdViewType.默认模式, mapType = MapType.文字提示模式 }
};
var boot = new GameObject("ClientManager");
// The object stays inactive while the component's fields are filled in. Unity runs Awake only once
// the object is active, so the client manager sees mapSetting, mainSceneName and clientType
// already set when it wakes.
boot.SetActive(false);
var client = boot.AddComponent<SingleClientManager>();
client.mapSetting = mapSetting;
client.mainSceneName = "Demo";
// A "portal" command-line argument makes this a PORTAL client; any other arguments leave it a
// CLIENT.
client.clientType = args.Contains("portal") ? ClientType.PORTAL : ClientType.CLIENT;
boot.SetActive(true);

// Console.ReadLine blocks, so lines are read on a background thread and handed to the frame loop
// through this thread-safe queue. Frames keep running while no input arrives.
var commands = new BlockingCollection<string>();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;) commands.Add(line);
    // At end of input ReadLine returns null, and a final "quit" is queued so the loop stops on its
    // own.
    commands.Add("quit");
}) { IsBackground = true }.Start();

// Each pass runs one 1/30 s frame, sleeps about the same time, then drains every queued command.
// After "quit" the loop stops at once, and any lines still queued are not run.
for (var running = true; running;)
{
    EngineHost.Frame(1 / 30f);
    Thread.Sleep(33);
    while (running && commands.TryTake(out var line))
    {
        // Empty entries are dropped, so "  click  Box " gives ["click", "Box"] and a blank line
        // gives an empty array. Any exception a command throws is printed after "? " and the loop
        // carries on.
        try { running = Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
        catch (Exception e) { Console.WriteLine("? " + e.Message); }
    }
}

// Returns false only for "quit"; every other command, even an unknown one, keeps the loop running.
static bool Run(string[] args)
{
    switch (args.FirstOrDefault())
    {
        case "click":
            // With two numbers, as in "click 100 200", they are the screen position (100, 200, 0).
            // Otherwise the named object's world position is projected through Camera.main into
            // screen coordinates.
            Input.mousePosition = args.Length == 3
                ? new Vector3(float.Parse(args[1]), float.Parse(args[2]), 0)
                : Camera.main.WorldToScreenPoint(Find(args[1]).transform.position);
            // The button goes down, one extra frame runs so scripts see it held, and the release
            // is queued for the next frame of the main loop.
            Input.QueueMouseDown(0);
            EngineHost.Frame();
            Input.QueueMouseUp(0);
            break;
        case "key":
            // Only a key release is queued. The name is parsed ignoring case, so "key escape"
            // gives KeyCode.Escape; an unknown name throws and the loop prints it.
            Input.QueueKeyUp(Enum.Parse<KeyCode>(args[1], true));
            break;
        case "walk":
            // The player is placed directly, with no movement in between. With three numbers, as
            // in "walk 0 0 5", they are the position; otherwise the player goes to the named
            // object.
            LocalPlayer.Instance.Transform.position = args.Length == 4
                ? new Vector3(float.Parse(args[1]), float.Parse(args[2]), float.Parse(args[3]))
                : Find(args[1]).transform.position;
            break;
        case "press":
            // The panel is the first MonoBehaviour on the named object. The public field named by
            // the third word is read by reflection and pressed as a Button; a missing field throws
            // and the loop prints the message.
            var panel = Find(args[1]).GetComponent<MonoBehaviour>();
            ((Button)panel.GetType().GetField(args[2]).GetValue(panel)).Press();
            break;
        case "duplicate":
            // Instantiate gives an active copy, DuplicateHelper then calls the copy's
            // [OnDuplicateEvent] methods as the editor does, and the result is printed.
            var copy = UnityEngine.Object.Instantiate(Find(args[1]));
            DuplicateHelper.OnDuplicate(copy);
            Show(copy);
            break;
        case "show":
            Show(Find(args[1]));
            break;
        case null:
            break;
        case "quit":
            return false;
        default:
            Console.WriteLine("commands: click NAME|X Y, key KEYCODE, walk NAME|X Y Z, press PANEL FIELD, duplicate NAME, show NAME, quit");
            break;
    }

    return true;
}

// GameObject.Find sees only active objects. An unknown or inactive name throws, and the frame loop
// prints "? no active object NAME".
static GameObject Find(string name) =>
    GameObject.Find(name) ?? throw new ArgumentException("no active object " + name);

// Prints an object's place and the plain values its components hold.
static void Show(GameObject go)
{
    Console.WriteLine($"{go.name}: position {go.transform.position} active {go.activeSelf}");
    foreach (var component in go.GetComponents<Component>())
    {
        // A plain Transform is skipped because the header line already prints its position; a
        // RectTransform is still listed.
        if (component is Transform and not RectTransform) continue;
        var values = new Dictionary<string, object>();
        // Walks from the concrete type up its base types and stops at the engine's Behaviour,
        // Component or Transform, so only members of the script's own types are listed.
        for (var type = component.GetType(); type != typeof(Behaviour) && type != typeof(Component) && type != typeof(Transform); type = type.BaseType)
        {
            // DeclaredOnly makes each level list just the members it declares, so a member reached
            // through inheritance is not read twice.
            foreach (var member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                // For types in the BRAMENEX namespace only fields are shown, so getters that might
                // run that code are never called.
                if (member is PropertyInfo && type.Namespace?.StartsWith("BRAMENEX") == true) continue;
                object value;
                // Fields and readable, non-indexed properties are read; anything else gives null
                // and is dropped. A getter that throws skips just that member.
                try { value = member is FieldInfo f ? f.GetValue(component) : member is PropertyInfo { CanRead: true } p && p.GetIndexParameters().Length == 0 ? p.GetValue(component) : null; }
                catch { continue; }
                // Vectors and quaternions are stored as strings. TryAdd keeps the first value
                // under a name, so a derived type's member hides a base member of the same name.
                if (value is Vector3 or Vector2 or Quaternion) values.TryAdd(member.Name, value.ToString());
                else if (value is string or bool or int or float or Enum || value?.GetType().IsSerializable == true && value is not UnityEngine.Object and not IEnumerable and not Delegate)
                    values.TryAdd(member.Name, value);
            }
        }
        // One JSON line per component. Reference loops are ignored so that an object pointing back
        // at itself still serializes.
        Console.WriteLine($"  {component.GetType().Name} {JsonConvert.SerializeObject(values, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore })}");
    }
}

// The demo scene: every component of the client, placed as a space's author would.
static void BuildDemo()
{
    // The ground is 0.1 thick and centred at y -0.05, so its top is exactly y 0.
    var ground = new GameObject("Ground").AddComponent<BoxCollider>();
    ground.size = new Vector3(100, 0.1f, 100);
    ground.transform.position = new Vector3(0, -0.05f, 0);

    var player = Box("Player", 0, 0, -20, new Vector3(0.5f, 1.8f, 0.5f));
    // The box collider is 1.8 tall, and centring it at 0.9 puts its bottom at the player's feet.
    player.GetComponent<BoxCollider>().center = new Vector3(0, 0.9f, 0);
    player.tag = "Player";
    player.layer = LayerMask.NameToLayer("Player");
    // Both virtual cameras sit at eye height 1.6. The player's priority 5 is above FocusCamera's
    // 0, so Cinemachine follows the player until the focus camera is raised.
    var view = Child(player, "PlayerCamera", 0, 1.6f, 0).AddComponent<CinemachineVirtualCamera>();
    view.Priority = 5;
    Child(player, "AudioListener", 0, 1.6f, 0).AddComponent<PlayerAudioListener>();

    var camera = new GameObject("Main Camera");
    camera.tag = "MainCamera";
    camera.AddComponent<Camera>();
    var focus = new GameObject("FocusCamera");
    focus.AddComponent<CinemachineVirtualCamera>().Priority = 0;
    focus.AddComponent<FocusOnCamera>();
    var map = new GameObject("MapCamera");
    map.transform.position = new Vector3(0, 30, 0);
    // The map camera hangs 30 units up with a 90° pitch, looking straight down. Orthographic size
    // 20 shows 40 units from top to bottom.
    map.transform.eulerAngles = new Vector3(90, 0, 0);
    map.AddComponent<Camera>().orthographic = true;
    map.GetComponent<Camera>().orthographicSize = 20;
    map.AddComponent<MapCamera>();
    var miniMap = new GameObject("MiniMapCamera");
    miniMap.AddComponent<Camera>().orthographic = true;
    miniMap.GetComponent<Camera>().orthographicSize = 10;
    miniMap.AddComponent<MiniMap>();
    var bgm = new GameObject("BGM").AddComponent<AudioSource>();
    // The background music clip is a single sample, just enough for the AudioSource to have
    // something to play.
    bgm.clip = AudioClip.Create("bgm", 1, 1, 44100, false);
    bgm.Play();

    new GameObject("SpawnPoint").AddComponent<PlayerSpawnPoint>().transform.position = new Vector3(0, 1, -8);
    string[] types = { "image", "video", "text", "rich_text", "images", "audio" };
    // Six media points stand in a row at x = -10 + 4i, that is -10, -6, -2, 2, 6, 10. Each one's
    // id comes from the parallel array at the same index.
    for (var i = 0; i < types.Length; i++)
    {
        var point = Box(types[i] + "Point", -10 + 4 * i, 1.5f, 0, new Vector3(2, 2, 0.2f));
        if (types[i] == "text") point.AddComponent<Text>();
        var media = point.AddComponent<CRMediaPoint>();
        media.Data = new MaterialItem { id = new[] { "img1", "vid1", "txt1", "rich1", "imgs1", "aud1" }[i], scene_id = "Demo", mediaType = types[i] };
        media.materialProperties = new[] { "_MainTex" };
    }
    GameObject.Find("videoPoint").AddComponent<WatchEvent>();
    var audioPoint = GameObject.Find("audioPoint");
    // The object is switched off while ModelOutline is added and its model field set, so the
    // component's Awake runs only after model is filled in. Highlight and Badge below follow the
    // same pattern.
    audioPoint.SetActive(false);
    audioPoint.AddComponent<ModelOutline>().model = Child(audioPoint, "AudioOutline", 0, 0, 0);
    audioPoint.SetActive(true);

    var exhibit = Box("Exhibit", 6, 1, 6, Vector3.one);
    var exhibitFocus = exhibit.AddComponent<FocusOnTarget>();
    exhibitFocus.CameraTarget = Child(exhibit, "CameraTarget", 0, 0.5f, -2).transform;
    exhibitFocus.clickPrompt = Child(exhibit, "Prompt", 0, 1.5f, 0);
    var highlight = Child(exhibit, "Highlight", 0, 0, 0);
    highlight.SetActive(false);
    highlight.AddComponent<ModelOutline>().model = Child(exhibit, "OutlineModel", 0, 0, 0);
    highlight.SetActive(true);

    var media3d = Box("Media3D", -6, 1, 6, Vector3.one);
    media3d.AddComponent<Net3dMedia>().data = new MaterialItem { id = "m3d1", scene_id = "Demo", mediaType = "video" };
    // Expects a FocusOnTarget to be on Media3D once Net3dMedia is added; the Chair and Vase lines
    // below expect the same after CollectObject is added.
    media3d.GetComponent<FocusOnTarget>().CameraTarget = Child(media3d, "CameraTarget", 0, 0.5f, -2).transform;

    var chair = Box("Chair", 3, 0.5f, -3, Vector3.one);
    chair.AddComponent<CollectObject>().data = new CollectObjectData { spot_key = "spot1" };
    chair.GetComponent<FocusOnTarget>().CameraTarget = Child(chair, "CameraTarget", 0, 1, -2).transform;
    var vase = Box("Vase", -3, 0.5f, -3, Vector3.one);
    vase.AddComponent<CollectObject>().data = new CollectObjectData { spot_key = "spot2" };
    vase.GetComponent<FocusOnTarget>().CameraTarget = Child(vase, "CameraTarget", 0, 1, -2).transform;

    Box("ClickBox", 0, 0.5f, 4, Vector3.one).AddComponent<ClickEvent>();
    Box("SightBoard", 0, 1.6f, 12, new Vector3(8, 3, 0.2f)).AddComponent<SightEvent>();
    Trigger("Area", 12, 0, 0, new Vector3(4, 3, 4)).AddComponent<AreaStayEvent>();
    var guide1 = Trigger("Guide1", 12, 0, -10, new Vector3(2, 3, 2)).AddComponent<GuidePoint>();
    var guide2 = Trigger("Guide2", -12, 0, -10, new Vector3(2, 3, 2)).AddComponent<GuidePoint>();
    // The two guide points are linked both ways, making a tour of two stops.
    guide1.Next = guide2;
    guide2.Last = guide1;
    var teleport = new GameObject("Teleport1").AddComponent<TeleportPoint>();
    teleport.transform.position = new Vector3(-12, 0, 10);
    teleport.pointName = "Garden";

    var canvas = new GameObject("Canvas");
    // The canvas is sized to the current screen, which SafeArea then works within.
    canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
    canvas.AddComponent<SafeArea>();
    var image = Child(canvas, "OutlineImage", 0, 0, 0).AddComponent<Image>();
    var badge = Child(canvas, "Badge", 0, 0, 0);
    badge.SetActive(false);
    badge.AddComponent<UIOutline>().image = image;
    badge.SetActive(true);
}

// Box centres both the object and its collider on the given point, so half the size lies below y.
static GameObject Box(string name, float x, float y, float z, Vector3 size)
{
    var go = new GameObject(name);
    go.transform.position = new Vector3(x, y, z);
    go.AddComponent<MeshRenderer>();
    go.AddComponent<BoxCollider>().size = size;
    return go;
}

static GameObject Trigger(string name, float x, float y, float z, Vector3 size)
{
    var go = new GameObject(name);
    go.transform.position = new Vector3(x, y, z);
    var box = go.AddComponent<BoxCollider>();
    box.size = size;
    // Raising the trigger's centre by half its height makes the box rise from the given point.
    // With size.y 3 the centre is at 1.5, so it spans 0 to 3.
    box.center = new Vector3(0, size.y / 2, 0);
    box.isTrigger = true;
    return go;
}

static GameObject Child(GameObject parent, string name, float x, float y, float z)
{
    var go = new GameObject(name);
    // With worldPositionStays false, the offset set next is relative to the parent.
    go.transform.SetParent(parent.transform, false);
    go.transform.localPosition = new Vector3(x, y, z);
    return go;
}
