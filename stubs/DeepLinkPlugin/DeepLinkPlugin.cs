// Stand-in for the deep-link plug-in, shipped apart from this product, which takes applications
// from app store links. The stores it would ask are outside servers, so it answers only what a
// link tells by itself: the store and platform (an App Store link names the application as
// .../app/<name>/id<number>, a Google Play link as .../store/apps/details?id=<package>), the
// application's id, and the name where the link holds it. Its features are the platform
// ("Supported Platform"), as the controller's feature update stores them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using PluginInfo;

namespace DeepLinkPlugin
{
	public class DeepLinkPlugin : BasePlugin, ISupportDeepLinkImport, ISupportUpdatePackageFeatures
	{
		private const string ApplicationFeatures = "ASCMApplicationFeature";

		public DeepLinkPlugin()
			: base("App Store Link Plugin", "Application in an app store (link)", new Guid("{DF96E69E-FF8B-4A78-8E87-AAA8F27DA621}"), "1.0", AFActionType.ApplicationUtility)
		{
		}

		public override RegisteredPlugin Initialize()
		{
			return new RegisteredPlugin(ID, Name, Description, "deeplinkplugin.dll", "appdl", null, PluginVersion, new List<PluginExtraSupport>(), true, PluginAction);
		}

		public override bool ValidateTarget(string target)
		{
			return Link.Parse(target) != null;
		}

		public string GetApplicationDetails(ImportActionData actionData, string url)
		{
			TransactionID = actionData.TransactionID;
			Link link = Link.Parse(url);
			if (link == null)
				return null;
			string details = new XElement("Application",
				new XElement("Store", link.Store),
				new XElement("Platform", link.Platform),
				new XElement("Id", link.Id),
				new XElement("Name", link.Name),
				new XElement("Url", url)).ToString();
			ReportMessage(TransactionMessageType.Data, details);
			return details;
		}

		public IImportData UpdatePackageFeatures(ImportActionData actionData, IImportData importData)
		{
			TransactionID = actionData.TransactionID;
			Link link = Link.Parse(importData.FileName);
			if (link == null)
			{
				ReportMessage(TransactionMessageType.Warning, "{0} is not a link to an application in an app store; its features are left as they are.", importData.FileName);
				return importData;
			}
			importData.Storage.Remove(ApplicationFeatures);
			importData.AddToCatalog(ApplicationFeatures, new List<Dictionary<string, object>>
			{
				new Dictionary<string, object> { { "FeatureDefinitionName", "Supported Platform" }, { "Platform", link.Platform }, { "Device", string.Empty }, { "FeatureListValue", link.Platform } }
			}, true);
			ReportMessage("Features of {0}: supported platform {1}", importData.FileName, link.Platform);
			return importData;
		}

		/// <summary>
		/// What an app store link tells by itself.
		/// </summary>
		private sealed class Link
		{
			public string Store;
			public string Platform;
			public string Id;
			public string Name;

			public static Link Parse(string url)
			{
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
					return null;
				string[] segments = uri.AbsolutePath.Trim('/').Split('/');
				int appleId = Array.FindIndex(segments, segment => Regex.IsMatch(segment, @"^id\d+$"));
				if (appleId > 0)
					return new Link { Store = "App Store", Platform = "iOS", Id = segments[appleId].Substring(2), Name = segments[appleId - 1] == "app" ? null : HttpUtility.UrlDecode(segments[appleId - 1]).Replace('-', ' ') };
				string package = HttpUtility.ParseQueryString(uri.Query)["id"];
				if (uri.AbsolutePath.TrimEnd('/').EndsWith("/store/apps/details") && !string.IsNullOrEmpty(package))
					return new Link { Store = "Google Play", Platform = "Android", Id = package };
				return null;
			}
		}
	}
}
