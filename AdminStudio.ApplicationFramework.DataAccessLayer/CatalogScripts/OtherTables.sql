-- Catalog tables that no persistent class of the model maps: the code reaches them only through
-- its own SQL (CatalogDataLayer, TestEngineDataLayer, PackageServices, CatalogHelper, ...), so
-- each has the columns that SQL reads and writes. Every statement can run again on a catalog that
-- already has the table. Tables a plugin creates with its own script (csmsi*, Dependency_*, ...)
-- are not here.

-- Tables a plugin stores its rows in (one row per plugin and table).
IF OBJECT_ID(N'[dbo].[ASCMSupportedPluginTables]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMSupportedPluginTables] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PluginRowID] int NULL,
	[TableName] nvarchar(255) NULL
)
GO

-- Mobile feature definitions and the features a package asks for.
IF OBJECT_ID(N'[dbo].[ASCMFeatureDefinition]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMFeatureDefinition] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(250) NULL,
	[Description] nvarchar(max) NULL,
	[FeatureDefinitionTypeID] int NULL
)
GO

IF OBJECT_ID(N'[dbo].[ASCMApplicationFeature]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMApplicationFeature] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[FeatureDefinitionID] int NULL,
	[Platform] nvarchar(255) NULL,
	[Device] nvarchar(255) NULL,
	[FeatureListValue] nvarchar(max) NULL
)
GO

-- The features of a feature set (an ASCMFeatureSet row: SetType 1 a mobile device, 2 an
-- operating system, 3 a package, 4 an enterprise policy). A "Supported Device" or "Supported
-- Platform" feature names the device or operating system it supports in LinkedFeatureSetID.
IF OBJECT_ID(N'[dbo].[ASCMFeature]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMFeature] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[FeatureSetID] int NULL,
	[FeatureDefinitionID] int NULL,
	[FeatureListValue] nvarchar(max) NULL,
	[LinkedFeatureSetID] int NULL
)
GO

-- Which feature definitions a mobile test checks.
IF OBJECT_ID(N'[dbo].[ASTestFeatureDefinition]', N'U') IS NULL
CREATE TABLE [dbo].[ASTestFeatureDefinition] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[TestID] int NULL,
	[FeatureDefinitionID] int NULL
)
GO

-- CatalogDataLayer.GetApplicationInfo reads applications by the name of their group here.
IF OBJECT_ID(N'[dbo].[ASCMGroups]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMGroups] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(255) NULL,
	[ParentGroup] nvarchar(255) NULL
)
GO

-- Package data the import plugins store (through the catalog's generic table writer) and the
-- test engine reads.
IF OBJECT_ID(N'[dbo].[cstblSetupFiles]', N'U') IS NULL
CREATE TABLE [dbo].[cstblSetupFiles] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[Path] nvarchar(max) NULL
)
GO

IF OBJECT_ID(N'[dbo].[cstblPackageProperties]', N'U') IS NULL
CREATE TABLE [dbo].[cstblPackageProperties] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[PackageCode] nvarchar(100) NULL,
	[ProductCode] nvarchar(100) NULL,
	[ProductVersion] nvarchar(100) NULL,
	[UpgradeCode] nvarchar(100) NULL,
	[ProductName] nvarchar(255) NULL,
	[VirtualizationBlockers] int NULL
)
GO

IF OBJECT_ID(N'[dbo].[cstblPackageVirtBlockers]', N'U') IS NULL
CREATE TABLE [dbo].[cstblPackageVirtBlockers] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[VirtBlockerType] int NULL,
	[MessageText] nvarchar(max) NULL
)
GO

IF OBJECT_ID(N'[dbo].[cstblPackageWebCredentials]', N'U') IS NULL
CREATE TABLE [dbo].[cstblPackageWebCredentials] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[DomainName] nvarchar(255) NULL,
	[UserName] nvarchar(255) NULL,
	[Password] nvarchar(255) NULL
)
GO

IF OBJECT_ID(N'[dbo].[VDA_PackageData]', N'U') IS NULL
CREATE TABLE [dbo].[VDA_PackageData] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[HasShellExtensions] bit NULL,
	[ProvidesDcomServices] bit NULL,
	[InstallsWindowServices] bit NULL,
	[UsesWindowsServices] bit NULL,
	[InstallsDeviceDrivers] bit NULL
)
GO

-- Conflict test bookkeeping per package.
IF OBJECT_ID(N'[dbo].[cstblConflictConfiguration]', N'U') IS NULL
CREATE TABLE [dbo].[cstblConflictConfiguration] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[ConflictRunDate] datetime NULL
)
GO

IF OBJECT_ID(N'[dbo].[cstblConflictPackages]', N'U') IS NULL
CREATE TABLE [dbo].[cstblConflictPackages] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL
)
GO

IF OBJECT_ID(N'[dbo].[cstblConflictResultsDestPkgs]', N'U') IS NULL
CREATE TABLE [dbo].[cstblConflictResultsDestPkgs] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL
)
GO

IF OBJECT_ID(N'[dbo].[cstblConflictTransformList]', N'U') IS NULL
CREATE TABLE [dbo].[cstblConflictTransformList] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL
)
GO

-- Security patches (CatalogDataLayer.ImportSecurityPatch) and where they sit in the catalog.
IF OBJECT_ID(N'[dbo].[cspchProducts]', N'U') IS NULL
CREATE TABLE [dbo].[cspchProducts] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ProductID] int NULL,
	[ProductName] nvarchar(255) NULL,
	[ProductVersion] nvarchar(72) NULL
)
GO

IF OBJECT_ID(N'[dbo].[cspchBulletin]', N'U') IS NULL
CREATE TABLE [dbo].[cspchBulletin] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[BulletinID] nvarchar(72) NULL,
	[BulletinTitle] nvarchar(255) NULL,
	[BulletinSummary] nvarchar(max) NULL,
	[ReleaseDate] datetime NULL,
	[BulletinLocation] nvarchar(512) NULL
)
GO

IF OBJECT_ID(N'[dbo].[cspchPatchPackage]', N'U') IS NULL
CREATE TABLE [dbo].[cspchPatchPackage] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[BulletinRowID_] int NULL,
	[PatchName] nvarchar(255) NULL,
	[PatchComments] nvarchar(max) NULL,
	[ImportDate] datetime NULL,
	[Flags] int NULL,
	[KBArticle] nvarchar(72) NULL,
	[PatchLocation] nvarchar(512) NULL,
	[DisplayedName] nvarchar(255) NULL
)
GO

IF OBJECT_ID(N'[dbo].[cspchPatchFileData]', N'U') IS NULL
CREATE TABLE [dbo].[cspchPatchFileData] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[FileName] nvarchar(255) NULL,
	[FileSize] int NULL,
	[Version] nvarchar(72) NULL,
	[FileLanguage] nvarchar(72) NULL,
	[Attributes] int NULL,
	[csFilePath] nvarchar(max) NULL,
	[Checksum] int NULL,
	[OperationID_] int NULL
)
GO

IF OBJECT_ID(N'[dbo].[cspchPatchRegistryData]', N'U') IS NULL
CREATE TABLE [dbo].[cspchPatchRegistryData] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[Root] int NULL,
	[RegKey] nvarchar(max) NULL,
	[RegName] nvarchar(255) NULL,
	[RegValue] nvarchar(max) NULL,
	[OperationID_] int NULL
)
GO

IF OBJECT_ID(N'[dbo].[cspchPatchProducts]', N'U') IS NULL
CREATE TABLE [dbo].[cspchPatchProducts] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[ProductRowID_] int NULL,
	[ServicePackRowID_] int NULL
)
GO

IF OBJECT_ID(N'[dbo].[cstblGroupPatches]', N'U') IS NULL
CREATE TABLE [dbo].[cstblGroupPatches] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ParentGroupCode] int NULL,
	[PkgRowID_] int NULL,
	[MemberGroupCode] int NULL
)
GO

-- Test center: custom (mobile) test groups, compliance levels and test procedures.
IF OBJECT_ID(N'[dbo].[ASCustomTests]', N'U') IS NULL
CREATE TABLE [dbo].[ASCustomTests] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[TestGroupID] nvarchar(8) NULL,
	[TestIDInternal] nvarchar(8) NULL,
	[Operator] int NULL
)
GO

IF OBJECT_ID(N'[dbo].[ASTestComplianceLevels]', N'U') IS NULL
CREATE TABLE [dbo].[ASTestComplianceLevels] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Description] nvarchar(max) NULL,
	[Title] nvarchar(255) NULL,
	[Active] bit NULL,
	[Default] bit NULL,
	[IsCustom] bit NULL
)
GO

IF OBJECT_ID(N'[dbo].[ASTestProcedure]', N'U') IS NULL
CREATE TABLE [dbo].[ASTestProcedure] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[TestID] int NULL,
	[ProcedureName] nvarchar(255) NULL,
	[ProcedureType] int NULL
)
GO

-- Catalog settings read by the utilities' CatalogHelper.
IF OBJECT_ID(N'[dbo].[cstblIgnoreTableList]', N'U') IS NULL
CREATE TABLE [dbo].[cstblIgnoreTableList] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[TableName] nvarchar(255) NULL,
	[Comments] nvarchar(max) NULL
)
GO

IF OBJECT_ID(N'[dbo].[cssysProxyConnectionInfo]', N'U') IS NULL
CREATE TABLE [dbo].[cssysProxyConnectionInfo] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Server] nvarchar(255) NULL,
	[Domain] nvarchar(255) NULL,
	[UserName] nvarchar(255) NULL,
	[Password] nvarchar(255) NULL
)
GO

-- Every package and group of the application tree with the group that holds it: a package row
-- carries the package type (0 when unknown), a group row -1 (PostUpgradeDataTransformer).
IF OBJECT_ID(N'[dbo].[ASApplicationTree]', N'V') IS NOT NULL
DROP VIEW [dbo].[ASApplicationTree]
GO
CREATE VIEW [dbo].[ASApplicationTree] AS
SELECT p.[RowID], gp.[ParentGroupCode], ISNULL(p.[PkgType], 0) AS [PackageType]
FROM [dbo].[cstblGroupPackages] gp INNER JOIN [dbo].[cstblPackage] p ON p.[RowID] = gp.[PkgRowID_]
UNION ALL
SELECT g.[RowID], gp.[ParentGroupCode], -1 AS [PackageType]
FROM [dbo].[cstblGroupPackages] gp INNER JOIN [dbo].[cstblGroups] g ON g.[RowID] = gp.[MemberGroupCode]
GO

-- Every group with each group below it, at any depth (the routines search group subtrees here).
IF OBJECT_ID(N'[dbo].[ASGroupDescendants]', N'V') IS NOT NULL
DROP VIEW [dbo].[ASGroupDescendants]
GO
CREATE VIEW [dbo].[ASGroupDescendants] AS
WITH d ([Ancestor], [Descendant]) AS (
	SELECT [ParentGroupCode], [MemberGroupCode] FROM [dbo].[cstblGroupPackages] WHERE [MemberGroupCode] > 0
	UNION ALL
	SELECT d.[Ancestor], gp.[MemberGroupCode] FROM d INNER JOIN [dbo].[cstblGroupPackages] gp ON gp.[ParentGroupCode] = d.[Descendant] WHERE gp.[MemberGroupCode] > 0
)
SELECT [Ancestor], [Descendant] FROM d
GO
