// Stand-in for App Portal, the vendor's self-service portal, which the SCCM plug-in tells of published
// applications through the vendor's service gateway (the catalog's "WelrotecBUS" connection names its server).
// The portal can't be had here: its catalog is a file under the run folder ($ADMINSTUDIO_RUN/appportal/
// <gateway host>.xml, default ~/.adminstudio) holding one catalog item per SCCM application, and only this machine
// serves it. Only what the plug-in calls.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using PluginInfo;

namespace SccmPlugin
{
	internal static class AppPortal
	{
		/// <summary>
		/// Adds the SCCM application to the portal's catalog, or updates its item, and returns the
		/// item's catalog id.
		/// </summary>
		public static string Publish(DeploymentCredentials gateway, string title, string applicationId, string scopeId, DeploymentCredentials site)
		{
			Uri address;
			var local = new[] { "localhost", ".", "127.0.0.1", "::1", Environment.MachineName, Dns.GetHostName() };
			string server = gateway.Server ?? string.Empty;
			if (!Uri.TryCreate(server.Contains("://") ? server : "http://" + server, UriKind.Absolute, out address) || !local.Contains(address.Host, StringComparer.OrdinalIgnoreCase))
				throw new WebException(string.Format("The service gateway {0} cannot be reached.", gateway.Server));

			string run = Environment.GetEnvironmentVariable("ADMINSTUDIO_RUN");
			if (string.IsNullOrEmpty(run))
				run = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".adminstudio");
			string file = Path.Combine(run, "appportal", address.Host.ToLowerInvariant() + ".xml");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			XDocument catalog = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("Catalog"));

			XElement item = catalog.Root.Elements("Item").FirstOrDefault(x => (string)x.Attribute("ApplicationID") == applicationId && (string)x.Attribute("ScopeID") == scopeId);
			if (item == null)
			{
				int next = catalog.Root.Elements("Item").Select(x => (int)x.Attribute("CatalogId")).DefaultIfEmpty(0).Max() + 1;
				item = new XElement("Item", new XAttribute("CatalogId", next), new XAttribute("ApplicationID", applicationId), new XAttribute("ScopeID", scopeId));
				catalog.Root.Add(item);
			}
			item.SetAttributeValue("Title", title);
			item.SetAttributeValue("Server", site.Server);
			item.SetAttributeValue("SiteCode", site.SiteName);
			catalog.Save(file);
			return (string)item.Attribute("CatalogId");
		}
	}
}
