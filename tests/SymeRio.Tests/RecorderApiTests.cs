using Xunit;
using System.Security.Cryptography;
using System.Text.Json;
using SymeRio.Enums;
using SymeRio.Helpers;
using SymeRio.Helpers.Http;
using SymeRio.Models.Action;
using SymeRio.Models.Upload;
using SymeRio.Models.Upload.MetaData;

namespace SymeRio.Tests;

/// <summary>
/// Sign-in and upload as the recorder joins them, against the API stand-in. One class, so the tests
/// run one after another over the one stored session.
/// </summary>
public class RecorderApiTests
{
    private const string SESSION_ID_PREFIX = "symerio://login/?session_id=";

    /// <summary>
    /// Opens the sign-in page as the browser would, takes the session from the link it redirects
    /// to and stores it, as App does with the link.
    /// </summary>
    private static async Task SignInAsync()
    {
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        using var response = await client.GetAsync(Constants.URL.LOGIN_URL);
        var link = response.Headers.Location!.OriginalString;
        Assert.StartsWith(SESSION_ID_PREFIX, link);
        CredentialManagerHelper.SaveSessionId(link.Substring(SESSION_ID_PREFIX.Length));
    }

    [Fact]
    public async Task IssuedSessionSignsInAndUnknownSessionHasExpired()
    {
        await SignInAsync();
        var sessionId = CredentialManagerHelper.GetSessionId()!;
        Assert.Equal(AuthStatus.Success, (await HttpHelper.Authenticate(sessionId)).Status);

        // The given id is checked, not the stored one.
        Assert.Equal(AuthStatus.SessionExpired, (await HttpHelper.Authenticate("never-issued")).Status);
    }

    [Fact]
    public async Task SignedInUserGetsWorkspacesOfTheDataFile()
    {
        await SignInAsync();
        using var dataFile = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "workspaces.json")));

        var workspaces = await HttpHelper.GetWorkspaces();

        Assert.Equal(dataFile.RootElement.EnumerateArray().Select(w => w.GetProperty("uid").GetString()), workspaces.Select(w => w.uid));
        Assert.All(workspaces, w => Assert.False(string.IsNullOrEmpty(w.name)));
    }

    [Fact]
    public async Task RecordingFilesArriveByteForByte()
    {
        await SignInAsync();
        var workspace = (await HttpHelper.GetWorkspaces())[0];
        var baseDir = Directory.CreateTempSubdirectory().FullName;
        // Larger than one 8 MB chunk, so it goes up in two ranged PUTs.
        var video = RandomNumberGenerator.GetBytes(9 * 1024 * 1024);
        File.WriteAllBytes(Path.Combine(baseDir, "capture.mp4"), video);
        File.WriteAllText(Path.Combine(baseDir, "input_events.json"), "[]");

        var request = new CreateScreenRecordingRequest { Type = "tutorial", Title = "Test recording" };
        request.Files.Add(new MediaItem("capture.mp4", FileType.Video, new VideoMetadata { Recorder = new RecorderMetadata(), Width = 1920, Height = 1080 }) { filesize = video.Length });
        request.Files.Add(new MediaItem("input_events.json", FileType.InputEvents) { filesize = 2 });
        var response = (await HttpHelper.CreateScreenRecording(workspace.uid, request.GetJson()))!;

        Assert.Equal(["capture.mp4", "input_events.json"], response.Uploads.Select(u => u.Filename));
        foreach (var upload in response.Uploads)
        {
            Assert.True(await HttpHelper.UploadFile(upload.UploadUrl, Path.Combine(baseDir, upload.Filename)));
        }

        using var client = new HttpClient();
        var editorPage = await client.GetStringAsync(response.OpenEditorUrl);
        Assert.Contains($"capture.mp4 {video.Length} {Convert.ToHexString(SHA256.HashData(video))}", editorPage);
    }

    [Fact]
    public async Task UploadFileThrowsWhenRefusedAndReturnsFalseForMissingFile()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "data");

        await Assert.ThrowsAsync<Exception>(() => HttpHelper.UploadFile(Constants.URL.API_URL + "/upload/unknown/file.mp4", file));
        Assert.False(await HttpHelper.UploadFile(Constants.URL.API_URL + "/upload/unknown/file.mp4", file + ".missing"));
    }
}
