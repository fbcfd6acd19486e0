using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.Events;
using PluginInfo;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer
	{
		#region Deployment Type & Package Information in Deployment Editor

		public IEnumerable<ASCMPackageDisconnected> GetDeploymentTypeInfo(string id)
		{
			// The caller gets an empty list, never null, when nothing matches.
			List<ASCMPackageDisconnected> deploymentTypes = new List<ASCMPackageDisconnected>();

			Execute(session =>
			{
				// A null id matches every package. Otherwise only the row whose RowID equals the
				// parsed id matches, and a non-numeric id makes Convert.ToInt32 throw a
				// FormatException.
				foreach (var details in new XPQuery<ASCMPackage>(session).Where(pkgs => pkgs.RowID == Convert.ToInt32(id) || id == null))
				{
					deploymentTypes.Add(DynamicConverter.Reconstitute<ASCMPackageDisconnected>(DynamicConverter.Convert(details, false)));
				}
				return deploymentTypes.Count > 0;
			});
			
			return deploymentTypes;
		}

		#endregion

		#region Application Acquisition Request

		/// <summary>
		/// This retries at most once: the call with recurse set to false always returns, even if
		/// the list is still empty.
		/// </summary>
		private static List<ClientRequest> GetClientRequests(dynamic d, bool recurse = true)
		{
			var reqs = DynamicConverter.Reconstitute<ClientRequest>(d);

			if (reqs.Count > 0 || !recurse)
			{
				return (List<ClientRequest>)reqs;
			}

			return GetClientRequests(d, false);
		}

		public IEnumerable<object> GetDeploymentTypeByKeyValue(string key, string value)
		{
			List<object> deploymentTypes = new List<object>();

			Execute(session =>
			{
				// The key names a persistent property of ASCMPackage. The value is compared for
				// equality.
				using (var xpc = new XPCollection<ASCMPackage>(session, new BinaryOperator(key, value)))
				{
					foreach (var details in xpc)
					{
						deploymentTypes.Add(DynamicConverter.Convert(details, false));
					}
				}
				return deploymentTypes.Any();
			});

			return deploymentTypes;
		}

		public bool IsSysConnectionDefined(Guid ID)
		{
			int outputCount = 0;

			ExecuteInTransaction(session =>
			{
				const string QueryTemplate = @"SELECT c.[Name]
FROM [cssysConnectionInfo] (NOLOCK) AS c
WHERE c.[Name] = '{0}'";

				var theResults = session.ExecuteQuery(string.Format(QueryTemplate, ID));
				// A null result leaves outputCount at 0, so the method reports false.
				if (null == theResults)
				{
					return false;
				}

				// Rows are summed across all result sets, so a match in any set counts as defined.
				outputCount = theResults.ResultSet.Sum(s => s.Rows.Count());
				return true;
			});

			return outputCount > 0;
		}

		#endregion

		#region CatalogUpgradeComplete

		/// <summary>
		/// Executes required post-upgrade data transformations
		/// which may require complex data manipulation which is not
		/// possible via SQL upgrade scripts.
		/// </summary>
		public void RunPostUpgradeDataTransformations( AdminStudio.ApplicationFramework.Events.CatalogUpgradeComplete eventData)
		{
			ExecuteInTransaction(uow =>
			{
				PostUpgradeDataTransformer transformer = new PostUpgradeDataTransformer(uow, eventData);
				// The result of the transformation is handed back to ExecuteInTransaction as the
				// result of the unit of work.
				return transformer.ExecutePostUpgradeDataTransformation();
			});
		}

		#endregion

		#region SCCM Connection Related Methods

		/// <summary>
		/// This method retrieves information about the configured SCCM connection specified by
		/// the connection Name parameterwhich is returned in ConnectionRowID and the Plugin Guid
		/// from the connection plugin table
		/// </summary>
		public Tuple<Guid, int> GetPluginIDForConnection(string connectionName)
		{
			// Guid.Empty and -1 are what the caller gets when no connection matches or the query
			// returns null.
			Guid pluginID = Guid.Empty;
			int connectionRowID = -1;

			Execute( session =>
				{
					// Execute a query to retrieve the connection RowID and Plugin ID for the connection named by the specified string
                    const string QueryTemplate =
@"SELECT spt.[PluginID],
  ci.[RowID]
FROM [cssysConnectionInfo] AS ci (NOLOCK)
INNER JOIN [cssysConnectionPlugin] AS cp (NOLOCK) ON cp.[ConnectionRowID] = ci.[RowID]
INNER JOIN [ASCMSupportedPackageTypes] AS spt (NOLOCK) ON spt.[OID] = cp.[PluginRowID]
WHERE ci.[Name] = @connectionName";

					SelectedData results = session.ExecuteQuery(QueryTemplate, new[] { "@connectionName" }, new object[] { connectionName });

					if (null == results)
					{
						return false;
					}

                    // The number rows returned
					int rowcount = results.ResultSet.Sum(s => s.Rows.Count());
					
					if (rowcount > 0)
					{
						// Only the first row is read, so if several plugins are joined to the
						// connection the first one returned wins.
						object[] values = results.ResultSet[0].Rows[0].Values;

						// The casts rely on the column order in the SELECT list, PluginID first
						// and then RowID.
						pluginID = (Guid)values[0];
						connectionRowID = (int)values[1];
					}
					
					return true;
				});
				
			return new Tuple<Guid, int>(pluginID, connectionRowID);
		}

		#endregion

		#region Validation Methods

		/// <summary>
		/// Retrieve the application(parent) ID for a given parent RowID and Package code
		/// </summary>
		public int LocateApplicationIdByPackageCode(int parentID, string packageCode)
		{
			int appID = 0;

			Execute(session =>
				{
					appID = PackageServices.LocateApplicationIdByPackageCode(session, parentID, packageCode);
					return true;
				});

			return appID;
		}

		/// <summary>
		/// Determines if the specified package is deployable
		/// </summary>
		public bool IsPackageDeployable(int PkgRowID)
		{
			bool isDeployable = false;

			Execute(session =>
				{
					isDeployable = PackageServices.IsPackageDeployable(session, PkgRowID);
					return true;
				});

			return isDeployable;	
		}

		public bool IsGroupDeployable(int GrpRowID)
		{
			bool isDeployable = false;

			Execute(session =>
				{
					isDeployable = PackageServices.IsGroupDeployable(session, GrpRowID);
					return true;
				});

			return isDeployable;
		}

		/// <summary>
		/// Determines if the specified package has fixes [ a package cannot have both fixes and sub packages ]
		/// </summary>
		public bool DoesPackageHaveFixes(int PkgRowID)
		{
			bool hasFixes = false;

			Execute(session =>
				{
					hasFixes = PackageServices.DoesPackageHaveFixes(session, PkgRowID);
					return true;
				});

			return hasFixes;
		}

		/// <summary>
		/// Determines if the package, which belongs to this App, has fixes [ App cannot have both fixes and sub packages ]
		/// </summary>
		public bool DoesGroupHaveFixes(int GrpRowID)
		{
			bool hasFixes = false;

			Execute(session =>
				{
					hasFixes = PackageServices.DoesGroupHaveFixes(session, GrpRowID);
					return true;
				});

			return hasFixes;
		}

		#endregion

		#region Conversion Methods

        /// <summary>
        /// Checks if a conversion of a given conversion target type has been previously run for an application.
        /// </summary>
		public bool ApplicationHasPackageType(int appId, IConversionTargetInfo conversionTargetInfo)
		{
			return Execute( uow =>
			    {
			        var app = GetApplication(uow, appId, false);

			        // A package counts only if its type belongs to the target's plugin and its
			        // original file extension matches.
			        var convertedPackages = from subPkg in app.ChildPackages
			                                where subPkg.PkgType.PluginID == conversionTargetInfo.AssociatedPluginID && // we need to make sure we are looking at the correct plugin type
			                                      string.Equals(Path.GetExtension(subPkg.OriginalMsiFileName), "." + conversionTargetInfo.Extension.TrimStart('.'), StringComparison.CurrentCultureIgnoreCase)   // case insensitive, compares extensions only
			                                      select subPkg;
			        return convertedPackages.Any();
			    });
        }

		#endregion

		#region Deployment Status

		/// <summary>
		/// Retrieves list of all applications & Core ids that have been deployed to SCCM
		/// </summary>
		public IEnumerable<ApplicationDeploymentInfo> GetApplicationDeploymentInfo(string connectionName)
		{
			List<ApplicationDeploymentInfo> apps = new List<ApplicationDeploymentInfo>();

			Execute(session =>
			{
				string sqlCommand = @"select ad.Group_, ad.ApplicationID, ad.ScopeID, ad.CustomID, ad.Revision, ad.PublishDate from cssysConnectionInfo ci, cssysConnectionPlugin cp, ASCMApplicationDeployment ad where ci.Name = @connectionName and ci.RowID = cp.ConnectionRowID and cp.RowID = ad.ConnectionPluginID";

				// Only the first result set is read. A null set or an empty one leaves the list
				// empty.
				SelectStatementResult results = session.ExecuteQuery(sqlCommand, new[] { "@connectionName" }, new object[] { connectionName }).ResultSet.FirstOrDefault();
				if (null != results && results.Rows.Count() > 0)
				{
					foreach (SelectStatementResultRow row in results.Rows)
					{
						// The indexes follow the SELECT column order. Group_ and Revision must
						// come back as int, and the three ID columns as string. PublishDate is
						// kept as its string form.
						apps.Add(new ApplicationDeploymentInfo((int)row.Values[0], (string)row.Values[1], (string)row.Values[2], (string)row.Values[3], (int)row.Values[4], row.Values[5].ToString()));
					}
				}

				return true;
			});

			return apps;
		}

		#endregion

		#region Package/MSI Information in Deployment Editor

		/// <summary>
		/// Returns the MSI package with the given rowId
		/// </summary>
		public ASCMPackageDisconnected GetPackageByID(int rowid)
		{
			// Row ids of zero or less return null without opening a session.
			if (rowid <= 0)
			{
				return null;
			}

			return Execute<dynamic>(session =>
			{
				var pkg = session.FindObject<ASCMPackage>(new BinaryOperator("RowID", rowid));
				// The cast to object gives the conditional a type that null can share, because
				// Execute is called with dynamic here.
				return pkg != null ? (object)DynamicConverter.Reconstitute<ASCMPackageDisconnected>(DynamicConverter.Convert(pkg, false)) : null;
			});
		}

		/// <summary>
		/// Returns the MSI package with the given rowId
		/// </summary>
		public ASCMPackage GetASCMPackageByID(int rowid)
		{
			return Execute(session => session.FindObject<ASCMPackage>(new BinaryOperator("RowID", rowid)));
		}

		/// <summary>
		/// Returns a collection of MSI packages based on the given original package location
		/// </summary>
		public IEnumerable<ASCMPackage> GetPackages(string originalPath)
		{
			List<ASCMPackage> packages = new List<ASCMPackage>();

			Execute(session =>
			{
				// This matches every location that sorts at or after originalPath, not only equal
				// ones.
				using (var xpc = new XPCollection<ASCMPackage>(session, new BinaryOperator("OriginalPackageLocation", originalPath, BinaryOperatorType.GreaterOrEqual)))
				{
					packages.AddRange(xpc);
				}
				return true;
			});

			return packages;
		}

		public List<string> GetSetupFiles(int packageId)
		{
			List<string> files = new List<string>();

            Execute(
				session =>
                {
                    const string QueryTemplate = "SELECT Path FROM cstblSetupFiles WHERE PkgRowID_='{0}'";

                    SelectedData results = session.ExecuteQuery(string.Format(QueryTemplate, packageId));

                    if (null != results)
                    {
                        // Iterate the rows in the result set
                        foreach (SelectStatementResultRow row in results.ResultSet[0].Rows)
                        {
                                // ToString stores each Path value as text. A DBNull becomes an
                                // empty string.
                                files.Add(row.Values[0].ToString());
                        }
                    }
                    return true;
				});                                        

			return files;
		}

		#endregion

		public IEnumerable<object> GetPluginSupportedPackages(Guid pluginId)
		{
			// Null, not an empty sequence, is returned when the plugin has no supported package
			// type.
			IEnumerable<object> packages = null;

			Execute(
				session =>
				{
					// Only the first OID is used if the plugin has several rows.
					object pkgTypeId = session.ExecuteScalar(string.Format("SELECT OID FROM ASCMSupportedPackageTypes WHERE PluginID='{0}'", pluginId));

					if (null != pkgTypeId)
					{
						// This opens its own Execute session inside the current one and filters
						// packages on the PkgType key.
						packages = GetDeploymentTypeByKeyValue("PkgType", pkgTypeId.ToString());
					}
					return true;
				});

			return packages;
		}
	}
}
