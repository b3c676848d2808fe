/*
 * Runs the Server assembly's entry point once in this process on a background thread, after
 * pointing the port in its data file and in the client's Setting.json at a free loopback port.
 * Start then tries TCP connects, up to 100 of them 100 ms apart (about 10 seconds), and returns
 * whether or not one succeeds.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Tests;

/// <summary>
/// The stand-in server and page, started once in this process on a free port with the example's
/// data file; the client's settings point at it. What the client sent and posted is read back.
/// </summary>
public static class StandInServer
{
    /// <summary>
    /// FreePort lets the OS choose a port by binding port 0, then releases it.
    /// </summary>
    static readonly int port = FreePort();
    public static readonly string Url = "http://127.0.0.1:" + port;
    static readonly HttpClient http = new();

    static bool started;

    public static void Start()
    {
        if (started) return;
        started = true;
        var data = Path.Combine(AppContext.BaseDirectory, "data", "space.json");
        File.WriteAllText(data, Regex.Replace(File.ReadAllText(data), @"127\.0\.0\.1:\d+", "127.0.0.1:" + port));
        var settings = UnityEngine.Application.streamingAssetsPath + "/Setting.json";
        File.WriteAllText(settings, Regex.Replace(File.ReadAllText(settings), "\"port\": \\d+", "\"port\": " + port));
        var entry = Assembly.Load("Server").EntryPoint!;
        new Thread(() => entry.Invoke(null, new object[] { new[] { data, port.ToString() } })) { IsBackground = true }.Start();
        for (var i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var free = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    static bool Listening()
    {
        try { using var client = new TcpClient("127.0.0.1", port); return true; }
        catch (SocketException) { return false; }
    }


    /// <summary>
    /// One shared HttpClient serves these calls, and each blocks on Result. Sent returns the
    /// client's messages as strings, and ToClient throws on a non-success status.
    /// </summary>
    public static List<string> Sent() => JArray.Parse(http.GetStringAsync(Url + "/channel").Result).Select(t => (string)t).ToList();

    public static JArray Logs() => JArray.Parse(http.GetStringAsync(Url + "/api/info/logs").Result);

    public static void ToClient(string message) => http.PostAsync(Url + "/channel", new StringContent(message)).Result.EnsureSuccessStatusCode();
}
