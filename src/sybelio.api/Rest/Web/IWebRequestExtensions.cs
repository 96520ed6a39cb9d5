/*
 * Adds helpers to IWebRequest that set the Authorization and Content-Range headers, and that send
 * a request and hand its response body stream to a caller callback. The response and the stream
 * are disposed as soon as that callback returns. The synchronous and asynchronous Send paths share
 * that shape, and the GetResponseData methods build on them by buffering the whole body into a
 * byte array. Callbacks must finish with the stream before returning, because it is closed right
 * after.
 */
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System;
using System.Net;

namespace sybelio.api.Rest.Web
{
    /// <summary>
    /// Extension methods for IWebRequest.
    /// </summary>
    public static class IWebRequestExtensions
    {
        public static void SetAuthorizationHeader(this IWebRequest request, string value)
        {
            // The value is stored exactly as given; no scheme prefix is added here.
            request.Headers["Authorization"] = value;
        }

        public static void SetContentRange(
            this IWebRequest request, 
            long startOffset, 
            long endOffset, 
            long totalSize)
        {

            // For example, offsets 0 and 1023 with a total of 4096 give "bytes 0-1023/4096";
            // nothing checks the offsets against each other or against the total.
            request.Headers[HttpRequestHeader.ContentRange] = 
                string.Format("bytes {0}-{1}/{2}", startOffset, endOffset, totalSize);
        }

        public static void Send(this IWebRequest request, Action<Stream> onResponseStream)
        {
            // The stream and then the response are disposed after the callback, even if the
            // callback throws.
            using (var rsp = request.GetResponse())
                using (var rspStream = rsp.GetResponseStream())

                    onResponseStream(rspStream);
        }

        public static TResult Send<TResult>(this IWebRequest request, Func<Stream, TResult> onResponseStream)
        {
            using (var rsp = request.GetResponse())
                using (var rspStream = rsp.GetResponseStream())

                    return onResponseStream(rspStream);
        }

        public static System.Threading.Tasks.Task SendAsync(this IWebRequest request, Func<Stream, System.Threading.Tasks.Task> onResponseStream)
        {
            return SendAsync(request, CancellationToken.None, onResponseStream);
        }

        public static async System.Threading.Tasks.Task SendAsync(this IWebRequest request, CancellationToken cancellation, Func<Stream, System.Threading.Tasks.Task> onResponseStream)
        {
            using (var rsp = await request.GetResponseAsync().ConfigureAwait(false))
            {
                // Cancellation is observed only at these checkpoints, after the response arrives
                // and after the stream opens; throwing here still disposes the response through
                // the using block.
                cancellation.ThrowIfCancellationRequested();

                using (var rspStream = rsp.GetResponseStream())
                {
                    cancellation.ThrowIfCancellationRequested();

                    // ConfigureAwait(false) lets the continuation run without the caller's
                    // synchronization context.
                    await onResponseStream(rspStream).ConfigureAwait(false);
                }
            }
        }

        public static System.Threading.Tasks.Task<TResult> SendAsync<TResult>(this IWebRequest request, Func<Stream, System.Threading.Tasks.Task<TResult>> onResponseStream)
        {
            return SendAsync<TResult>(request, CancellationToken.None, onResponseStream);
        }

        public static async System.Threading.Tasks.Task<TResult> SendAsync<TResult>(this IWebRequest request, CancellationToken cancellation, Func<Stream, System.Threading.Tasks.Task<TResult>> onResponseStream)
        {
            using (var rsp = await request.GetResponseAsync().ConfigureAwait(false))
            {
                cancellation.ThrowIfCancellationRequested();

                using (var rspStream = rsp.GetResponseStream())
                {
                    cancellation.ThrowIfCancellationRequested();

                    return await onResponseStream(rspStream).ConfigureAwait(false);
                }
            }
        }

        public static byte[] GetResponseData(this IWebRequest request)
        {
            return request.Send(rspStream =>
                {
                    using (var ms = new MemoryStream())
                    {
                        // The whole body is buffered in memory; an empty body yields a zero-length
                        // array.
                        rspStream.CopyTo(ms);
                        return ms.ToArray();
                    }
                });
        }

        public static System.Threading.Tasks.Task<byte[]> GetResponseDataAsync(this IWebRequest request)
        {
            return GetResponseDataAsync(request, CancellationToken.None);
        }

        public static System.Threading.Tasks.Task<byte[]> GetResponseDataAsync(this IWebRequest request, CancellationToken cancellation)
        {
            return request.SendAsync(cancellation, async rspStream =>
                {
                    using (var ms = new MemoryStream())
                    {
                        await rspStream.CopyToAsync(ms).ConfigureAwait(false);
                        // Checked after the full copy, so a token cancelled during the copy
                        // discards the buffered data instead of returning it.
                        cancellation.ThrowIfCancellationRequested();

                        return ms.ToArray();
                    }
                });
        }
    }
}
