/*
 * Reads and writes catalog package data through XPO sessions, covering several features: moving
 * App Model data from one package to another, reading and adding package data entries, checking
 * whether an SCCM package is wrapped, building a lighter import snapshot, storing package feed
 * applications, and creating software tags. Almost every public method passes a lambda to Execute
 * or ExecuteInTransaction. The lambda receives the session or unit of work, and values are carried
 * out through captured locals or the lambda's return value. Packages are found by RowID through
 * GetASCMPackageById or FindObject. Problems are reported through ReportMessage or the logger
 * rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ChangeByDesign.DataLayer.Properties;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Service;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider.Reg;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using Microsoft.ConfigurationManagement.ApplicationManagement;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer
    {
        #region Legacy

        /// <summary>
        /// Moves the App Model data of source onto target's first deployment type. In order, it
        /// handles requirements, both directions of supersedence and dependency, content
        /// properties, installer and user experience properties, return codes, and priority. Both
        /// packages need at least one deployment type, because index 0 is read without a check. The
        /// reassignments before the try block are not guarded, so an exception there reaches the
        /// caller; later steps are caught and logged as a warning.
        /// </summary>
        internal void CopyAppModalDataToPackage(ASCMPackage source, ASCMPackage target)
        {
            const string deploymentTypeString = "DeploymentType";
            // Requirements that belong to the source package are handed to the target package and
            // to its first deployment type.
            using (XPCollection<ASCMRequirement> requirements =
                    new XPCollection<ASCMRequirement>(source.Session,
                    new BinaryOperator("Package", source)))
            {
                foreach (ASCMRequirement requirement in requirements)
                {
                    requirement.Package = target;
                    requirement.DeploymentType = target.ASCMDeploymentTypes[0];
                }
            }
            // This loop covers supersedences owned by the source's first deployment type, which is
            // the side that supersedes something else.
            using (XPCollection<ASCMSupercedence> supercedences =
                    new XPCollection<ASCMSupercedence>(source.Session,
                    new BinaryOperator("DeploymentType", source.ASCMDeploymentTypes[0])))
            {
                foreach (ASCMSupercedence superWhat in supercedences)
                {
                    // Supersedences that came from SCCM keep their owning Package and only move to
                    // the target's deployment type.
                    if (superWhat.Source != PackageSource.SCCM)
                    {
                        superWhat.Package = target;
                    }
                    superWhat.DeploymentType = target.ASCMDeploymentTypes[0];
                }
            }
            // This loop covers the other direction, where the source package is the one being
            // superseded; both the package and its deployment type are pointed at the target.
            using (XPCollection<ASCMSupercedence> supercedesWhats =
                    new XPCollection<ASCMSupercedence>(source.Session, new BinaryOperator("SupercededPackage", source)))
            {
                foreach (ASCMSupercedence supercedesWhat in supercedesWhats)
                {
                    supercedesWhat.SupercededPackage = target;
                    supercedesWhat.SupercededDT = target.ASCMDeploymentTypes[0];
                }
            }

            // This loop covers dependencies declared by the source's first deployment type, found
            // through the "DeploymentType" member.
            using (XPCollection<ASCMDependency> dependencies =
                    new XPCollection<ASCMDependency>(source.Session,
                    new BinaryOperator(deploymentTypeString, source.ASCMDeploymentTypes[0])))
            {
                foreach (ASCMDependency oWhat in dependencies)
                {
                    // As with supersedences, dependencies from SCCM keep their owning Package.
                    if (oWhat.Source != PackageSource.SCCM)
                    {
                        oWhat.Package = target;
                    }

                    // The chained assignment moves the dependency and its dependency group to the
                    // target deployment type together, so the group and its members do not end up
                    // pointing at different deployment types.
                    oWhat.DeploymentType = oWhat.DependencyGroup.DeploymentType = target.ASCMDeploymentTypes[0];
                }
            }
            // This loop covers dependencies where the source package is the thing depended on, so
            // both the package and its deployment type are switched to the target.
            using (XPCollection<ASCMDependency> dependencies =
                    new XPCollection<ASCMDependency>(source.Session, new BinaryOperator("DependencyPackage", source)))
            {
                foreach (ASCMDependency dependency in dependencies)
                {
                    dependency.DependencyPackage = target;
                    dependency.DependentDT = target.ASCMDeploymentTypes[0];
                }
            }
            // From here on, a failure at any step stops the remaining copy steps and is only
            // logged. For example, if a target has no property with a source property's name,
            // FirstOrDefault returns null and the assignment throws.
            try
            {
                // Content properties are matched by PropertyName, and only values are copied. The
                // target must already hold a property with each name, because no new rows are
                // created.
                foreach (ASCMPropertyValue propContentSource in source.ASCMContents[0].Properties)
                {
                    target.ASCMContents[0].Properties.Where(x => x.PropertyName.Equals(propContentSource.PropertyName)).
                            FirstOrDefault().Value = propContentSource.Value;
                }
                const string propertyNameClass = "Property.Class";
                const string scriptInstallerClass = "ScriptInstaller";
                XPCollection<ASCMPropertyValue> appPropertySource = null;
                const string scriptInstallerMSIClass = "ASCMScriptInstaller";
                const string msiInstallerMSIClass = "MsiInstaller";
                XPCollection<ASCMPropertyValue> appPropertiesTarget;
                // The target's installer properties are looked up through the "ScriptInstaller"
                // member and the "ASCMScriptInstaller" class. An MSI or EXE source is mapped onto
                // script installer properties of the target.
                using (appPropertiesTarget =
                        new XPCollection<ASCMPropertyValue>(target.Session,
                        new BinaryOperator(scriptInstallerClass, target.ASCMDeploymentTypes[0].Installer.Oid) &
                        new BinaryOperator(propertyNameClass, scriptInstallerMSIClass)))
                {
                    // An MSI source keeps its properties under the "MsiInstaller" member with
                    // class "ASCMMsiInstaller". An EXE source uses the same script installer
                    // member and class as the target.
                    if (source.Flags == PackageType.eptMSI)
                    {
                        appPropertySource =
                                new XPCollection<ASCMPropertyValue>(source.Session,
                                new BinaryOperator(msiInstallerMSIClass, source.ASCMDeploymentTypes[0].Installer.Oid) &
                                new BinaryOperator(propertyNameClass, "ASCMMsiInstaller"));
                    }
                    else if (source.Flags == PackageType.eptEXE)
                    {
                        appPropertySource =
                                new XPCollection<ASCMPropertyValue>(source.Session,
                                new BinaryOperator(scriptInstallerClass, source.ASCMDeploymentTypes[0].Installer.Oid) &
                                new BinaryOperator(propertyNameClass, scriptInstallerMSIClass));
                    }

                    // A source that is neither MSI nor EXE has no such properties to copy.
                    foreach (ASCMPropertyValue programsSourceProp in appPropertySource ?? Enumerable.Empty<ASCMPropertyValue>())
                    {
                        // Install and uninstall command lines are not carried over, so the target
                        // keeps its own programs while the other installer settings are copied by
                        // name.
                        if (!programsSourceProp.PropertyName.Equals(INSTALL_COMMANDLINE) &&
                            !programsSourceProp.PropertyName.Equals(UNINSTALL_COMMANDLINE))
                        {
                            appPropertiesTarget.Where(prop => prop.PropertyName.Equals(programsSourceProp.PropertyName)).
                                FirstOrDefault().Value = programsSourceProp.Value;
                        }
                    }
                }
                const string userExperienceClass = "ASCMScriptUserExperience";

                XPCollection<ASCMPropertyValue> uesropertySource = null;

                // The same source-to-target matching is repeated for user experience properties.
                // An MSI source reads "ASCMMsiUserExperience", and the target always reads the
                // script user experience class.
                using (XPCollection<ASCMPropertyValue> uesropertyTarget =
                        new XPCollection<ASCMPropertyValue>(target.Session,
                        new BinaryOperator(scriptInstallerClass, target.ASCMDeploymentTypes[0].Installer.Oid) &
                        new BinaryOperator(propertyNameClass, userExperienceClass)))
                {
                    if (source.Flags == PackageType.eptMSI)
                    {
                        uesropertySource =
                                new XPCollection<ASCMPropertyValue>(source.Session,
                                new BinaryOperator(msiInstallerMSIClass, source.ASCMDeploymentTypes[0].Installer.Oid) &
                                new BinaryOperator(propertyNameClass, "ASCMMsiUserExperience"));
                    }
                    else if (source.Flags == PackageType.eptEXE)
                    {
                        uesropertySource =
                                new XPCollection<ASCMPropertyValue>(source.Session,
                                new BinaryOperator(scriptInstallerClass, source.ASCMDeploymentTypes[0].Installer.Oid) &
                                new BinaryOperator(propertyNameClass, userExperienceClass));
                    }

                    foreach (ASCMPropertyValue userexperienceSourceProp in uesropertySource ?? Enumerable.Empty<ASCMPropertyValue>())
                    {
                        uesropertyTarget.Where(prop => prop.PropertyName.Equals(userexperienceSourceProp.PropertyName)).
                            FirstOrDefault().Value = userexperienceSourceProp.Value;
                    }
                }

                // Return codes are paired by position. For example, with 3 source codes and 2
                // target codes, indexes 0 and 1 overwrite only the target's Value. Index 2 is
                // created as a new row with all its fields copied. Extra target codes beyond the
                // source count are left alone.
                for (int value = 0; value < source.ASCMReturnCodesCollection.Count; value++)
                {
                    if (value < target.ASCMReturnCodesCollection.Count)
                    {
                        target.ASCMReturnCodesCollection[value].Value = source.ASCMReturnCodesCollection[value].Value;
                    }
                    else
                    {
                        // The new ASCMReturnCodes is created in the target session and tied to the
                        // target package and installer. It is not stored in a variable because
                        // creation in the session is enough to add it.
                        ASCMReturnCodes returnCode = new ASCMReturnCodes(target.Session)
                        {
                            Installer = target.ASCMDeploymentTypes[0].Installer,
                            Package = target,
                            Value = source.ASCMReturnCodesCollection[value].Value,
                            CodeType = source.ASCMReturnCodesCollection[value].CodeType,
                            Name = source.ASCMReturnCodesCollection[value].Name,
                            Description = source.ASCMReturnCodesCollection[value].Description
                        };
                    }
                }
                // The target's first deployment type takes over the source's priority. The
                // source's first deployment type is then set to -1.
                if (target.ASCMDeploymentTypes.Count > 0)
                {
                    target.ASCMDeploymentTypes[0].Priority = source.ASCMDeploymentTypes[0].Priority;
                    source.ASCMDeploymentTypes[0].Priority = -1;
                    // Each suite package listed on the source has its deployment type found by
                    // package row and set to priority -1 as well. A suite package with no matching
                    // deployment type would make FindObject return null and throw here.
                    foreach (ASCMSuitePackages suitePackage in source.ASCMSuitePackagesCollection)
                    {
                        ASCMDeploymentType deploymentType = source.Session.FindObject<ASCMDeploymentType>(CriteriaOperator.Parse("Package = ?", suitePackage.PkgRowID_));
                        deploymentType.Priority = -1;
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.logger.Warn("Error while copying App Model data to PS1.", exception);
            }
        }

        /// <summary>
        /// Copies the identifying codes and comments of the source onto the target, then moves the
        /// source's detection methods to the target's first deployment type.
        /// </summary>
        private void SyncPackageDataToTargetPackage(ASCMPackage sourcePackage, ASCMPackage targetPackage)
        {
            targetPackage.PackageCode = sourcePackage.PackageCode;
            targetPackage.ProductCode = sourcePackage.ProductCode;
            targetPackage.UpgradeCode = sourcePackage.UpgradeCode;
            targetPackage.Comments = sourcePackage.Comments;

            // Every detection method of the source package is re-parented to the target.
            using (XPCollection<ASCMDetectionMethod> detectionMethods = new XPCollection<ASCMDetectionMethod>(
                        sourcePackage.Session, new BinaryOperator("Package", sourcePackage)))
            {
                foreach (ASCMDetectionMethod detectionMethod in detectionMethods)
                {
                    detectionMethod.Package = targetPackage;
                    // The as-cast yields null when the target's first installer is not a script
                    // installer, so the method is then left without a script installer link.
                    detectionMethod.ScriptInstaller = targetPackage.ASCMDeploymentTypes[0].Installer as ASCMScriptInstaller;
                    // The group is found in the source session by its DetectionMethod link.
                    // Methods without a group are moved without touching any group.
                    var detectionMethodGroup = sourcePackage.Session.FindObject<ASCMDetectionMethodGroup>
                                (new BinaryOperator("DetectionMethod", detectionMethod));
                    if (detectionMethodGroup != null)
                    {
                        detectionMethodGroup.DeploymentType = targetPackage.ASCMDeploymentTypes[0];
                    }
                }
            }
        }

        #endregion Legacy

        #region Feature: Create Wrapper Project For ACT
       
        /// <summary>
        /// Returns the architecture value stored for a package, or an empty string when none is
        /// stored.
        /// </summary>
        public string GetPackageArchitecture(int packageId)
        {
            string packageArch = string.Empty;
            // The lambda writes its result into the captured packageArch. The true it returns is
            // not used by this method.
            Execute(session =>
            {
                // The entry must have StorageName exactly "csPackageInfo" and an EntityKey equal
                // to "Architecture" ignoring case. If several match, the first one is used.
                var packageData = GetASCMPackageById(packageId, session).ASCMPackageDatas.Where(data => data.StorageName == "csPackageInfo" && data.EntityKey.EqualsIgnoreCase("Architecture")).FirstOrDefault();
                if (packageData != null)
                {
                    packageArch = packageData.EntityValue;
                }
                return true;
            });
            return packageArch;
        }

        #endregion

        #region Feature: Create Wrapper Project For SNow

        /// <summary>
        /// Works the same way as GetPackageArchitecture, but reads the EXE package type entry.
        /// </summary>
        public string GetExeType(int packageId)
        {
            string exeType = string.Empty;
            Execute(session =>
            {
                // The match uses StorageName "csExePackageType" and an EntityKey equal to
                // "ExePackageType" ignoring case. With no match, exeType stays empty.
                var packageData = GetASCMPackageById(packageId, session).ASCMPackageDatas.Where(data => data.StorageName == "csExePackageType" && data.EntityKey.EqualsIgnoreCase("ExePackageType")).FirstOrDefault();
                if (packageData != null)
                {
                    exeType = packageData.EntityValue;
                }
                return true;
            });
            return exeType;
        }

        /// <summary>
        /// Stores a plugin's custom table as package data rows, all created inside one transaction.
        /// </summary>
        public bool AddCustomStorage(PluginInfo.ICustomStorage customTable, int packageId)
        {
            return ExecuteInTransaction(session =>
            {
                var package = GetASCMPackageById(packageId, session);
                // Each cell becomes its own ASCMPackageData row keyed by column name under the
                // table's StorageName. For example, 2 rows of 3 columns produce 6 rows.
                foreach (Dictionary<string, object> row in customTable.Rows)
                {
                    foreach (var value in row)
                    {
                        var packageData = new ASCMPackageData(session);
                        packageData.StorageName = customTable.StorageName;
                        packageData.EntityKey = value.Key;
                        // Null cells are stored as an empty string, and other values are stored
                        // through ToString.
                        packageData.EntityValue = (value.Value != null) ? value.Value.ToString() : string.Empty;
                        packageData.PkgRowID_ = package;
                        // HandleTruncations runs after all fields are set, so it sees the final
                        // key and value that will be saved.
                        packageData.HandleTruncations();
                    }
                }
                return true;

            });
            
        }

        #endregion

        /// <summary>
        /// Returns Resources.Default when no property value with the given name exists anywhere in
        /// the catalog, and Resources.SynchronizationProposed when at least one does.
        /// </summary>
        public string GetWrapDefaultProperties(string propertyNameString)
        {
            string propertyValue = string.Empty;
            Execute(session =>
            {
                var appProperties = new XPCollection<ASCMPropertyValue>(session,
                       new BinaryOperator("PropertyName", propertyNameString));
                // The count covers every package, not one package, so any single match anywhere
                // switches the result.
                if (appProperties.Count == 0)
                {
                    propertyValue = Resources.Default;
                }
                else
                {
                    propertyValue = Resources.SynchronizationProposed;
                }
                return true;
            });
            return propertyValue;
        }


        #region IsSCCMPackageWrapped

        /// <summary>
        ///  Check whether the SCCM package is wrapped or not.
        /// </summary>
        public bool IsSCCMPackageWrapped(PluginInfo.IImportData data)
        {
            // A package counts as wrapped only when all four checks pass in this order: it has
            // distribution data, its deployment type exists, it has a parent different from
            // itself, and that parent is an EXE package.
            if (!data.HasDistributionData())
            {
                return false;
            }

            // Any state other than DeploymentTypeExists means there is no catalog deployment to
            // look up, so the method stops before the FindObject below.
            if (PackageExistsWithDistributionID(data) != DistributionPackageState.DeploymentTypeExists)
            {
                return false;
            }

            // The CM deployment ID leads to the ASCMPackageDeployment row, and its package's RowID
            // is the package that holds the settings.
            int settingsPackageID = Execute<int>(uow =>
           {
               return uow.FindObject<ASCMPackageDeployment>(new BinaryOperator("DeploymentID", data.CMDeploymentID)).Package.RowID;
           });

            // Get the parent package ID from catalog.
            int parentPackageID = GetParentPackageID(settingsPackageID);
            // When the parent lookup returns the same ID, the package has no separate parent, so
            // it is not a wrapper.
            if (settingsPackageID == parentPackageID)
            {
                return false;
            }
            // Only an EXE parent counts as a wrap. Any other parent type returns false.
            var webPackageType = GetPackageTypeByID(parentPackageID);
            if (webPackageType == PackageType.eptEXE)
            {
                return true;
            }

            return false;
        }

        #endregion

        public bool CreateOrUpdateRequestStatus(bool isCreate, string message, IEnumerable<int> packageIds, RequestType requestType, RequestStatus requestStatus)
        {
            // Request status rows are the ASRequestStatus rows that UpdateRequestStatus creates and
            // updates.
            return UpdateRequestStatus(packageIds, isCreate, requestType, requestStatus);
        }

        /// <summary>
        /// Returns the RowIDs of the child packages of a group.
        /// </summary>
        public IEnumerable<int> GetPackageIdsByGroupId(int groupId)
        {
            return Execute<int[]>(session =>
            {
                // The static service is given this session's connection string before
                // GetChildRows, so the lookup runs against the same database as the session.
                ASCMApplicationService.SetConnString(session.ConnectionString);
                return ASCMApplicationService.GetChildRows(groupId, session);
            });
        }

        /// <summary>
        /// Writes the import data's install and uninstall command lines onto every deployment type
        /// of the package with RowID importData.RowID.
        /// </summary>
        public PluginInfo.IImportData UpdatePackageCommandLines(PluginInfo.IImportData importData)
        {
            SendTransactionMessage("Updating package commandline switches to catalog.");

            // MSI installers store the command lines as "InstallCommandLine" and
            // "UninstallCommandLine". Script installers store them as "InstallProgram" and
            // "UninstallProgram".
            ExecuteInTransaction(uow =>
            {
                ASCMPackage myPackage = uow.FindObject<ASCMPackage>(CriteriaOperator.Parse("RowID = ?", importData.RowID));
                {
                    foreach (ASCMDeploymentType myDType in myPackage.ASCMDeploymentTypes)
                    {
                        if (myDType.Installer is ASCMMsiInstaller)
                        {
                            myDType.SetPropertyValue("InstallCommandLine", importData.InstallCommandLine);
                            myDType.SetPropertyValue("UninstallCommandLine", importData.UninstallCommandLine);
                        }
                        else if (myDType.Installer is ASCMScriptInstaller)
                        {
                            myDType.SetPropertyValue("InstallProgram", importData.InstallCommandLine);
                            myDType.SetPropertyValue("UninstallProgram", importData.UninstallCommandLine);
                        }
                        else
                        {
                            // At the first deployment type with any other installer type, the loop
                            // stops and the lambda returns false. Deployment types later in the
                            // list are not visited.
                            return false;
                        }
                    }
                    return true;
                }
            });

            // The same importData object is returned whatever the transaction result was; this
            // method does not change its fields.
            return importData;
        }

        /// <summary>
        /// This will load the import data for the given package and ACE tables like Detections, Requirement, MSIProperties and ARP.
        /// This will NOT load any other data from the given package like Property Value, File, Registry, MSI Table, SCCM Deployments etc.
        /// </summary>
        /// <param name="additionalTables">ie. Detections|Messages|MSI Properties|Requirements|ARP</param>
        public PluginInfo.IImportData LoadImportDataLite(IEnumerable<string> additionalTables, int packageId)
        {
            // importData is built inside the lambda and returned once Execute has finished.
            PluginInfo.IImportData importData = null;

            Execute(session =>
            {
                importData = new ImportData();

                // Only PackageCode is copied into the Guid. The other import fields come from the
                // requested tables and from the targets below.
                ASCMPackage sccmPackage = GetASCMPackageById(packageId, session); // Load Package Based on the Given Package ID
                importData.Guid = sccmPackage.PackageCode;

                // Table names that match none of the three cases are ignored.
                foreach (string additionalTable in additionalTables) // Load Additional Data for given Tables for only First Installer
                {
                    switch (additionalTable)
                    {
                        case PluginConstants.SpecTab.Detections:

                            // Deleted groups and deleted rules are skipped. A group is the detection
                            // rule list of one of the package's deployment types.
                            foreach (ASCMDeploymentType detectionRulesGroup in sccmPackage.ASCMDeploymentTypes.Where(d => d.IsDeleted == false && d.DetectionMethods != null))
                            {
                                Detection detection = new Detection();
                                // Each group is added to importData under "DetectionMethod_Group",
                                // and each of its rules is added under "DetectionMethod".
                                detection.AddTo(importData, "DetectionMethod_Group");

                                foreach (ASCMDetectionMethod csDetectionRule in detectionRulesGroup.DetectionMethods.Where(d => d.IsDeleted == false))
                                {
                                    DetectionComponent detRule = new DetectionComponent();
                                    detRule.AddTo(importData, "DetectionMethod");

                                    // Every listed detection type gets the rule's Oid as
                                    // DetectionTypeID and is applied to its group. A type outside
                                    // these five is still added, but without an ID and without
                                    // being linked to the group.
                                    detRule.InPackageDetectionType = GetDetectionType(csDetectionRule);
                                    switch (detRule.InPackageDetectionType)
                                    {
                                        case InPackageDetectionType.File:
                                            detRule.DetectionTypeID = csDetectionRule.Oid;
                                            detRule.ApplyTo(detection);
                                            break;
                                        case InPackageDetectionType.Folder:
                                            detRule.DetectionTypeID = csDetectionRule.Oid;
                                            detRule.ApplyTo(detection);
                                            break;
                                        case InPackageDetectionType.MsiProductCode:
                                            detRule.DetectionTypeID = csDetectionRule.Oid;
                                            detRule.ApplyTo(detection);
                                            break;
                                        case InPackageDetectionType.MsiComponentCode:
                                            detRule.DetectionTypeID = csDetectionRule.Oid;
                                            detRule.ApplyTo(detection);
                                            break;
                                        case InPackageDetectionType.Registry:
                                            detRule.DetectionTypeID = csDetectionRule.Oid;
                                            detRule.ApplyTo(detection);
                                            break;
                                    }
                                }
                            }

                            break;
                        case PluginConstants.SpecTab.Requirements:

                            // Each requirement that is not deleted becomes one Requirement entry.
                            // Category maps to Source, DisplayName to Name, and Clause to
                            // Description.
                            foreach (ASCMRequirement requirement in sccmPackage.ASCMRequirements.Where(r => r.IsDeleted == false))
                            {
                                Requirement importRequirement = new Requirement();
                                importRequirement.Source = requirement.Category;
                                importRequirement.Name = requirement.DisplayName;
                                importRequirement.Description = requirement.Clause;
                                importRequirement.AddTo(importData, CatalogConst.REQUIREMENT);
                            }

                            break;

                        case PluginConstants.SpecTab.MSIProperties:

                            //Get properties for the MSI installer of the first Deployment type
                            XPCollection<ASCMPropertyValue> msiPropertiesCS =
                                new XPCollection<ASCMPropertyValue>(session,
                                        new BinaryOperator(CatalogConst.MSIINSTALLER, sccmPackage.ASCMDeploymentTypes.Where(
                                        d => d.Installer is ASCMMsiInstaller && d.Installer.IsDeleted == false).OrderBy(d => d.Priority).FirstOrDefault().Installer.Oid));

                            // These properties belong to the installer of the MSI deployment type
                            // with the lowest Priority whose installer is not deleted.
                            foreach (ASCMPropertyValue cspropertyValue in msiPropertiesCS)
                            {
                                MSIProperty msiProperty = new MSIProperty();

                                // Three catalog names are renamed to their MSI property names, and
                                // all other names pass through unchanged. For example, a
                                // "DisplayName" of "Editor" becomes ProductName = "Editor".
                                if (cspropertyValue.PropertyName == "SoftwareDetails")
                                {
                                    msiProperty.Name = "Manufacturer";
                                }
                                else if (cspropertyValue.PropertyName == "DisplayName")
                                {
                                    msiProperty.Name = "ProductName";
                                }
                                else if (cspropertyValue.PropertyName == "SwdVersion")
                                {
                                    msiProperty.Name = "ProductVersion";
                                }
                                else
                                {
                                    msiProperty.Name = cspropertyValue.PropertyName;
                                }

                                msiProperty.Value = cspropertyValue.Value;
                                msiProperty.AddTo(importData, CatalogConst.MSIPROPERTY);
                            }

                            break;
                    }
                }


                // Deployment targets of the package are counted on every call, whatever tables
                // were requested.
                XPCollection<Target> deploymentTargets = new XPCollection<Target>(session, new BinaryOperator(CatalogConst.PKGROWID, sccmPackage));

                foreach (Target dt in deploymentTargets)
                {
                    // A target with a blank SMSID counts as a machine, and any other target counts
                    // as a user.
                    if (string.IsNullOrWhiteSpace(dt.SMSID))
                    {
                        importData.NumberOfMachines++;
                    }
                    else
                    {
                        importData.NumberOfUsers++;
                    }
                }

                // Users only gives Account, machines only gives System, and both gives
                // UserOrMachine. For example, 2 users and 0 machines gives Account. With no
                // targets at all, ExecutionContextID keeps its default.
                if (importData.NumberOfUsers != 0 && importData.NumberOfMachines == 0)
                {
                    importData.ExecutionContextID = ExecutionContext.Account;
                }
                else if (importData.NumberOfUsers == 0 && importData.NumberOfMachines != 0)
                {
                    importData.ExecutionContextID = ExecutionContext.System;
                }
                else if (importData.NumberOfUsers != 0 && importData.NumberOfMachines != 0)
                {
                    importData.ExecutionContextID = ExecutionContext.UserOrMachine;
                }
                return true;
            });
            return importData;
        }

        #region Feature: Send Data to SoftwareRepository - Add Software Component By Copy From AppModel
        
        /// <summary>
        /// Decides whether a property value belongs to the given deployment type. The checks run in
        /// order, and the first one that matches decides the result.
        /// </summary>
        private static bool IsPropertyApplicable(ASCMPropertyValue pv, ASCMDeploymentType deploymentType)
        {
            // We're dealing with matching up one particular detection type with another, however the
            // source and target deployment types might have their own object IDs, so we just check
            // for null to make sure we're talking about the same type of thing.
            if (pv.MsiInstaller == null && pv.ScriptInstaller == null && pv.IpaInstaller == null && pv.AppxInstaller == null && pv.Content == null)
            {
                return true;
            }

            // A content-bound property applies only when the deployment type has content and its
            // first content has the same Oid.
            if (pv.Content != null && deploymentType.Contents.Any() && pv.Content.Oid == deploymentType.Contents[0].Oid)
            {
                return true;
            }

            // Otherwise the installer type picks which link must match. For example, for a
            // deployment type with an MSI installer, only a property whose MsiInstaller Oid equals
            // that installer's Oid applies. Installer types not listed here never match.
            if (deploymentType.Installer is ASCMMsiInstaller)
            {
                return pv.MsiInstaller != null && pv.MsiInstaller.Oid == ((ASCMMsiInstaller)deploymentType.Installer).Oid;
            }

            if (deploymentType.Installer is ASCMScriptInstaller)
            {
                return pv.ScriptInstaller != null && pv.ScriptInstaller.Oid == ((ASCMScriptInstaller)deploymentType.Installer).Oid;
            }

            if (deploymentType.Installer is ASCMAppxInstaller)
            {
                return pv.AppxInstaller != null && pv.AppxInstaller.Oid == ((ASCMAppxInstaller)deploymentType.Installer).Oid;
            }

            if (deploymentType.Installer is ASCMIpaInstaller)
            {
                return pv.IpaInstaller != null && pv.IpaInstaller.Oid == ((ASCMIpaInstaller)deploymentType.Installer).Oid;
            }

            return false;
        }

        #endregion

        #region Feature: ePO Catalog(Package Feed) - Save To Catalog 

        /// <summary>
        /// Saves the applications of a package feed response into the catalog and records the
        /// response's SyncDate in the registry. It returns false after logging if anything throws.
        /// </summary>
        public bool SavePackageFeedData(PackageFeedResponse packageFeedResponse)
        {
            try
            {
                // The previous sync date is read before the transaction starts. Whether it is
                // empty decides between a full insert and a delta merge.
                var lastSyncDate = RegHelper.regMachineSftISASxx.GetValue("Package Feed Last Sync Date")?.ToString();

                return ExecuteInTransaction(uow =>
                {
                    // A previous sync means the response is treated as a delta. Each application
                    // is matched to an existing catalog row by VpmId and either updated or
                    // created.
                    if (!lastSyncDate.IsNullOrEmpty())
                    {
                        //1)Query and Update Records if any matching Incoming PackageFeedID and Catalog PkgFeed ID
                        //2) Loop all incoming data and check 
                        if (packageFeedResponse.Applications.Count > 0)
                        {
                            // All existing feed rows whose PackageFeedId is among the incoming
                            // VpmIds are loaded in one query. Matching is then done in memory.
                            XPCollection<ASPackageFeed> asPackageFeeds = new XPCollection<ASPackageFeed>(uow)
                            {
                                Filter = new InOperator("PackageFeedId", packageFeedResponse.Applications.Select(deltaApp => deltaApp.VpmId))
                            };

                            foreach (var application in packageFeedResponse.Applications)
                            {
                                // Each application is looked up in the loaded rows. With no match
                                // a new row is created; otherwise the existing row's fields are
                                // overwritten.
                                ASPackageFeed packageFeedApp = asPackageFeeds.FirstOrDefault(x => x.PackageFeedId.Equals(application.VpmId));
                                if (packageFeedApp.IsNull())
                                {
                                    application.ToASPackageFeed(uow);
                                }
                                else
                                {
                                    // Update existing app in catalog
                                    packageFeedApp.ProductName = application.ProductName;
                                    packageFeedApp.Manufacturer = application.Manufacturer;
                                    packageFeedApp.Version = application.Version;
                                    packageFeedApp.Type = application.Type;
                                    packageFeedApp.Language = application.Language;
                                    packageFeedApp.Platform = application.Platform;
                                    packageFeedApp.VirusTotalScore = application.VirusTotalScore;
                                    packageFeedApp.Status = application.Status;
                                    packageFeedApp.CreatedDate = Convert.ToDateTime(application.DateAdded);
                                    packageFeedApp.ModifiedDate = Convert.ToDateTime(application.DateModified);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no previous sync date, every application is inserted as a new row
                        // without checking for existing ones.
                        packageFeedResponse.Applications.ForEach(a => a.ToASPackageFeed(uow));
                    }

                    // Update Package Feed Last Sync Date
                    RegHelper.regMachineSftISASxx.SetValue("Package Feed Last Sync Date", packageFeedResponse.SyncDate);

                    return true;
                });

            }
            catch (Exception ex)
            {
                Logging.logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Reports whether a catalog package feed row with the given ID exists. Both failure cases
        /// send the same "Invalid Package Feed Id." message.
        /// </summary>
        public bool DoesPackageFeedIdExists(long packageFeedId)
        {
            return Execute(session =>
            {
                try
                {
                    // IDs of zero or less are rejected before any query is run.
                    if (packageFeedId <= 0)
                    {
                        ReportMessage("Invalid Package Feed Id.");
                        return false;
                    }
                    if (session.FindObject<ASPackageFeed>(new BinaryOperator("PackageFeedId", packageFeedId)) == null)
                    {
                        ReportMessage("Invalid Package Feed Id.");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Logging.logger.Error(ex);
                    return false;
                }

                return true;
            });
        }

        #endregion Feature: ePO Catalog(Package Feed) - Save To Catalog 

        #region Create Software Tag

        /// <summary>
        /// Create software tag in AS database
        /// </summary>
        public bool CreateSoftwareTag(int packageId)
        {
            // The package must exist, support software tags by its PkgType, and not be a child
            // package. The first check that fails reports its message and returns false.
            return ExecuteInTransaction(uow =>
            {
                ASCMPackage package = uow.FindObject<ASCMPackage>(CriteriaOperator.Parse("RowID = ?", packageId));
                if (package == null)
                {
                    ReportMessage($"Invalid package for package Id {packageId}.");
                    return false;
                }

                if (!package.PkgType.SupportsSoftwareTag())
                {
                    ReportMessage("Package doesn't support software tag.");
                    return false; // Software tag not supported atm
                }

                if (package.IsChildPackage())
                {
                    ReportMessage("We cannot create software tag for a child package.");
                    return false;
                }

                // Creation is delegated with the unit of work, the package and its ID, this
                // layer's ReceiptID, and true. Its result becomes the transaction's result.
                return PackageServices.CreateSoftwareTag(uow, package, packageId, ReceiptID, true);
            });
        }
        #endregion Create Software Tag
    }
}
