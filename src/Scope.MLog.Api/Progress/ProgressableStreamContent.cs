/*
 * Wraps another HttpContent so that its body is copied to the request stream in chunks of at most
 * bufferSize bytes, with progress called with the bytes sent and the total after each chunk. The
 * constructor copies the inner content's headers so that content type and length go out with the
 * request, and TryComputeLength reuses the inner Content-Length. Disposing this content also
 * disposes the inner one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Scope.MLog.Api.Progress
{
    /// <summary>
    /// Sends the inner content in chunks of the given size and reports the bytes sent so far and
    /// the total after each chunk.
    /// </summary>
    public class ProgressableStreamContent : HttpContent
    {
        readonly HttpContent content;
        readonly int bufferSize;
        readonly Action<long, long> progress;

        public ProgressableStreamContent(HttpContent content, int bufferSize, Action<long, long> progress)
        {
            this.content = content;
            this.bufferSize = bufferSize;
            this.progress = progress;

            foreach (var header in content.Headers)
            {
                // TryAddWithoutValidation copies each header value as it stands, without the
                // header parser rejecting it.
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var inner = await content.ReadAsStreamAsync();
            // The total is the inner stream's length; e.g. a 10,000-byte body with bufferSize 4096
            // reports (4096, 10000), then (8192, 10000), then (10000, 10000).
            long total = inner.Length;
            long sent = 0;
            var buffer = new byte[bufferSize];
            int read;
            while ((read = await inner.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await stream.WriteAsync(buffer, 0, read);
                sent += read;
                progress(sent, total);
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            // -1 stands for an unknown length, and returning false marks the length as not
            // computable.
            length = content.Headers.ContentLength ?? -1;
            return length >= 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                content.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
