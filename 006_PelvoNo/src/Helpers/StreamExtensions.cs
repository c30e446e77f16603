/*
 * Copies one stream into another in chunks, either blocking or async, and disposes both streams
 * afterwards, so the caller hands over ownership of both.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PelvoNo.Helpers {
    public static class StreamExtensions {
        public static void BufferedCopy(this Stream input, Stream output, int bufferSizeInBytes = 0) {
            // A zero or negative size falls back to half a megabyte: 1024 * 1024 / 2 = 524288
            // bytes.
            var bytesPerMB = bufferSizeInBytes > 0 ? bufferSizeInBytes : BufferSize.Megabyte / 2;
            using (output) {
                using (input) {
                    var buffer = new byte[bytesPerMB];
                    int bytesRead = 0;
                    // Read returns 0 only at end of stream, so each pass writes just the bytes
                    // actually read, even when a chunk comes back short.
                    while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) {
                        output.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
        public static async Task BufferedCopyAsync(this Stream input, Stream output, int bufferSizeInBytes = 0, CancellationToken cancelToken = new CancellationToken()) {
            var bytesPerMB = bufferSizeInBytes > 0 ? bufferSizeInBytes : BufferSize.Megabyte / 2;
            using (output) {
                using (input) {
                    byte[] buffer = new byte[bytesPerMB];
                    int bytesRead;
                    // The token goes to both the read and the write, so a cancelled copy leaves
                    // the loop by exception and the using blocks still dispose both streams.
                    while ((bytesRead = await input.ReadAsync(buffer, 0, buffer.Length, cancelToken)) > 0) {
                        await output.WriteAsync(buffer, 0, bytesRead, cancelToken);
                    }
                }
            }
        }
    }
}

namespace PelvoNo.Helpers {
    /// <summary>
    /// Buffer sizes in bytes.
    /// </summary>
    public static class BufferSize {
        public const int Megabyte = 1024 * 1024;
    }
}
