using BRAMENEX;
using UnityEngine;

namespace Tests;

/// <summary>
/// Each test starts on a fresh engine whose frame loop runs on the test's thread.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly List<string> logs = new();

    protected EngineTest()
    {
        EngineHost.Install();
        EngineHost.Reset();
        Debug.Quiet = true;
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string condition, string stackTrace, LogType type) => logs.Add(condition);

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineHost.Reset();
    }

    /// <summary>
    /// The scene a space needs to start: a main camera, the player and the client manager, run
    /// until the space has come from the stand-in server.
    /// </summary>
    protected SingleClientManager StartClient(ClientType clientType = ClientType.CLIENT)
    {
        StandInServer.Start();
        Make<Camera>("Main Camera", 0, 1.6f, -10).tag = "MainCamera";
        var player = Make<BoxCollider>("Player", 0, 0, -10);
        player.tag = "Player";
        player.center = new Vector3(0, 0.9f, 0);
        var client = Make<SingleClientManager>("ClientManager");
        client.clientType = clientType;
        EngineHost.RunUntil(() => client.spaceData != null);
        return client;
    }

    /// <summary>
    /// Presses and releases the left button over a world point as the visitor would.
    /// </summary>
    protected static void Click(Vector3 world)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
        Input.QueueMouseDown(0);
        EngineHost.Frame();
        Input.QueueMouseUp(0);
        EngineHost.Frame();
    }

    protected static T Make<T>(string name, float x = 0, float y = 0, float z = 0) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y, z);
        return go.AddComponent<T>();
    }
}
