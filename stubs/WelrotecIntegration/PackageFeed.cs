// Stand-in for the vendor's package-feed client library (namespace WelrotecIntegration.SVM), which
// can't be had here. It speaks plain HTTP to the feed service whose base address is the registry
// value HKLM\SOFTWARE\AdminStudio\PackageFeedServiceUrl (read from the registry's stand-in, where
// start.sh writes it); without that value the feed counts as not configured. Only the members the controller's package-feed task calls are here.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RegistryStandIn;

namespace WelrotecIntegration.SVM
{
	/// <summary>Builds the feed service addresses for one feed entry and one request kind.</summary>
	public class PackageFeedUriBuilder
	{
		private readonly long _packageFeedId;
		private readonly int _requestType;

		public PackageFeedUriBuilder(long packageFeedId, int requestType)
		{
			_packageFeedId = packageFeedId;
			_requestType = requestType;
		}

		public static bool IsPackageFeedConfigured => !string.IsNullOrEmpty(ServiceUrl);

		/// <summary>The feed data query: which entries (0 = all) and which kind of request.</summary>
		public Uri BuildUri()
		{
			return new Uri(BaseUri(), string.Format("packagefeed?packageFeedId={0}&requestType={1}", _packageFeedId, _requestType));
		}

		/// <summary>Where the installer file of the feed entry is downloaded from.</summary>
		public Uri GetDownloadUrl()
		{
			return new Uri(BaseUri(), string.Format("packagefeed/{0}/download", _packageFeedId));
		}

		private static string ServiceUrl
		{
			get
			{
				using (var key = RegistryStoreKey.LocalMachine.CreateSubKey(@"SOFTWARE\AdminStudio"))
					return key.GetValue("PackageFeedServiceUrl") as string;
			}
		}

		private static Uri BaseUri()
		{
			string url = ServiceUrl;
			if (string.IsNullOrEmpty(url))
				throw new InvalidOperationException("The package feed service is not configured.");
			return new Uri(url.EndsWith("/") ? url : url + "/");
		}
	}

	/// <summary>Fetches feed data (JSON text) from the feed service.</summary>
	public static class PackageFeedDataSyncService
	{
		/// <summary>GETs the address; a failed request is tried again up to attempts times in all.</summary>
		public static async Task<string> GetPackageFeedDataAsync(Uri uri, int attempts)
		{
			using (var client = new HttpClient())
			{
				for (int attempt = 1; ; attempt++)
				{
					try
					{
						return await client.GetStringAsync(uri).ConfigureAwait(false);
					}
					catch (HttpRequestException) when (attempt < attempts)
					{
					}
				}
			}
		}
	}

	/// <summary>Downloads a feed entry's file into a folder, reporting through the given callback.</summary>
	public class PackageFeedFileDownLoader
	{
		private readonly Action<string> _report;

		public PackageFeedFileDownLoader(Action<string> report)
		{
			_report = report;
		}

		/// <summary>
		/// Writes the response body to targetFolder\fileName and returns that path. progress and
		/// proxy are optional; the controller passes neither.
		/// </summary>
		public async Task<string> DownloadAsync(Uri uri, string targetFolder, string fileName, CancellationTokenSource cancel, IProgress<long> progress, System.Net.IWebProxy proxy)
		{
			var handler = new HttpClientHandler();
			if (proxy != null)
			{
				handler.Proxy = proxy;
				handler.UseProxy = true;
			}
			using (var client = new HttpClient(handler))
			{
				Directory.CreateDirectory(targetFolder);
				string target = Path.Combine(targetFolder, fileName);
				_report?.Invoke(string.Format("Downloading {0} to {1}", uri, target));
				using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancel.Token).ConfigureAwait(false))
				{
					response.EnsureSuccessStatusCode();
					using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
					using (var file = File.Create(target))
					{
						var buffer = new byte[81920];
						long total = 0;
						int read;
						while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancel.Token).ConfigureAwait(false)) > 0)
						{
							await file.WriteAsync(buffer, 0, read, cancel.Token).ConfigureAwait(false);
							total += read;
							progress?.Report(total);
						}
					}
				}
				_report?.Invoke(string.Format("Downloaded {0}", target));
				return target;
			}
		}
	}

	/// <summary>Runs an asynchronous call to completion on the calling thread.</summary>
	public static class AsyncExecutor
	{
		public static T RunSync<T>(Func<Task<T>> func)
		{
			return Task.Run(func).GetAwaiter().GetResult();
		}
	}
}
