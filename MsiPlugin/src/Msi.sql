-- Catalog tables of the Windows Installer import plug-in: csmsi<Table> holds the rows of the
-- package's <Table> (csmsisys_<Table> for the system tables _Tables, _Columns and _Validation),
-- one column per table column and PkgRowID_ for the package. Stream columns are kept for the
-- schema; the import writes no stream data. The File table also keeps each file's target path
-- (FilePath), the Directory table each directory's (csFullPath). Run on creation and on upgrade, so
-- each table is created only when it is missing.

IF OBJECT_ID('csmsiActionText', 'U') IS NULL
CREATE TABLE [csmsiActionText] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Action] nvarchar(72) NULL,
	[Description] nvarchar(max) NULL,
	[Template] nvarchar(max) NULL
)
GO
IF OBJECT_ID('csmsiAdminExecuteSequence', 'U') IS NULL
CREATE TABLE [csmsiAdminExecuteSequence] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Action] nvarchar(72) NULL,
	[Condition] nvarchar(255) NULL,
	[Sequence] int NULL
)
GO
IF OBJECT_ID('csmsiAdminUISequence', 'U') IS NULL
CREATE TABLE [csmsiAdminUISequence] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Action] nvarchar(72) NULL,
	[Condition] nvarchar(255) NULL,
	[Sequence] int NULL
)
GO
IF OBJECT_ID('csmsiAdvtExecuteSequence', 'U') IS NULL
CREATE TABLE [csmsiAdvtExecuteSequence] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Action] nvarchar(72) NULL,
	[Condition] nvarchar(255) NULL,
	[Sequence] int NULL
)
GO
IF OBJECT_ID('csmsiAdvtUISequence', 'U') IS NULL
CREATE TABLE [csmsiAdvtUISequence] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Action] nvarchar(72) NULL,
	[Condition] nvarchar(255) NULL,
	[Sequence] int NULL
)
GO
IF OBJECT_ID('csmsiAppId', 'U') IS NULL
CREATE TABLE [csmsiAppId] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[AppId] nvarchar(38) NULL,
	[RemoteServerName] nvarchar(255) NULL,
	[LocalService] nvarchar(255) NULL,
	[ServiceParameters] nvarchar(255) NULL,
	[DllSurrogate] nvarchar(255) NULL,
	[ActivateAtStorage] int NULL,
	[RunAsInteractiveUser] int NULL
)
GO
IF OBJECT_ID('csmsiAppSearch', 'U') IS NULL
CREATE TABLE [csmsiAppSearch] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Property] nvarchar(72) NULL,
	[Signature_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiBBControl', 'U') IS NULL
CREATE TABLE [csmsiBBControl] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Billboard_] nvarchar(50) NULL,
	[BBControl] nvarchar(50) NULL,
	[Type] nvarchar(50) NULL,
	[X] int NULL,
	[Y] int NULL,
	[Width] int NULL,
	[Height] int NULL,
	[Attributes] int NULL,
	[Text] nvarchar(50) NULL
)
GO
IF OBJECT_ID('csmsiBillboard', 'U') IS NULL
CREATE TABLE [csmsiBillboard] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Billboard] nvarchar(50) NULL,
	[Feature_] nvarchar(38) NULL,
	[Action] nvarchar(50) NULL,
	[Ordering] int NULL
)
GO
IF OBJECT_ID('csmsiBinary', 'U') IS NULL
CREATE TABLE [csmsiBinary] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Name] nvarchar(72) NULL,
	[Data] varbinary(max) NULL
)
GO
IF OBJECT_ID('csmsiBindImage', 'U') IS NULL
CREATE TABLE [csmsiBindImage] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[File_] nvarchar(72) NULL,
	[Path] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiCCPSearch', 'U') IS NULL
CREATE TABLE [csmsiCCPSearch] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Signature_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiCheckBox', 'U') IS NULL
CREATE TABLE [csmsiCheckBox] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Property] nvarchar(72) NULL,
	[Value] nvarchar(64) NULL
)
GO
IF OBJECT_ID('csmsiClass', 'U') IS NULL
CREATE TABLE [csmsiClass] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[CLSID] nvarchar(38) NULL,
	[Context] nvarchar(32) NULL,
	[Component_] nvarchar(72) NULL,
	[ProgId_Default] nvarchar(255) NULL,
	[Description] nvarchar(255) NULL,
	[AppId_] nvarchar(38) NULL,
	[FileTypeMask] nvarchar(255) NULL,
	[Icon_] nvarchar(72) NULL,
	[IconIndex] int NULL,
	[DefInprocHandler] nvarchar(32) NULL,
	[Argument] nvarchar(255) NULL,
	[Feature_] nvarchar(38) NULL,
	[Attributes] int NULL
)
GO
IF OBJECT_ID('csmsiComboBox', 'U') IS NULL
CREATE TABLE [csmsiComboBox] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Property] nvarchar(72) NULL,
	[Order] int NULL,
	[Value] nvarchar(64) NULL,
	[Text] nvarchar(64) NULL
)
GO
IF OBJECT_ID('csmsiCompLocator', 'U') IS NULL
CREATE TABLE [csmsiCompLocator] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Signature_] nvarchar(72) NULL,
	[ComponentId] nvarchar(38) NULL,
	[Type] int NULL
)
GO
IF OBJECT_ID('csmsiComplus', 'U') IS NULL
CREATE TABLE [csmsiComplus] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Component_] nvarchar(72) NULL,
	[ExpType] int NULL
)
GO
IF OBJECT_ID('csmsiComponent', 'U') IS NULL
CREATE TABLE [csmsiComponent] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Component] nvarchar(72) NULL,
	[ComponentId] nvarchar(38) NULL,
	[Directory_] nvarchar(72) NULL,
	[Attributes] int NULL,
	[Condition] nvarchar(255) NULL,
	[KeyPath] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiCondition', 'U') IS NULL
CREATE TABLE [csmsiCondition] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Feature_] nvarchar(38) NULL,
	[Level] int NULL,
	[Condition] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiControl', 'U') IS NULL
CREATE TABLE [csmsiControl] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Dialog_] nvarchar(72) NULL,
	[Control] nvarchar(50) NULL,
	[Type] nvarchar(20) NULL,
	[X] int NULL,
	[Y] int NULL,
	[Width] int NULL,
	[Height] int NULL,
	[Attributes] int NULL,
	[Property] nvarchar(72) NULL,
	[Text] nvarchar(max) NULL,
	[Control_Next] nvarchar(50) NULL,
	[Help] nvarchar(50) NULL
)
GO
IF OBJECT_ID('csmsiControlCondition', 'U') IS NULL
CREATE TABLE [csmsiControlCondition] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Dialog_] nvarchar(72) NULL,
	[Control_] nvarchar(50) NULL,
	[Action] nvarchar(50) NULL,
	[Condition] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiControlEvent', 'U') IS NULL
CREATE TABLE [csmsiControlEvent] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Dialog_] nvarchar(72) NULL,
	[Control_] nvarchar(50) NULL,
	[Event] nvarchar(50) NULL,
	[Argument] nvarchar(255) NULL,
	[Condition] nvarchar(255) NULL,
	[Ordering] int NULL
)
GO
IF OBJECT_ID('csmsiCreateFolder', 'U') IS NULL
CREATE TABLE [csmsiCreateFolder] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Directory_] nvarchar(72) NULL,
	[Component_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiCustomAction', 'U') IS NULL
CREATE TABLE [csmsiCustomAction] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Action] nvarchar(72) NULL,
	[Type] int NULL,
	[Source] nvarchar(72) NULL,
	[Target] nvarchar(255) NULL,
	[ExtendedType] int NULL
)
GO
IF OBJECT_ID('csmsiDialog', 'U') IS NULL
CREATE TABLE [csmsiDialog] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Dialog] nvarchar(72) NULL,
	[HCentering] int NULL,
	[VCentering] int NULL,
	[Width] int NULL,
	[Height] int NULL,
	[Attributes] int NULL,
	[Title] nvarchar(128) NULL,
	[Control_First] nvarchar(50) NULL,
	[Control_Default] nvarchar(50) NULL,
	[Control_Cancel] nvarchar(50) NULL
)
GO
IF OBJECT_ID('csmsiDirectory', 'U') IS NULL
CREATE TABLE [csmsiDirectory] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Directory] nvarchar(72) NULL,
	[Directory_Parent] nvarchar(72) NULL,
	[DefaultDir] nvarchar(255) NULL,
	[csFullPath] nvarchar(max) NULL
)
GO
IF OBJECT_ID('csmsiDrLocator', 'U') IS NULL
CREATE TABLE [csmsiDrLocator] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Signature_] nvarchar(72) NULL,
	[Parent] nvarchar(72) NULL,
	[Path] nvarchar(255) NULL,
	[Depth] int NULL
)
GO
IF OBJECT_ID('csmsiDuplicateFile', 'U') IS NULL
CREATE TABLE [csmsiDuplicateFile] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[FileKey] nvarchar(72) NULL,
	[Component_] nvarchar(72) NULL,
	[File_] nvarchar(72) NULL,
	[DestName] nvarchar(255) NULL,
	[DestFolder] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiEnvironment', 'U') IS NULL
CREATE TABLE [csmsiEnvironment] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Environment] nvarchar(72) NULL,
	[Name] nvarchar(255) NULL,
	[Value] nvarchar(255) NULL,
	[Component_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiError', 'U') IS NULL
CREATE TABLE [csmsiError] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Error] int NULL,
	[Message] nvarchar(max) NULL
)
GO
IF OBJECT_ID('csmsiEventMapping', 'U') IS NULL
CREATE TABLE [csmsiEventMapping] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Dialog_] nvarchar(72) NULL,
	[Control_] nvarchar(50) NULL,
	[Event] nvarchar(50) NULL,
	[Attribute] nvarchar(50) NULL
)
GO
IF OBJECT_ID('csmsiExtension', 'U') IS NULL
CREATE TABLE [csmsiExtension] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Extension] nvarchar(255) NULL,
	[Component_] nvarchar(72) NULL,
	[ProgId_] nvarchar(255) NULL,
	[MIME_] nvarchar(64) NULL,
	[Feature_] nvarchar(38) NULL
)
GO
IF OBJECT_ID('csmsiFeature', 'U') IS NULL
CREATE TABLE [csmsiFeature] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Feature] nvarchar(38) NULL,
	[Feature_Parent] nvarchar(38) NULL,
	[Title] nvarchar(64) NULL,
	[Description] nvarchar(255) NULL,
	[Display] int NULL,
	[Level] int NULL,
	[Directory_] nvarchar(72) NULL,
	[Attributes] int NULL
)
GO
IF OBJECT_ID('csmsiFeatureComponents', 'U') IS NULL
CREATE TABLE [csmsiFeatureComponents] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Feature_] nvarchar(38) NULL,
	[Component_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiFile', 'U') IS NULL
CREATE TABLE [csmsiFile] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[File] nvarchar(72) NULL,
	[Component_] nvarchar(72) NULL,
	[FileName] nvarchar(255) NULL,
	[FileSize] int NULL,
	[Version] nvarchar(72) NULL,
	[Language] nvarchar(20) NULL,
	[Attributes] int NULL,
	[Sequence] int NULL,
	[FilePath] nvarchar(max) NULL
)
GO
IF OBJECT_ID('csmsiFileSFPCatalog', 'U') IS NULL
CREATE TABLE [csmsiFileSFPCatalog] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[File_] nvarchar(72) NULL,
	[SFPCatalog_] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiFont', 'U') IS NULL
CREATE TABLE [csmsiFont] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[File_] nvarchar(72) NULL,
	[FontTitle] nvarchar(128) NULL
)
GO
IF OBJECT_ID('csmsiIcon', 'U') IS NULL
CREATE TABLE [csmsiIcon] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Name] nvarchar(72) NULL,
	[Data] varbinary(max) NULL
)
GO
IF OBJECT_ID('csmsiIniFile', 'U') IS NULL
CREATE TABLE [csmsiIniFile] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[IniFile] nvarchar(72) NULL,
	[FileName] nvarchar(255) NULL,
	[DirProperty] nvarchar(72) NULL,
	[Section] nvarchar(96) NULL,
	[Key] nvarchar(128) NULL,
	[Value] nvarchar(255) NULL,
	[Action] int NULL,
	[Component_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiIniLocator', 'U') IS NULL
CREATE TABLE [csmsiIniLocator] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Signature_] nvarchar(72) NULL,
	[FileName] nvarchar(255) NULL,
	[Section] nvarchar(96) NULL,
	[Key] nvarchar(128) NULL,
	[Field] int NULL,
	[Type] int NULL
)
GO
IF OBJECT_ID('csmsiInstallExecuteSequence', 'U') IS NULL
CREATE TABLE [csmsiInstallExecuteSequence] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Action] nvarchar(72) NULL,
	[Condition] nvarchar(255) NULL,
	[Sequence] int NULL
)
GO
IF OBJECT_ID('csmsiInstallUISequence', 'U') IS NULL
CREATE TABLE [csmsiInstallUISequence] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Action] nvarchar(72) NULL,
	[Condition] nvarchar(255) NULL,
	[Sequence] int NULL
)
GO
IF OBJECT_ID('csmsiIsolatedComponent', 'U') IS NULL
CREATE TABLE [csmsiIsolatedComponent] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Component_Shared] nvarchar(72) NULL,
	[Component_Application] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiLaunchCondition', 'U') IS NULL
CREATE TABLE [csmsiLaunchCondition] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Condition] nvarchar(255) NULL,
	[Description] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiListBox', 'U') IS NULL
CREATE TABLE [csmsiListBox] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Property] nvarchar(72) NULL,
	[Order] int NULL,
	[Value] nvarchar(64) NULL,
	[Text] nvarchar(64) NULL
)
GO
IF OBJECT_ID('csmsiListView', 'U') IS NULL
CREATE TABLE [csmsiListView] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Property] nvarchar(72) NULL,
	[Order] int NULL,
	[Value] nvarchar(64) NULL,
	[Text] nvarchar(64) NULL,
	[Binary_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiLockPermissions', 'U') IS NULL
CREATE TABLE [csmsiLockPermissions] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[LockObject] nvarchar(72) NULL,
	[Table] nvarchar(32) NULL,
	[Domain] nvarchar(255) NULL,
	[User] nvarchar(255) NULL,
	[Permission] int NULL
)
GO
IF OBJECT_ID('csmsiMIME', 'U') IS NULL
CREATE TABLE [csmsiMIME] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[ContentType] nvarchar(64) NULL,
	[Extension_] nvarchar(255) NULL,
	[CLSID] nvarchar(38) NULL
)
GO
IF OBJECT_ID('csmsiMedia', 'U') IS NULL
CREATE TABLE [csmsiMedia] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[DiskId] int NULL,
	[LastSequence] int NULL,
	[DiskPrompt] nvarchar(64) NULL,
	[Cabinet] nvarchar(255) NULL,
	[VolumeLabel] nvarchar(32) NULL,
	[Source] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiModuleComponents', 'U') IS NULL
CREATE TABLE [csmsiModuleComponents] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Component] nvarchar(72) NULL,
	[ModuleID] nvarchar(72) NULL,
	[Language] int NULL
)
GO
IF OBJECT_ID('csmsiModuleDependency', 'U') IS NULL
CREATE TABLE [csmsiModuleDependency] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[ModuleID] nvarchar(72) NULL,
	[ModuleLanguage] int NULL,
	[RequiredID] nvarchar(72) NULL,
	[RequiredLanguage] int NULL,
	[RequiredVersion] nvarchar(32) NULL
)
GO
IF OBJECT_ID('csmsiModuleExclusion', 'U') IS NULL
CREATE TABLE [csmsiModuleExclusion] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[ModuleID] nvarchar(72) NULL,
	[ModuleLanguage] int NULL,
	[ExcludedID] nvarchar(72) NULL,
	[ExcludedLanguage] int NULL,
	[ExcludedMinVersion] nvarchar(32) NULL,
	[ExcludedMaxVersion] nvarchar(32) NULL
)
GO
IF OBJECT_ID('csmsiModuleSignature', 'U') IS NULL
CREATE TABLE [csmsiModuleSignature] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[ModuleID] nvarchar(72) NULL,
	[Language] int NULL,
	[Version] nvarchar(32) NULL
)
GO
IF OBJECT_ID('csmsiMoveFile', 'U') IS NULL
CREATE TABLE [csmsiMoveFile] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[FileKey] nvarchar(72) NULL,
	[Component_] nvarchar(72) NULL,
	[SourceName] nvarchar(255) NULL,
	[DestName] nvarchar(255) NULL,
	[SourceFolder] nvarchar(72) NULL,
	[DestFolder] nvarchar(72) NULL,
	[Options] int NULL
)
GO
IF OBJECT_ID('csmsiMsiAssembly', 'U') IS NULL
CREATE TABLE [csmsiMsiAssembly] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Component_] nvarchar(72) NULL,
	[Feature_] nvarchar(38) NULL,
	[File_Manifest] nvarchar(72) NULL,
	[File_Application] nvarchar(72) NULL,
	[Attributes] int NULL
)
GO
IF OBJECT_ID('csmsiMsiAssemblyName', 'U') IS NULL
CREATE TABLE [csmsiMsiAssemblyName] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Component_] nvarchar(72) NULL,
	[Name] nvarchar(255) NULL,
	[Value] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiMsiDigitalCertificate', 'U') IS NULL
CREATE TABLE [csmsiMsiDigitalCertificate] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[DigitalCertificate] nvarchar(72) NULL,
	[CertData] varbinary(max) NULL
)
GO
IF OBJECT_ID('csmsiMsiDigitalSignature', 'U') IS NULL
CREATE TABLE [csmsiMsiDigitalSignature] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Table] nvarchar(32) NULL,
	[SignObject] nvarchar(72) NULL,
	[DigitalCertificate_] nvarchar(72) NULL,
	[Hash] varbinary(max) NULL
)
GO
IF OBJECT_ID('csmsiMsiFileHash', 'U') IS NULL
CREATE TABLE [csmsiMsiFileHash] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[File_] nvarchar(72) NULL,
	[Options] int NULL,
	[HashPart1] int NULL,
	[HashPart2] int NULL,
	[HashPart3] int NULL,
	[HashPart4] int NULL
)
GO
IF OBJECT_ID('csmsiMsiPatchHeaders', 'U') IS NULL
CREATE TABLE [csmsiMsiPatchHeaders] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[StreamRef] nvarchar(38) NULL,
	[Header] varbinary(max) NULL
)
GO
IF OBJECT_ID('csmsiODBCAttribute', 'U') IS NULL
CREATE TABLE [csmsiODBCAttribute] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Driver_] nvarchar(72) NULL,
	[Attribute] nvarchar(40) NULL,
	[Value] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiODBCDataSource', 'U') IS NULL
CREATE TABLE [csmsiODBCDataSource] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[DataSource] nvarchar(72) NULL,
	[Component_] nvarchar(72) NULL,
	[Description] nvarchar(255) NULL,
	[DriverDescription] nvarchar(255) NULL,
	[Registration] int NULL
)
GO
IF OBJECT_ID('csmsiODBCDriver', 'U') IS NULL
CREATE TABLE [csmsiODBCDriver] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Driver] nvarchar(72) NULL,
	[Component_] nvarchar(72) NULL,
	[Description] nvarchar(255) NULL,
	[File_] nvarchar(72) NULL,
	[File_Setup] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiODBCSourceAttribute', 'U') IS NULL
CREATE TABLE [csmsiODBCSourceAttribute] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[DataSource_] nvarchar(72) NULL,
	[Attribute] nvarchar(32) NULL,
	[Value] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiODBCTranslator', 'U') IS NULL
CREATE TABLE [csmsiODBCTranslator] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Translator] nvarchar(72) NULL,
	[Component_] nvarchar(72) NULL,
	[Description] nvarchar(255) NULL,
	[File_] nvarchar(72) NULL,
	[File_Setup] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiPatch', 'U') IS NULL
CREATE TABLE [csmsiPatch] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[File_] nvarchar(72) NULL,
	[Sequence] int NULL,
	[PatchSize] int NULL,
	[Attributes] int NULL,
	[Header] varbinary(max) NULL,
	[StreamRef_] nvarchar(38) NULL
)
GO
IF OBJECT_ID('csmsiPatchPackage', 'U') IS NULL
CREATE TABLE [csmsiPatchPackage] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[PatchId] nvarchar(38) NULL,
	[Media_] int NULL
)
GO
IF OBJECT_ID('csmsiProgId', 'U') IS NULL
CREATE TABLE [csmsiProgId] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[ProgId] nvarchar(255) NULL,
	[ProgId_Parent] nvarchar(255) NULL,
	[Class_] nvarchar(38) NULL,
	[Description] nvarchar(255) NULL,
	[Icon_] nvarchar(72) NULL,
	[IconIndex] int NULL
)
GO
IF OBJECT_ID('csmsiProperty', 'U') IS NULL
CREATE TABLE [csmsiProperty] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Property] nvarchar(72) NULL,
	[Value] nvarchar(max) NULL
)
GO
IF OBJECT_ID('csmsiPublishComponent', 'U') IS NULL
CREATE TABLE [csmsiPublishComponent] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[ComponentId] nvarchar(38) NULL,
	[Qualifier] nvarchar(255) NULL,
	[Component_] nvarchar(72) NULL,
	[AppData] nvarchar(255) NULL,
	[Feature_] nvarchar(38) NULL
)
GO
IF OBJECT_ID('csmsiRadioButton', 'U') IS NULL
CREATE TABLE [csmsiRadioButton] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Property] nvarchar(72) NULL,
	[Order] int NULL,
	[Value] nvarchar(64) NULL,
	[X] int NULL,
	[Y] int NULL,
	[Width] int NULL,
	[Height] int NULL,
	[Text] nvarchar(64) NULL,
	[Help] nvarchar(50) NULL
)
GO
IF OBJECT_ID('csmsiRegLocator', 'U') IS NULL
CREATE TABLE [csmsiRegLocator] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Signature_] nvarchar(72) NULL,
	[Root] int NULL,
	[Key] nvarchar(255) NULL,
	[Name] nvarchar(255) NULL,
	[Type] int NULL
)
GO
IF OBJECT_ID('csmsiRegistry', 'U') IS NULL
CREATE TABLE [csmsiRegistry] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Registry] nvarchar(72) NULL,
	[Root] int NULL,
	[Key] nvarchar(255) NULL,
	[Name] nvarchar(255) NULL,
	[Value] nvarchar(max) NULL,
	[Component_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiRemoveFile', 'U') IS NULL
CREATE TABLE [csmsiRemoveFile] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[FileKey] nvarchar(72) NULL,
	[Component_] nvarchar(72) NULL,
	[FileName] nvarchar(255) NULL,
	[DirProperty] nvarchar(72) NULL,
	[InstallMode] int NULL
)
GO
IF OBJECT_ID('csmsiRemoveIniFile', 'U') IS NULL
CREATE TABLE [csmsiRemoveIniFile] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[RemoveIniFile] nvarchar(72) NULL,
	[FileName] nvarchar(255) NULL,
	[DirProperty] nvarchar(72) NULL,
	[Section] nvarchar(96) NULL,
	[Key] nvarchar(128) NULL,
	[Value] nvarchar(255) NULL,
	[Action] int NULL,
	[Component_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiRemoveRegistry', 'U') IS NULL
CREATE TABLE [csmsiRemoveRegistry] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[RemoveRegistry] nvarchar(72) NULL,
	[Root] int NULL,
	[Key] nvarchar(255) NULL,
	[Name] nvarchar(255) NULL,
	[Component_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiReserveCost', 'U') IS NULL
CREATE TABLE [csmsiReserveCost] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[ReserveKey] nvarchar(72) NULL,
	[Component_] nvarchar(72) NULL,
	[ReserveFolder] nvarchar(72) NULL,
	[ReserveLocal] int NULL,
	[ReserveSource] int NULL
)
GO
IF OBJECT_ID('csmsiSFPCatalog', 'U') IS NULL
CREATE TABLE [csmsiSFPCatalog] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[SFPCatalog] nvarchar(255) NULL,
	[Catalog] varbinary(max) NULL,
	[Dependency] nvarchar(max) NULL
)
GO
IF OBJECT_ID('csmsiSelfReg', 'U') IS NULL
CREATE TABLE [csmsiSelfReg] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[File_] nvarchar(72) NULL,
	[Cost] int NULL
)
GO
IF OBJECT_ID('csmsiServiceControl', 'U') IS NULL
CREATE TABLE [csmsiServiceControl] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[ServiceControl] nvarchar(72) NULL,
	[Name] nvarchar(255) NULL,
	[Event] int NULL,
	[Arguments] nvarchar(255) NULL,
	[Wait] int NULL,
	[Component_] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiServiceInstall', 'U') IS NULL
CREATE TABLE [csmsiServiceInstall] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[ServiceInstall] nvarchar(72) NULL,
	[Name] nvarchar(255) NULL,
	[DisplayName] nvarchar(255) NULL,
	[ServiceType] int NULL,
	[StartType] int NULL,
	[ErrorControl] int NULL,
	[LoadOrderGroup] nvarchar(255) NULL,
	[Dependencies] nvarchar(255) NULL,
	[StartName] nvarchar(255) NULL,
	[Password] nvarchar(255) NULL,
	[Arguments] nvarchar(255) NULL,
	[Component_] nvarchar(72) NULL,
	[Description] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiShortcut', 'U') IS NULL
CREATE TABLE [csmsiShortcut] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Shortcut] nvarchar(72) NULL,
	[Directory_] nvarchar(72) NULL,
	[Name] nvarchar(128) NULL,
	[Component_] nvarchar(72) NULL,
	[Target] nvarchar(72) NULL,
	[Arguments] nvarchar(255) NULL,
	[Description] nvarchar(255) NULL,
	[Hotkey] int NULL,
	[Icon_] nvarchar(72) NULL,
	[IconIndex] int NULL,
	[ShowCmd] int NULL,
	[WkDir] nvarchar(72) NULL,
	[DisplayResourceDLL] nvarchar(255) NULL,
	[DisplayResourceId] int NULL,
	[DescriptionResourceDLL] nvarchar(255) NULL,
	[DescriptionResourceId] int NULL
)
GO
IF OBJECT_ID('csmsiSignature', 'U') IS NULL
CREATE TABLE [csmsiSignature] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Signature] nvarchar(72) NULL,
	[FileName] nvarchar(255) NULL,
	[MinVersion] nvarchar(20) NULL,
	[MaxVersion] nvarchar(20) NULL,
	[MinSize] int NULL,
	[MaxSize] int NULL,
	[MinDate] int NULL,
	[MaxDate] int NULL,
	[Languages] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiTextStyle', 'U') IS NULL
CREATE TABLE [csmsiTextStyle] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[TextStyle] nvarchar(72) NULL,
	[FaceName] nvarchar(32) NULL,
	[Size] int NULL,
	[Color] int NULL,
	[StyleBits] int NULL
)
GO
IF OBJECT_ID('csmsiTypeLib', 'U') IS NULL
CREATE TABLE [csmsiTypeLib] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[LibID] nvarchar(38) NULL,
	[Language] int NULL,
	[Component_] nvarchar(72) NULL,
	[Version] int NULL,
	[Description] nvarchar(128) NULL,
	[Directory_] nvarchar(72) NULL,
	[Feature_] nvarchar(38) NULL,
	[Cost] int NULL
)
GO
IF OBJECT_ID('csmsiUIText', 'U') IS NULL
CREATE TABLE [csmsiUIText] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Key] nvarchar(72) NULL,
	[Text] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsiUpgrade', 'U') IS NULL
CREATE TABLE [csmsiUpgrade] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[UpgradeCode] nvarchar(38) NULL,
	[VersionMin] nvarchar(20) NULL,
	[VersionMax] nvarchar(20) NULL,
	[Language] nvarchar(255) NULL,
	[Attributes] int NULL,
	[Remove] nvarchar(255) NULL,
	[ActionProperty] nvarchar(72) NULL
)
GO
IF OBJECT_ID('csmsiVerb', 'U') IS NULL
CREATE TABLE [csmsiVerb] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Extension_] nvarchar(255) NULL,
	[Verb] nvarchar(32) NULL,
	[Sequence] int NULL,
	[Command] nvarchar(255) NULL,
	[Argument] nvarchar(255) NULL
)
GO
IF OBJECT_ID('csmsisys_Columns', 'U') IS NULL
CREATE TABLE [csmsisys_Columns] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Table] nvarchar(64) NULL,
	[Number] int NULL,
	[Name] nvarchar(64) NULL,
	[Type] int NULL
)
GO
IF OBJECT_ID('csmsisys_Tables', 'U') IS NULL
CREATE TABLE [csmsisys_Tables] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Name] nvarchar(64) NULL
)
GO
IF OBJECT_ID('csmsisys_Validation', 'U') IS NULL
CREATE TABLE [csmsisys_Validation] (
	[RowID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[PkgRowID_] int NOT NULL,
	[Table] nvarchar(32) NULL,
	[Column] nvarchar(32) NULL,
	[Nullable] nvarchar(4) NULL,
	[MinValue] int NULL,
	[MaxValue] int NULL,
	[KeyTable] nvarchar(255) NULL,
	[KeyColumn] int NULL,
	[Category] nvarchar(32) NULL,
	[Set] nvarchar(255) NULL,
	[Description] nvarchar(255) NULL
)
GO
