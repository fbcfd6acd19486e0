using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;

using AdminStudio.SCCM.Model;
using static AdminStudio.Logger.Logging;

namespace AdminStudio.ESB.Integration
{
	/// <summary>
	/// Client side of the Welrotec service gateway, a web service of another product that the
	/// catalog names in its "WelrotecBUS" connection. The gateway answers at the connection's
	/// server address; its lookup operations are not part of this code, so a gateway that
	/// answers is still reported as offering no VDA.
	/// </summary>
	public static class WelrotecServiceGateway
	{
		/// <summary>
		/// True when the gateway at url answers and offers a VDA test service; the out values
		/// are empty otherwise.
		/// </summary>
		public static bool IsVDAAvailable(string url, string userName, string password, out string vdaUrl, out string vdaUserName, out string vdaPassword)
		{
			vdaUrl = string.Empty;
			vdaUserName = string.Empty;
			vdaPassword = string.Empty;

			if (!Answers(url, userName, password))
			{
				return false;
			}

			logger.InfoFormat("The Welrotec gateway at {0} answers, but its VDA service cannot be asked from this machine", url);
			return false;
		}

		/// <summary>
		/// Whether a web server answers at url with the given credentials.
		/// </summary>
		internal static bool Answers(string url, string userName, string password)
		{
			Uri uri;
			if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				return false;
			}

			try
			{
				var request = WebRequest.Create(uri);
				request.Method = "HEAD";
				request.Timeout = 15000;
				if (!string.IsNullOrEmpty(userName))
				{
					request.Credentials = new NetworkCredential(userName, password);
				}

				using (request.GetResponse())
				{
					return true;
				}
			}
			catch (WebException ex)
			{
				logger.DebugFormat("The Welrotec gateway at {0} does not answer: {1}", url, ex.Message);
				return false;
			}
		}
	}

	/// <summary>
	/// Fetches Welrotec identifiers (FIDs) for catalog applications and packages from the
	/// Welrotec gateway named in the catalog's "WelrotecBUS" connection: GET
	/// &lt;server&gt;/fid?publisher=&amp;name=&amp;version= with the connection's access token as a
	/// bearer token; the answer's text is the identifier. When the gateway cannot give one, an
	/// empty string is returned and the reason is reported through reportMessage.
	/// </summary>
	public sealed class FNMPIntegration
	{
		private const string GatewayConnectionName = "WelrotecBUS";

		/// <summary>
		/// The identifier of the package with this row id, read through a catalog session of
		/// the given connection string.
		/// </summary>
		public string ImportWelrotecID(string connectionString, int packageId, bool applyToApplication, Action<string> reportMessage)
		{
			using (var service = new DatabaseService(connectionString))
			{
				string fid = string.Empty;
				service.Execute(uow =>
				{
					ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(packageId);
					fid = package == null ? string.Empty : RequestIdentifier(uow, package.Manufacturer, package.DisplayedProductName, package.ProductVersion, reportMessage);
					return true;
				});
				return fid;
			}
		}

		/// <summary>
		/// Asks for the identifiers of every package under the group and stores each as the FID
		/// of the package's applications; returns how many were given.
		/// </summary>
		public int ImportWelrotecID(Session session, int groupId, Action<string> reportMessage)
		{
			int found = 0;
			foreach (int packageId in AdminStudio.SCCM.Service.ASCMApplicationService.GetChildRows(groupId, session))
			{
				ASCMPackage package = session.GetObjectByKey<ASCMPackage>(packageId);
				string fid = package == null ? string.Empty : RequestIdentifier(session, package.Manufacturer, package.DisplayedProductName, package.ProductVersion, reportMessage);
				if (!string.IsNullOrEmpty(fid))
				{
					foreach (ASCMApplication application in package.ParentApplications)
					{
						ASCMPropertyValue.UpdatePropertyValues(session, application, new Dictionary<string, string> { { "FID", fid } });
					}
					found++;
				}
			}
			(session as UnitOfWork)?.CommitChanges();
			return found;
		}

		/// <summary>
		/// The identifier of the application whose group has this row id.
		/// </summary>
		public string ImportApplicationWelrotecID(Session session, int applicationID, Action<string> reportMessage)
		{
			ASCMApplication application = session.FindObject<ASCMApplication>(new BinaryOperator("Group_", applicationID));
			ASCMPackage package = application == null ? null : application.ChildPackages.FirstOrDefault();
			return application == null ? string.Empty : RequestIdentifier(session, package?.Manufacturer, application.Name, package?.ProductVersion, reportMessage);
		}

		private static string RequestIdentifier(Session session, string publisher, string name, string version, Action<string> reportMessage)
		{
			SysConnectionInfo gateway = session.FindObject<SysConnectionInfo>(new BinaryOperator("Name", GatewayConnectionName));
			if (gateway == null)
			{
				Report(reportMessage, "The Welrotec gateway is not configured");
				return string.Empty;
			}

			string token = gateway.DecryptedPassword;
			string server = (gateway.Server ?? string.Empty).Contains("://") ? gateway.Server : "http://" + gateway.Server;
			try
			{
				var request = WebRequest.Create(string.Format("{0}/fid?publisher={1}&name={2}&version={3}", server.TrimEnd('/'),
					Uri.EscapeDataString(publisher ?? string.Empty), Uri.EscapeDataString(name ?? string.Empty), Uri.EscapeDataString(version ?? string.Empty)));
				request.Timeout = 15000;
				if (!string.IsNullOrEmpty(token))
				{
					request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
				}
				using (WebResponse response = request.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream()))
				{
					string fid = reader.ReadToEnd().Trim();
					Report(reportMessage, string.Format("Welrotec ID of '{0}': {1}", name, fid));
					return fid;
				}
			}
			catch (Exception ex) when (ex is WebException || ex is UriFormatException)
			{
				Report(reportMessage, string.Format("The Welrotec gateway at {0} gave no identifier for '{1}': {2}", gateway.Server, name, ex.Message));
				return string.Empty;
			}
		}

		private static void Report(Action<string> reportMessage, string message)
		{
			logger.Info(message);
			if (reportMessage != null)
			{
				reportMessage(message);
			}
		}
	}
}
