using System;
using System.Collections.Generic;
using System.IO;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using AdminStudio.Utilities;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using AdminStudio.SCCM.Model;

namespace AdminStudio.SCCM.Model
{
/// <summary>
/// Persistent definition of an extended attribute: its name, display and help text, type, allowed
/// values, file-picker settings and default value, with one-to-many links to the per-application
/// values built from it.
/// </summary>
public class ASCMExtendedAttribute : XPObject
{
    string fName;
    string fDisplayText;
    string fHelpText;
    string fType;
    string fValues;
    string fDefaultFileExtension;
    string fFileFilter;
    string fDefaultValue;
    /// <summary>
    /// Seeds an application's extended-attribute values the first time it is called for that
    /// application, copying each attribute's DefaultValue into a new value object; the new objects
    /// are only created in the session, so the caller must commit or save the session for them to
    /// persist.
    /// </summary>
    public static void CreateValues(Session session, ASCMApplication application)
    {
        // The criterion compares the Application reference column with the application's Oid;
        // finding any single existing value is enough to skip seeding entirely.
        ASCMExtendedAttributeValue value = session.FindObject<ASCMExtendedAttributeValue>(
            new BinaryOperator("Application", application.Oid));
        // Because the guard is all-or-nothing, an attribute defined after an application was
        // seeded gets no value for that application on later calls.
        if (value == null)
        {
            // The collection loads every ASCMExtendedAttribute in the session with no filter, so
            // one value is created per defined attribute; the using block disposes the collection
            // once the loop ends.
            using (XPCollection<ASCMExtendedAttribute> extendedAttributes =
                new XPCollection<ASCMExtendedAttribute>(session))
            {
                foreach (ASCMExtendedAttribute extendedAttribute in extendedAttributes)
                {
                    // Creating the object with the session registers it there; nothing else keeps
                    // a reference, so it is reached later through the Application and
                    // ExtendedAttribute associations.
                    ASCMExtendedAttributeValue newValue = new ASCMExtendedAttributeValue(session);
                    newValue.Application = application;
                    newValue.ExtendedAttribute = extendedAttribute;
                    newValue.Value = extendedAttribute.DefaultValue;
                }
            }
        }
    }
    public ASCMExtendedAttribute(Session session) : base(session)
    {
    }
    /// <summary>
    /// Parameterless constructor binds the object to Session.DefaultSession rather than a
    /// caller-supplied session; objects from different sessions should not be mixed in one
    /// association.
    /// </summary>
    public ASCMExtendedAttribute() : base(Session.DefaultSession)
    { }
    public override void AfterConstruction()
    {
        base.AfterConstruction();
    }
    /// <summary>
    /// Size limits the mapped column to 500 characters; longer text may fail when the session is
    /// committed.
    /// </summary>
    [Size(500)]
    public string Name
    {
        get { return fName; }
        set { SetPropertyValue<string>("Name", ref fName, value); }
    }
    [Size(500)]
    public string DisplayText
    {
        get { return fDisplayText; }
        set { SetPropertyValue<string>("DisplayText", ref fDisplayText, value); }
    }
    /// <summary>
    /// Unlimited maps the column to the provider's large-text type, so help text has no length cap.
    /// </summary>
    [Size(SizeAttribute.Unlimited)]
    public string HelpText
    {
        get { return fHelpText; }
        set { SetPropertyValue<string>("HelpText", ref fHelpText, value); }
    }
    public string Type
    {
        get { return fType; }
        set { SetPropertyValue<string>("Type", ref fType, value); }
    }
    [Size(SizeAttribute.Unlimited)]
    public string Values
    {
        get { return fValues; }
        set { SetPropertyValue<string>("Values", ref fValues, value); }
    }
    public string DefaultFileExtension
    {
        get { return fDefaultFileExtension; }
        set { SetPropertyValue<string>("DefaultFileExtension", ref fDefaultFileExtension, value); }
    }

    [Size(SizeAttribute.Unlimited)]
    public string FileFilter
    {
        get { return fFileFilter; }
        set { SetPropertyValue<string>("FileFilter", ref fFileFilter, value); }
    }
    [Size(500)]
    public string DefaultValue
    {
        get { return fDefaultValue; }
        set { SetPropertyValue<string>("DefaultValue", ref fDefaultValue, value); }
    }
    /// <summary>
    /// The association name must match the one on ASCMExtendedAttributeValue.ExtendedAttribute; XPO
    /// pairs the two ends by this string and keeps both sides in sync.
    /// </summary>
    [Association(@"ASCMExtendedAttributeValueReferencesASCMExtendedAttribute", typeof(ASCMExtendedAttributeValue))]
    public XPCollection<ASCMExtendedAttributeValue> ExtendedAttributeValues
    {
        // GetCollection returns the XPO-managed collection for the association; adding to it sets
        // the child's ExtendedAttribute and the reverse.
        get { return GetCollection<ASCMExtendedAttributeValue>("ExtendedAttributeValues"); }
    }

}

/// <summary>
/// One application's value for one extended attribute; it is the link object between
/// ASCMApplication and ASCMExtendedAttribute and holds the chosen value as text.
/// </summary>
public class ASCMExtendedAttributeValue : XPObject
{
    ASCMApplication fApplication;
    ASCMExtendedAttribute fExtendedAttribute;
    string fValue;

    /// <summary>
    /// These three pass-throughs read the linked attribute on every access and throw
    /// NullReferenceException if ExtendedAttribute has not been set.
    /// </summary>
    public string Name => this.ExtendedAttribute.Name;
    public string HelpText => this.ExtendedAttribute.HelpText;
    public string DisplayName => this.ExtendedAttribute.DisplayText;

    public ASCMExtendedAttributeValue(Session session) : base(session)
    {
    }
    public ASCMExtendedAttributeValue() : base(Session.DefaultSession)
    { }
    public override void AfterConstruction()
    {
        base.AfterConstruction();
    }
    /// <summary>
    /// Pairs with the collection of the same association name on ASCMApplication; CreateValues
    /// finds existing values by filtering on this property.
    /// </summary>
    [Association(@"ASCMExtendedAttributeValueReferencesASCMApplication")]
    public ASCMApplication Application
    {
        get { return fApplication; }
        set { SetPropertyValue<ASCMApplication>("Application", ref fApplication, value); }
    }
    [Association(@"ASCMExtendedAttributeValueReferencesASCMExtendedAttribute")]
    public ASCMExtendedAttribute ExtendedAttribute
    {
        get { return fExtendedAttribute; }
        set { SetPropertyValue<ASCMExtendedAttribute>("ExtendedAttribute", ref fExtendedAttribute, value); }
    }
    /// <summary>
    /// Stored as unlimited text although ASCMExtendedAttribute.DefaultValue, which CreateValues
    /// copies in, is capped at 500 characters.
    /// </summary>
    [Size(SizeAttribute.Unlimited)]
    public string Value
    {
        get { return fValue; }
        set { SetPropertyValue<string>("Value", ref fValue, value); }
    }
}

/// <summary>
/// Persistent set of six file attribute conditions, each a FileAttributeType, shared by
/// requirements through the association below.
/// </summary>
public class ASCMFileAttributes : XPObject
{
    FileAttributeType fArchive;
    FileAttributeType fCompressed;
    FileAttributeType fEncrypted;
    FileAttributeType fHidden;
    FileAttributeType fReadOnly;
    FileAttributeType fSystem;

    /// <summary>
    /// Copies the six stored settings one for one into a new FileRequirementAttributesHelper, with
    /// Archive mapped to Archived; a null argument throws NullReferenceException.
    /// </summary>
    public static FileRequirementAttributesHelper BuildFileAttributesHelper(ASCMFileAttributes attributes)
    {
        return new FileRequirementAttributesHelper
        {
            Archived = attributes.Archive,
            Compressed = attributes.Compressed,
            Encrypted = attributes.Encrypted,
            Hidden = attributes.Hidden,
            ReadOnly = attributes.ReadOnly,
            System = attributes.System
        };
    }
    public ASCMFileAttributes(Session session) : base(session)
    {
    }
    public ASCMFileAttributes() : base(Session.DefaultSession)
    { }
    public override void AfterConstruction()
    {
        base.AfterConstruction();
    }
    public FileAttributeType Archive
    {
        get { return fArchive; }
        set { SetPropertyValue<FileAttributeType>("Archive", ref fArchive, value); }
    }
    public FileAttributeType Compressed
    {
        get { return fCompressed; }
        set { SetPropertyValue<FileAttributeType>("Compressed", ref fCompressed, value); }
    }
    public FileAttributeType Encrypted
    {
        get { return fEncrypted; }
        set { SetPropertyValue<FileAttributeType>("Encrypted", ref fEncrypted, value); }
    }
    public FileAttributeType Hidden
    {
        get { return fHidden; }
        set { SetPropertyValue<FileAttributeType>("Hidden", ref fHidden, value); }
    }
    public FileAttributeType ReadOnly
    {
        get { return fReadOnly; }
        set { SetPropertyValue<FileAttributeType>("ReadOnly", ref fReadOnly, value); }
    }
    public FileAttributeType System
    {
        get { return fSystem; }
        set { SetPropertyValue<FileAttributeType>("System", ref fSystem, value); }
    }

    /// <summary>
    /// Inverse end of the requirement link; one attribute set can be referenced by several
    /// ASCMRequirement rows.
    /// </summary>
    [Association(@"ASCMRequirementReferencesASCMFileAttributes", typeof(ASCMRequirement))]
    public XPCollection<ASCMRequirement> Requirements
    {
        get { return GetCollection<ASCMRequirement>("Requirements"); }
    }
}

/// <summary>
/// One access-control entry inside a permission group: the group or account name, allow or deny,
/// and a flag for each individual right.
/// </summary>
public class ASCMFilePermission : XPObject
{
    ASCMFilePermissionGroup fFilePermissionGroup;
    string fGroupName;
    FilePermissionType fPermissionType;
    bool fFullControl;
    bool fReadPermission;
    bool fWritePermission;
    bool fExecutePermission;
    bool fTraverseFolder;
    bool fListFolderContents;
    bool fReadAttributes;
    bool fReadExtendedAttributes;
    bool fCreateFile;
    bool fCreateFolder;
    bool fWriteAttributes;
    bool fWriteExtendedAttributes;
    bool fDeleteSubfolders;
    bool fDeletePermission;
    bool fChangePermissions;
    bool fTakeOwnership;
    bool fReadPermissions;

    /// <summary>
    /// Combines the right flags into one numeric access mask computed on each read; it is not
    /// stored.
    /// </summary>
    public ulong PermissionValue
    {
        get
        {
            // Starts at 0, so an entry with no flags set yields 0.
            ulong permissionValue = 0;
            // This step assigns rather than ORs, which is only correct because it runs first;
            // moved later, it would discard every bit set before it.
            if (this.WritePermission == true)
                permissionValue = 278;
            // Later checks OR bits into the mask, so overlapping values are harmless:
            // WritePermission plus CreateFile gives 278 | 2 = 278, because 278 already holds bit
            // 2.
            if (this.CreateFile == true)
                permissionValue |= 2;
            if (this.CreateFolder == true)
                permissionValue |= 4;
            if (this.WriteAttributes == true)
                permissionValue |= 256;
            if (this.WriteExtendedAttributes == true)
                permissionValue |= 16;
            // Example: ReadPermission and ReadPermissions both set gives 131209 | 131072 = 131209,
            // since 131209 already contains 131072.
            if (this.ReadPermission == true)
                permissionValue |= 131209;
            if (this.ReadPermissions == true)
                permissionValue |= 131072;

            // Example of the single-bit flags: only ReadAttributes and TraverseFolder set gives
            // 128 | 32 = 160.
            if (this.ListFolderContents == true)
                permissionValue |= 1;
            if (this.ReadAttributes == true)
                permissionValue |= 128;
            if (this.ReadExtendedAttributes == true)
                permissionValue |= 8;
            // ExecutePermission contributes bit 131072, which ReadPermissions also sets, and bit
            // 32, which TraverseFolder also sets; clearing one of those flags does not remove its
            // bit from the mask while the other flag is still set.
            if (this.ExecutePermission == true)
                permissionValue |= 131232;
            if (this.TraverseFolder == true)
                permissionValue |= 32;
            if (this.DeletePermission == true)
                permissionValue |= 65536;
            if (this.DeleteSubfolders == true)
                permissionValue |= 64;
            if (this.ChangePermissions == true)
                permissionValue |= 262144;
            if (this.TakeOwnership == true)
                permissionValue |= 524288;

            return permissionValue;
        }
    }

    /// <summary>
    /// Converts every entry in the group's FilePermissions collection into a FilePermission,
    /// keeping the collection's order; an empty group yields an empty list and a null group throws.
    /// </summary>
    public static IList<FilePermission> BuildFilePermission(ASCMFilePermissionGroup group)
    {
        IList<FilePermission> filePermissions = new List<FilePermission>();

        foreach (ASCMFilePermission sccmFilePermissions in group.FilePermissions)
        {
            // The individual right flags and the group name are copied across one to one, so a new
            // flag added here must also be added to this initializer.
            filePermissions.Add(
                new FilePermission
                {
                    PermissionType = sccmFilePermissions.PermissionType == FilePermissionType.Allow ?
                        RegistryKeyPermissionType.Allow : RegistryKeyPermissionType.Deny,
                    WritePermission = sccmFilePermissions.WritePermission,
                    CreateFile = sccmFilePermissions.CreateFile,
                    CreateFolder = sccmFilePermissions.CreateFolder,
                    WriteAttributes = sccmFilePermissions.WriteAttributes,
                    WriteExtendedAttributes = sccmFilePermissions.WriteExtendedAttributes,
                    ReadPermission = sccmFilePermissions.ReadPermission,
                    ReadPermissions = sccmFilePermissions.ReadPermissions,
                    ListFolderContents = sccmFilePermissions.ListFolderContents,
                    ReadAttributes = sccmFilePermissions.ReadAttributes,
                    ReadExtendedAttributes = sccmFilePermissions.ReadExtendedAttributes,
                    ExecutePermission = sccmFilePermissions.ExecutePermission,
                    TraverseFolder = sccmFilePermissions.TraverseFolder,
                    DeletePermission = sccmFilePermissions.DeletePermission,
                    DeleteSubfolders = sccmFilePermissions.DeleteSubfolders,
                    ChangePermissions = sccmFilePermissions.ChangePermissions,
                    TakeOwnership = sccmFilePermissions.TakeOwnership,
                    GroupName = sccmFilePermissions.GroupName
                });
        }

        return filePermissions;
    }

    public ASCMFilePermission(Session session) : base(session)
    {
    }
    public ASCMFilePermission() : base(Session.DefaultSession)
    { }
    public override void AfterConstruction()
    {
        base.AfterConstruction();
    }
    /// <summary>
    /// Links the entry to its group; the group's FilePermissions collection, which
    /// BuildFilePermission walks, is the other end of this association.
    /// </summary>
    [Association(@"ASCMFilePermissionReferencesASCMFilePermissionGroup")]
    public ASCMFilePermissionGroup FilePermissionGroup
    {
        get { return fFilePermissionGroup; }
        set { SetPropertyValue<ASCMFilePermissionGroup>("FilePermissionGroup", ref fFilePermissionGroup, value); }
    }
    public string GroupName
    {
        get { return fGroupName; }
        set { SetPropertyValue<string>("GroupName", ref fGroupName, value); }
    }
    public FilePermissionType PermissionType
    {
        get { return fPermissionType; }
        set { SetPropertyValue<FilePermissionType>("PermissionType", ref fPermissionType, value); }
    }
    public bool FullControl
    {
        get { return fFullControl; }
        set { SetPropertyValue<bool>("FullControl", ref fFullControl, value); }
    }
    public bool ReadPermission
    {
        get { return fReadPermission; }
        set { SetPropertyValue<bool>("ReadPermission", ref fReadPermission, value); }
    }
    public bool WritePermission
    {
        get { return fWritePermission; }
        set { SetPropertyValue<bool>("WritePermission", ref fWritePermission, value); }
    }
    public bool ExecutePermission
    {
        get { return fExecutePermission; }
        set { SetPropertyValue<bool>("ExecutePermission", ref fExecutePermission, value); }
    }
    public bool TraverseFolder
    {
        get { return fTraverseFolder; }
        set { SetPropertyValue<bool>("TraverseFolder", ref fTraverseFolder, value); }
    }
    public bool ListFolderContents
    {
        get { return fListFolderContents; }
        set { SetPropertyValue<bool>("ListFolderContents", ref fListFolderContents, value); }
    }
    public bool ReadAttributes
    {
        get { return fReadAttributes; }
        set { SetPropertyValue<bool>("ReadAttributes", ref fReadAttributes, value); }
    }
    public bool ReadExtendedAttributes
    {
        get { return fReadExtendedAttributes; }
        set { SetPropertyValue<bool>("ReadExtendedAttributes", ref fReadExtendedAttributes, value); }
    }
    public bool CreateFile
    {
        get { return fCreateFile; }
        set { SetPropertyValue<bool>("CreateFile", ref fCreateFile, value); }
    }
    public bool CreateFolder
    {
        get { return fCreateFolder; }
        set { SetPropertyValue<bool>("CreateFolder", ref fCreateFolder, value); }
    }
    public bool WriteAttributes
    {
        get { return fWriteAttributes; }
        set { SetPropertyValue<bool>("WriteAttributes", ref fWriteAttributes, value); }
    }
    public bool WriteExtendedAttributes
    {
        get { return fWriteExtendedAttributes; }
        set { SetPropertyValue<bool>("WriteExtendedAttributes", ref fWriteExtendedAttributes, value); }
    }
    public bool DeleteSubfolders
    {
        get { return fDeleteSubfolders; }
        set { SetPropertyValue<bool>("DeleteSubfolders", ref fDeleteSubfolders, value); }
    }
    public bool DeletePermission
    {
        get { return fDeletePermission; }
        set { SetPropertyValue<bool>("DeletePermission", ref fDeletePermission, value); }
    }
    public bool ChangePermissions
    {
        get { return fChangePermissions; }
        set { SetPropertyValue<bool>("ChangePermissions", ref fChangePermissions, value); }
    }
    public bool TakeOwnership
    {
        get { return fTakeOwnership; }
        set { SetPropertyValue<bool>("TakeOwnership", ref fTakeOwnership, value); }
    }
    public bool ReadPermissions
    {
        get { return fReadPermissions; }
        set { SetPropertyValue<bool>("ReadPermissions", ref fReadPermissions, value); }
    }
}

/// <summary>
/// Container that owns a list of permission entries and is referenced by requirements; Exclusive is
/// stored with the group rather than per entry.
/// </summary>
public class ASCMFilePermissionGroup : XPObject
{
    bool fExclusive;

    public ASCMFilePermissionGroup(Session session) : base(session)
    {
    }
    public ASCMFilePermissionGroup() : base(Session.DefaultSession)
    { }
    public override void AfterConstruction()
    {
        base.AfterConstruction();
    }
    public bool Exclusive
    {
        get { return fExclusive; }
        set { SetPropertyValue<bool>("Exclusive", ref fExclusive, value); }
    }
    /// <summary>
    /// The association name must match ASCMFilePermission.FilePermissionGroup exactly for XPO to
    /// pair the two ends.
    /// </summary>
    [Association(@"ASCMFilePermissionReferencesASCMFilePermissionGroup", typeof(ASCMFilePermission))]
    public XPCollection<ASCMFilePermission> FilePermissions
    {
        get { return GetCollection<ASCMFilePermission>("FilePermissions"); }
    }
    [Association(@"ASCMRequirementReferencesASCMFilePermissionGroup", typeof(ASCMRequirement))]
    public XPCollection<ASCMRequirement> Requirements
    {
        get { return GetCollection<ASCMRequirement>("Requirements"); }
    }
}

/// <summary>
/// Stored definition of a file or folder requirement that is turned into a FileRequirementTemplate
/// condition on demand.
/// </summary>
public class ASCMFileRequirementTemplate : ASCMCustomRequirementTemplate
{
    FileSystemTypes fFileSystemType;
    string fPath;
    string fFileOrFolderName;
    bool fIncludeSubFolders;
    bool fAssociatedWith64BitApplication;
    /// <summary>
    /// Takes the base type so it can be used wherever a template of any kind is passed, but it
    /// casts straight away: any other ASCMCustomRequirementTemplate subtype throws
    /// InvalidCastException.
    /// </summary>
    public static CustomRequirementCondition CreateTemplate(ASCMCustomRequirementTemplate template)
    {
        ASCMFileRequirementTemplate _template = (ASCMFileRequirementTemplate)template;
        // LogicalName comes from the base template; the other five values are copied one for one
        // from this class's own properties.
        return new FileRequirementTemplate
        {
            LogicalName = _template.LogicalName,
            FileSystemType = _template.FileSystemType,
            Path = _template.Path,
            FileOrFolderName = _template.FileOrFolderName,
            IncludeSubFolders = _template.IncludeSubFolders,
            AssociatedWith64BitApplication = _template.AssociatedWith64BitApplication
        };
    }
    public ASCMFileRequirementTemplate(Session session) : base(session)
    {
    }
    public ASCMFileRequirementTemplate() : base(Session.DefaultSession)
    { }
    public override void AfterConstruction()
    {
        base.AfterConstruction();
    }
    public FileSystemTypes FileSystemType
    {
        get { return fFileSystemType; }
        set { SetPropertyValue<FileSystemTypes>("FileSystemType", ref fFileSystemType, value); }
    }
    public string Path
    {
        get { return fPath; }
        set { SetPropertyValue<string>("Path", ref fPath, value); }
    }
    public string FileOrFolderName
    {
        get { return fFileOrFolderName; }
        set { SetPropertyValue<string>("FileOrFolderName", ref fFileOrFolderName, value); }
    }
    public bool IncludeSubFolders
    {
        get { return fIncludeSubFolders; }
        set { SetPropertyValue<bool>("IncludeSubFolders", ref fIncludeSubFolders, value); }
    }
    public bool AssociatedWith64BitApplication
    {
        get { return fAssociatedWith64BitApplication; }
        set { SetPropertyValue<bool>("AssociatedWith64BitApplication", ref fAssociatedWith64BitApplication, value); }
    }
}

/// <summary>
/// Maps to the cstblGroupPackages table by name; the composite index on ParentGroupCode and
/// PkgRowID_ supports lookups by that pair.
/// </summary>
[Serializable(),
DisconnectedObject,
Indices("ParentGroupCode;PkgRowID_"),
Persistent("cstblGroupPackages")]
public class ASCMGroupPackages : XPLiteObject
{
    /// <summary>
    /// Defined as 0, which is also an int field's default, so a new row reads as having this
    /// PkgRowID_ until it is set.
    /// </summary>
    public const int PKGROWID_FOR_APPLICATIONS = 0;
    int fRowID;
    /// <summary>
    /// Key(true) makes RowID the primary key with generated values, so it should not be assigned
    /// when creating a row.
    /// </summary>
    [Key(true)]
    public int RowID
    {
        get { return fRowID; }
        set { SetPropertyValue("RowID", ref fRowID, value); }
    }

    int fParentGroupCode;
    /// <summary>
    /// Adds a second index named N_GroupPackagesGroups on ParentGroupCode together with
    /// MemberGroupCode, separate from the class-level index.
    /// </summary>
    [Indexed("MemberGroupCode", Name = "N_GroupPackagesGroups")]
    public int ParentGroupCode
    {
        get { return fParentGroupCode; }
        set { SetPropertyValue("ParentGroupCode", ref fParentGroupCode, value); }
    }

    int fPkgRowID_;
    public int PkgRowID_
    {
        get { return fPkgRowID_; }
        set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
    }

    int fMemberGroupCode;
    public int MemberGroupCode
    {
        get { return fMemberGroupCode; }
        set { SetPropertyValue("MemberGroupCode", ref fMemberGroupCode, value); }
    }

    public ASCMGroupPackages(Session session) : base(session)
    {
    }
    /// <summary>
    /// Like the other parameterless constructors here, this one attaches the row to
    /// Session.DefaultSession.
    /// </summary>
    public ASCMGroupPackages() : base(Session.DefaultSession)
    { }
    public override void AfterConstruction()
    {
        base.AfterConstruction();
    }
}
}
