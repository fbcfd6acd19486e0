using System;
using System.Collections.Generic;
using System.Net;

namespace PluginInfo
{
	/// <summary>
	/// Where a package to publish is taken from: its file, and the catalog group and deployment
	/// type it belongs to, for the transaction that publishes it.
	/// </summary>
	public class GetPackagePathUOW
	{
		public GetPackagePathUOW(Guid transactionID, int groupID, string fileName, string groupName, int deploymentTypeID, object state)
		{
			TransactionID = transactionID;
			GroupID = groupID;
			FileName = fileName;
			GroupName = groupName;
			DeploymentTypeID = deploymentTypeID;
			State = state;
		}

		public Guid TransactionID { get; private set; }
		public int GroupID { get; private set; }
		public string FileName { get; private set; }
		public string GroupName { get; private set; }
		public int DeploymentTypeID { get; private set; }

		/// <summary>
		/// Anything the publishing plug-in keeps with the request.
		/// </summary>
		public object State { get; set; }
	}

	/// <summary>
	/// Helpers for applications imported from an app store link.
	/// </summary>
	public static class DeepLinkPluginAppStoreInfo
	{
		private const string STR_ApplicationFeature = "ASCMApplicationFeature";

		/// <summary>
		/// Whether the address answers: an http or https address whose server does not report an
		/// error.
		/// </summary>
		public static bool CheckURLExist(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
				return false;

			try
			{
				var request = (HttpWebRequest)WebRequest.Create(uri);
				request.Method = "HEAD";
				request.Timeout = 30000;
				using (var response = (HttpWebResponse)request.GetResponse())
					return (int)response.StatusCode < 400;
			}
			catch (WebException)
			{
				return false;
			}
		}

		/// <summary>
		/// Drops the feature rows the import data holds, so the features given (as the catalog
		/// has them) take their place.
		/// </summary>
		public static void RemoveExistingFeatures(IImportData importData, List<Dictionary<string, object>> features)
		{
			ICustomStorage storage;
			if (importData == null || features == null || !importData.Storage.TryGetValue(STR_ApplicationFeature, out storage))
				return;
			storage.Rows.Clear();
		}
	}
}
