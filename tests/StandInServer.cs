using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Tests;

/// <summary>
/// The stand-in server and page, started once in this process on the settings' port with the
/// example's data file; what the client sent and posted is read back over HTTP.
/// </summary>
public static class StandInServer
{
    public const string Url = "http://127.0.0.1:9999";
    static readonly HttpClient http = new();

    static StandInServer()
    {
        var data = Path.Combine(AppContext.BaseDirectory, "files", "space.json");
        var entry = Assembly.Load("Server").EntryPoint!;
        new Thread(() => entry.Invoke(null, new object[] { new[] { data, "9999" } })) { IsBackground = true }.Start();
        for (var i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);
    }

    static bool Listening()
    {
        try { using var client = new TcpClient("127.0.0.1", 9999); return true; }
        catch (SocketException) { return false; }
    }

    public static void Start() { }

    public static List<string> Sent() => JArray.Parse(http.GetStringAsync(Url + "/channel").Result).Select(t => (string)t).ToList();

    public static JArray Logs() => JArray.Parse(http.GetStringAsync(Url + "/api/info/logs").Result);

    public static void ToClient(string message) => http.PostAsync(Url + "/channel", new StringContent(message)).Result.EnsureSuccessStatusCode();
}
