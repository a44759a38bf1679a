/*
 * Wraps the server's REST calls and the resumable file upload. Authentication, workspace listing
 * and recording creation each build a fresh HttpClient through CreateHttpClientWithSessionId,
 * which passes its handler through ProxyHelper and attaches the session cookie; each client is
 * disposed when its call ends. Authenticate and GetWorkspaces turn failures into result values,
 * while CreateScreenRecording logs and rethrows. UploadFile uses a separate client and sends the
 * file as sequential PUT requests of at most 8 MB, each streamed by ChunkedFileContent and tagged
 * with a Content-Range header.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SymeRio.Managers;
using SymeRio.Models.Action;
using SymeRio.Models.Upload;

namespace SymeRio.Helpers.Http
{
    internal class HttpHelper
    {
        // Store the static logger
        private static readonly ILogger _logger = LoggingManager.GetLogger<HttpHelper>();

        /// <summary>
        /// The session ID cookie name.
        /// </summary>
        public const string SYMERIO_SESSION_COOKIE_NAME = "vs.sid";

        /// <summary>
        /// Creates an HttpClient that injects a session cookie (vs.sid)
        /// by adding it to the CookieContainer before initialization.
        /// The given session id is used, or the stored one when none is given.
        /// </summary>
        private static HttpClient CreateHttpClientWithSessionId(string? sessionId = null)
        {
            // 1) Prepare base URI   
            var baseUri = new Uri(Constants.URL.API_URL);

            // 2) Create CookieContainer and custom handler
            var cookieContainer = new CookieContainer();

            // Cookies must be enabled on the handler for the container's cookie to be sent. The
            // handler is built first so ProxyHelper can configure it before the HttpClient takes
            // it over; the client disposes it along with itself.
            var handler = new HttpClientHandler
            {
                UseCookies = true,
                CookieContainer = cookieContainer
            };

            ProxyHelper.ConfigureProxy(handler);

            // 3) Inject session if available
            var sid = sessionId ?? CredentialManagerHelper.GetSessionId();
            // A null or empty id, whether passed in or stored, leaves the client without a cookie,
            // so its requests carry no session.
            if (!string.IsNullOrEmpty(sid))
            {
                // Scoping the cookie to the API host and the root path makes it accompany every
                // endpoint used here, such as /api/auth/session/me and /api/workspace/recorder.
                var sidCookie = new Cookie(SYMERIO_SESSION_COOKIE_NAME, sid)
                {
                    Domain = baseUri.Host,
                    Path = "/"
                };
                cookieContainer.Add(baseUri, sidCookie);
            }

            // 4) Build HttpClient
            return new HttpClient(handler)
            {
                DefaultRequestHeaders =
                {
                    CacheControl = new CacheControlHeaderValue
                    {
                        NoCache = true,
                        NoStore = true
                    }
                },
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        /// <summary>
        /// Checks if a session ID is valid by calling the "me" endpoint,
        /// but returns detailed authentication status.
        /// </summary>
        /// <param name="sessionId">Session ID to verify.</param>
        /// <returns>AuthResult with detailed status and error message (if any).</returns>
        public static async Task<AuthResult> Authenticate(string sessionId)
        {
            // This check sits outside the try block, so a missing id throws to the caller instead
            // of coming back as an AuthResult.
            if (string.IsNullOrEmpty(sessionId))
            {
                throw new Exception("Session id can not be empty");
            }

            var url = $"{Constants.URL.API_URL}/api/auth/session/me";

            try
            {
                _logger.LogDebug("Authentication starts at: {Url}", url);

                using var client = CreateHttpClientWithSessionId(sessionId);
                // Only the status code is used; the response body is never read.
                using var response = await client.GetAsync(url);

                var statusCode = (int)response.StatusCode;
                _logger.LogDebug("Authentication got response: {StatusCode}", statusCode);

                // 200 means the session is live and 401 means it has expired. Any other code, such
                // as 403 or 500, becomes UnknownError with the number in its message.
                return statusCode switch
                {
                    (int)HttpStatusCode.OK => new AuthResult(AuthStatus.Success, null),
                    (int)HttpStatusCode.Unauthorized => new AuthResult(AuthStatus.SessionExpired, null),
                    _ => new AuthResult(AuthStatus.UnknownError, $"Response code: {statusCode}")
                };
            }
            catch (HttpRequestException httpEx) // Catch HTTP-specific exceptions first
            {
                _logger.LogError(httpEx, $"Authentication failed with status code {httpEx.StatusCode}");
                return new AuthResult(AuthStatus.NetworkError, $"Can't connect to server: {httpEx.Message}");
            }
            catch (Exception ex) // Catches any other unexpected errors
            {
                // Any other exception also becomes a NetworkError result, including the
                // cancellation HttpClient raises when the 30-second timeout elapses.
                _logger.LogError(ex, "Authentication failed with unknown error");
                return new AuthResult(AuthStatus.NetworkError, $"Timeout error: {ex.Message}");
            }
        }

        /// <summary>
        /// Posts JSON that the caller has already serialized to the workspace's create-recording
        /// endpoint and parses the reply. A non-success status, a null deserialization and
        /// transport errors all end in a logged rethrow, so every normal return is a non-null
        /// object.
        /// </summary>
        public static async Task<CreateScreenRecordingResponse?> CreateScreenRecording(string workspaceGuid, string jsonRequest)
        {
            var url = $"{Constants.URL.API_URL}/api/workspace/{workspaceGuid}/recorder/create-recording";

            using var client = CreateHttpClientWithSessionId();
            using var content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

            try
            {
                using var response = await client.PostAsync(url, content);

                // The error body goes into the exception text, so the caller sees the server's
                // reason next to both the numeric and the named status, such as "400 BadRequest:
                // ...".
                if (!response.IsSuccessStatusCode)
                {
                    var errorString = await response.Content.ReadAsStringAsync();
                    throw new Exception($"Request to {url} failed with status code {(int)response.StatusCode} {response.StatusCode}: {errorString}");
                }

                var responseString = await response.Content.ReadAsStringAsync();
                return JsonSerializer.Deserialize<CreateScreenRecordingResponse>(responseString) ?? throw new Exception("Failed to deserialize CreateScreenRecordingResponse.");
            }
            catch (HttpRequestException httpEx) // Catch HTTP-specific exceptions first
            {
                _logger.LogError(httpEx, "CreateScreenRecording failed with status code {StatusCode}");
                // A bare throw keeps the original exception and its stack trace after logging.
                throw;
            }
            catch (Exception ex) // Catches any other unexpected errors
            {
                _logger.LogError(ex, "CreateScreenRecording failed with unknown error");
                throw;
            }
        }

        /// <summary>
        /// Gets the user's workspaces from the server.
        /// </summary>
        public static async Task<Workspace[]> GetWorkspaces()
        {
            var url = $"{Constants.URL.API_URL}/api/workspace/recorder";

            using var client = CreateHttpClientWithSessionId();
            try
            {
                _logger.LogDebug("Getting workspaces starts at: {Url}", url);
                using var response = await client.GetAsync(url);

                // This exception does not reach the caller. The general catch below logs it and
                // returns an empty array, just as it does for a network failure.
                if (!response.IsSuccessStatusCode)
                {
                    var errorString = await response.Content.ReadAsStringAsync();
                    throw new Exception($"Request to {url} failed with status code {(int)response.StatusCode}: {errorString}");
                }

                var responseString = await response.Content.ReadAsStringAsync();
                // A body of JSON null also yields an empty array rather than null.
                return JsonSerializer.Deserialize<Workspace[]>(responseString) ?? Array.Empty<Workspace>();
            }
            catch (HttpRequestException httpEx) // Catch HTTP-specific exceptions first
            {
                _logger.LogError(httpEx, $"Getting workspaces failed with status code {httpEx.StatusCode}");
                return Array.Empty<Workspace>();
            }
            catch (Exception ex) // Catches any other unexpected errors
            {
                _logger.LogError(ex, "Getting workspaces failed with unknown error");
                return Array.Empty<Workspace>();
            }
        }

        /// <summary>
        /// Returns false only when the file does not exist and true after the last chunk is
        /// accepted. Any failed chunk throws. progressCallback receives the file path and the
        /// running byte count for the whole file.
        /// </summary>
        public static async Task<bool> UploadFile(
            string resumableSessionUrl,
            string filePath,
            Action<string, long>? progressCallback = null)
        {
            if (!File.Exists(filePath)) 
            {
                return false;
            }

            // For example, a 20 MB file (20,971,520 bytes) goes as three PUTs, 0-8388607,
            // 8388608-16777215 and 16777216-20971519, and the last one carries 4,194,304 bytes.
            const long maxChunkSize = 8 * 1024 * 1024; // 8 MB
            var fileSize = new FileInfo(filePath).Length;

            // This client gets neither the session cookie nor the ProxyHelper configuration used
            // by CreateHttpClientWithSessionId. One client serves every chunk.
            using var httpClient = new HttpClient();

            _logger.LogDebug("Start uploading {FilePath} to {ResumableSessionUrl}", filePath, resumableSessionUrl);

            var fileName = Path.GetFileName(filePath);

            // Track how many bytes we have passed to HttpClient so far
            long totalBytesSentSoFar = 0;

            // A zero-byte file never enters the loop, so no request is sent and the method still
            // returns true.
            while (totalBytesSentSoFar < fileSize)
            {
                long remainingBytes = fileSize - totalBytesSentSoFar;
                long thisChunkSize = Math.Min(maxChunkSize, remainingBytes);

                long chunkStart = totalBytesSentSoFar;
                // Content-Range end offsets are inclusive, hence the minus one; an 8 MB chunk
                // starting at 0 ends at 8388607.
                long chunkEnd = chunkStart + thisChunkSize - 1;

                // Prepare the PUT request
                using var requestMessage = new HttpRequestMessage(HttpMethod.Put, resumableSessionUrl);

                // Avoid "Expect: 100-continue" issues
                requestMessage.Headers.ExpectContinue = false;

                // Attach our custom streaming content
                requestMessage.Content = new ChunkedFileContent(
                    filePath: filePath,
                    chunkStart: chunkStart,
                    chunkLength: thisChunkSize,
                    alreadyUploaded: totalBytesSentSoFar,
                    totalFileSize: fileSize,
                    onProgress: (overallBytesSent) =>
                    {
                        // ChunkedFileContent reports alreadyUploaded plus the bytes written so far
                        // in this chunk. The value therefore keeps climbing toward fileSize across
                        // chunks instead of restarting at zero, and it counts bytes handed to the
                        // request stream, not bytes the server has confirmed.
                        progressCallback?.Invoke(filePath, overallBytesSent);
                    }
                );

                // Add “Content-Range” only
                // Because the chunk length is already known from ChunkedFileContent
                requestMessage.Content.Headers.TryAddWithoutValidation(
                    "Content-Range",
                    $"bytes {chunkStart}-{chunkEnd}/{fileSize}"
                );

                // It is declared outside the try so that the finally block can dispose it even
                // when the status check throws.
                HttpResponseMessage? response = null;

                try
                {
                    response = await httpClient.SendAsync(requestMessage);

                    // Depending on the cloud provider
                    // The response code might be 200, 201, 308 or 
                    // you might get a non-2xx while uploading subsequent chunks
                    var statusCode = (int)response.StatusCode;
                    // 308 counts as success because intermediate chunks of a resumable upload may
                    // be answered with it. Any other code, such as 400 or 503, stops the whole
                    // upload.
                    bool isSuccess = (statusCode == 200 || statusCode == 201 || statusCode == 308);

                    if (!isSuccess)
                    {
                        string msg = $"Can't upload {fileName} (code: {statusCode})";

                        // Reading the body is best effort; if it fails, the message keeps only the
                        // file name and the code.
                        try
                        {
                            msg += "\n" + await response.Content.ReadAsStringAsync();
                        }
                        catch { }

                        _logger.LogError("Failed uploading file {FileName}, {Msg}", fileName, msg);
                        throw new Exception(msg);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure, including the status exception thrown just above, is logged
                    // and rethrown wrapped, with the original as InnerException. No further chunks
                    // are sent after that.
                    string msg = $"Can't upload {fileName} (error: {ex.Message})";
                    _logger.LogError(ex, "Failed uploading file {FileName}", fileName);
                    throw new Exception(msg, ex);
                }
                finally
                {
                    response?.Dispose();
                }

                // Advance our offset
                totalBytesSentSoFar += thisChunkSize;
            }

            return true;
        }
    }
}
