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

    protected static T Make<T>(string name, float x = 0, float y = 0, float z = 0) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y, z);
        return go.AddComponent<T>();
    }
}
