// Stand-in for the space's REST server and the web page: written for this project; not the real service.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

if (args.Length < 1) { Console.WriteLine("usage: Server <data.json> [port]"); return 2; }
var dataPath = Path.GetFullPath(args[0]);
var port = args.Length > 1 ? int.Parse(args[1]) : 9999;
var spaces = JsonNode.Parse(File.ReadAllText(dataPath))?["spaces"]?.AsObject() ?? new JsonObject();
var dataFiles = Path.Combine(Path.GetDirectoryName(dataPath)!, "files");
var uploads = Path.Combine(Path.GetTempPath(), "exhibition-files");
Directory.CreateDirectory(uploads);
var logs = new JsonArray();
var received = new List<string>();
var sockets = new List<WebSocket>();
var sendLock = new SemaphoreSlim(1, 1);
int uploadCount = 0;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
app.UseWebSockets();

static string OneLine(string s) => s.Replace("\r", "").Replace("\n", " ");
static async Task<string> Body(HttpRequest r) { r.Body.Position = 0; return await new StreamReader(r.Body).ReadToEndAsync(); }
static IResult Data(JsonNode? d) => d == null ? Results.Json(new { data = (object?)null }, statusCode: 404) : Results.Json(new { data = d.DeepClone() });

app.Use(async (ctx, next) =>
{
    var r = ctx.Request;
    var line = $"[server] {r.Method} {r.Path}{r.QueryString}";
    if (HttpMethods.IsPost(r.Method))
    {
        r.EnableBuffering();
        var b = OneLine(await Body(r));
        line += " " + (b.Length > 500 ? b[..500] + $"...({b.Length} chars)" : b);
        r.Body.Position = 0;
    }
    Console.WriteLine(line);
    await next();
});

JsonNode? Space(string id, string key) => spaces[id]?[key];
app.MapGet("/api/spaces/{id}", (string id) => spaces[id] == null ? Data(null)
    : Data(new JsonObject { ["materials"] = Space(id, "materials")?.DeepClone() ?? new JsonArray(),
                            ["collect_objects"] = Space(id, "collect_objects")?.DeepClone() ?? new JsonArray() }));
app.MapGet("/api/spaces/{id}/good/{gid}", (string id, string gid) => Data(Space(id, "goods")?[gid]));
app.MapGet("/api/spaces/{id}/products/{pid}", (string id, string pid) => Data(Space(id, "products")?[pid]));

app.MapPost("/api/info/logs", async (HttpRequest r) =>
{
    var b = await Body(r);
    JsonNode? n; try { n = JsonNode.Parse(b); } catch { n = JsonValue.Create(b); }
    lock (logs) logs.Add(n);
    return Results.Json(new { data = "ok" });
});
app.MapGet("/api/info/logs", () => { lock (logs) return Results.Content(logs.ToJsonString(), "application/json"); });

app.MapPost("/api/upload", async (HttpRequest r) =>
{
    byte[] bytes;
    try
    {
        var img = JsonNode.Parse(await Body(r))!["image"]!.GetValue<string>();
        bytes = Convert.FromBase64String(img[(img.IndexOf(',') + 1)..]);
    }
    catch { return Results.Json(new { data = (object?)null }, statusCode: 400); }
    var name = $"upload-{Interlocked.Increment(ref uploadCount)}.png";
    await File.WriteAllBytesAsync(Path.Combine(uploads, name), bytes);
    return Results.Json(new { data = $"http://127.0.0.1:{port}/files/{name}" });
});

app.MapGet("/files/{**name}", (string name) =>
{
    foreach (var dir in new[] { dataFiles, uploads })
    {
        var f = Path.GetFullPath(Path.Combine(dir, name));
        if (f.StartsWith(Path.GetFullPath(dir) + Path.DirectorySeparatorChar) && File.Exists(f))
            return Results.File(f, "application/octet-stream");
    }
    return Results.NotFound();
});

app.Map("/channel", async (HttpContext ctx) =>
{
    if (ctx.WebSockets.IsWebSocketRequest)
    {
        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        lock (sockets) sockets.Add(ws);
        var buf = new byte[8192];
        var msg = new MemoryStream();
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var res = await ws.ReceiveAsync(buf, ctx.RequestAborted);
                if (res.MessageType == WebSocketMessageType.Close) break;
                msg.Write(buf, 0, res.Count);
                if (!res.EndOfMessage) continue;
                var text = Encoding.UTF8.GetString(msg.ToArray());
                msg.SetLength(0);
                Console.WriteLine($"[page] <- {OneLine(text)}");
                lock (received) received.Add(text);
            }
            if (ws.State == WebSocketState.CloseReceived)
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException) { }
        finally { lock (sockets) sockets.Remove(ws); }
        return Results.Empty;
    }
    if (HttpMethods.IsGet(ctx.Request.Method)) { lock (received) return Results.Json(received.ToArray()); }
    if (!HttpMethods.IsPost(ctx.Request.Method)) return Results.StatusCode(405);
    var body = await Body(ctx.Request);
    WebSocket[] open;
    lock (sockets) open = sockets.Where(s => s.State == WebSocketState.Open).ToArray();
    if (open.Length == 0) return Results.Text("no client connected", statusCode: 409);
    Console.WriteLine($"[page] -> {OneLine(body)}");
    await sendLock.WaitAsync();
    try
    {
        foreach (var s in open)
            try { await s.SendAsync(Encoding.UTF8.GetBytes(body), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (WebSocketException) { }
    }
    finally { sendLock.Release(); }
    return Results.Text("sent");
});

await app.StartAsync();
Console.WriteLine($"[server] listening on http://127.0.0.1:{port}");
await app.WaitForShutdownAsync();
return 0;
