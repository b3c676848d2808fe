// Stand-in for the Unity engine (UnityEngine...): written for this project from its callers; not Unity's code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine;

// Host: the frame loop.
public static class EngineHost
{
	sealed class MainThreadContext : SynchronizationContext
	{
		internal readonly ConcurrentQueue<(SendOrPostCallback, object)> q = new();
		public override void Post(SendOrPostCallback d, object state) => q.Enqueue((d, state));
		public override void Send(SendOrPostCallback d, object state)
		{
			if (IsMainThread) { d(state); return; }
			using var done = new ManualResetEventSlim();
			Post(_ => { try { d(state); } finally { done.Set(); } }, null);
			done.Wait();
		}
		public override SynchronizationContext CreateCopy() => this;
	}
	static readonly MainThreadContext ctx = new();
	static int mainThread = -1;
	public static SynchronizationContext MainContext => ctx;
	public static bool IsMainThread => Environment.CurrentManagedThreadId == mainThread;
	public static event Action FrameUpdate, FrameLateUpdate, ResetHooks;

	public static void Install() { mainThread = Environment.CurrentManagedThreadId; SynchronizationContext.SetSynchronizationContext(ctx); }

	public static void Reset()
	{
		foreach (var g in Life.all.Where(g => g.tr.p == null).ToArray()) Life.Kill(g);
		foreach (var g in Life.all) { g.destroyed = true; g.comps.ForEach(c => c.destroyed = true); }
		Life.all.Clear(); Life.mbs.Clear(); Life.doomed.Clear(); Life.later.Clear(); Life.timers.Clear();
		Life.quiet = 0; Life.MakeTemplate = false;
		ctx.q.Clear();
		Time.Clear(); Input.Clear(); SceneManager.Clear(); Resources.Clear(); Physics.Clear(); Application.Clear(); Screen.Clear();
		Raise(ResetHooks);
	}

	static bool Ok(Behaviour b) => !b.destroyed && Life.Live(b.go) && b.go.activeInHierarchy;
	static void Each(string message) { foreach (var b in Life.mbs.ToArray()) if (b.started && b.en && Ok(b)) Msg.Send(b, message); }
	static void Raise(Action a)
	{
		foreach (Action h in a?.GetInvocationList() ?? new Delegate[0])
			try { h(); } catch (Exception e) { Debug.LogException(e); }
	}

	public static void Frame(float deltaTime = 1 / 30f)
	{
		var prev = SynchronizationContext.Current;
		Install();
		try
		{
			Time.Advance(deltaTime);
			Input.Begin();
			Physics.Triggers();
			bool play = Application.isPlaying;
			foreach (var b in Life.mbs.ToArray())
			{
				if (!play || !Ok(b)) continue;
				if (!b.awoken) Life.Activate(b);
				if (!b.started && b.en && Ok(b)) { b.started = true; Msg.Send(b, "Start"); }
			}
			if (play) Each("Update");
			for (int i = 0; i < 10000 && ctx.q.TryDequeue(out var w); i++)
				try { w.Item1(w.Item2); } catch (Exception e) { Debug.LogException(e); }
			Life.Timers();
			Raise(FrameUpdate);
			if (play) Each("LateUpdate");
			Raise(FrameLateUpdate);
			Life.EndOfFrame();
			Input.End();
		}
		finally { if (prev != ctx) SynchronizationContext.SetSynchronizationContext(prev); }
	}
	public static void RunFrames(int n, float dt = 1 / 30f) { for (int i = 0; i < n; i++) Frame(dt); }
	public static void RunFor(float seconds, float dt = 1 / 30f) => RunFrames((int)Math.Ceiling(seconds / dt - 1e-4), dt);
	public static void RunUntil(Func<bool> cond, float timeoutSeconds = 5)
	{
		var sw = Stopwatch.StartNew();
		while (!cond())
		{
			if (sw.Elapsed.TotalSeconds > timeoutSeconds) throw new TimeoutException($"Condition not met within {timeoutSeconds} s");
			Frame();
			Thread.Sleep(5);
		}
	}
}

public static class Time
{
	static double t, ut;
	public static float time => (float)t;
	public static double timeAsDouble => t;
	public static float unscaledTime => (float)ut;
	public static float deltaTime { get; private set; }
	public static float unscaledDeltaTime { get; private set; }
	public static float timeScale { get; set; } = 1;
	public static int frameCount { get; private set; }
	/// <summary>
	/// deltaTime is dt times timeScale with no upper limit here; Unity caps each frame's deltaTime
	/// at Time.maximumDeltaTime.
	/// </summary>
	internal static void Advance(float dt) { unscaledDeltaTime = dt; deltaTime = dt * timeScale; t += deltaTime; ut += dt; frameCount++; }
	internal static void Clear() { t = ut = 0; deltaTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; }
}

// Queued input is visible during the next Frame only.
public static class Input
{
	static readonly HashSet<KeyCode> held = new(), down = new(), up = new(), qDown = new(), qUp = new();
	public static Vector3 mousePosition { get; set; }
	public static bool pointerOverUI { get; set; }
	public static bool GetKey(KeyCode key) { lock (held) return held.Contains(key) || down.Contains(key); }
	public static bool GetKeyDown(KeyCode key) { lock (held) return down.Contains(key); }
	public static bool GetKeyUp(KeyCode key) { lock (held) return up.Contains(key); }
	public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
	public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
	public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
	public static void QueueKeyDown(KeyCode key) { lock (held) qDown.Add(key); }
	public static void QueueKeyUp(KeyCode key) { lock (held) qUp.Add(key); }
	public static void QueueMouseDown(int button) => QueueKeyDown(KeyCode.Mouse0 + button);
	public static void QueueMouseUp(int button) => QueueKeyUp(KeyCode.Mouse0 + button);
	internal static void Begin() { lock (held) { down.UnionWith(qDown); up.UnionWith(qUp); qDown.Clear(); qUp.Clear(); held.UnionWith(down); held.ExceptWith(up); } }
	internal static void End() { lock (held) { down.Clear(); up.Clear(); } }
	internal static void Clear() { lock (held) foreach (var s in new[] { held, down, up, qDown, qUp }) s.Clear(); mousePosition = default; pointerOverUI = false; }
}

public static class Debug
{
	public static bool Quiet;
	public static void Log(object message) => Out(LogType.Log, message);
	public static void LogError(object message) => Out(LogType.Error, message);
	public static void LogException(Exception exception) => Out(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
	static void Out(LogType type, object message, string stack = null)
	{
		var text = message?.ToString() ?? "Null";
		// Plain logs get an empty stack trace here, both on the console and for
		// logMessageReceived; Unity by default attaches a stack trace to ordinary log messages
		// too.
		stack ??= type == LogType.Log ? "" : new StackTrace(2, false).ToString();
		if (!Quiet) Console.WriteLine(type == LogType.Exception ? $"[{type}] {text}\n{stack}" : $"[{type}] {text}");
		Application.Raise(text, stack, type);
	}
}

public static class Application
{
	public delegate void LogCallback(string condition, string stackTrace, LogType type);
	public static event LogCallback logMessageReceived;
	static string data;
	public static string productName { get; set; } = "Exhibition";
	public static string streamingAssetsPath => AppContext.BaseDirectory + "StreamingAssets";
	public static string dataPath { get => data ?? AppContext.BaseDirectory + "Data"; set => data = value; }
	/// <summary>
	/// Settable here, so callers can switch play mode; in Unity isPlaying is read-only.
	/// </summary>
	public static bool isPlaying { get; set; } = true;
	/// <summary>
	/// Always false in this stub; Unity returns true when the code runs inside the Editor.
	/// </summary>
	public static bool isEditor => false;
	public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
	internal static void Raise(string condition, string stack, LogType type)
	{
		foreach (var c in logMessageReceived?.GetInvocationList().Cast<LogCallback>() ?? Enumerable.Empty<LogCallback>())
			try { c(condition, stack, type); } catch (Exception e) { Console.WriteLine("[Error] log handler failed: " + e.Message); }
	}
	internal static void Clear() { productName = "Exhibition"; data = null; isPlaying = true; platform = RuntimePlatform.LinuxPlayer; }
}

public static class Screen
{
	public static int width { get; set; } = 1920;
	public static int height { get; set; } = 1080;
	public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
	public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
	/// <summary>
	/// Width, height and mode change at once here; Unity applies a resolution switch only after the
	/// current frame has finished.
	/// </summary>
	public static void SetResolution(int width, int height, FullScreenMode mode) { Screen.width = width; Screen.height = height; fullScreenMode = mode; }
	public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
	internal static void Clear() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
}
