-- The rows a new catalog starts with, each written only when it is missing: the catalog's
-- identifier and schema version (cssysSchemaInfo; Upgrade.xml's Target is the same identifier),
-- the root groups (the application root, Properties 1, whose row id CatalogDataLayer
-- GetApplicationRootID gives; the patches root, Properties 8; rows 3 and 4), the classes that have an
-- ObjectType column, the application properties the code looks up by name, and the standard
-- requirement definitions.

IF NOT EXISTS (SELECT 1 FROM [dbo].[CSSysSchemaInfo] WHERE [UniqueId] = 13286611)
INSERT INTO [dbo].[CSSysSchemaInfo] ([RowId], [SchemaVersion], [UniqueId], [LastUser], [LastUsed], [ExtendedAttributesFile], [ExtendedAttributesData])
SELECT ISNULL(MAX([RowId]), 0) + 1, N'14.0.1', 13286611, NULL, GETDATE(), NULL, NULL FROM [dbo].[CSSysSchemaInfo]
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[cstblGroups] WHERE [Properties] = 1)
INSERT INTO [dbo].[cstblGroups] ([GroupName], [Description], [Comments], [Properties], [CreatedDate], [ModifiedDate])
VALUES (N'Applications', N'', N'', 1, GETDATE(), GETDATE())
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[cstblGroups] WHERE [Properties] = 8)
INSERT INTO [dbo].[cstblGroups] ([GroupName], [Description], [Comments], [Properties], [CreatedDate], [ModifiedDate])
VALUES (N'Patches', N'', N'', 8, GETDATE(), GETDATE())
GO

-- Rows 3 and 4 complete the four groups CatalogDataLayer.DeleteGroup protects (user groups start
-- at 5, as Invoke-ASPublish expects), named from the Test Center whose items DeleteResults calls
-- them. Their kinds (Properties 2 and 4) are read by no listing, so they stay out of the tree.
IF NOT EXISTS (SELECT 1 FROM [dbo].[cstblGroups] WHERE [Properties] = 2)
INSERT INTO [dbo].[cstblGroups] ([GroupName], [Description], [Comments], [Properties], [CreatedDate], [ModifiedDate])
VALUES (N'OS Snapshots', N'', N'', 2, GETDATE(), GETDATE())
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[cstblGroups] WHERE [Properties] = 4)
INSERT INTO [dbo].[cstblGroups] ([GroupName], [Description], [Comments], [Properties], [CreatedDate], [ModifiedDate])
VALUES (N'Test Center', N'', N'', 4, GETDATE(), GETDATE())
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMApkDeepLinkInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMApkDeepLinkInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMApkInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMApkInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMAppV5XInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMAppV5XInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMAppvInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMAppvInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMAppxDeepLinkInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMAppxDeepLinkInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMAppxInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMAppxInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMCustomRequirementTemplate')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMCustomRequirementTemplate', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMFileRequirementTemplate')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMFileRequirementTemplate', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMIISRequirementTemplate')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMIISRequirementTemplate', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMIpaDeepLinkInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMIpaDeepLinkInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMIpaInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMIpaInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMMsiInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMMsiInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMMsixInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMMsixInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMRegistryRequirementTemplate')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMRegistryRequirementTemplate', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMRequirementExpression')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMRequirementExpression', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMScriptInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMScriptInstaller', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMScriptRequirementTemplate')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMScriptRequirementTemplate', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMSqlRequirementTemplate')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMSqlRequirementTemplate', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMWQLRequirementTemplate')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMWQLRequirementTemplate', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMXPathReqTemplate')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMXPathReqTemplate', N'AdminStudio.SCCM.Model')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[XPObjectType] WHERE [TypeName] = N'AdminStudio.SCCM.Model.ASCMXapDeepLinkInstaller')
INSERT INTO [dbo].[XPObjectType] ([TypeName], [AssemblyName]) VALUES (N'AdminStudio.SCCM.Model.ASCMXapDeepLinkInstaller', N'AdminStudio.SCCM.Model')
GO

-- Application properties: the FID identifier (CatalogDataLayer.AddApplicationFUID/GetFuid)
-- and the application portal catalog id (UpdateAppPortalCatalogId; -1 when unassigned).
IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMProperty] WHERE [Name] = N'FID')
INSERT INTO [dbo].[ASCMProperty] ([Class], [Name], [DisplayName], [DisplayOrder], [Type], [DefaultValue], [OptimisticLockField])
VALUES (N'ASApplication', N'FID', N'FID', 0, N'string', N'', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMProperty] WHERE [Name] = N'CatalogId')
INSERT INTO [dbo].[ASCMProperty] ([Class], [Name], [DisplayName], [DisplayOrder], [Type], [DefaultValue], [OptimisticLockField])
VALUES (N'ASAppPortal', N'CatalogId', N'Catalog Id', 0, N'string', N'-1', 0)
GO

-- Application properties a distributed application is read with (LoadDistributedApplicationData),
-- filled from the package or the application when the application is made.
IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMProperty] WHERE [Name] = N'Publisher')
INSERT INTO [dbo].[ASCMProperty] ([Class], [Name], [DisplayName], [DisplayOrder], [Type], [DefaultValue], [OptimisticLockField])
VALUES (N'ASCMApplication', N'Publisher', N'Publisher', 0, N'string', N'', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMProperty] WHERE [Name] = N'SoftwareVersion')
INSERT INTO [dbo].[ASCMProperty] ([Class], [Name], [DisplayName], [DisplayOrder], [Type], [DefaultValue], [OptimisticLockField])
VALUES (N'ASCMApplication', N'SoftwareVersion', N'Software Version', 0, N'string', N'', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMProperty] WHERE [Name] = N'Description')
INSERT INTO [dbo].[ASCMProperty] ([Class], [Name], [DisplayName], [DisplayOrder], [Type], [DefaultValue], [OptimisticLockField])
VALUES (N'ASCMApplication', N'Description', N'Description', 0, N'string', N'', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMProperty] WHERE [Name] = N'LocalizedDisplayName')
INSERT INTO [dbo].[ASCMProperty] ([Class], [Name], [DisplayName], [DisplayOrder], [Type], [DefaultValue], [OptimisticLockField])
VALUES (N'ASCMCatalog', N'LocalizedDisplayName', N'Localized Application Name', 0, N'string', N'', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMProperty] WHERE [Name] = N'Keywords')
INSERT INTO [dbo].[ASCMProperty] ([Class], [Name], [DisplayName], [DisplayOrder], [Type], [DefaultValue], [OptimisticLockField])
VALUES (N'ASCMCatalog', N'Keywords', N'Keywords', 0, N'string', N'', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMProperty] WHERE [Name] = N'BriefDescription')
INSERT INTO [dbo].[ASCMProperty] ([Class], [Name], [DisplayName], [DisplayOrder], [Type], [DefaultValue], [OptimisticLockField])
VALUES (N'ASAppPortal', N'BriefDescription', N'Brief Description', 0, N'string', N'', 0)
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMProperty] WHERE [Name] = N'LongDescription')
INSERT INTO [dbo].[ASCMProperty] ([Class], [Name], [DisplayName], [DisplayOrder], [Type], [DefaultValue], [OptimisticLockField])
VALUES (N'ASAppPortal', N'LongDescription', N'Long Description', 0, N'string', N'', 0)
GO

-- The mobile feature definitions the model names (ASCMMobileBase.SUPPORTED_DEVICE and
-- SUPPORTED_PLATFORM); a package's features (ASCMApplicationFeature) are stored against them.
IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMFeatureDefinition] WHERE [Name] = N'Supported Platform')
INSERT INTO [dbo].[ASCMFeatureDefinition] ([Name], [Description]) VALUES (N'Supported Platform', N'The operating system the application runs on')
GO

IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMFeatureDefinition] WHERE [Name] = N'Supported Device')
INSERT INTO [dbo].[ASCMFeatureDefinition] ([Name], [Description]) VALUES (N'Supported Device', N'A device the application runs on')
GO

-- The standard requirement definitions, one per LogicalName, which ASCMRequirement.CreateRequirement
-- and the installers' own requirements find by their LogicalName.
IF NOT EXISTS (SELECT 1 FROM [dbo].[ASCMRequirementDefinition])
INSERT INTO [dbo].[ASCMRequirementDefinition] ([LogicalName], [DisplayName], [OptimisticLockField]) VALUES
(0, N'CPU speed', 0), (1, N'Free disk space', 0), (2, N'Number of processors', 0), (3, N'Operating system', 0),
(4, N'Total physical memory', 0), (5, N'Primary device', 0), (6, N'Active Directory site', 0),
(7, N'Configuration Manager site', 0), (8, N'Organizational unit (OU)', 0), (9, N'Operating system language', 0),
(10, N'Windows Store inactive/Windows Store Global Condition', 0), (11, N'Minimum OS version', 0), (12, N'Ownership', 0)
GO
