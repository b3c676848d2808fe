// Stand-in for the Unity engine (UnityEngine...): written for this project from its callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
	public struct Scene
	{
		internal Scene(string name) { this.name = name; }
		public string name { get; }
	}
	public static class SceneManager
	{
		internal static string active = "Main";
		static readonly Dictionary<string, Action> builders = new();
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static Scene GetActiveScene() => new(active);
		// Host: what LoadScene(name) builds.
		public static void RegisterScene(string name, Action build) => builders[name] = build;
		/// <summary>
		/// The load finishes within this call, sceneLoaded included, whereas Unity completes it in
		/// the next frame; a name with no builder still raises sceneLoaded, where Unity logs an
		/// error.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var g in Life.Live()) if (g.tr.p is null && !g.persistent) Life.Kill(g);
				active = sceneName;
			}
			if (builders.TryGetValue(sceneName, out var b)) try { b(); } catch (Exception e) { Debug.LogException(e); }
			foreach (UnityAction<Scene, LoadSceneMode> d in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
				try { d(new Scene(sceneName), mode); } catch (Exception e) { Debug.LogException(e); }
		}
		internal static void Clear() { active = "Main"; builders.Clear(); sceneLoaded = null; }
	}
}

namespace UnityEngine.Playables
{
	public enum PlayState { Paused, Playing }
	public class PlayableDirector : Behaviour
	{
		public PlayState state { get; private set; }
		public void Play() => state = PlayState.Playing;
	}
}

namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
		readonly Dictionary<ushort, float> volume = new();
		public string url { get; set; }
		public string targetMaterialProperty { get; set; } = "_MainTex";
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		public void SetDirectAudioVolume(ushort trackIndex, float volume) => this.volume[trackIndex] = volume;
		public float GetDirectAudioVolume(ushort trackIndex) => volume.TryGetValue(trackIndex, out var v) ? v : 1;
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.AI { class Placeholder { } }
namespace UnityEngine.Animations { class Placeholder { } }
namespace UnityEngine.SocialPlatforms { class Placeholder { } }

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float spatialBlend { get; set; }
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop or Pause, even for a clip that doesn't loop; in Unity it
		/// turns false when the clip ends.
		/// </summary>
		public void Play() => isPlaying = clip != null;
		public void Stop() => isPlaying = false;
		public void Pause() => isPlaying = false;
		void OnDisable() => Stop();
	}
	public sealed class AudioClip : Object
	{
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new() { n = name };
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}
	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; n = ""; }
		/// <summary>
		/// Always gives a black PNG of the texture's size, unlike Unity, which encodes the pixels.
		/// </summary>
		public byte[] EncodeToPNG() => Png.Blank(width, height);
	}
	public sealed class RenderTexture : Texture { public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; n = ""; } }
	public static class ScreenCapture { public static Texture2D CaptureScreenshotAsTexture() => new(Screen.width, Screen.height); }
	static class Png
	{
		static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		internal static byte[] Blank(int w, int h)
		{
			w = Math.Max(w, 1); h = Math.Max(h, 1);
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(new byte[(w * 3 + 1) * h]);
			var o = new MemoryStream();
			o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(o, "IHDR", Be(w).Concat(Be(h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
			Chunk(o, "IDAT", z.ToArray());
			Chunk(o, "IEND", new byte[0]);
			return o.ToArray();
		}
		static void Chunk(Stream o, string type, byte[] data)
		{
			var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint c = 0xFFFFFFFF;
			foreach (var b in td) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ c >> 1 : c >> 1; }
			o.Write(Be(data.Length)); o.Write(td); o.Write(Be((int)~c));
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> cache = new();
		/// <summary>
		/// Nothing is read from Resources folders: the last path segment must name a concrete
		/// MonoBehaviour type, whose built prefab is cached by that name alone; with no such type
		/// this gives null.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			var name = path.Substring(path.LastIndexOf('/') + 1);
			if (!cache.TryGetValue(name, out var g) || g == null)
			{
				var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
					.FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
				if (type == null) return null;
				cache[name] = g = PrefabFactory.Build(type);
			}
			return g as T ?? (typeof(Component).IsAssignableFrom(typeof(T)) ? g.GetComponent<T>() : null);
		}
		internal static void Clear() => cache.Clear();
	}

	// A bundle is a folder; an asset, a blank template named after its file.
	public sealed class AssetBundle : Object
	{
		string dir;
		readonly Dictionary<string, Object> loaded = new();
		public static AssetBundle LoadFromFile(string path) => Directory.Exists(path) ? new AssetBundle { dir = path, n = Path.GetFileName(path) } : null;
		public T LoadAsset<T>(string name) where T : Object
		{
			var file = new[] { Path.Combine(dir, Path.GetFileName(name)), Path.Combine(dir, name) }.FirstOrDefault(File.Exists);
			if (file == null) return null;
			var key = typeof(T).Name + ":" + file;
			if (loaded.TryGetValue(key, out var o) && o != null) return o as T;
			var b = Path.GetFileNameWithoutExtension(file);
			var t = typeof(T);
			o = t.IsAssignableFrom(typeof(GameObject)) ? PrefabFactory.Placeholder(b) : t == typeof(AudioClip) ? AudioClip.Create(b, 0, 1, 44100, false)
				: t.IsAssignableFrom(typeof(Texture2D)) ? new Texture2D(2, 2) { name = b } : null;
			return (loaded[key] = o) as T;
		}
	}
}
