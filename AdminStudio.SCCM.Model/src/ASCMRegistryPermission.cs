/*
 * Persists one registry permission entry as an XPO object: a group name, an allow or deny type and
 * one boolean per access right, linked to an ASCMRegistryKeyGroup. PermissionValue folds the
 * booleans into one numeric mask by ORing fixed bit values. The static
 * BuildRegistryPermissionGroup copies every entry of a group into a new RegistryPermission, and
 * ASCMRequirement uses it when it rebuilds a registry key permissions helper. Every setter goes
 * through XPO's SetPropertyValue, so the properties behave as tracked persistent members.
 */
using DevExpress.Xpo;
using System.Collections.Generic;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    public class ASCMRegistryPermission : XPObject
    {
        #region private member
        /// <summary>
        /// Backing fields for the persisted properties below; code should write them through the
        /// property setters so XPO sees each change.
        /// </summary>
        private string fGroupName;
        private RegistryKeyPermissionType fPermissionType;
        private bool fFullControl;
        private bool fReadPermission;
        private bool fWritePermission;
        private bool fQueryValue;
        private bool fSetValue;
        private bool fCreateSubkeys;
        private bool fEnumerateSubKeys;
        private bool fNotifyPermission;
        private bool fCreateLink;
        private bool fDeletePermission;
        private bool fChangePermission;
        private bool fTakeOwnership;
        private bool fReadPermissions;
        private ASCMRegistryKeyGroup fRegistryGroup;
        #endregion

        #region public member
        /// <summary>
        /// Contains the combined permission flags.
        /// </summary>
        public ulong PermissionValue
        {
            get
            {
                // Starts at zero, so a record with every flag false yields 0. Each true flag ORs
                // in its bits, so the order of the checks doesn't change the result and
                // overlapping masks simply merge.
                ulong permission = 0x0;
                // Write adds 131078 (0x20006) and Read adds 131097 (0x20019). With both true the
                // mask is 0x2001F, or 131103, which already holds the bits of ReadPermissions,
                // SetValue, CreateSubkeys, QueryValue, EnumerateSubKeys and NotifyPermission.
                if (WritePermission == true)
                    permission |= 131078;
                if (ReadPermission == true)
                    permission |= 131097;
                if (ReadPermissions == true)
                    permission |= 131072;
                // From here the low flags are single bits from 0x1 to 0x20; for example,
                // QueryValue plus CreateLink alone give 0x21, or 33.
                if (SetValue == true)
                    permission |= 0x2;
                if (CreateSubkeys == true)
                    permission |= 0x4;
                if (QueryValue == true)
                    permission |= 0x1;
                if (EnumerateSubKeys == true)
                    permission |= 0x8;
                if (NotifyPermission == true)
                    permission |= 0x10;
                if (CreateLink == true)
                    permission |= 0x20;
                // Delete, Change and TakeOwnership use the separate bits 0x10000, 0x40000 and
                // 0x80000, none of which the Read or Write masks contain, so the whole mask fits
                // in 20 bits.
                if (DeletePermission == true)
                    permission |= 65536;
                if (ChangePermission == true)
                    permission |= 262144;
                if (TakeOwnership == true)
                    permission |= 524288;

                return permission;
            }
        }

        /// <summary>
        /// Returns a new list with one RegistryPermission per entry of group.RegistryPermissions,
        /// in that collection's order. An empty group yields an empty list, and a null group throws
        /// when its collection is read.
        /// </summary>
        public static IList<RegistryPermission> BuildRegistryPermissionGroup(ASCMRegistryKeyGroup group)
        {
            IList<RegistryPermission> registryPermissions = new List<RegistryPermission>();

            foreach (ASCMRegistryPermission registryPermission in group.RegistryPermissions)
            {
                // PermissionType is normalized here: the enum's zero value becomes Allow and any
                // other stored value becomes Deny. GroupName and the listed flags are copied as
                // they stand.
                registryPermissions.Add(new RegistryPermission
                {
                    PermissionType = registryPermission.PermissionType == 0 ? RegistryKeyPermissionType.Allow : RegistryKeyPermissionType.Deny,
                    WritePermission = registryPermission.WritePermission,
                    ReadPermission = registryPermission.ReadPermission,
                    ReadPermissions = registryPermission.ReadPermissions,
                    SetValue = registryPermission.SetValue,
                    CreateSubkeys = registryPermission.CreateSubkeys,
                    QueryValue = registryPermission.QueryValue,
                    EnumerateSubKeys = registryPermission.EnumerateSubKeys,
                    NotifyPermission = registryPermission.NotifyPermission,
                    CreateLink = registryPermission.CreateLink,
                    DeletePermission = registryPermission.DeletePermission,
                    ChangePermission = registryPermission.ChangePermission,
                    TakeOwnership = registryPermission.TakeOwnership,
                    GroupName = registryPermission.GroupName
                });
            }

            return registryPermissions;
        }
        #endregion

        /// <summary>
        /// The Session form ties the object to the caller's unit of work; the parameterless form
        /// binds it to the static Session.DefaultSession instead.
        /// </summary>
        public ASCMRegistryPermission(Session session) : base(session) {}
        public ASCMRegistryPermission() : base(Session.DefaultSession) {}

        /// <summary>
        /// XPO calls this for newly created objects, not for ones loaded from storage. The override
        /// adds nothing to the base, so the flags start false and GroupName starts null.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public string GroupName
        {
            get { return fGroupName; }
            // SetPropertyValue stores the value in the field and lets XPO record the change and
            // raise property-changed notification, as every setter in this class does.
            set { SetPropertyValue<string>(nameof(GroupName), ref fGroupName, value); }
        }

        public RegistryKeyPermissionType PermissionType
        {
            get { return fPermissionType; }
            set { SetPropertyValue<RegistryKeyPermissionType>(nameof(PermissionType), ref fPermissionType, value); }
        }

        public bool FullControl
        {
            get { return fFullControl; }
            set { SetPropertyValue<bool>(nameof(FullControl), ref fFullControl, value); }
        }

        public bool ReadPermission
        {
            get { return fReadPermission; }
            set { SetPropertyValue<bool>(nameof(ReadPermission), ref fReadPermission, value); }
        }

        public bool WritePermission
        {
            get { return fWritePermission; }
            set { SetPropertyValue<bool>(nameof(WritePermission), ref fWritePermission, value); }
        }

        public bool QueryValue
        {
            get { return fQueryValue; }
            set { SetPropertyValue<bool>(nameof(QueryValue), ref fQueryValue, value); }
        }

        public bool SetValue
        {
            get { return fSetValue; }
            set { SetPropertyValue<bool>(nameof(SetValue), ref fSetValue, value); }
        }

        public bool CreateSubkeys
        {
            get { return fCreateSubkeys; }
            set { SetPropertyValue<bool>(nameof(CreateSubkeys), ref fCreateSubkeys, value); }
        }

        public bool EnumerateSubKeys
        {
            get { return fEnumerateSubKeys; }
            set { SetPropertyValue<bool>(nameof(EnumerateSubKeys), ref fEnumerateSubKeys, value); }
        }

        public bool NotifyPermission
        {
            get { return fNotifyPermission; }
            set { SetPropertyValue<bool>(nameof(NotifyPermission), ref fNotifyPermission, value); }
        }

        public bool CreateLink
        {
            get { return fCreateLink; }
            set { SetPropertyValue<bool>(nameof(CreateLink), ref fCreateLink, value); }
        }

        public bool DeletePermission
        {
            get { return fDeletePermission; }
            set { SetPropertyValue<bool>(nameof(DeletePermission), ref fDeletePermission, value); }
        }

        public bool ChangePermission
        {
            get { return fChangePermission; }
            set { SetPropertyValue<bool>(nameof(ChangePermission), ref fChangePermission, value); }
        }

        public bool TakeOwnership
        {
            get { return fTakeOwnership; }
            set { SetPropertyValue<bool>(nameof(TakeOwnership), ref fTakeOwnership, value); }
        }

        public bool ReadPermissions
        {
            get { return fReadPermissions; }
            set { SetPropertyValue<bool>(nameof(ReadPermissions), ref fReadPermissions, value); }
        }

        /// <summary>
        /// XPO pairs this reference with the group-side member of the same association name, which
        /// is how group.RegistryPermissions finds the entries that BuildRegistryPermissionGroup
        /// copies.
        /// </summary>
        [Association("ASCMRegistryPermissionReferencesASCMRegistryKeyGroup")]
        public ASCMRegistryKeyGroup RegistryGroup
        {
            get { return fRegistryGroup; }
            set { SetPropertyValue<ASCMRegistryKeyGroup>(nameof(RegistryGroup), ref fRegistryGroup, value); }
        }
    }
}
