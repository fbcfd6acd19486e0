-- Catalog tables of the persistent classes of the SCCM model (AdminStudio.SCCM.Model): one table
-- per persistent class, named by its [Persistent] attribute or else by the class name, with a
-- column per persistent member (named by [Persistent] or else by the member; a reference holds
-- the key of the object it refers to). Classes deriving from XPObject have the key Oid (an
-- identity), OptimisticLockField and GCRecord; a class another persistent class derives from has
-- ObjectType (the XPObjectType row of the object's class), and the derived class's own table has
-- the same key and its own members only. Identity seeds are written with ten digits, which a subscriber
-- catalog's construction replaces with 1000000000. Columns after "read or written by the code's
-- own SQL" have no member: the code's SQL statements use them. Every statement can run again on
-- a catalog that already has the table.

-- The classes of the stored objects, for the ObjectType columns.
IF OBJECT_ID(N'[dbo].[XPObjectType]', N'U') IS NULL
CREATE TABLE [dbo].[XPObjectType] (
	[OID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[TypeName] nvarchar(254) NULL,
	[AssemblyName] nvarchar(254) NULL
)
GO

-- AdminStudio.SCCM.Model.ASAppVServerConnectionGroup
IF OBJECT_ID(N'[dbo].[ASAppVServerConnectionGroup]', N'U') IS NULL
CREATE TABLE [dbo].[ASAppVServerConnectionGroup] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(100) NULL,
	[PublishedFromServer] bit NULL,
	[ADName] nvarchar(100) NULL,
	[PackageToGroupAccess] bit NULL,
	[Description] nvarchar(100) NULL,
	[Priority] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASAppVServerConnectionGroupDeployment
IF OBJECT_ID(N'[dbo].[ASAppVServerConnectionGroupDeployment]', N'U') IS NULL
CREATE TABLE [dbo].[ASAppVServerConnectionGroupDeployment] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[GroupID] int NULL,
	[ConnectionPluginID] int NULL,
	[GroupGUID] nvarchar(100) NULL,
	[VersionGUID] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASAppVServerConnectionGroupPackages
IF OBJECT_ID(N'[dbo].[ASAppVServerConnectionGroupPackages]', N'U') IS NULL
CREATE TABLE [dbo].[ASAppVServerConnectionGroupPackages] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[GroupID] int NULL,
	[Order] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASApplicationCategories
IF OBJECT_ID(N'[dbo].[ASApplicationCategories]', N'U') IS NULL
CREATE TABLE [dbo].[ASApplicationCategories] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ApplicationID] int NULL,
	[CategoryID] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASApplicationTemplates
IF OBJECT_ID(N'[dbo].[ASApplicationTemplates]', N'U') IS NULL
CREATE TABLE [dbo].[ASApplicationTemplates] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ApplicationID] int NULL,
	[TemplateID] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASAutoImportRequest
IF OBJECT_ID(N'[dbo].[ASAutoImportRequest]', N'U') IS NULL
CREATE TABLE [dbo].[ASAutoImportRequest] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[SubscribedDirectoryId] int NULL,
	[PkgRowId_] int NULL,
	[FileName] nvarchar(255) NULL,
	[ImportStatus] nvarchar(75) NULL,
	[AFInstanceID] nvarchar(100) NULL,
	[DateModified] datetime NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMApkDeepLinkInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMApkDeepLinkInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMApkDeepLinkInstaller] (
	[OID] int NOT NULL PRIMARY KEY
)
GO

-- AdminStudio.SCCM.Model.ASCMApkInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMApkInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMApkInstaller] (
	[OID] int NOT NULL PRIMARY KEY
)
GO

-- AdminStudio.SCCM.Model.ASCMAppV5XInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMAppV5XInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMAppV5XInstaller] (
	[OID] int NOT NULL PRIMARY KEY,
	[ContentFile] nvarchar(255) NULL,
	[UserConfigFile] nvarchar(255) NULL,
	[DeploymentConfigFile] nvarchar(255) NULL,
	[PackageGuid] nvarchar(255) NULL,
	[RequireLoad] bit NULL,
	[VersionGuid] nvarchar(255) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMAppVEnv
IF OBJECT_ID(N'[dbo].[ASCMAppVEnv]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMAppVEnv] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[AppVEnvName] nvarchar(100) NULL,
	[Description] nvarchar(100) NULL,
	[ScopeID] nvarchar(255) NULL,
	[AppVEnvID] nvarchar(255) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMAppVEnvDeployment
IF OBJECT_ID(N'[dbo].[ASCMAppVEnvDeployment]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMAppVEnvDeployment] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[AppVEnv] int NULL,
	[ConnectionPluginID] int NULL,
	[AppVEnvID] nvarchar(255) NULL,
	[ScopeID] nvarchar(255) NULL,
	[PublishDate] datetime NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMAppVEnvGroup
IF OBJECT_ID(N'[dbo].[ASCMAppVEnvGroup]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMAppVEnvGroup] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[AppVEnvGroupName] nvarchar(100) NULL,
	[GroupOrder] int NULL,
	[AppvEnv] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMAppVEnvGroupObject
IF OBJECT_ID(N'[dbo].[ASCMAppVEnvGroupObject]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMAppVEnvGroupObject] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[DTOrder] int NULL,
	[Package] int NULL,
	[AppvEnvGroup] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMApplication
IF OBJECT_ID(N'[dbo].[ASCMApplication]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMApplication] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Group_] int NULL,
	[Version] int NULL,
	[Name] nvarchar(255) NULL,
	[ScopeID] nvarchar(255) NULL,
	[ApplicationID] nvarchar(255) NULL,
	[Icon] varbinary(max) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL,
	-- read or written by the code's own SQL
	[Id] int NULL,
	[Label] nvarchar(255) NULL,
	[DisplayVersion] nvarchar(100) NULL,
	[GroupName] nvarchar(255) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMApplicationDeployment
IF OBJECT_ID(N'[dbo].[ASCMApplicationDeployment]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMApplicationDeployment] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Group_] int NULL,
	[ConnectionPluginID] int NULL,
	[ApplicationID] nvarchar(255) NULL,
	[ScopeID] nvarchar(255) NULL,
	[PublishDate] datetime NULL,
	[Revision] int NULL,
	[CustomID] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMAppvInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMAppvInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMAppvInstaller] (
	[OID] int NOT NULL PRIMARY KEY,
	[ContentFile] nvarchar(255) NULL,
	[ManifestFile] nvarchar(255) NULL,
	[ModificationData] nvarchar(255) NULL,
	[PackageGuid] nvarchar(255) NULL,
	[RequireLoad] bit NULL,
	[VersionGuid] nvarchar(255) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMAppxDeepLinkInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMAppxDeepLinkInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMAppxDeepLinkInstaller] (
	[OID] int NOT NULL PRIMARY KEY
)
GO

-- AdminStudio.SCCM.Model.ASCMAppxInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMAppxInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMAppxInstaller] (
	[OID] int NOT NULL PRIMARY KEY
)
GO

-- AdminStudio.SCCM.Model.ASCMContent
IF OBJECT_ID(N'[dbo].[ASCMContent]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMContent] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Installer] int NULL,
	[Package] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMCustomRequirementDeployment
IF OBJECT_ID(N'[dbo].[ASCMCustomRequirementDeployment]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMCustomRequirementDeployment] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[CustomRequirementTemplateMetaData] int NULL,
	[LogicalName] nvarchar(256) NULL,
	[ConnectionPluginID] int NULL,
	[PublishDate] datetime NULL,
	[AuthoringScopeID] nvarchar(256) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMCustomRequirementPropertyDefinition
IF OBJECT_ID(N'[dbo].[ASCMCustomRequirementPropertyDefinition]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMCustomRequirementPropertyDefinition] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[FileProperty] int NULL,
	[DisplayName] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMCustomRequirementTemplate
IF OBJECT_ID(N'[dbo].[ASCMCustomRequirementTemplate]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMCustomRequirementTemplate] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[LogicalName] nvarchar(256) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL,
	[ObjectType] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMCustomRequirementTemplateMetaData
IF OBJECT_ID(N'[dbo].[ASCMCustomRequirementTemplateMetaData]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMCustomRequirementTemplateMetaData] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(100) NULL,
	[Description] nvarchar(100) NULL,
	[AuthoringScopeID] nvarchar(256) NULL,
	[LogicalName] nvarchar(256) NULL,
	[DeviceType] int NULL,
	[ConditionType] int NULL,
	[SettingType] int NULL,
	[DataType] int NULL,
	[CustomRequirementTemplate] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMDataTypeDefinition
IF OBJECT_ID(N'[dbo].[ASCMDataTypeDefinition]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMDataTypeDefinition] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[DataType] int NULL,
	[DisplayName] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMDependency
IF OBJECT_ID(N'[dbo].[ASCMDependency]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMDependency] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[DeploymentType] int NULL,
	[Package] int NULL,
	[DependencyPackage] int NULL,
	[Priority] int NULL,
	[AutoInstall] bit NULL,
	[ApplicationID] nvarchar(255) NULL,
	[ApplicationScopeID] nvarchar(255) NULL,
	[DependencyID] nvarchar(100) NULL,
	[DependencyScopeID] nvarchar(100) NULL,
	[DependentDT] int NULL,
	[Source] int NULL,
	[DependencyGroup] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMDependencyGroup
IF OBJECT_ID(N'[dbo].[ASCMDependencyGroup]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMDependencyGroup] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[GroupName] nvarchar(100) NULL,
	[DeploymentType] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMDeploymentType
IF OBJECT_ID(N'[dbo].[ASCMDeploymentType]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMDeploymentType] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ScopeID] nvarchar(255) NULL,
	[DeploymentID] nvarchar(255) NULL,
	[Priority] int NULL,
	[Application] int NULL,
	[Package] int NULL,
	[Installer] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMDetectionClause
IF OBJECT_ID(N'[dbo].[ASCMDetectionClause]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMDetectionClause] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[DetectionType] int NULL,
	[FileSystemType] int NULL,
	[FileSystemPath] nvarchar(255) NULL,
	[FileSystemName] nvarchar(255) NULL,
	[FileSystemProperty] int NULL,
	[RegistryHive] int NULL,
	[RegistryKey] nvarchar(255) NULL,
	[RegistryValue] nvarchar(255) NULL,
	[UseDefaultKeyValue] bit NULL,
	[AssociatedWith32BitAppOn64Bit] bit NULL,
	[RegistryValueType] int NULL,
	[MsiProductCode] nvarchar(255) NULL,
	[MsiProperty] int NULL,
	[CheckForExistenceOnly] bit NULL,
	[Operator] int NULL,
	[Value] nvarchar(255) NULL,
	[ScriptType] int NULL,
	[ScriptContent] nvarchar(max) NULL,
	[DataType] nvarchar(20) NULL,
	[RunScriptAs32Bit] bit NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMDetectionMethod
IF OBJECT_ID(N'[dbo].[ASCMDetectionMethod]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMDetectionMethod] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[MsiInstaller] int NULL,
	[ScriptInstaller] int NULL,
	[Package] int NULL,
	[DetectionClause] int NULL,
	[Connector] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMDetectionMethodGroup
IF OBJECT_ID(N'[dbo].[ASCMDetectionMethodGroup]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMDetectionMethodGroup] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[GroupId] int NULL,
	[DeploymentType] int NULL,
	[DetectionMethod] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMExpressionOperatorDefinition
IF OBJECT_ID(N'[dbo].[ASCMExpressionOperatorDefinition]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMExpressionOperatorDefinition] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ASExpressionOperator] int NULL,
	[DisplayName] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMExtendedAttribute
IF OBJECT_ID(N'[dbo].[ASCMExtendedAttribute]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMExtendedAttribute] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(500) NULL,
	[DisplayText] nvarchar(500) NULL,
	[HelpText] nvarchar(max) NULL,
	[Type] nvarchar(100) NULL,
	[Values] nvarchar(max) NULL,
	[DefaultFileExtension] nvarchar(100) NULL,
	[FileFilter] nvarchar(max) NULL,
	[DefaultValue] nvarchar(500) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMExtendedAttributeValue
IF OBJECT_ID(N'[dbo].[ASCMExtendedAttributeValue]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMExtendedAttributeValue] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Application] int NULL,
	[ExtendedAttribute] int NULL,
	[Value] nvarchar(max) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMFeatureSetPersistent
IF OBJECT_ID(N'[dbo].[ASCMFeatureSet]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMFeatureSet] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[SetType] int NULL,
	[Vendor] nvarchar(50) NULL,
	[Name] nvarchar(250) NULL,
	[VendorCode] nvarchar(25) NULL,
	[Version] nvarchar(50) NULL,
	[Description] nvarchar(4000) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMFileAttributes
IF OBJECT_ID(N'[dbo].[ASCMFileAttributes]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMFileAttributes] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Archive] int NULL,
	[Compressed] int NULL,
	[Encrypted] int NULL,
	[Hidden] int NULL,
	[ReadOnly] int NULL,
	[System] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMFilePermission
IF OBJECT_ID(N'[dbo].[ASCMFilePermission]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMFilePermission] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[FilePermissionGroup] int NULL,
	[GroupName] nvarchar(100) NULL,
	[PermissionType] int NULL,
	[FullControl] bit NULL,
	[ReadPermission] bit NULL,
	[WritePermission] bit NULL,
	[ExecutePermission] bit NULL,
	[TraverseFolder] bit NULL,
	[ListFolderContents] bit NULL,
	[ReadAttributes] bit NULL,
	[ReadExtendedAttributes] bit NULL,
	[CreateFile] bit NULL,
	[CreateFolder] bit NULL,
	[WriteAttributes] bit NULL,
	[WriteExtendedAttributes] bit NULL,
	[DeleteSubfolders] bit NULL,
	[DeletePermission] bit NULL,
	[ChangePermissions] bit NULL,
	[TakeOwnership] bit NULL,
	[ReadPermissions] bit NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMFilePermissionGroup
IF OBJECT_ID(N'[dbo].[ASCMFilePermissionGroup]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMFilePermissionGroup] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Exclusive] bit NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMFileRequirementTemplate (derives from ASCMCustomRequirementTemplate, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMFileRequirementTemplate]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMFileRequirementTemplate] (
	[OID] int NOT NULL PRIMARY KEY,
	[FileSystemType] int NULL,
	[Path] nvarchar(100) NULL,
	[FileOrFolderName] nvarchar(100) NULL,
	[IncludeSubFolders] bit NULL,
	[AssociatedWith64BitApplication] bit NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMGroupPackages
IF OBJECT_ID(N'[dbo].[cstblGroupPackages]', N'U') IS NULL
CREATE TABLE [dbo].[cstblGroupPackages] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ParentGroupCode] int NULL,
	[PkgRowID_] int NULL,
	[MemberGroupCode] int NULL,
	-- read or written by the code's own SQL
	[lft] int NULL,
	[rgt] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMGroups
IF OBJECT_ID(N'[dbo].[cstblGroups]', N'U') IS NULL
CREATE TABLE [dbo].[cstblGroups] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[GroupName] nvarchar(72) NULL,
	[Description] nvarchar(128) NULL,
	[Comments] nvarchar(255) NULL,
	[Properties] int NULL,
	[CreatedDate] datetime NULL,
	[ModifiedDate] datetime NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMIISRequirementTemplate (derives from ASCMCustomRequirementTemplate, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMIISRequirementTemplate]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMIISRequirementTemplate] (
	[OID] int NOT NULL PRIMARY KEY,
	[MetabasePath] nvarchar(100) NULL,
	[PropertyID] nvarchar(100) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMInstaller
IF OBJECT_ID(N'[dbo].[ASCMInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMInstaller] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ExecutionContext] int NULL,
	[RequiresLogOn] bit NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL,
	[ObjectType] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMIpaDeepLinkInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMIpaDeepLinkInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMIpaDeepLinkInstaller] (
	[OID] int NOT NULL PRIMARY KEY
)
GO

-- AdminStudio.SCCM.Model.ASCMIpaInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMIpaInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMIpaInstaller] (
	[OID] int NOT NULL PRIMARY KEY
)
GO

-- AdminStudio.SCCM.Model.ASCMMsiInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMMsiInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMMsiInstaller] (
	[OID] int NOT NULL PRIMARY KEY,
	[DetectionMethodType] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMMsixInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMMsixInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMMsixInstaller] (
	[OID] int NOT NULL PRIMARY KEY
)
GO

-- AdminStudio.SCCM.Model.ASCMOperatingSystem
IF OBJECT_ID(N'[dbo].[ASCMOperatingSystem]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMOperatingSystem] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[AuthoringScopeId] nvarchar(100) NULL,
	[Version] nvarchar(100) NULL,
	[CategoryType] nvarchar(100) NULL,
	[LogicalName] nvarchar(100) NULL,
	[DisplayName] nvarchar(100) NULL,
	[DisplayOrder] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPEBasicData
IF OBJECT_ID(N'[dbo].[cstblPEBasicData]', N'U') IS NULL
CREATE TABLE [dbo].[cstblPEBasicData] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowId_] int NULL,
	[FileKey] nvarchar(256) NULL,
	[Name] nvarchar(256) NULL,
	[Architecture] nvarchar(50) NULL,
	[Is16Bit] bit NULL,
	[IsTSAware] bit NULL,
	[IsDotNETPE] bit NULL,
	[VersionOfDotNET] nvarchar(50) NULL,
	[SubSystem] nvarchar(50) NULL,
	[IsSigned] bit NULL,
	[Signee] nvarchar(1024) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPackage
IF OBJECT_ID(N'[dbo].[cstblPackage]', N'U') IS NULL
CREATE TABLE [dbo].[cstblPackage] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PackageCode] nvarchar(100) NULL,
	[ProductCode] nvarchar(100) NULL,
	[ProductVersion] nvarchar(100) NULL,
	[UpgradeCode] nvarchar(100) NULL,
	[ProductName] nvarchar(255) NULL,
	[Manufacturer] nvarchar(255) NULL,
	[ProductLanguage] int NULL,
	[FileName] nvarchar(255) NULL,
	[Comments] nvarchar(4000) NULL,
	[ImportDate] datetime NULL,
	[FileModifiedDate] datetime NULL,
	[Flags] int NULL,
	[DisplayedProductName] nvarchar(255) NULL,
	[OriginalMsiFileName] nvarchar(255) NULL,
	[SoftwareRepositoryFlag] int NULL,
	[OriginalPackageLocation] nvarchar(512) NULL,
	[PkgType] int NULL,
	[DeploymentToolInformationId] int NULL,
	[HasAdvTSTransform] bit NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPackageData
IF OBJECT_ID(N'[dbo].[ASCMPackageData]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMPackageData] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[StorageName] nvarchar(128) NULL,
	[EntityKey] nvarchar(128) NULL,
	[EntityValue] nvarchar(max) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPackageDeployment
IF OBJECT_ID(N'[dbo].[ASCMPackageDeployment]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMPackageDeployment] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Package] int NULL,
	[ConnectionPluginID] int NULL,
	[DeploymentID] nvarchar(255) NULL,
	[PublishDate] datetime NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPackageExeDependencies
IF OBJECT_ID(N'[dbo].[cstblPackageExeDependencies]', N'U') IS NULL
CREATE TABLE [dbo].[cstblPackageExeDependencies] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[Files_RowID_] int NULL,
	[FileName] nvarchar(255) NULL,
	[FileSize] int NULL,
	[Version] nvarchar(512) NULL,
	[Language] nvarchar(512) NULL,
	[Attributes] int NULL,
	[csFilePath] nvarchar(4000) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPackageHistoryLog
IF OBJECT_ID(N'[dbo].[cstblPackageHistoryLog]', N'U') IS NULL
CREATE TABLE [dbo].[cstblPackageHistoryLog] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[LogText] nvarchar(max) NULL,
	[ShortDesc] nvarchar(255) NULL,
	[LogData] varbinary(max) NULL,
	[Type] int NULL,
	[CreateDate] datetime NULL,
	[UserID] nvarchar(255) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPackageJavaSummary
IF OBJECT_ID(N'[dbo].[ASCMPackageJavaSummary]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMPackageJavaSummary] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[InstallsJava] bit NULL,
	[InstallerVersions] nvarchar(max) NULL,
	[RequiresJava] bit NULL,
	[VersionsRequired] nvarchar(max) NULL,
	[JNLPCount] int NULL,
	[JARCount] int NULL,
	[HTMCount] int NULL,
	[ClassCount] int NULL,
	[AppletTagCount] int NULL,
	[EmbedTagCount] int NULL,
	[ObjectTagCount] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPackageVersionHistory
IF OBJECT_ID(N'[dbo].[cstblPackageVersionHistory]', N'U') IS NULL
CREATE TABLE [dbo].[cstblPackageVersionHistory] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[AssociatedPkgRowID_] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPatchFile
IF OBJECT_ID(N'[dbo].[cstblPatchFile]', N'U') IS NULL
CREATE TABLE [dbo].[cstblPatchFile] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[PatchFile] nvarchar(255) NULL,
	[FileModifiedDate] datetime NULL,
	[OriginalPatchLocation] nvarchar(512) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMProperty
IF OBJECT_ID(N'[dbo].[ASCMProperty]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMProperty] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Class] nvarchar(255) NULL,
	[Name] nvarchar(255) NULL,
	[DisplayName] nvarchar(255) NULL,
	[DisplayOrder] int NULL,
	[Type] nvarchar(255) NULL,
	[DefaultValue] nvarchar(255) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPropertyValue
IF OBJECT_ID(N'[dbo].[ASCMPropertyValue]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMPropertyValue] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Application] int NULL,
	[MsiInstaller] int NULL,
	[ScriptInstaller] int NULL,
	[Content] int NULL,
	[Property] int NULL,
	[Value] nvarchar(max) NULL,
	[AppxInstaller] int NULL,
	[IpaInstaller] int NULL,
	[ApkInstaller] int NULL,
	[IpaDeepLinkInstaller] int NULL,
	[ApkDeepLinkInstaller] int NULL,
	[AppxDeepLinkInstaller] int NULL,
	[XapDeepLinkInstaller] int NULL,
	[MsixInstaller] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPropertyValueEnum
IF OBJECT_ID(N'[dbo].[ASCMPropertyValueEnum]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMPropertyValueEnum] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Enum] nvarchar(100) NULL,
	[Value] nvarchar(100) NULL,
	[DisplayText] nvarchar(100) NULL,
	[DisplayOrder] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMPropertyValueEnumExclusion
IF OBJECT_ID(N'[dbo].[ASCMPropertyValueEnumExclusion]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMPropertyValueEnumExclusion] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Enum] nvarchar(100) NULL,
	[Value] nvarchar(100) NULL,
	[PackageType] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMRegistryKeyGroup
IF OBJECT_ID(N'[dbo].[ASCMRegistryKeyGroup]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMRegistryKeyGroup] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Exclusive] bit NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMRegistryPermission
IF OBJECT_ID(N'[dbo].[ASCMRegistryPermission]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMRegistryPermission] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[GroupName] nvarchar(100) NULL,
	[PermissionType] int NULL,
	[FullControl] bit NULL,
	[ReadPermission] bit NULL,
	[WritePermission] bit NULL,
	[QueryValue] bit NULL,
	[SetValue] bit NULL,
	[CreateSubkeys] bit NULL,
	[EnumerateSubKeys] bit NULL,
	[NotifyPermission] bit NULL,
	[CreateLink] bit NULL,
	[DeletePermission] bit NULL,
	[ChangePermission] bit NULL,
	[TakeOwnership] bit NULL,
	[ReadPermissions] bit NULL,
	[RegistryGroup] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMRegistryRequirementTemplate (derives from ASCMCustomRequirementTemplate, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMRegistryRequirementTemplate]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMRegistryRequirementTemplate] (
	[OID] int NOT NULL PRIMARY KEY,
	[Hive] nvarchar(100) NULL,
	[Key] nvarchar(100) NULL,
	[Value] nvarchar(100) NULL,
	[AssociatedWith64BitApplication] bit NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMRequirement
IF OBJECT_ID(N'[dbo].[ASCMRequirement]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMRequirement] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[DeploymentType] int NULL,
	[Package] int NULL,
	[RequirementDefinition] int NULL,
	[Operator] int NULL,
	[Value] nvarchar(max) NULL,
	[Category] nvarchar(100) NULL,
	[Property] int NULL,
	[ExistOnClientDevice] bit NULL,
	[RuleType] int NULL,
	[RegistryKeyGroup] int NULL,
	[CustomRequirementTemplate] int NULL,
	[Drive] nvarchar(255) NULL,
	[FileAttributes] int NULL,
	[FilePermissionGroup] int NULL,
	[Connector] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMRequirementDefinition
IF OBJECT_ID(N'[dbo].[ASCMRequirementDefinition]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMRequirementDefinition] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[LogicalName] int NULL,
	[DisplayName] nvarchar(max) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMRequirementExpression (derives from ASCMCustomRequirementTemplate, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMRequirementExpression]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMRequirementExpression] (
	[OID] int NOT NULL PRIMARY KEY,
	[Group] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMRequirementGroup
IF OBJECT_ID(N'[dbo].[ASCMRequirementGroup]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMRequirementGroup] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Group] int NULL,
	[Requirement] int NULL,
	[RequirementGroup] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMReturnCodes
IF OBJECT_ID(N'[dbo].[ASCMReturnCodes]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMReturnCodes] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Installer] int NULL,
	[Package] int NULL,
	[Value] nvarchar(255) NULL,
	[CodeType] nvarchar(255) NULL,
	[Name] nvarchar(255) NULL,
	[Description] nvarchar(255) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMScriptInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMScriptInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMScriptInstaller] (
	[OID] int NOT NULL PRIMARY KEY,
	[DetectionMethodType] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMScriptRequirementTemplate (derives from ASCMCustomRequirementTemplate, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMScriptRequirementTemplate]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMScriptRequirementTemplate] (
	[OID] int NOT NULL PRIMARY KEY,
	[ScriptType] int NULL,
	[ScriptContent] nvarchar(max) NULL,
	[RunScriptUsingLoggedOnUserCredentials] bit NULL,
	[Use32BitScripringOn64BitDevice] bit NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMSettingTypeDefinition
IF OBJECT_ID(N'[dbo].[ASCMSettingTypeDefinition]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMSettingTypeDefinition] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[SettingType] int NULL,
	[DisplayName] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMSoftRepCheckOut
IF OBJECT_ID(N'[dbo].[cstblSoftRepCheckOut]', N'U') IS NULL
CREATE TABLE [dbo].[cstblSoftRepCheckOut] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[LocalDirectory] nvarchar(255) NULL,
	[UserName] nvarchar(255) NULL,
	[CheckOutTime] datetime NULL,
	[MachineName] nvarchar(255) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMSoftwareTags
IF OBJECT_ID(N'[dbo].[cstblSoftwareTags]', N'U') IS NULL
CREATE TABLE [dbo].[cstblSoftwareTags] (
	[RowId] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[FileName] nvarchar(512) NULL,
	[SwEntitlementRequired] bit NULL,
	[ProductTitle] nvarchar(512) NULL,
	[ProductVersion] nvarchar(100) NULL,
	[SwUniqueId] nvarchar(512) NULL,
	[SwRegId] nvarchar(512) NULL,
	[TagCreatorName] nvarchar(512) NULL,
	[TagCreatorRegId] nvarchar(512) NULL,
	[SwCreatorName] nvarchar(512) NULL,
	[SwCreatorRegId] nvarchar(512) NULL,
	[SwLicensorName] nvarchar(512) NULL,
	[SwLicensorRegId] nvarchar(512) NULL,
	[OrigARPGuid] nvarchar(38) NULL,
	[OrigARPPublisher] nvarchar(512) NULL,
	[OrigARPDisplayName] nvarchar(512) NULL,
	[OrigARPDisplayVersion] nvarchar(100) NULL,
	[CurARPGuid] nvarchar(38) NULL,
	[CurARPPublisher] nvarchar(512) NULL,
	[CurARPDisplayName] nvarchar(512) NULL,
	[CurARPDisplayVersion] nvarchar(100) NULL,
	[CurASAppCatalogId] int NULL,
	[Hash] nvarchar(512) NULL,
	[DirtyRecord] bit NULL,
	[Package] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMSqlRequirementTemplate (derives from ASCMCustomRequirementTemplate, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMSqlRequirementTemplate]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMSqlRequirementTemplate] (
	[OID] int NOT NULL PRIMARY KEY,
	[DefaultInstance] bit NULL,
	[AllInstances] bit NULL,
	[InstanceName] nvarchar(100) NULL,
	[Database_] nvarchar(100) NULL,
	[Column_] nvarchar(100) NULL,
	[SqlStatement] nvarchar(max) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMSubscribedDirectory
IF OBJECT_ID(N'[dbo].[cstblSubscribedDirectory]', N'U') IS NULL
CREATE TABLE [dbo].[cstblSubscribedDirectory] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Directory] nvarchar(255) NULL,
	[Flags] int NULL,
	[NextOccurance] datetime NULL,
	[Interval] int NULL,
	[GroupRowID_] int NULL,
	[ShareUserName] nvarchar(100) NULL,
	[SharePassword] nvarchar(100) NULL,
	[WatcherExtensions] nvarchar(150) NULL,
	[Status] bit NULL,
	[GroupPath] nvarchar(255) NULL,
	[Name] nvarchar(70) NULL,
	[IsSubGroupRequired] bit NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMSuitePackages
IF OBJECT_ID(N'[dbo].[ASCMSuitePackages]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMSuitePackages] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] bigint NULL,
	[PackageName] nvarchar(100) NULL,
	[ProductCode] nvarchar(100) NULL,
	[ProductVersion] nvarchar(100) NULL,
	[FileName] nvarchar(100) NULL,
	[ParentPkgRowID_] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMSupercedence
IF OBJECT_ID(N'[dbo].[ASCMSupercedence]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMSupercedence] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[DeploymentType] int NULL,
	[Package] int NULL,
	[SupercededPackage] int NULL,
	[Uninstall] bit NULL,
	[ApplicationID] nvarchar(255) NULL,
	[ApplicationScopeID] nvarchar(255) NULL,
	[SupercedenceID] nvarchar(100) NULL,
	[SupercedenceScopeID] nvarchar(100) NULL,
	[SupercededDT] int NULL,
	[Source] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMSupportedPackageTypes
IF OBJECT_ID(N'[dbo].[ASCMSupportedPackageTypes]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMSupportedPackageTypes] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PluginType] nvarchar(15) NULL,
	[FileExtension] nvarchar(100) NULL,
	[PluginID] uniqueidentifier NULL,
	[PluginName] nvarchar(255) NULL,
	[PackageTypeDescription] nvarchar(255) NULL,
	[Icon] varbinary(max) NULL,
	[PluginVersion] nvarchar(7) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMTransformFile
IF OBJECT_ID(N'[dbo].[cstblTransformFile]', N'U') IS NULL
CREATE TABLE [dbo].[cstblTransformFile] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[TransformFile] nvarchar(255) NULL,
	[ProductLanguage] nvarchar(128) NULL,
	[FileModifiedDate] datetime NULL,
	[OriginalTransformLocation] nvarchar(512) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMTransformProperties
IF OBJECT_ID(N'[dbo].[cstblTransformProperties]', N'U') IS NULL
CREATE TABLE [dbo].[cstblTransformProperties] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[TransformPkgRowID_] int NULL,
	[ProductCode] nvarchar(100) NULL,
	[ProductVersion] nvarchar(100) NULL,
	[UpgradeCode] nvarchar(100) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMWQLRequirementTemplate (derives from ASCMCustomRequirementTemplate, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMWQLRequirementTemplate]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMWQLRequirementTemplate] (
	[OID] int NOT NULL PRIMARY KEY,
	[NameSpace] nvarchar(100) NULL,
	[Class_] nvarchar(100) NULL,
	[Property_] nvarchar(100) NULL,
	[WhereClause] nvarchar(max) NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMXPathNameSpace
IF OBJECT_ID(N'[dbo].[ASCMXPathNameSpace]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMXPathNameSpace] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Prefix] nvarchar(100) NULL,
	[NameSpace] nvarchar(100) NULL,
	[XPathRequirement] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMXPathReqTemplate (derives from ASCMCustomRequirementTemplate, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMXPathReqTemplate]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMXPathReqTemplate] (
	[OID] int NOT NULL PRIMARY KEY,
	[FilePath] nvarchar(100) NULL,
	[FileName] nvarchar(100) NULL,
	[XPathQuery] nvarchar(max) NULL,
	[IncludeSubFolders] bit NULL,
	[AssociatedWith64BitApplication] bit NULL
)
GO

-- AdminStudio.SCCM.Model.ASCMXapDeepLinkInstaller (derives from ASCMInstaller, shares its key)
IF OBJECT_ID(N'[dbo].[ASCMXapDeepLinkInstaller]', N'U') IS NULL
CREATE TABLE [dbo].[ASCMXapDeepLinkInstaller] (
	[OID] int NOT NULL PRIMARY KEY
)
GO

-- AdminStudio.SCCM.Model.ASCategories
IF OBJECT_ID(N'[dbo].[ASCategories]', N'U') IS NULL
CREATE TABLE [dbo].[ASCategories] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(max) NULL,
	[CategoryID] int NULL,
	[Parent] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.ASConflictACE
IF OBJECT_ID(N'[dbo].[cstblConflictACE]', N'U') IS NULL
CREATE TABLE [dbo].[cstblConflictACE] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[Name] nvarchar(72) NULL,
	[Category] nvarchar(72) NULL,
	[Description] nvarchar(512) NULL
)
GO

-- AdminStudio.SCCM.Model.ASConflictResults
IF OBJECT_ID(N'[dbo].[cstblConflictResults]', N'U') IS NULL
CREATE TABLE [dbo].[cstblConflictResults] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[SourceRowID_] int NULL,
	[UpdateValue] nvarchar(1024) NULL,
	[CARDQuery] nvarchar(1024) NULL,
	[ACERule] nvarchar(72) NULL,
	[CARDRule] nvarchar(72) NULL,
	[DisplayString] nvarchar(2048) NULL,
	[ResolveString] nvarchar(2048) NULL,
	[TableName] nvarchar(255) NULL,
	[Category] int NULL,
	[State] int NULL,
	[TargetProductName] nvarchar(255) NULL,
	[Flags] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASDeploymentToolInformation
IF OBJECT_ID(N'[dbo].[ASDeploymentToolInformation]', N'U') IS NULL
CREATE TABLE [dbo].[ASDeploymentToolInformation] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ConvertedTo] int NULL,
	[ConvertedFrom] int NULL,
	[ConversionHelperOutputId] int NULL,
	[MsiOrMstId] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASExtendedAttributeData
IF OBJECT_ID(N'[dbo].[cstblExtendedAttributeData]', N'U') IS NULL
CREATE TABLE [dbo].[cstblExtendedAttributeData] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[Name_] nvarchar(100) NULL,
	[DataField] nvarchar(100) NULL,
	[DataBLOBField] varbinary(max) NULL
)
GO

-- AdminStudio.SCCM.Model.ASExtendedAttributeSchema
IF OBJECT_ID(N'[dbo].[cssysExtendedAttributeSchema]', N'U') IS NULL
CREATE TABLE [dbo].[cssysExtendedAttributeSchema] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Type] int NULL,
	[Name] nvarchar(100) NULL,
	[DefaultValue] nvarchar(100) NULL,
	[FileFilter] nvarchar(100) NULL,
	[DefaultFileExtension] nvarchar(100) NULL,
	[Caption] nvarchar(100) NULL,
	[HelpText] nvarchar(100) NULL
)
GO

-- AdminStudio.TestCenter.ASFixResult
IF OBJECT_ID(N'[dbo].[ASFixResult]', N'U') IS NULL
CREATE TABLE [dbo].[ASFixResult] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[TestID] int NULL,
	[PkgRowID_] int NULL,
	[Severity] int NULL,
	[FixMessage] nvarchar(max) NULL,
	[TestType] int NULL,
	[FixMethod] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.ASFixesHistory
IF OBJECT_ID(N'[dbo].[ASFixesHistory]', N'U') IS NULL
CREATE TABLE [dbo].[ASFixesHistory] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[TestIDs] nvarchar(max) NULL,
	[TransformName] nvarchar(255) NULL,
	[FullRun] int NULL,
	[FixRunDateUTC] datetime NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASIISServers
IF OBJECT_ID(N'[dbo].[ASIISServers]', N'U') IS NULL
CREATE TABLE [dbo].[ASIISServers] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ConnectionName] nvarchar(100) NULL,
	[ServerName] nvarchar(100) NULL,
	[UserName] nvarchar(100) NULL,
	[Password] nvarchar(100) NULL,
	[IISVersion] nvarchar(100) NULL,
	[SharedLocation] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASKeywords
IF OBJECT_ID(N'[dbo].[ASKeywords]', N'U') IS NULL
CREATE TABLE [dbo].[ASKeywords] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Keyword] nvarchar(250) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASOptions
IF OBJECT_ID(N'[dbo].[ASOptions]', N'U') IS NULL
CREATE TABLE [dbo].[ASOptions] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ClassName] nvarchar(100) NULL,
	[PropertyName] nvarchar(100) NULL,
	[PropertyValue] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASPackageFeed
IF OBJECT_ID(N'[dbo].[ASPackageFeed]', N'U') IS NULL
CREATE TABLE [dbo].[ASPackageFeed] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PackageFeedId] bigint NULL,
	[ProductName] nvarchar(255) NULL,
	[Manufacturer] nvarchar(255) NULL,
	[Version] nvarchar(100) NULL,
	[Type] nvarchar(100) NULL,
	[Language] nvarchar(100) NULL,
	[Platform] nvarchar(100) NULL,
	[VirusTotalScore] int NULL,
	[Status] int NULL,
	[CreatedDate] datetime NULL,
	[ModifiedDate] datetime NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASPackageFeedPackageMap
IF OBJECT_ID(N'[dbo].[ASPackageFeedPackageMap]', N'U') IS NULL
CREATE TABLE [dbo].[ASPackageFeedPackageMap] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PackageId] int NULL,
	[PackageFeedId] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASPackagePath
IF OBJECT_ID(N'[dbo].[ASPackagePath]', N'U') IS NULL
CREATE TABLE [dbo].[ASPackagePath] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[UniqueId] nvarchar(100) NULL,
	[Version] nvarchar(100) NULL,
	[Path] nvarchar(255) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASPluginProperties
IF OBJECT_ID(N'[dbo].[ASPluginProperties]', N'U') IS NULL
CREATE TABLE [dbo].[ASPluginProperties] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PluginRowID] int NULL,
	[Category] nvarchar(255) NULL,
	[Property] nvarchar(255) NULL,
	[Value] nvarchar(max) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASPluginUpgradeRequest
IF OBJECT_ID(N'[dbo].[ASPluginUpgradeRequest]', N'U') IS NULL
CREATE TABLE [dbo].[ASPluginUpgradeRequest] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PluginRowId] int NULL,
	[PluginVersion] nvarchar(15) NULL,
	[PkgRowId_] int NULL,
	[UpgradeStatus] nvarchar(25) NULL,
	[DateUpgraded] datetime NULL,
	[UpgradeStatusDescription] nvarchar(255) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.ASRequestStatus
IF OBJECT_ID(N'[dbo].[ASRequestStatus]', N'U') IS NULL
CREATE TABLE [dbo].[ASRequestStatus] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] bigint NULL,
	[RequestType] nvarchar(100) NULL,
	[RequestStatus] nvarchar(100) NULL,
	[CreatedTime] datetime NULL,
	[ModifiedTime] datetime NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASTemplates
IF OBJECT_ID(N'[dbo].[ASTemplates]', N'U') IS NULL
CREATE TABLE [dbo].[ASTemplates] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[TemplateID] int NULL,
	[Name] nvarchar(200) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.ASTest
IF OBJECT_ID(N'[dbo].[ASTest]', N'U') IS NULL
CREATE TABLE [dbo].[ASTest] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[TestType] int NULL,
	[TestIdInternal] nvarchar(8) NULL,
	[TestIdExternal] nvarchar(8) NULL,
	[TestName] nvarchar(255) NULL,
	[TestBriefDescription] nvarchar(1024) NULL,
	[TestDescription] nvarchar(1024) NULL,
	[TestSource] nvarchar(32) NULL,
	[TestStatus] int NULL,
	[TestFailureMessage] nvarchar(1024) NULL,
	[TestHelpURL] nvarchar(255) NULL,
	[TestETR] int NULL,
	[AvailableFixes] int NULL,
	[DefaultFix] int NULL,
	[ParentCategory] int NULL,
	[IsBestPracticeACE] int NULL,
	[ComplianceLevelId] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.ASTestCategory
IF OBJECT_ID(N'[dbo].[ASTestCategory]', N'U') IS NULL
CREATE TABLE [dbo].[ASTestCategory] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(100) NULL,
	[CategoryDescription] nvarchar(100) NULL,
	[CategoryInternalId] nvarchar(100) NULL,
	[ParentTestSet] int NULL,
	[ParentCategory] int NULL,
	[DisplayOrder] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.ASTestResult
IF OBJECT_ID(N'[dbo].[ASTestResult]', N'U') IS NULL
CREATE TABLE [dbo].[ASTestResult] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[TestID] int NULL,
	[PkgRowID_] int NULL,
	[ResultSeverity] int NULL,
	[ResultMessage] nvarchar(max) NULL,
	[IsResolved] bit NULL,
	[IsFixable] int NULL,
	[ResultTestType] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.ASTestRunStats
IF OBJECT_ID(N'[dbo].[ASTestRunStats]', N'U') IS NULL
CREATE TABLE [dbo].[ASTestRunStats] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[TestType] int NULL,
	[LastRunUTC] datetime NULL,
	[TotalRan] int NULL,
	[TotalErrors] int NULL,
	[TotalWarnings] int NULL,
	[TotalAutoResolved] int NULL,
	[TestRunSignature] nvarchar(32) NULL,
	[TotalErrorsFixed] int NULL,
	[TotalWarningsFixed] int NULL,
	[StatType] int NULL,
	[UserId] nvarchar(255) NULL,
	[SessionId] nvarchar(32) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.ASTestSet
IF OBJECT_ID(N'[dbo].[ASTestSet]', N'U') IS NULL
CREATE TABLE [dbo].[ASTestSet] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.ASTestSupression
IF OBJECT_ID(N'[dbo].[ASTestSupression]', N'U') IS NULL
CREATE TABLE [dbo].[ASTestSupression] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[TestID] int NULL,
	[SupressionSeverity] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASWebDeployParameter
IF OBJECT_ID(N'[dbo].[ASWebDeployParameter]', N'U') IS NULL
CREATE TABLE [dbo].[ASWebDeployParameter] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ProviderOid] int NULL,
	[ParameterName] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASWebDeployParameterValue
IF OBJECT_ID(N'[dbo].[ASWebDeployParameterValue]', N'U') IS NULL
CREATE TABLE [dbo].[ASWebDeployParameterValue] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ParameterOid] int NULL,
	[Value] nvarchar(100) NULL,
	[PkgRowID_] int NULL,
	[IISId] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASWebDeployProvider
IF OBJECT_ID(N'[dbo].[ASWebDeployProvider]', N'U') IS NULL
CREATE TABLE [dbo].[ASWebDeployProvider] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ProviderName] nvarchar(100) NULL,
	[DisplayName] nvarchar(100) NULL,
	[Type] nvarchar(100) NULL,
	[MinIISSupported] nvarchar(100) NULL,
	[Category] int NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.ASWebDeployProviderCategory
IF OBJECT_ID(N'[dbo].[ASWebDeployProviderCategory]', N'U') IS NULL
CREATE TABLE [dbo].[ASWebDeployProviderCategory] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(100) NULL,
	[Description] nvarchar(100) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.SCCM.Model.CSSysSchemaInfo
IF OBJECT_ID(N'[dbo].[CSSysSchemaInfo]', N'U') IS NULL
CREATE TABLE [dbo].[CSSysSchemaInfo] (
	[RowId] int NOT NULL PRIMARY KEY,
	[SchemaVersion] nvarchar(20) NULL,
	[UniqueId] int NULL,
	[LastUser] nvarchar(128) NULL,
	[LastUsed] datetime NULL,
	[ExtendedAttributesFile] nvarchar(255) NULL,
	[ExtendedAttributesData] varbinary(max) NULL
)
GO

-- AdminStudio.SCCM.Model.CSSysSoftRepAttributes
IF OBJECT_ID(N'[dbo].[CSSysSoftRepAttributes]', N'U') IS NULL
CREATE TABLE [dbo].[CSSysSoftRepAttributes] (
	[SchemaVersion] nvarchar(100) NOT NULL PRIMARY KEY,
	[ProxyAccountName] nvarchar(100) NULL,
	[ProxyAccountPassword] nvarchar(100) NULL,
	[RootDirectory] nvarchar(100) NULL
)
GO

-- AdminStudio.SCCM.Model.SysConnectionInfo
IF OBJECT_ID(N'[dbo].[cssysConnectionInfo]', N'U') IS NULL
CREATE TABLE [dbo].[cssysConnectionInfo] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Name] nvarchar(50) NULL,
	[Server] nvarchar(255) NULL,
	[ServerAuthentication] int NULL,
	[Username] nvarchar(100) NULL,
	[Password] nvarchar(100) NULL,
	[Object] nvarchar(255) NULL,
	[Optional] bit NULL,
	[ShareDirectory] nvarchar(max) NULL,
	[ShareServerAuthentication] int NULL,
	[ShareUsername] nvarchar(100) NULL,
	[SharePassword] nvarchar(100) NULL
)
GO

-- AdminStudio.SCCM.Model.SysConnectionPlugin
IF OBJECT_ID(N'[dbo].[cssysConnectionPlugin]', N'U') IS NULL
CREATE TABLE [dbo].[cssysConnectionPlugin] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ConnectionRowID] int NULL,
	[PluginRowID] int NULL
)
GO

-- AdminStudio.SCCM.Model.SysHistory
IF OBJECT_ID(N'[dbo].[cssysHistory]', N'U') IS NULL
CREATE TABLE [dbo].[cssysHistory] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[Operation] nvarchar(255) NULL,
	[ClientApp] nvarchar(255) NULL,
	[ActionDate] datetime NULL,
	[CurrentUser] nvarchar(255) NULL,
	[TextDetails] nvarchar(max) NULL,
	[BinaryDetails] varbinary(max) NULL
)
GO

-- AdminStudio.SCCM.Model.Target
IF OBJECT_ID(N'[dbo].[Target]', N'U') IS NULL
CREATE TABLE [dbo].[Target] (
	[OID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[SMSID] nvarchar(255) NULL,
	[OptimisticLockField] int NULL,
	[GCRecord] int NULL
)
GO

-- AdminStudio.TestCenter.DBModel.ValidationConfiguration
IF OBJECT_ID(N'[dbo].[cstblValidationConfiguration]', N'U') IS NULL
CREATE TABLE [dbo].[cstblValidationConfiguration] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[ProductName] nvarchar(255) NULL,
	[ProductVersion] nvarchar(100) NULL,
	[PackagePath] nvarchar(512) NULL,
	[RunDate] datetime NULL
)
GO

-- AdminStudio.TestCenter.DBModel.ValidationResults
IF OBJECT_ID(N'[dbo].[cstblValidationResults]', N'U') IS NULL
CREATE TABLE [dbo].[cstblValidationResults] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[Flags] int NULL,
	[ICERule] nvarchar(72) NULL,
	[Severity] nvarchar(72) NULL,
	[ErrorString] nvarchar(1024) NULL,
	[ICETable] nvarchar(255) NULL,
	[ICEColumn] nvarchar(255) NULL,
	[ICEValue] nvarchar(1024) NULL,
	[AnnotationString] nvarchar(1024) NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVDirectory
IF OBJECT_ID(N'[dbo].[csVpAppVDirectory]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVDirectory] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[VpDirRowID_] int NULL,
	[PkgRowID_] int NULL,
	[AppVDir_ParentRowID_] int NULL,
	[AppVVFSPath] nvarchar(1024) NULL,
	[AppVGuid] nvarchar(255) NULL,
	[AppVVersion] int NULL,
	[AppVOverride] bit NULL,
	[AppVUserData] bit NULL,
	[AppVFeatureBlock1] bit NULL,
	[AppVApplicationData] bit NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVEnvironmentVariable
IF OBJECT_ID(N'[dbo].[csVpAppVEnvironmentVariable]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVEnvironmentVariable] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[Name] nvarchar(1024) NULL,
	[Value] nvarchar(1024) NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVFile
IF OBJECT_ID(N'[dbo].[csVpAppVFile]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVFile] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[VpFileRowID_] int NULL,
	[AppVDirRowID_] int NULL,
	[AppVVFSPath] nvarchar(1024) NULL,
	[AppVGuid] nvarchar(255) NULL,
	[AppVVersion] int NULL,
	[AppVOverride] bit NULL,
	[AppVUserData] bit NULL,
	[AppVFeatureBlock1] bit NULL,
	[AppVApplicationData] bit NULL,
	[IsFont] bit NULL,
	[TimeCreated] int NULL,
	[TimeAccessed] int NULL,
	[TimeModified] int NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVFileAssocVerb
IF OBJECT_ID(N'[dbo].[csVpAppVFileAssocVerb]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVFileAssocVerb] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[FileAssocRowID_] int NULL,
	[Name] nvarchar(1024) NULL,
	[Description] nvarchar(1024) NULL,
	[Arguments] nvarchar(1024) NULL,
	[DDEApplication] nvarchar(1024) NULL,
	[DDETopic] nvarchar(1024) NULL,
	[DDECommand] nvarchar(1024) NULL,
	[DDEIfexec] nvarchar(1024) NULL,
	[Target] nvarchar(1024) NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVFileAssociation
IF OBJECT_ID(N'[dbo].[csVpAppVFileAssociation]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVFileAssociation] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[Target] nvarchar(1024) NULL,
	[Description] nvarchar(1024) NULL,
	[Extension] nvarchar(25) NULL,
	[progId] nvarchar(1024) NULL,
	[MIME] nvarchar(1024) NULL,
	[EditFlags] bigint NULL,
	[PerceivedType] nvarchar(1024) NULL,
	[ShellNewEnabled] bit NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVHistory
IF OBJECT_ID(N'[dbo].[csVpAppVHistory]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVHistory] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[VersionGuid] nvarchar(255) NULL,
	[SequencerVersion] nvarchar(255) NULL,
	[SequencedBy] nvarchar(255) NULL,
	[SequencingStation] nvarchar(255) NULL,
	[OSDetails] nvarchar(255) NULL,
	[SystemFolder] nvarchar(255) NULL,
	[WindowsFolder] nvarchar(255) NULL,
	[UserFolder] nvarchar(255) NULL,
	[SystemType] nvarchar(255) NULL,
	[ProcessorDetails] nvarchar(255) NULL,
	[DotNetFrameworkVersion] nvarchar(255) NULL,
	[IEVersion] nvarchar(255) NULL,
	[SaveMode] nvarchar(255) NULL,
	[Upgrade] bit NULL,
	[RemoteDesktop] bit NULL,
	[TerminalServices] bit NULL,
	[LastBootNormal] bit NULL,
	[TimeStamp] float NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVPackage
IF OBJECT_ID(N'[dbo].[csVpAppVPackage]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVPackage] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[AppVName] nvarchar(255) NULL,
	[AppVComments] nvarchar(1024) NULL,
	[AppVServerURLProtocol] nvarchar(15) NULL,
	[AppVServerURLHost] nvarchar(255) NULL,
	[AppVServerURLPort] nvarchar(15) NULL,
	[AppVServerURLPath] nvarchar(1024) NULL,
	[AppVOS] nvarchar(50) NULL,
	[AppVPackageGuid] nvarchar(255) NULL,
	[AppVPackageVersion] nvarchar(50) NULL,
	[AppVVersionGuid] nvarchar(255) NULL,
	[AppVRootFolderName] nvarchar(255) NULL,
	[AppVTotalFileSize] nvarchar(50) NULL,
	[AppVFeatureBlock1Size] nvarchar(50) NULL,
	[AppVNoCompression] nvarchar(15) NULL,
	[AppVSecdEnforced] nvarchar(15) NULL,
	[AppVModifiedTimestamp] nvarchar(50) NULL,
	[ClientVersion] nvarchar(30) NULL,
	[PackageType] int NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVRegKey
IF OBJECT_ID(N'[dbo].[csVpAppVRegKey]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVRegKey] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[AppVRegKey_ParentRowID_] int NULL,
	[KeyPath] nvarchar(1024) NULL,
	[AppVOverride] bit NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVRegValue
IF OBJECT_ID(N'[dbo].[csVpAppVRegValue]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVRegValue] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[AppVRegKeyRowID_] int NULL,
	[ValueName] nvarchar(1024) NULL,
	[ValueData] nvarchar(max) NULL,
	[Type] tinyint NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVShortcut
IF OBJECT_ID(N'[dbo].[csVpAppVShortcut]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVShortcut] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[Name] nvarchar(255) NULL,
	[Target] nvarchar(1024) NULL,
	[Arguments] nvarchar(1024) NULL,
	[WorkingDirectory] nvarchar(1024) NULL,
	[TargetVersion] nvarchar(1024) NULL,
	[TerminateChildren] bit NULL,
	[IconSrcFile] nvarchar(1024) NULL,
	[IconSrcFileIndex] int NULL,
	[AppVSysguardFile] nvarchar(1024) NULL,
	[AppVTotalFileSize] bigint NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVShortcutDependency
IF OBJECT_ID(N'[dbo].[csVpAppVShortcutDependency]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVShortcutDependency] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[AppVShortcutRowID_] int NULL,
	[Href] nvarchar(1024) NULL,
	[Guid] nvarchar(255) NULL,
	[SysGuardFile] nvarchar(1024) NULL,
	[IsMandatory] bit NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVShortcutLocation
IF OBJECT_ID(N'[dbo].[csVpAppVShortcutLocation]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVShortcutLocation] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[AppVShortcutRowID_] int NULL,
	[DisplayName] nvarchar(255) NULL,
	[Location] nvarchar(1024) NULL,
	[IconPath] nvarchar(1024) NULL
)
GO

-- AdminStudio.SCCM.Model.csVpAppVShortcutScript
IF OBJECT_ID(N'[dbo].[csVpAppVShortcutScript]', N'U') IS NULL
CREATE TABLE [dbo].[csVpAppVShortcutScript] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[AppVShortcutRowID_] int NULL,
	[Body] nvarchar(max) NULL,
	[SuccessResult] int NULL,
	[AbortResult] int NULL,
	[Timeout] int NULL,
	[Type] tinyint NULL,
	[Event] tinyint NULL,
	[Timing] tinyint NULL,
	[WaitForFinish] bit NULL,
	[RunInProtectedEnvironment] bit NULL
)
GO

-- AdminStudio.SCCM.Model.csVpDirectory
IF OBJECT_ID(N'[dbo].[csVpDirectory]', N'U') IS NULL
CREATE TABLE [dbo].[csVpDirectory] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ShortName] nvarchar(50) NULL,
	[TargetPath] nvarchar(1024) NULL,
	[Attributes] bigint NULL
)
GO

-- AdminStudio.SCCM.Model.csVpFile
IF OBJECT_ID(N'[dbo].[csVpFile]', N'U') IS NULL
CREATE TABLE [dbo].[csVpFile] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[ShortName] nvarchar(15) NULL,
	[TargetPath] nvarchar(1024) NULL,
	[FileVersion] nvarchar(255) NULL,
	[FileSize] int NULL,
	[Attributes] bigint NULL
)
GO

-- AdminStudio.SCCM.Model.csVpIcon
IF OBJECT_ID(N'[dbo].[csVpIcon]', N'U') IS NULL
CREATE TABLE [dbo].[csVpIcon] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NULL,
	[FileName] nvarchar(1024) NULL,
	[IconData] varbinary(max) NULL,
	[IsDefault] bit NULL
)
GO

-- AdminStudio.SCCM.Model.cstblVirtPackageAssoc
IF OBJECT_ID(N'[dbo].[cstblVirtPackageAssoc]', N'U') IS NULL
CREATE TABLE [dbo].[cstblVirtPackageAssoc] (
	[RowID] int IDENTITY(0000000001,1) NOT NULL PRIMARY KEY,
	[MainPkgRowID_] int NULL,
	[VirtPkgRowID_] int NULL
)
GO

