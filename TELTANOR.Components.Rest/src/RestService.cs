/*
 * Lazily creates the REST client from Url, Username and Password on first use, and disposes it
 * through Dispose or when the application domain unloads, under one static lock shared by every
 * service with the same client type.
 */
using System;
using System.Threading;

namespace TELTANOR.Components.Rest
{
	public abstract class RestService<TRestClient> : IDisposable
		where TRestClient : RestClient
	{
		[NonSerialized]
		private static readonly object syncRoot = new object();

		private TRestClient restClient;
		protected TRestClient RestClient {
			get {
				if (restClient != null) {
					return restClient;
				}
				lock (syncRoot) {
					if (restClient == null) {
						// Needs a TRestClient constructor that takes the three values; changing
						// Url or the credentials later doesn't affect a client that already
						// exists.
						var temp = (TRestClient)Activator.CreateInstance(typeof(TRestClient), Url, Username, Password);
						AppDomain.CurrentDomain.DomainUnload += AppDomain_CurrentDomain_DomainUnload;
						// Stops the client from being published before its construction finishes,
						// for readers taking the unlocked check above.
						Thread.MemoryBarrier();
						restClient = temp;
					}
				}
				return restClient;
			}
		}

		public string Url { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }

		private void AppDomain_CurrentDomain_DomainUnload(object sender, EventArgs e)
		{
			lock (syncRoot) {
				var temp = restClient;
				if (temp == null) {
					return;
				}
				temp.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing) {
				return;
			}
			lock (syncRoot) {
				var temp = restClient;
				if (temp == null) {
					return;
				}
				temp.Dispose();
			}
		}
	}
}
