/*
 * Catalog database work for packages: finding a package's group path, recording conversion
 * details, copying a package's test, conflict and blocker rows to a new version, reading plug-in
 * options and properties, setting extended attributes, and listing suite children and
 * dependencies. Most methods pass a lambda to Execute, ExecuteInTransaction or
 * ExecuteInNestedTransaction, which supplies the session. The lambda sets a captured local that
 * the method returns afterwards. Auto-import requests are created and claimed under objLock, so
 * within this process one thread at a time picks a pending request and marks it. Static helpers
 * map deep-link package type codes to flags and file extensions, and read files from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Data.Filtering;

using AdminStudio.Logger;
using AdminStudio.Utilities;
using AdminStudio.SCCM.Model;

using PluginInfo;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.Utilities.Provider;
using AdminStudio.SCCM.Model.Disconnected;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer
    {
        #region Methods

        public string GetTargetASGroupPathFromPackage(System.Guid transactionID, CancellationToken token, int packageId, IProgressReport progress, Action<string> reportMessage)
        {
            // Stays empty when the package has no enclosing groups. On an exception it holds only
            // the segments appended before the failure.
            string pathToPackage = string.Empty;

            try
            {
                Execute((session) =>
                {
                    // cstblGroupPackages is read as a nested set. The package row's lft/rgt
                    // interval is loaded first. Every row whose interval strictly encloses it is
                    // an ancestor, and ordering by lft lists them from outermost to innermost.
                    // Example: the package has (5,6) and group rows have (1,20) and (2,9); both
                    // enclose it and come back in the order lft 1, then lft 2.
                    string[] sqlQuery = new string[]
                    {
                        $" declare @rgt as int; set @rgt = 0; declare @lft as int; set @lft = 0; SELECT @rgt=[rgt], @lft=[lft] FROM [dbo].[cstblGroupPackages] WHERE [PkgRowID_] = {packageId}; SELECT [MemberGroupCode] FROM [dbo].[cstblGroupPackages] WHERE [lft] < @lft AND [rgt] > @rgt ORDER BY [lft] ASC;",
                    };

                    // A SELECT that only assigns variables sends no rows to the client, so the
                    // first result set of the batch is the ancestor list.
                    SelectStatementResult queryResult = session.ExecuteQuery(sqlQuery[0]).ResultSet.FirstOrDefault();
                    if (queryResult?.Rows.Count() > 0)
                    {
                        foreach (SelectStatementResultRow row in queryResult.Rows)
                        {
                            // A row with group code 1 adds no segment to the path.
                            if ((int)row.Values[0] == 1) continue;

                            // The backslash goes only between segments, so two groups give "A\B"
                            // with no leading or trailing separator.
                            if (pathToPackage.Length > 0)
                            {
                                pathToPackage += @"\";
                            }

                            // Each segment is the GroupName of the ASCMGroups row whose RowID is
                            // the member group code. If no such row exists, FindObject returns
                            // null, the property access throws, and the catch below ends the walk.
                            pathToPackage += session.FindObject<ASCMGroups>(CriteriaOperator.Parse("RowID=" + row.Values[0])).GroupName;
                        }
                    }

                    return true;
                });
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level only. The caller still gets the path as far
                // as it was built.
                Logging.logger.Debug(ex);
            }

            return pathToPackage;
        }

        public bool UpdateConvertedPackageDetails(IDeploymentTypeConversionRequest conversionData, int packageId, out string displayedProductName, Action<string> reportMessage)
        {
            // Captured outside the lambda so the out parameter can be set on both the success and
            // the failure path.
            string newPackageName = String.Empty;
            try
            {
                // An exception thrown inside the lambda reaches the catch below, and the method
                // then returns false.
                ExecuteInNestedTransaction((session) =>
                {
                    // GetObjectByKey gives null for an unknown key. The property access below
                    // would then throw, and the method returns false.
                    ASCMPackage package = session.GetObjectByKey<ASCMPackage>(packageId);
                    // The package stays in its group: its cstblGroupPackages link (ASCMGroupPackages)
                    // is left as it is.

                    ASDeploymentToolInformation toolInformation = package.DeploymentToolInformationId;
                    // A package with no tool record gets a new one.
                    if (toolInformation == null)
                    {
                        toolInformation = new ASDeploymentToolInformation(session);
                    }
                    else
                    {
                        // An existing tool record is deleted rather than edited. Its replacement
                        // therefore carries only the four conversion fields set below.
                        toolInformation.Delete();
                        toolInformation.Save();

                        toolInformation = new ASDeploymentToolInformation(session);
                    }

                    // The four conversion values are copied unchanged from the request.
                    toolInformation.ConvertedTo = conversionData.ConvertedTo;
                    toolInformation.ConvertedFrom = conversionData.ConvertedFrom;
                    toolInformation.ConversionHelperOutputId = conversionData.ConversionHelperOutputData;
                    toolInformation.MsiOrMstId = conversionData.TransformOrMsiData;

                    // The tool record is saved before the package points to it.
                    toolInformation.Save();

                    package.DeploymentToolInformationId = toolInformation;

                    package.HasAdvTSTransform = (ConversionOptionType)conversionData.ConversionType == ConversionOptionType.AdvertisementScriptWithTransform ? true : false;
                    package.PkgType = new XPCollection<ASCMSupportedPackageTypes>(session).FirstOrDefault(t => t.ToPackageType() == (PackageType)conversionData.ConvertedTo) ?? package.PkgType;
                    package.Flags = (PackageType)conversionData.ConvertedTo;

                    // Saves the package after three changes made from the request.
                    // HasAdvTSTransform is true only for AdvertisementScriptWithTransform. PkgType
                    // becomes the first supported type whose ToPackageType equals ConvertedTo, and
                    // the old type stays when none matches. Flags is set to ConvertedTo.
                    session.Save(package);

                    // The product name is the fallback for the name returned to the caller.
                    newPackageName = package.ProductName;
                    // A non-null displayed name takes precedence over the product name.
                    if (package.DisplayedProductName != null)
                    {
                        newPackageName = package.DisplayedProductName;
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                Logging.logger.Debug(ex);

                // On failure the caller gets whatever name was set before the exception, which is
                // empty if it came before this step.
                displayedProductName = newPackageName;
                return false;
            }

            displayedProductName = newPackageName;

            return true;
        }

        public bool AdjustPackageDataForNewVersion(int newPackageId, int existingPackageId)
        {
            // The statements run in list order. All of the copying finishes before the existing
            // package's group link is deleted.
            List<string> SQLs = new List<string>();

            // Records that the new package row is a version of the existing one.
            SQLs.Add(string.Format("INSERT INTO cstblPackageVersionHistory (PkgRowID_, AssociatedPkgRowID_) VALUES ({0}, {1})", newPackageId, existingPackageId));
            // Copies test results to the new package. OptimisticLockField is reset to 0 and
            // GCRecord is set to NULL, so the copies start unlocked and, as XPO reads GCRecord,
            // not deleted.
            SQLs.Add(string.Format("INSERT INTO ASTestResult(TestID, PkgRowID_, ResultSeverity, ResultMessage, IsResolved, IsFixable, ResultTestType, OptimisticLockField, GCRecord)  SELECT TestID, {0}, ResultSeverity, ResultMessage, IsResolved, IsFixable, ResultTestType, 0, NULL FROM ASTestResult WHERE PkgRowID_ = {1}", newPackageId, existingPackageId));
            // This and the following INSERT ... SELECT statements copy conflict results, ACE
            // entries, test suppressions, run statistics and virtualization blockers, each only
            // replacing PkgRowID_ with the new id.
            SQLs.Add(string.Format("INSERT INTO cstblConflictResults(PkgRowID_, SourceRowID_, UpdateValue, CARDQuery, ACERule, CARDRule, DisplayString, ResolveString, TableName, Category, State, TargetProductName, Flags)  SELECT {0}, SourceRowID_, UpdateValue, CARDQuery, ACERule, CARDRule, DisplayString, ResolveString, TableName, Category, State, TargetProductName, Flags FROM cstblConflictResults WHERE PkgRowID_ = {1};", newPackageId, existingPackageId));
            SQLs.Add(string.Format("INSERT INTO cstblConflictACE(PkgRowID_, Name, Category, Description) SELECT {0}, Name, Category, Description FROM cstblConflictACE WHERE PkgRowID_ = {1}", newPackageId, existingPackageId));
            SQLs.Add(string.Format("INSERT INTO ASTestSupression(PkgRowID_, TestID, SupressionSeverity, OptimisticLockField, GCRecord)  SELECT {0}, TestID, SupressionSeverity, 0, NULL FROM ASTestSupression WHERE PkgRowID_ = {1}", newPackageId, existingPackageId));
            SQLs.Add(string.Format("INSERT INTO ASTestRunStats(PkgRowID_, TestType, LastRunUTC, TotalRan, TotalErrors, TotalWarnings, TotalAutoResolved, TestRunSignature, TotalErrorsFixed, TotalWarningsFixed, StatType, UserId, SessionId, OptimisticLockField, GCRecord) SELECT {0}, TestType, LastRunUTC, TotalRan, TotalErrors, TotalWarnings, TotalAutoResolved, TestRunSignature, TotalErrorsFixed, TotalWarningsFixed, StatType, UserId, SessionId, 0, NULL FROM ASTestRunStats WHERE PkgRowID_ = {1}", newPackageId, existingPackageId));
            SQLs.Add(string.Format("INSERT INTO cstblPackageVirtBlockers(PkgRowID_, VirtBlockerType, MessageText)  SELECT {0}, VirtBlockerType, MessageText FROM cstblPackageVirtBlockers WHERE PkgRowID_ = {1}", newPackageId, existingPackageId));
            // Removes the existing package from its group after its data has been copied to the
            // new row.
            SQLs.Add(string.Format("DELETE FROM cstblGroupPackages WHERE PkgRowID_ = {0}", existingPackageId));

            return Execute((session) =>
            {
                int returnValue = 0;
                foreach (string sql in SQLs)
                {
                    // returnValue is overwritten on each pass, so the result reflects only the
                    // final DELETE. Example: the copies insert ten rows but the old package had no
                    // group link, so the DELETE affects 0 rows and the method returns false.
                    returnValue = session.ExecuteNonQuery(sql);
                }

                return returnValue > 0;
            });
        }

        public List<T> LoadRequiredObject<T>(System.Type tableName)
                 where T : class
        {
            List<T> features = new List<T>();
            // The table name is the type's simple Name, so the class name has to match the table
            // it reads.
            string sql = string.Format("Select * from {0}", tableName.Name);
            Execute((session) =>
            {
                // The query result replaces the empty list. If the lambda never assigns, the
                // caller gets an empty list.
                features = session.GetObjectsFromQuery<T>(sql).ToList<T>();
                return true;
            });

            return features;
        }

        public List<Dictionary<string, object>> GetApplicationFeatures(int pkgFlag, IImportData importData)
        {
            var resultset = new List<Dictionary<string, object>>();

            ExecuteInTransaction((session) =>
            {
                // Candidates are packages with the same product code whose Flags equals pkgFlag
                // exactly.
                using (XPCollection<ASCMPackage> packages =
                    new XPCollection<ASCMPackage>(session,
                                            new BinaryOperator("ProductCode", importData.ProductCode) &
                                            new BinaryOperator("Flags", pkgFlag)))
                {
                    foreach (var package in packages)
                    {
                        // Only the major version segments are compared as text. For example,
                        // "3.1.0" and "3.9" both give "3" and match, while "3.1" and "03.1" do
                        // not.
                        if (package.ProductVersion.Split('.')[0].Equals(importData.ProductVersion.Split('.')[0]))
                        {
                            // All feature definitions are loaded so that each feature row's
                            // definition id can be turned into a name.
                            var featureData = session.ExecuteQuery("SELECT OID,NAME FROM ASCMFeatureDefinition").ResultSet[0].Rows;
                            var query = string.Format("SELECT FeatureDefinitionID,Platform,Device,FeatureListValue FROM ASCMApplicationFeature WHERE PkgRowID_={0}", package.RowID);
                            var resultsRows = session.ExecuteQuery(query).ResultSet[0].Rows;

                            // A null row collection ends the scan without adding anything.
                            if (resultsRows == null)
                                break;
                            foreach (var row in resultsRows)
                            {
                                var featureName = string.Empty;
                                // Linear lookup by OID. An id with no definition leaves the name
                                // empty.
                                foreach (var item in featureData)
                                {
                                    if (item.Values[0].Equals(row.Values[0]))
                                    {
                                        featureName = item.Values[1].ToString();
                                        break;
                                    }
                                }

                                // Each feature row becomes one dictionary with the definition
                                // name, Platform, Device, FeatureListValue and the package's
                                // RowID.
                                resultset.Add(new Dictionary<string, object>
                                    {
                                        {FEATURE_DEFINITION_NAME,featureName},
                                        {"Platform",row.Values[1]},
                                        {"Device",row.Values[2]},
                                        {"FeatureListValue",row.Values[3]},
                                        {"PkgRowID_",package.RowID}
                                    });
                            }

                            // Only the first package with a matching major version contributes
                            // features.
                            break;
                        }
                    }
                }
                return true;
            });

            return resultset;
        }

        public List<KeyValuePair<string, string>> GetMatchingFilesFromASPackagePath(string uniqueCode)
        {
            var output = new List<KeyValuePair<string, string>>();
            ExecuteInTransaction((session) =>
            {
                using (XPCollection<ASPackagePath> collection = new XPCollection<ASPackagePath>(session, new BinaryOperator("UniqueId", uniqueCode)))
                {
                    // Highest Oid first. Each entry pairs a stored Version with its Path, and a
                    // repeated version gives repeated entries.
                    foreach (ASPackagePath packagePath in collection.OrderByDescending(p => p.Oid))
                        output.Add(new KeyValuePair<string, string>(packagePath.Version, packagePath.Path));
                }
                return true;
            });
            return output;
        }

        public IEnumerable<string> GetASPackagePathCollection()
        {
            IEnumerable<string> output = null;
            ExecuteInTransaction((session) =>
            {
                using (XPCollection<ASPackagePath> collection = new XPCollection<ASPackagePath>(session))
                {
                    // ToList reads the paths before the using block disposes the collection. The
                    // result is null only if the lambda never runs.
                    output = collection.Select(x => x.Path).ToList();
                }
                return true;
            });
            return output;
        }

        public int GetPluginRowIdByPluginId(Guid pluginId)
        {
            // FirstOrDefault over int ids gives 0 when no row has this PluginID, so -1 is returned
            // only if the lambda never assigns.
            int output = -1;
            ExecuteInTransaction((session) =>
            {
                using (XPCollection<ASCMSupportedPackageTypes> collection = new XPCollection<ASCMSupportedPackageTypes>(session, new BinaryOperator("PluginID", pluginId)))
                    output = collection.Select(x => x.Oid).FirstOrDefault();
                return true;
            });
            return output;
        }

        /// <summary>
        /// Stores each option of a plug-in's options page (its DisplayableFeature elements: Name,
        /// Category and Value) that the plug-in's row doesn't hold yet, with the page's value.
        /// </summary>
        public void AddPluginOptions(int pluginRowId, string optionsView)
        {
            // Null or empty options text adds nothing and opens no transaction.
            if (string.IsNullOrEmpty(optionsView))
                return;
            ExecuteInTransaction((session) =>
            {
                var plugin = session.GetObjectByKey<ASCMSupportedPackageTypes>(pluginRowId);
                // XDocument.Parse throws on malformed XML, and nothing in this method catches it.
                foreach (var feature in System.Xml.Linq.XDocument.Parse(optionsView).Descendants("DisplayableFeature"))
                {
                    // A missing Category, Name or Value element casts to null rather than
                    // throwing.
                    string category = (string)feature.Element("Category"), property = (string)feature.Element("Name");
                    // When the plug-in row doesn't exist, nothing is added. Existing category and
                    // name pairs keep their stored values.
                    if (plugin != null && ASPluginProperties.GetPluginProperty(session, pluginRowId, category, property) == null)
                        new ASPluginProperties(session) { PluginRowID = plugin, Category = category, Property = property, Value = (string)feature.Element("Value") }.Save();
                }
                return true;
            });
        }

        public string GetPluginProperty(string category, string property, int pluginRowId)
        {
            // Empty string when no property row matches the category, name and plug-in.
            string output = string.Empty;
            ExecuteInTransaction((session) =>
            {
                ASPluginProperties aSPluginProperties = ASPluginProperties.GetPluginProperty(session, pluginRowId, category, property);
                if (!aSPluginProperties.IsNull())
                    output = aSPluginProperties.Value;
                return true;
            });
            return output;
        }

        public int GetPackageCount()
        {
            int packageCount = 0;
            ExecuteInTransaction((session) =>
            {
                string[] sqlQuery = new string[]
                {
                    string.Format("SELECT * FROM cstblPackage")
                };

                // Every row of cstblPackage is fetched, and the count is taken on the client.
                SelectStatementResult[] queryResult = session.ExecuteQuery(sqlQuery[0]).ResultSet;

                // Zero when the query returns no result set.
                packageCount = queryResult.FirstOrDefault()?.Rows.Count() ?? 0;

                return true;
            });

            return packageCount;
        }

        public PackageType GetPackageTypeByID(int packageID)
        {
            // Zero is returned if the lambda never assigns.
            PackageType packageType = 0;
            ExecuteInTransaction((session) =>
            {
                // Assumes the package exists and has a type row; otherwise the chained property
                // access throws.
                packageType = session.FindObject<ASCMPackage>(new BinaryOperator("RowID", packageID)).PkgType.ToPackageType();
                return true;
            });
            return packageType;
        }

        public void DeleteCustomData(IImportData data)
        {
            ExecuteInTransaction((session) =>
            {
                ASCMPackage package = session.GetObjectByKey<ASCMPackage>(data.PackageId);
                // Only the first deployment type and the first parent application are passed on.
                // Either one is null when its collection is empty.
                ASCMDeploymentType deploymentType = package.ASCMDeploymentTypes.FirstOrDefault();
                ASCMApplication group = package.ParentApplications.FirstOrDefault();
                // ReceiptID is the instance member, not a value taken from the import data.
                PackageServices.DeleteCustomData(session, data.Catalog, package, deploymentType, group, ReceiptID);
                return true;
            });
        }

        public static int GetBinaryPkgFlag(int deepLinkPkgType)
        {
            // The returned flags are the values GetFileExtension accepts: deep-link type 65536
            // gives 4096 and so "*.ipa", 131072 gives 16384 and so "*.apk", and any other value
            // gives -1.
            switch (deepLinkPkgType)
            {
                case 65536:
                    return 4096;
                case 131072:
                    return 16384;
                default:
                    return -1;
            }
        }

        public static string GetFileExtension(int packageType)
        {
            // The result is a search pattern for Directory.GetFiles, not a bare extension. Unknown
            // types get an empty string.
            switch (packageType)
            {
                case 4096:
                    return "*.ipa";
                case 16384:
                    return "*.apk";
                default:
                    return string.Empty;
            }
        }

        public static string[] GetAllFilesByExtension(string sharedPath, string extension)
        {
            string[] fileNames = null;
            try
            {
                // Searches all subdirectories of the shared path.
                fileNames = Directory.GetFiles(sharedPath, extension, SearchOption.AllDirectories);
            }
            catch (UnauthorizedAccessException uaEx)
            {
                Logging.logger.ErrorFormat("Binary location is not accessible {0}", uaEx);
            }
            catch (Exception ex)
            {
                Logging.logger.ErrorFormat("Unable to get files from the Binary location...", ex);
            }

            // Null after any failure, so callers must check before enumerating.
            return fileNames;
        }

        public bool SetExtendedAttribute(IFNConnectionInfo connection, int packageId, string attributeName, string attributeValue)
        {
            // Captured result. It becomes true only when the lambda reaches the save at its end;
            // the lambda's own return value is not used.
            bool methodResult = false;
            ExecuteInTransaction((session) =>
            {
                ASCMPackage currentPackage = session.FindObject<ASCMPackage>(new BinaryOperator("RowID", packageId));

                // The checks run in a fixed order: package, attribute schema, value, then file
                // contents. The first failure is logged and stops the method with false.
                if (currentPackage == null)
                {
                    Logging.logger.Error($"Package not found (Id:{packageId})");
                    return false;
                }

                // The schema is looked up by its name column, the field named by STR_NAME.
                ASExtendedAttributeSchema attributeSchema = session.FindObject<ASExtendedAttributeSchema>(new BinaryOperator(STR_NAME, attributeName));

                if (attributeSchema == null)
                {
                    Logging.logger.Error($"Invalid Attribute Name:{attributeName}");
                    return false;
                }

                if (!IsValidExtendedAttributeValue(attributeSchema, attributeValue))
                {
                    Logging.logger.Error($"Invalid Attribute Value:{attributeValue}");
                    return false;
                }

                byte[] blobData = null;

                // Only file-type attributes fill the blob. For every other type it stays null, so
                // updating an existing row also clears any blob it held.
                if (attributeSchema.Type == (int)PackageAttributeType.File)
                {
                    if (!GetFileContent(attributeValue, ref blobData))
                    {
                        Logging.logger.Error($"Error while reading data from:{attributeValue}");
                        return false;
                    }
                }
                // At most one data row per package and attribute name: an existing row is updated,
                // otherwise a new one is created.
                ASExtendedAttributeData existingAttribute = session.FindObject<ASExtendedAttributeData>(new BinaryOperator("PkgRowID_", packageId) & new BinaryOperator("Name_", attributeName));
                if (existingAttribute == null)
                {
                    existingAttribute = new ASExtendedAttributeData(session)
                    {
                        PkgRowID_ = currentPackage,
                        DataField = attributeValue,
                        Name_ = attributeSchema.Name,
                        DataBLOBField = blobData
                    };
                }
                else
                {
                    existingAttribute.DataField = attributeValue;
                    existingAttribute.DataBLOBField = blobData;
                }
                existingAttribute.Save();
                methodResult = true;
                return true;
            });
            return methodResult;
        }

        static bool IsValidExtendedAttributeValue(ASExtendedAttributeSchema extendedAttribute, string attributeValue)
        {
            // File values must name a file that exists on disk. Selection values must be one of
            // the semicolon-separated entries in DefaultValue, compared ignoring case. For
            // example, "Low;High" accepts "high" and rejects "Medium". An empty DefaultValue
            // rejects every value. Other types are accepted without checks.
            switch ((PackageAttributeType)extendedAttribute.Type)
            {
                case PackageAttributeType.File:
                    if (!File.Exists(attributeValue))
                    {
                        Logging.logger.Error($"File {attributeValue} does not exist");
                        return false;
                    }
                    break;

                case PackageAttributeType.Selection:
                    return string.IsNullOrEmpty(extendedAttribute.DefaultValue) ? false : extendedAttribute.DefaultValue.Split(';').Contains(attributeValue, StringComparer.OrdinalIgnoreCase);
            }

            return true;
        }

        public static bool GetFileContent(string filePath, ref byte[] fileContent)
        {
            try
            {
                // The whole file is read into memory at once.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader binaryReader = new BinaryReader(fileStream))
                    {
                        fileContent = binaryReader.ReadBytes((int)fileStream.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the ref array keeps the value it had before the call.
                Logging.logger.Error(ex);
                return false;
            }

            return true;
        }

        public List<DependencyHelper> GetCustomDependencies(int applicationId, IDeploymentData deploymentData, IEnumerable<string> additionalTables, Action<string> reportMessage)
        {
            // The first table name starting with "Dependency_" is used. When there is none, the
            // method returns null, which is different from an empty list.
            string dependentTable = additionalTables.Where(x => x.StartsWith("Dependency_")).FirstOrDefault();
            if (dependentTable == null) return null;
            List<DependencyHelper> dependencyHelper = new List<DependencyHelper>();

            ExecuteInTransaction((session) =>
            {

                // Distinct dependent package ids for this application, counting only active rows.
                var queryResult = session.ExecuteQuery($"Select distinct DependentPackageId from {dependentTable} where ApplicationId = {applicationId} AND Active = 1");

                if (queryResult != null && queryResult.ResultSet != null)
                {
                    DependencyHelper helper = null;

                    foreach (var item in queryResult.ResultSet.First().Rows)
                    {
                        // The dependent package's group link decides which catalog group it
                        // belongs to.
                        ASCMGroupPackages groupPackages = session.FindObject<ASCMGroupPackages>(new BinaryOperator("PkgRowID_", item.Values[0]));
                        if (groupPackages == null)
                        {
                            // reportMessage is invoked here, so it must not be null when a
                            // dependent package has no group link.
                            reportMessage(string.Format("\tUnable to find the substitute package in the catalog. Hence skipping the package."));
                            continue;
                        }

                        // Dependencies in the application's own group are skipped. Two dependent
                        // packages in the same other group each add a helper, so the list can
                        // repeat a group id.
                        if (applicationId != groupPackages.ParentGroupCode)
                        {
                            helper = new DependencyHelper();
                            helper.CatalogGroupID = groupPackages.ParentGroupCode;
                            dependencyHelper.Add(helper);
                        }
                    }
                }
                return true;
            });
            return dependencyHelper;
        }

        public List<SuitePackage> GetChildPackages(int packageID)
        {
            List<SuitePackage> packages = new List<SuitePackage>();

            ExecuteInTransaction((session) =>
            {
                // Suite members are the ASCMSuitePackages rows whose parent is this package.
                XPCollection<ASCMSuitePackages> suitePackage = new XPCollection<ASCMSuitePackages>(session, new BinaryOperator("ParentPkgRowID_", packageID));

                if (suitePackage != null)
                {
                    foreach (var package in suitePackage)
                    {
                        SuitePackage suitePackages = new SuitePackage(package.PackageName,
                             package.ProductCode,
                             package.ProductVersion,
                             package.FileName,
                             package.Oid,
                             0, -1);

                        // PackageId is set after construction from the member's PkgRowID_.
                        suitePackages.PackageId = Convert.ToInt32(package.PkgRowID_);
                        packages.Add(suitePackages);
                    }
                }

                return true;
            });

            return packages;
        }

        public bool CreateAutoImportRequest(string fileName, int subscribedDirectory, string afInstanceID)
        {
            // objLock is shared with GetNextAutoImportRequest, so within this process a request is
            // never created while another is being claimed.
            lock (objLock)
            {
                try
                {
                    ExecuteInTransaction((session) =>
                    {
                        // A directory id that isn't found leaves SubscribedDirectoryId null on the
                        // new request.
                        ASCMSubscribedDirectory subscribedDirectoryObj = session.FindObject<ASCMSubscribedDirectory>(new BinaryOperator("RowID", subscribedDirectory));
                        ASAutoImportRequest autoImportRequestObj = new ASAutoImportRequest(session);
                        autoImportRequestObj.SubscribedDirectoryId = subscribedDirectoryObj;
                        autoImportRequestObj.FileName = fileName;
                        // The status is stored as the enum's description text.
                        // GetNextAutoImportRequest matches on that same text.
                        autoImportRequestObj.ImportStatus = GeneralUtilities.GetEnumDescription(AutoImportStatus.Created);
                        autoImportRequestObj.AFInstanceID = afInstanceID;
                        autoImportRequestObj.DateModified = DateTime.Now;
                        // Flushes the new request to the database inside the transaction.
                        session.FlushChanges();
                        return true;
                    });
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and reported as false. The exception is not rethrown.
                    Logging.logger.ErrorFormat(ex.Message);
                    return false;
                }
            }
        }

        private bool ValidateAutoImportRequest(string fileName, string afInstanceID)
        {
            bool isvalid = false;
            return Execute((session) =>
            {
                ASCMPackage package = session.FindObject<ASCMPackage>(new BinaryOperator("FileName", fileName));

                // A request is valid only when no package already has this file name and this
                // instance has no request for the file.
                isvalid = (package == null);
                if (!isvalid)
                    return isvalid;

                ASAutoImportRequest Request = session.FindObject<ASAutoImportRequest>(
                    CriteriaOperator.Parse("FileName=? AND AFInstanceID=?",
                    fileName, afInstanceID));
                return Request == null;
            });
        }

        public ASAutoImportRequest GetNextAutoImportRequest(string afInstanceID, int subscribedDirectoryId)
        {
            ASAutoImportRequest autoImportRequest = null;
            bool doesPackageExists = false;
            lock (objLock)
            {
                ExecuteInTransaction((session) =>
                {
                    // Selects a request not yet linked to a package (PkgRowId_ is 0) in this
                    // directory. The status must be Created, or Processing under a different
                    // instance id, so a request another instance had marked Processing can be
                    // picked up here. FindObject returns one match without a stated order.
                    CriteriaOperator criteria = CriteriaOperator.Parse("PkgRowId_=? AND SubscribedDirectoryId=? AND (ImportStatus=? OR (ImportStatus=? AND AFInstanceID!=?)) ",
                        0, subscribedDirectoryId, GeneralUtilities.GetEnumDescription(AutoImportStatus.Created), GeneralUtilities.GetEnumDescription(AutoImportStatus.Processing), afInstanceID);

                    autoImportRequest = session.FindObject<ASAutoImportRequest>(criteria);

                    if (autoImportRequest != null)
                    {
                        // A package is matched by file name alone. A match counts as already
                        // imported only when its group is the directory's group.
                        ASCMPackage existingPackage = session.FindObject<ASCMPackage>(new BinaryOperator("FileName", autoImportRequest.FileName));
                        if (existingPackage != null)
                        {
                            ASCMGroupPackages groupPackage = session.FindObject<ASCMGroupPackages>(new BinaryOperator("PkgRowID_", existingPackage.RowID));
                            if ((groupPackage != null) && (groupPackage.ParentGroupCode == autoImportRequest.SubscribedDirectoryId.GroupRowID_))
                            {
                                // The request is linked to the existing package and marked
                                // SkipImported, so its PkgRowId_ is no longer 0 and later calls
                                // don't select it.
                                autoImportRequest.ImportStatus = GeneralUtilities.GetEnumDescription(AutoImportStatus.SkipImported);
                                autoImportRequest.PkgRowId_ = existingPackage.RowID;
                                autoImportRequest.DateModified = DateTime.Now;
                                doesPackageExists = true;
                                return true;
                            }

                        }

                        // Marking the request Processing claims it, so the next call does not
                        // return it again.
                        autoImportRequest.ImportStatus = GeneralUtilities.GetEnumDescription(AutoImportStatus.Processing);
                        autoImportRequest.DateModified = DateTime.Now;
                    }
                    return true;
                });
                // A skipped request is not handed out. A null result therefore means either that
                // nothing was pending or that one request was just skipped, and a later call may
                // still return one.
                if (doesPackageExists)
                {
                    autoImportRequest = null;
                }
            }

            return autoImportRequest;
        }
        #endregion
    }
}
