using System;

namespace TELTANOR.Components.Rest
{
	/// <summary>
	/// Holds one instance of each service type; services may keep their constructor private.
	/// </summary>
	public static class RestServiceFactory<TService, TRestClient>
		where TService : RestService<TRestClient>
		where TRestClient : RestClient
	{
		private static readonly Lazy<TService> current =
			new Lazy<TService>(() => (TService)Activator.CreateInstance(typeof(TService), true));

		public static TService Current => current.Value;
	}
}
