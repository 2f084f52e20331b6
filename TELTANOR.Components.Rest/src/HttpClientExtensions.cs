/*
 * Adds extension methods to HttpClient that send requests with the PATCH, SEARCH and SUBSCRIBE
 * verbs. Each method builds an HttpRequestMessage with a custom HttpMethod and hands it to
 * SendAsync. PATCH and SUBSCRIBE attach the given content as the body, while SEARCH sends only a
 * method and a URI. The response comes back unchecked, so callers must inspect its status
 * themselves. Overloads pair up by target type, string or Uri, and by whether a CancellationToken
 * is passed.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace TELTANOR.Components.Rest
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// A string URI may be relative, in which case HttpClient resolves it against its
        /// BaseAddress, or absolute, in which case it is used as given.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = content
            };

            // ConfigureAwait(false) lets the continuation run on any thread, so a caller that
            // blocks on this task from a UI or ASP.NET synchronization context does not deadlock
            // waiting for that context.
            return await client.SendAsync(request)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Same as the overload above, but the token reaches SendAsync, so cancelling it aborts the
        /// send and ends the task as canceled.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = content
            };

            return await client.SendAsync(request, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// No content is set, so a SEARCH request carries no body and any query must be encoded in
        /// the URI itself.
        /// </summary>
        public static async Task<HttpResponseMessage> SearchAsync(this HttpClient client, string requestUri)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("SEARCH"), requestUri);

            return await client.SendAsync(request)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public static async Task<HttpResponseMessage> SearchAsync(this HttpClient client, string requestUri, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("SEARCH"), requestUri);

            return await client.SendAsync(request, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// SUBSCRIBE sends its content as the body, exactly as the PATCH overloads do.
        /// </summary>
        public static async Task<HttpResponseMessage> SubscribeAsync(this HttpClient client, string requestUri, HttpContent content)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("SUBSCRIBE"), requestUri)
            {
                Content = content
            };

            return await client.SendAsync(request)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public static async Task<HttpResponseMessage> SubscribeAsync(this HttpClient client, string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("SUBSCRIBE"), requestUri)
            {
                Content = content
            };

            return await client.SendAsync(request, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// The Uri overloads below mirror the string ones one for one and skip the string parsing
        /// that HttpRequestMessage otherwise does itself.
        /// </summary>
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, System.Uri requestUri, HttpContent content)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = content
            };

            return await client.SendAsync(request)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, System.Uri requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = content
            };

            return await client.SendAsync(request, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public static async Task<HttpResponseMessage> SearchAsync(this HttpClient client, System.Uri requestUri)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("SEARCH"), requestUri);

            return await client.SendAsync(request)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public static async Task<HttpResponseMessage> SearchAsync(this HttpClient client, System.Uri requestUri, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("SEARCH"), requestUri);

            return await client.SendAsync(request, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public static async Task<HttpResponseMessage> SubscribeAsync(this HttpClient client, System.Uri requestUri, HttpContent content)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("SUBSCRIBE"), requestUri)
            {
                Content = content
            };

            return await client.SendAsync(request)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public static async Task<HttpResponseMessage> SubscribeAsync(this HttpClient client, System.Uri requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("SUBSCRIBE"), requestUri)
            {
                Content = content
            };

            return await client.SendAsync(request, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
