/*
 * Sends GET, POST, PATCH, PUT, DELETE, SEARCH and SUBSCRIBE requests through one shared HttpClient
 * to paths appended to a fixed base URL. Results come back as body text, a stream, a success flag
 * or the raw response. Every send first passes through EnsureHttpClientInitialized for one-time
 * header setup, then hands a send lambda to GetResponseWithDnsFailover. That method resolves the
 * URI, can retry unsuccessful sends against the host's IPv4 addresses, and on 401 or 407 asks
 * CredentialsRequired subscribers for credentials and resends. The handler, client, cached address
 * list and default headers are shared by all calls on one instance.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using System.Timers;

namespace TELTANOR.Components.Rest
{
	public class RestClient : IDisposable
	{
		/// <summary>
		/// Kept as a field because the client is built with disposeHandler false, so Dispose must
		/// release it, and because proxy credentials are replaced on it after a 401 or 407
		/// response.
		/// </summary>
		private readonly HttpClientHandler httpClientHandler;
		private readonly HttpClient httpClient;
		/// <summary>
		/// IPv4 addresses of the base URL's host, looked up by ResolveUri on the first failover
		/// retry and reused by every later retry on this instance; it is refilled only while it is
		/// null or empty.
		/// </summary>
		private IPAddress[] addressList;
		/// <summary>
		/// Volatile so that the unlocked first check in EnsureHttpClientInitialized sees the flag
		/// that another thread wrote inside the lock.
		/// </summary>
		private volatile bool isHttpClientInitialized;
		/// <summary>
		/// Lock object for the one-time header setup in EnsureHttpClientInitialized, so that two
		/// threads making their first request cannot both add the default headers.
		/// </summary>
		[NonSerialized]
		private readonly object syncRoot = new object();

		#region 10hdr public properties
		/// <summary>
		/// Number of extra failover attempts made after the first send when UseDnsFailover is on.
		/// With 0, the first outcome stands, and an HttpRequestException from the first send is not
		/// swallowed.
		/// </summary>
		public int RetryCount { get; set; } = 3;
        #endregion

        #region 15cs constructor
        /// <summary>
        /// BaseUrl is later concatenated directly with each request path, so it must carry the
        /// scheme and whatever separator joins it to the paths. If username and password are both
        /// null or empty, the handler sends the process's default credentials. If either one is
        /// given, both go into a NetworkCredential as they are, so one of them may be null.
        /// </summary>
        public RestClient(
			string baseUrl,
			string username = null,
			string password = null)
		{
			BaseUrl = baseUrl;
			// PreAuthenticate lets the handler send credentials with later requests after the
			// first authentication challenge, so each request does not wait for a new challenge.
			httpClientHandler = new HttpClientHandler
			{
				Proxy = WebRequest.DefaultWebProxy,
				SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12,
				UseProxy = true,
				PreAuthenticate = true,
				AllowAutoRedirect = true
			};
			// The default proxy is null when none is configured, so credentials are attached only
			// when a proxy object exists.
			if (httpClientHandler.Proxy != null)
			{
				httpClientHandler.Proxy.Credentials = CredentialCache.DefaultCredentials;
			}
			if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password))
			{
				httpClientHandler.UseDefaultCredentials = true;
			}
			else
			{
				httpClientHandler.Credentials = new NetworkCredential(username, password);
			}
			// disposeHandler false leaves the handler's lifetime to this class. Dispose releases
			// it separately.
			httpClient = new HttpClient(httpClientHandler, false);
        }
        #endregion

        #region 20spr-public properties
        public string BaseUrl { get; }
        
        /// <summary>
        /// When true, GetResponseWithDnsFailover retries unsuccessful sends up to RetryCount times,
        /// and ResolveUri replaces the host with one of its resolved IPv4 addresses on those
        /// retries.
        /// </summary>
        public bool UseDnsFailover { get; set; }

        public bool IgnoreCertificateValidationErrors
        {
            get => httpClientHandler.ServerCertificateCustomValidationCallback != null;
            set => httpClientHandler.ServerCertificateCustomValidationCallback = value ? (message, cert, chain, errors) => true : (Func<HttpRequestMessage, System.Security.Cryptography.X509Certificates.X509Certificate2, System.Security.Cryptography.X509Certificates.X509Chain, System.Net.Security.SslPolicyErrors, bool>)null;
        }

        /// <summary>
        /// AcceptHeader and UserAgentHeader are read only once, on the first request, so later
        /// changes have no effect. ContentTypeHeader is read on every send that carries a body.
        /// </summary>
        public string AcceptHeader { get; set; }
		public string ContentTypeHeader { get; set; }
		public string UserAgentHeader { get; set; }
        #endregion

        #region 25evt-public events

        /// <summary>
        /// Raised from GetResponseWithDnsFailover when the final response is 401 or 407. A
        /// subscriber fills in the args, and a non-null UserName or Password triggers another send
        /// with those values as proxy credentials.
        /// </summary>
        public event EventHandler<CredentialsEventArgs> CredentialsRequired;
        internal void OnCredentialsRequired(CredentialsEventArgs e)
        {
            CredentialsRequired?.Invoke(this, e);
        }
        #endregion

        #region 30req-protected methods
        /// <summary>
        /// The base version ignores content and throws HttpRequestException for any non-2xx status.
        /// Overrides get the body that was already read, so they can build a richer error. The
        /// callers below return null or false when an override returns without throwing.
        /// </summary>
        protected virtual void EnsureSuccessStatusCode(HttpResponseMessage httpResponse, string content)
        {
            httpResponse.EnsureSuccessStatusCode();
        }
        #endregion

        #region 30rem-public get methods
        /// <summary>
        /// Returns the response without reading or checking it, so 404 and every other failure
        /// reach the caller only as status codes.
        /// </summary>
        public async Task<HttpResponseMessage> GetResponse(string url)
        {
            EnsureHttpClientInitialized();
            return await this.GetResponseWithDnsFailover(async requestUri =>
                await httpClient.GetAsync(requestUri).ConfigureAwait(false), url).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null for 404. Other failures go to EnsureSuccessStatusCode. On success it
        /// returns the content stream, which the caller reads and disposes.
        /// </summary>
        public async Task<Stream> GetStream(string url)
        {
            EnsureHttpClientInitialized();
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
                await httpClient.GetAsync(requestUri).ConfigureAwait(false), url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            else if (!httpResponse.IsSuccessStatusCode)
            {
                // The body is read as text only on the error path, so that EnsureSuccessStatusCode
                // can inspect it. The success path hands out the stream unread.
                var content = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                this.EnsureSuccessStatusCode(httpResponse, content);
                return null;
            }
            return await httpResponse.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null for 404 and otherwise the body text. Any other non-2xx status is passed to
        /// EnsureSuccessStatusCode, which throws by default.
        /// </summary>
        public async Task<string> Get(string url)
        {
            EnsureHttpClientInitialized();
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
                await httpClient.GetAsync(requestUri).ConfigureAwait(false), url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            // The body is read before the status check so that EnsureSuccessStatusCode receives it
            // even for error responses.
            var content = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, content);
            return content;
        }

        /// <summary>
        /// Null arguments, or an empty query string, leave url unchanged. Otherwise the query is
        /// appended after a question mark: a url of "/items" with a query of "a=1" becomes
        /// "/items?a=1".
        /// </summary>
        public async Task<string> Get(string url, object arguments)
        {
            if (arguments == null)
            {
                return await Get(url).ConfigureAwait(false);
            }
            else //build query
            {
                var queryString = RestHelpers.ToQueryString(arguments, true);
                return !string.IsNullOrEmpty(queryString)
                    ? await Get($"{url}?{queryString}").ConfigureAwait(false)
                    : await Get(url).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the query the same way as Get(url, arguments), then applies GetStream's handling
        /// of 404, errors and success.
        /// </summary>
        public async Task<Stream> GetStream(string url, object arguments)
        {
            if (arguments != null)
            {
                var queryString = RestHelpers.ToQueryString(arguments, true);
                return !string.IsNullOrEmpty(queryString)
                    ? await GetStream($"{url}?{queryString}").ConfigureAwait(false)
                    : await GetStream(url).ConfigureAwait(false);
            }
            else
            {
                return await GetStream(url).ConfigureAwait(false);
            }
        }
        #endregion

        #region 31rem-public get request only methods
        /// <summary>
        /// Sends the same GET as GetResponse and returns the response unchecked. Disposing it is
        /// left to the caller.
        /// </summary>
        public async Task<HttpResponseMessage> GetRequestOnly(string url)
        {
            EnsureHttpClientInitialized();
            return await this.GetResponseWithDnsFailover(async requestUri =>
                await httpClient.GetAsync(requestUri).ConfigureAwait(false), url).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies the same query-building rule as Get(url, arguments) and returns the raw
        /// response.
        /// </summary>
        public async Task<HttpResponseMessage> GetRequestOnly(string url, object arguments)
        {
            if (arguments != null)
            {
                var queryString = RestHelpers.ToQueryString(arguments, true);
                return !string.IsNullOrEmpty(queryString)
                    ? await GetRequestOnly($"{url}?{queryString}").ConfigureAwait(false)
                    : await GetRequestOnly(url).ConfigureAwait(false);
            }
            else
            {
                return await GetRequestOnly(url).ConfigureAwait(false);
            }
        }
        #endregion

        #region 32rem-public post methods
        /// <summary>
        /// Sends request as UTF-8 text. The media type is ContentTypeHeader, or form-urlencoded
        /// when that property is null. Like Get, it returns null for 404, sends other failures
        /// through EnsureSuccessStatusCode and otherwise returns the body.
        /// </summary>
        public async Task<string> Post(string url, string request)
        {
            EnsureHttpClientInitialized();
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
            {
                // The content is built inside the lambda because the failover wrapper may call it
                // several times, and each send needs its own content object.
                HttpContent content = new StringContent(request, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.PostAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var response = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, response);
            return response;
        }

        /// <summary>
        /// Turns arguments into a query-style string once, before any attempt. Every failover
        /// attempt then sends that same text as a new content object.
        /// </summary>
        public async Task<string> Post(string url, object arguments)
        {
            EnsureHttpClientInitialized();
            var formData = RestHelpers.ToQueryString(arguments, true);
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(formData, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.PostAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var response = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, response);
            return response;
        }
        #endregion

        #region 33rem-public post request only methods
        /// <summary>
        /// Sends the same body as Post(url, request) but returns the response without checking the
        /// status or reading it.
        /// </summary>
        public async Task<HttpResponseMessage> PostRequestOnly(string url, string request)
        {
            EnsureHttpClientInitialized();
            return await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(request, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.PostAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
        }
        #endregion

        #region 34rem-public patch methods
        /// <summary>
        /// Same contract as Post(url, request), except the send goes through PatchAsync.
        /// </summary>
        public async Task<string> Patch(string url, string request)
        {
            EnsureHttpClientInitialized();
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(request, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.PatchAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var response = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, response);
            return response;
        }

        /// <summary>
        /// Same contract as Post(url, arguments), except the send goes through PatchAsync.
        /// </summary>
        public async Task<string> Patch(string url, object arguments)
        {
            EnsureHttpClientInitialized();
            var formData = RestHelpers.ToQueryString(arguments, true);
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(formData, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.PatchAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var response = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, response);
            return response;
        }
        #endregion

        #region 35rem-public patch request only methods
        /// <summary>
        /// Sends a PATCH like Patch(url, request) and returns the response unchecked.
        /// </summary>
        public async Task<HttpResponseMessage> PatchRequestOnly(string url, string request)
        {
            EnsureHttpClientInitialized();
            return await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(request, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.PatchAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
        }
        #endregion

        #region 36rem-public put methods
        /// <summary>
        /// Same contract as Post(url, request), except the send goes through PutAsync.
        /// </summary>
        public async Task<string> Put(string url, string request)
        {
            EnsureHttpClientInitialized();
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(request, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.PutAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var response = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, response);
            return response;
        }

        /// <summary>
        /// Same contract as Post(url, arguments), except the send goes through PutAsync.
        /// </summary>
        public async Task<string> Put(string url, object arguments)
        {
            EnsureHttpClientInitialized();
            var formData = RestHelpers.ToQueryString(arguments, true);
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(formData, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.PutAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var response = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, response);
            return response;
        }
        #endregion

        #region 37rem-public put request only methods
        /// <summary>
        /// Sends a PUT like Put(url, request) and returns the response unchecked.
        /// </summary>
        public async Task<HttpResponseMessage> PutRequestOnly(string url, string request)
        {
            EnsureHttpClientInitialized();
            return await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(request, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.PutAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
        }
        #endregion

        #region 38rem-public delete methods
        /// <summary>
        /// Returns true for a 2xx response and false for 404. Any other status is passed to
        /// EnsureSuccessStatusCode, and false comes back only if an override does not throw. The
        /// body is never read on success.
        /// </summary>
        public async Task<bool> Delete(string url)
        {
            EnsureHttpClientInitialized();
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
                await httpClient.DeleteAsync(requestUri).ConfigureAwait(false), url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
            else if (!httpResponse.IsSuccessStatusCode)
            {
                var content = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                this.EnsureSuccessStatusCode(httpResponse, content);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The query is appended by the same rule as Get(url, arguments). Calling
        /// EnsureHttpClientInitialized here is repeated harmlessly by the inner Delete.
        /// </summary>
        public async Task<bool> Delete(string url, object arguments)
        {
            EnsureHttpClientInitialized();
            if (arguments != null)
            {
                var queryString = RestHelpers.ToQueryString(arguments, true);
                return !string.IsNullOrEmpty(queryString)
                    ? await Delete($"{url}?{queryString}").ConfigureAwait(false)
                    : await Delete(url).ConfigureAwait(false);
            }
            else
            {
                return await Delete(url).ConfigureAwait(false);
            }
        }
        #endregion

        #region 39rem-public delete request only methods
        /// <summary>
        /// Sends a DELETE and returns the response unchecked, leaving status handling and disposal
        /// to the caller.
        /// </summary>
        public async Task<HttpResponseMessage> DeleteRequestOnly(string url)
        {
            EnsureHttpClientInitialized();
            return await this.GetResponseWithDnsFailover(async requestUri =>
                await httpClient.DeleteAsync(requestUri).ConfigureAwait(false), url).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> DeleteRequestOnly(string url, object arguments)
        {
            if (arguments != null)
            {
                var queryString = RestHelpers.ToQueryString(arguments, true);
                return !string.IsNullOrEmpty(queryString)
                    ? await DeleteRequestOnly($"{url}?{queryString}").ConfigureAwait(false)
                    : await DeleteRequestOnly(url).ConfigureAwait(false);
            }
            else
            {
                return await DeleteRequestOnly(url).ConfigureAwait(false);
            }
        }
        #endregion

        #region 40rem-public search methods
        /// <summary>
        /// Same contract as Get(url), except the send goes through SearchAsync, which takes no
        /// body.
        /// </summary>
        public async Task<string> Search(string url)
        {
            EnsureHttpClientInitialized();
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
                await httpClient.SearchAsync(requestUri).ConfigureAwait(false), url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var content = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, content);
            return content;
        }

        /// <summary>
        /// Appends the query by the same rule as Get(url, arguments) before calling Search(url).
        /// </summary>
        public async Task<string> Search(string url, object arguments)
        {
            if (arguments == null)
            {
                return await Search(url).ConfigureAwait(false);
            }
            else //build query
            {
                var queryString = RestHelpers.ToQueryString(arguments, true);
                return !string.IsNullOrEmpty(queryString)
                    ? await Search($"{url}?{queryString}").ConfigureAwait(false)
                    : await Search(url).ConfigureAwait(false);
            }
        }
        #endregion

        #region 45rem-public mixed methods
        /// <summary>
        /// Same contract as Post(url, request), except the send goes through SubscribeAsync.
        /// </summary>
        public async Task<string> Subscribe(string url, string request)
        {
            EnsureHttpClientInitialized();
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(request, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.SubscribeAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var response = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, response);
            return response;
        }

        /// <summary>
        /// Same contract as Post(url, arguments), except the send goes through SubscribeAsync.
        /// </summary>
        public async Task<string> Subscribe(string url, object arguments)
        {
            EnsureHttpClientInitialized();
            var formData = RestHelpers.ToQueryString(arguments, true);
            var httpResponse = await this.GetResponseWithDnsFailover(async requestUri =>
            {
                HttpContent content = new StringContent(formData, Encoding.UTF8, ContentTypeHeader ?? "application/x-www-form-urlencoded");
                if (!string.IsNullOrEmpty(ContentTypeHeader))
                {
                    content.Headers.ContentType.MediaType = ContentTypeHeader;
                }
                return await httpClient.SubscribeAsync(requestUri, content).ConfigureAwait(false);
            }, url).ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var response = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            this.EnsureSuccessStatusCode(httpResponse, response);
            return response;
        }
        #endregion

        #region 50req-private methods
        /// <summary>
        /// Runs requestAction once against the normal URI. If failover is on, it then retries while
        /// the result is missing or non-2xx. A final 401 or 407 raises CredentialsRequired, and if
        /// credentials come back it sends once more and may retry again. It returns the last
        /// response, whatever its status, so each caller applies its own 404 and error rules.
        /// </summary>
        private async Task<HttpResponseMessage> GetResponseWithDnsFailover(Func<Uri, Task<HttpResponseMessage>> requestAction, string url)
        {
            var requestUri = this.ResolveUri(url);
            HttpResponseMessage httpResponse;
            try
            {
                httpResponse = await requestAction.Invoke(requestUri).ConfigureAwait(false);
            }
            catch (HttpRequestException) when (UseDnsFailover && this.RetryCount > 0)
            {
                httpResponse = null;
            }
            if ((httpResponse == null || !httpResponse.IsSuccessStatusCode) && UseDnsFailover)
            {
                // retryCount starts at 1, so ResolveUri picks address index 0 first. The loop
                // stops at the first 2xx response. Example: with RetryCount 3, a first send
                // returning 503, retry 1 returning 500 and retry 2 returning 200, retry 3 is never
                // made.
                for (var retryCount = 1; retryCount <= this.RetryCount && (httpResponse == null || !httpResponse.IsSuccessStatusCode); retryCount++)
                {
                    try
                    {
                        requestUri = ResolveUri(url, retryCount);
                        httpResponse = await requestAction.Invoke(requestUri).ConfigureAwait(false);
                    }
                    catch (HttpRequestException) when (retryCount < this.RetryCount)
                    {
                        httpResponse = null;
                    }
                    catch (SocketException ex) when (httpResponse == null)
                    {
                        // The host name does not resolve for failover either: reported as the request failure it follows.
                        throw new HttpRequestException(ex.Message, ex);
                    }
                }
            }

            // Reached with the last response of the steps above. Only 401 and 407 lead to a
            // credentials prompt; every other status is returned unchanged.
            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // The args start empty. If no subscriber sets UserName or Password, the 401 or 407
                // response is returned as it is.
                var credentialsEventArgs = new CredentialsEventArgs();
                OnCredentialsRequired(credentialsEventArgs);

                if (credentialsEventArgs.UserName != null || credentialsEventArgs.Password != null)
                {
                    // A proxy object is created when none exists so that the new credentials have
                    // somewhere to live. WebRequest.DefaultWebProxy is preferred, with an empty
                    // WebProxy as fallback.
                    if (httpClientHandler.Proxy == null)
                    {
                        httpClientHandler.Proxy = WebRequest.DefaultWebProxy ?? new WebProxy();
                    }
                    // A null Domain picks the two-part NetworkCredential. Otherwise the domain is
                    // included.
                    if (credentialsEventArgs.Domain == null)
                    {
                        httpClientHandler.Proxy.Credentials = new NetworkCredential(credentialsEventArgs.UserName, credentialsEventArgs.Password);
                    }
                    else
                    {
                        httpClientHandler.Proxy.Credentials = new NetworkCredential(credentialsEventArgs.UserName, credentialsEventArgs.Password, credentialsEventArgs.Domain);
                    }
                    // Resends to the last requestUri, which may already be an address-based URI
                    // from the failover loop. This resend and the retries after it have no
                    // exception handling, so their HttpRequestException propagates.
                    httpResponse = await requestAction.Invoke(requestUri).ConfigureAwait(false);
                    if (!httpResponse.IsSuccessStatusCode && UseDnsFailover)
                    {
                        for (var retryCount = 1; retryCount <= this.RetryCount && !httpResponse.IsSuccessStatusCode; retryCount++)
                        {
                            requestUri = ResolveUri(url, retryCount);
                            httpResponse = await requestAction.Invoke(requestUri).ConfigureAwait(false);
                        }
                    }
                }
            }
            return httpResponse;
        }
        
        /// <summary>
        /// Adds the Accept and User-Agent default headers and sets the DNS refresh timeout once per
        /// instance, using double-checked locking on the volatile flag. It runs before every send,
        /// but the work is done only on the first one.
        /// </summary>
        private void EnsureHttpClientInitialized()
        {
            if (!this.isHttpClientInitialized)
            {
                lock (syncRoot)
                {
                    if (!this.isHttpClientInitialized)
                    {
                        // An empty AcceptHeader adds no Accept header. A non-empty value is parsed
                        // by MediaTypeWithQualityHeaderValue, which throws on a malformed media
                        // type.
                        if (!string.IsNullOrEmpty(this.AcceptHeader))
                        {
                            var acceptHeader = new MediaTypeWithQualityHeaderValue(this.AcceptHeader);
                            httpClient.DefaultRequestHeaders.Accept.Add(acceptHeader);
                        }
                        // Without a UserAgentHeader, a value of product name, slash and
                        // Major.Minor.Build is built from AppInformation; version 2.5.1 gives
                        // "Name/2.5.1" before encoding. TryAddWithoutValidation skips header
                        // parsing. A supplied UserAgentHeader instead goes through Add, which
                        // validates it and throws if it is malformed.
                        if (string.IsNullOrEmpty(this.UserAgentHeader))
                        {
                            var versionString = AppInformation.Version.Major + "." + 
                                                AppInformation.Version.Minor + "." + 
                                                AppInformation.Version.Build;
                            var productInfoHeaderValue = HttpHeaderEncoder.EncodeHeaderValue(AppInformation.ProductName + "/" + versionString);
                            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", productInfoHeaderValue);
                        }
                        else
                        {
                            httpClient.DefaultRequestHeaders.Add("User-Agent", this.UserAgentHeader);
                        }

                        // DnsRefreshTimeout is a process-wide ServicePointManager setting, so this
                        // 30000 ms value applies to every connection in the process, not only to
                        // this client.
                        var refreshTimeOut = TimeSpan.FromSeconds(30.0);
                        ServicePointManager.DnsRefreshTimeout = (int)refreshTimeOut.TotalMilliseconds;

                        this.isHttpClientInitialized = true;
                    }
                }
            }
        }

        /// <summary>
        /// With retryCount 0 or failover off, it returns BaseUrl plus url. On a retry, it swaps the
        /// host for one of its IPv4 addresses while keeping the scheme, port, path and query. For
        /// every result, it sets a one-minute connection lease on the matching service point.
        /// </summary>
        private Uri ResolveUri(string url, int retryCount = 0)
        {
            Uri requestUri;

            if (this.UseDnsFailover && retryCount > 0)
            {
                var originalUri = new Uri(BaseUrl + url);

                // The DNS lookup happens only while the cache is empty. Dns.GetHostEntry throws
                // SocketException for an unresolvable host, which the retry loop turns into an
                // HttpRequestException when no response exists yet.
                if (addressList == null || addressList.Length == 0)
                {
                    var hostEntry = Dns.GetHostEntry(originalUri.Host);
                    // Only InterNetwork (IPv4) entries are kept, so a host with only IPv6
                    // addresses leaves the list empty and falls back to the original URI.
                    addressList = hostEntry.AddressList.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();
                }

                if (addressList.Length > 0)
                {
                    int index;
                    // Retries walk the addresses in order and then pick at random. Example with
                    // three addresses: retries 1, 2 and 3 use indexes 0, 1 and 2, and retry 4 uses
                    // a random index from 0 to 2.
                    if (retryCount - 1 < addressList.Length)
                    {
                        index = retryCount - 1;
                    }
                    else
                    {
                        var random = new Random();
                        index = random.Next(addressList.Length);
                    }

                    requestUri = new Uri(originalUri.Scheme + "://" + addressList[index] + ":" + originalUri.Port + originalUri.PathAndQuery);
                    try
                    {
                        // The Host header carries the original name so the server still sees the
                        // host it expects while the connection goes to a specific address. The
                        // header is set on the client defaults.
                        httpClient.DefaultRequestHeaders.Host = originalUri.Host;
                    }
                    catch (UriFormatException)
                    {
                        // ignored
                    }
                }
                else
                {
                    // No IPv4 address was found, so the retry uses the unchanged URI.
                    requestUri = new Uri(BaseUrl + url);
                }
            }
            else
            {
                requestUri = new Uri(BaseUrl + url);
            }
            // The lease of 60000 ms makes pooled connections to that endpoint close after one
            // minute.
            ServicePointManager.FindServicePoint(requestUri).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;

            return requestUri;
        }
        #endregion

        #region 60evt-Disposing
        /// <summary>
        /// Standard dispose pattern. SuppressFinalize is called even though the class declares no
        /// finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handler is disposed explicitly because the client was created with
                // disposeHandler false and will not dispose it.
                httpClientHandler?.Dispose();

                httpClient?.Dispose();
            }
        }
        #endregion
    }
}
