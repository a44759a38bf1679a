using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace SymeRio.Helpers.Http
{
    /// <summary>
    /// Streams one byte range of a file as a request body without loading the whole chunk into
    /// memory.
    /// </summary>
    public class ChunkedFileContent : HttpContent
    {
        private readonly string _filePath;
        private readonly long _start;
        private readonly long _length;
        private readonly long _alreadyUploaded;
        private readonly long _totalFileSize;
        private readonly Action<long>? _onProgress;

        // Use 64 KB buffer or another size that suits your needs
        private const int DefaultBufferSize = 64 * 1024;

        /// <summary>
        /// chunkStart and chunkLength are byte offsets into the file; alreadyUploaded is the count
        /// of bytes finished before this chunk, used only to report overall progress.
        /// </summary>
        public ChunkedFileContent(
            string filePath,
            long chunkStart,
            long chunkLength,
            long alreadyUploaded,
            long totalFileSize,
            Action<long>? onProgress)
        {
            _filePath = filePath;
            _start = chunkStart;
            _length = chunkLength;
            _alreadyUploaded = alreadyUploaded;
            _totalFileSize = totalFileSize;
            _onProgress = onProgress;

            // Set the Content-Length to the chunk length
            Headers.ContentLength = _length;
        }

        // Tell the client what length we expect this content to have
        protected override bool TryComputeLength(out long length)
        {
            // Reporting a known length lets HttpClient send Content-Length rather than chunked
            // transfer encoding, which ranged PUT uploads expect.
            length = _length;
            return true;
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
        {
            // Buffer to read/write chunk data
            var buffer = new byte[DefaultBufferSize];

            // Track how many bytes we've *actually* written from the file for this chunk
            long totalBytesInThisChunk = 0;

            // Open our file, seek to the chunk start
            using var fileStream = File.OpenRead(_filePath);
            // The file is reopened for each serialization, so a retried send streams the same
            // range again from the start.
            fileStream.Seek(_start, SeekOrigin.Begin);

            // We will read until we've read _length bytes or the file ends
            long remaining = _length;

            while (remaining > 0)
            {
                // The cast is safe because the smaller value is at most the buffer length.
                int toRead = (int)Math.Min(buffer.Length, remaining);
                int bytesRead = await fileStream.ReadAsync(buffer, 0, toRead);
                // If the file is shorter than expected, fewer than Content-Length bytes are
                // written and the request fails at the transport level.
                if (bytesRead <= 0)
                {
                    // EOF or no data read; break out
                    break;
                }

                // Write those bytes to the request body
                await stream.WriteAsync(buffer, 0, bytesRead);

                // Update counters
                totalBytesInThisChunk += bytesRead;
                remaining -= bytesRead;

                // Progress is overall, not per chunk: e.g. the second 8 MB chunk after 3 MB of it
                // reports 8 MB + 3 MB = 11 MB.
                long totalSent = _alreadyUploaded + totalBytesInThisChunk;
                _onProgress?.Invoke(totalSent);
            }
        }
    }
}
