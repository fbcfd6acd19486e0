/*
 * Stores loose key/value entries for a package, each grouped under a StorageName and holding an
 * EntityValue of unlimited length. GetEntityValueByKey reads one value back by key and package row
 * id, and returns an empty string when no entry matches.
 */
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    [DisconnectedObject]
    public class ASCMPackageData : XPObject
    {
        ASCMPackage fPkgRowID_;
        /// <summary>
        /// The Indexed attribute builds one composite index named N_PkgStorageInfo on PkgRowID_,
        /// StorageName and EntityKey, in that order.
        /// </summary>
        [Association("ASCMPackageDataReferencesASCMPackage")]
        [Indexed("StorageName;EntityKey", Name = "N_PkgStorageInfo")]
        public ASCMPackage PkgRowID_
        {
            get { return fPkgRowID_; }
            set { SetPropertyValue("PkgRowID_", ref fPkgRowID_, value); }
        }
        string fStorageName;
        [Size(128)]
        public string StorageName
        {
            get { return fStorageName; }
            set { SetPropertyValue("StorageName", ref fStorageName, value); }
        }
        string fEntityKey;
        [Size(128)]
        public string EntityKey
        {
            get { return fEntityKey; }
            set { SetPropertyValue("EntityKey", ref fEntityKey, value); }
        }
        string fEntityValue;
        [Size(SizeAttribute.Unlimited)]
        public string EntityValue
        {
            get { return fEntityValue; }
            set { SetPropertyValue("EntityValue", ref fEntityValue, value); }
        }
        internal static string GetEntityValueByKey(UnitOfWork uow, string key, int pkgRowID)
        {
            // PkgRowID_ is compared with the package key given as an int. StorageName is not
            // filtered, so entries with the same key under different storage names all qualify.
            // The overload used searches stored data, not objects left uncommitted in uow.
            var assemblyFile = uow.FindObject<ASCMPackageData>(new BinaryOperator("EntityKey", key) & new BinaryOperator("PkgRowID_", pkgRowID));

            // For example, key "X" with no entry for package 5 returns an empty string, not null.
            // A found entry whose EntityValue is null still returns null.
            if (assemblyFile != null)
                return assemblyFile.EntityValue;
            else
                return string.Empty;
        }
        public ASCMPackageData() : base(Session.DefaultSession) { }
        public ASCMPackageData(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
