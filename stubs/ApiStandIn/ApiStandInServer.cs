// Stand-in for the recorder's API server, which is not available here: a plain local server on
// 127.0.0.1 with only the endpoints the recorder calls. Its sign-in page issues a session at once
// (no account), the workspaces come from workspaces.json beside it, uploads are kept in memory and
// the editor link only lists what arrived.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ApiStandIn;

public sealed class ApiStandInServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, bool> _sessions = new();
    /// <summary>
    /// Recording uid → file name → the bytes received so far.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, MemoryStream>> _recordings = new();
    private readonly string _workspacesJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "workspaces.json"));
    private readonly HashSet<string> _workspaceUids;

    /// <summary>
    /// Such as http://127.0.0.1:5000, without a trailing slash.
    /// </summary>
    public string BaseUrl { get; }

    private ApiStandInServer(int port)
    {
        _workspaceUids = JsonNode.Parse(_workspacesJson)!.AsArray().Select(w => (string)w!["uid"]!).ToHashSet();
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = AcceptLoop();
    }

    /// <summary>
    /// Starts listening on the port, or on a free one when port is 0.
    /// </summary>
    public static ApiStandInServer Start(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        return new ApiStandInServer(port);
    }

    public void Dispose() => _listener.Close();

    private async Task AcceptLoop()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; } // the listener was closed
            // Requests run side by side, as the recorder uploads up to four files at once.
            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var path = request.Url!.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        var signedIn = _sessions.ContainsKey(request.Cookies["vs.sid"]?.Value ?? "");
        try
        {
            switch (request.HttpMethod, path)
            {
                case ("GET", ["login", "recorder"]):
                    var sessionId = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                    _sessions[sessionId] = true;
                    response.Redirect("symerio://login/?session_id=" + sessionId);
                    break;
                case ("GET", ["api", "auth", "session", "me"]):
                    Reply(response, signedIn ? 200 : 401, signedIn ? """{"name":"Stand-in user"}""" : "");
                    break;
                case ("GET", ["api", "workspace", "recorder"]):
                    Reply(response, signedIn ? 200 : 401, signedIn ? _workspacesJson : "");
                    break;
                case ("POST", ["api", "workspace", var workspaceUid, "recorder", "create-recording"]):
                    if (!signedIn) Reply(response, 401);
                    else if (!_workspaceUids.Contains(workspaceUid)) Reply(response, 404, "Unknown workspace");
                    else CreateRecording(request, response);
                    break;
                case ("PUT", ["upload", var recordingUid, var fileName]):
                    Upload(request, response, recordingUid, fileName);
                    break;
                case ("GET", ["editor", var recordingUid]) when _recordings.TryGetValue(recordingUid, out var files):
                    var page = new StringBuilder($"Recording {recordingUid}\n");
                    foreach (var (name, bytes) in files.OrderBy(f => f.Key))
                        lock (bytes) page.AppendLine($"{name} {bytes.Length} {Convert.ToHexString(SHA256.HashData(bytes.ToArray()))}");
                    Reply(response, 200, page.ToString(), "text/plain; charset=utf-8");
                    break;
                default:
                    Reply(response, 404, "Not found");
                    break;
            }
        }
        catch (Exception ex)
        {
            Reply(response, 500, ex.Message);
        }
        finally
        {
            response.Close();
        }
    }

    /// <summary>
    /// Answers with a new recording: files maps each requested file name to its type, and each
    /// file gets its own upload URL.
    /// </summary>
    private void CreateRecording(HttpListenerRequest request, HttpListenerResponse response)
    {
        var recordingUid = Guid.NewGuid().ToString("N");
        var stored = new ConcurrentDictionary<string, MemoryStream>();
        var files = new JsonObject();
        var uploads = new JsonArray();
        foreach (var file in JsonNode.Parse(request.InputStream)!["files"]!.AsArray())
        {
            var name = (string)file!["filename"]!;
            stored[name] = new MemoryStream();
            files[name] = (string?)file["type"];
            uploads.Add(new JsonObject { ["filename"] = name, ["uploadUrl"] = $"{BaseUrl}/upload/{recordingUid}/{Uri.EscapeDataString(name)}" });
        }
        _recordings[recordingUid] = stored;
        Reply(response, 200, new JsonObject
        {
            ["uid"] = recordingUid,
            ["files"] = files,
            ["uploads"] = uploads,
            ["openEditorUrl"] = $"{BaseUrl}/editor/{recordingUid}",
        }.ToJsonString());
    }

    /// <summary>
    /// Takes one "Content-Range: bytes a-b/total" chunk, which must start where the stored bytes
    /// end; answers 308 until the last byte has arrived, then 200.
    /// </summary>
    private void Upload(HttpListenerRequest request, HttpListenerResponse response, string recordingUid, string fileName)
    {
        if (!_recordings.TryGetValue(recordingUid, out var files) || !files.TryGetValue(fileName, out var stored))
        {
            Reply(response, 404, "Unknown upload URL");
            return;
        }
        var range = Regex.Match(request.Headers["Content-Range"] ?? "", @"^bytes (\d+)-\d+/(\d+)$");
        if (!range.Success)
        {
            Reply(response, 400, "Content-Range is missing");
            return;
        }
        lock (stored)
        {
            if (long.Parse(range.Groups[1].Value) != stored.Length)
            {
                Reply(response, 416, $"The next chunk must start at byte {stored.Length}");
                return;
            }
            request.InputStream.CopyTo(stored);
            if (stored.Length < long.Parse(range.Groups[2].Value))
            {
                response.AddHeader("Range", $"bytes=0-{stored.Length - 1}");
                Reply(response, 308);
            }
            else
            {
                Reply(response, 200);
            }
        }
    }

    private static void Reply(HttpListenerResponse response, int status, string body = "", string contentType = "application/json")
    {
        var bytes = Encoding.UTF8.GetBytes(body);
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
    }
}
