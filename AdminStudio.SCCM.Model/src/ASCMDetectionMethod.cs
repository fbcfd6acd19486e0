/*
 * Persists one detection rule and converts it to and from the editable helper objects.
 * CreateDetectionMethod picks a builder by the helper's runtime type. Each builder fills a new
 * ASCMDetectionClause with the fields of its kind and hands it to BuildDetectionMethod, which
 * links clause, package, installer and connector on a new ASCMDetectionMethod in the same session.
 * BuildDetectionMethodHelper runs the other way, turning a stored clause back into a helper of the
 * matching kind. The connector is kept on the method, not the clause, and group membership is held
 * by ASCMDetectionMethodGroup rows reached through DetectionMethodGroups.
 */
using DevExpress.Xpo;
using AdminStudio.Utilities;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using log4net;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace AdminStudio.SCCM.Model
{
    public class ASCMDetectionMethod : XPObject
    {
        /// <summary>
        /// BuildDetectionMethod fills this only when the installer passed in is an
        /// ASCMMsiInstaller.
        /// </summary>
        private ASCMMsiInstaller fMsiInstaller;
        [Association(@"ASCMDetectionMethodReferencesASCMMsiInstaller")]
        public ASCMMsiInstaller MsiInstaller
        {
            get { return fMsiInstaller; }
            set { SetPropertyValue<ASCMMsiInstaller>("MsiInstaller", ref fMsiInstaller, value); }
        }

        /// <summary>
        /// BuildDetectionMethod fills this only when the installer passed in is an
        /// ASCMScriptInstaller.
        /// </summary>
        private ASCMScriptInstaller fScriptInstaller;
        [Association(@"ASCMDetectionMethodReferencesASCMScriptInstaller")]
        public ASCMScriptInstaller ScriptInstaller
        {
            get { return fScriptInstaller; }
            set { SetPropertyValue<ASCMScriptInstaller>("ScriptInstaller", ref fScriptInstaller, value); }
        }

        private ASCMPackage fPackage;
        [Association(@"ASCMDetectionMethodReferencescstblPackage")]
        public ASCMPackage Package
        {
            get { return fPackage; }
            set { SetPropertyValue<ASCMPackage>("Package", ref fPackage, value); }
        }

        private ASCMDetectionClause fDetectionClause;
        [Association(@"ASCMDetectionMethodReferencesASCMDetectionClause")]
        public ASCMDetectionClause DetectionClause
        {
            get { return fDetectionClause; }
            set { SetPropertyValue<ASCMDetectionClause>("DetectionClause", ref fDetectionClause, value); }
        }

        /// <summary>
        /// How this method joins the one before it in the deployment type's list. When groups are
        /// read back, the first method's connector in a range is never tested, and ranges are split
        /// at Or before And.
        /// </summary>
        private ConnectorOperator fConnector;
        public ConnectorOperator Connector
        {
            get { return fConnector; }
            set { SetPropertyValue<ConnectorOperator>("Connector", ref fConnector, value); }
        }

        /// <summary>
        /// One row per enclosing group: ASCMDetectionMethodGroup.CreateDetectionGroup gives a
        /// method nested two groups deep two rows, and a method outside any group none.
        /// </summary>
        [Association(@"ASCMDetectionMethodGroupReferencesASCMDetectionMethod", typeof(ASCMDetectionMethodGroup))]
        public XPCollection<ASCMDetectionMethodGroup> DetectionMethodGroups
        {
            get { return GetCollection<ASCMDetectionMethodGroup>("DetectionMethodGroups"); }
        }
        /// <summary>
        /// The type checks run in order and the first match decides the builder; a helper of any
        /// other type returns null and creates nothing.
        /// </summary>
        public static ASCMDetectionMethod CreateDetectionMethod(Session session, ASCMPackage package, ASCMInstaller installer, DetectionMethodHelper detectionHelper)
        {
            if (detectionHelper is MsiDetectionMethodHelper)
                return CreateMsiDetectionMethod(session, package, installer, detectionHelper as MsiDetectionMethodHelper);
            else if (detectionHelper is RegistryDetectionMethodHelper)
                return CreateRegistryDetectionMethod(session, package, installer, detectionHelper as RegistryDetectionMethodHelper);
            else if (detectionHelper is FileDetectionMethodHelper)
                return CreateFileDetectionMethod(session, package, installer, detectionHelper as FileDetectionMethodHelper);
            else if (detectionHelper is ScriptDetectionMethodHelper)
                return CreateScriptDetectionMethod(session, package, installer, detectionHelper as ScriptDetectionMethodHelper);
            else
                return null;
        }

        /// <summary>
        /// Only the script fields are copied; Value, Operator and CheckForExistenceOnly are not set
        /// here, unlike the other builders.
        /// </summary>
        private static ASCMDetectionMethod CreateScriptDetectionMethod(Session session, ASCMPackage package, ASCMInstaller installer, ScriptDetectionMethodHelper detectionHelper)
        {
            ASCMDetectionClause detectionClause = new ASCMDetectionClause(session)
            {
                DetectionType = DetectionTypes.Script,
                ScriptContent = detectionHelper.ScriptContent,
                ScriptType = detectionHelper.ScriptType,
                RunScriptAs32Bit = detectionHelper.RunScriptAs32Bit
            };
            return BuildDetectionMethod(session, package, installer, detectionClause, detectionHelper.Connector);
        }

        /// <summary>
        /// Is64BitFile is stored in AssociatedWith32BitAppOn64Bit, the same clause field the
        /// registry builder uses for Is64BitKey; BuildDetectionMethodHelper reads it back into
        /// Is64BitFile.
        /// </summary>
        public static ASCMDetectionMethod CreateFileDetectionMethod(Session session, ASCMPackage package, ASCMInstaller installer, FileDetectionMethodHelper detectionHelper)
        {
            ASCMDetectionClause detectionClause = new ASCMDetectionClause(session)
            {
                DetectionType = DetectionTypes.FileSystem,
                FileSystemType = detectionHelper.FileSystemType,
                FileSystemName = detectionHelper.FileSystemName,
                FileSystemPath = detectionHelper.FileSystemPath,
                FileSystemProperty = detectionHelper.FileSystemProperty,
                AssociatedWith32BitAppOn64Bit = detectionHelper.Is64BitFile,
                CheckForExistenceOnly = detectionHelper.CheckExistsOnly,
                Value = detectionHelper.Value,
                Operator = detectionHelper.Operator
            };
            return BuildDetectionMethod(session, package, installer, detectionClause, detectionHelper.Connector);
        }

        public static ASCMDetectionMethod CreateRegistryDetectionMethod(Session session, ASCMPackage package, ASCMInstaller installer, RegistryDetectionMethodHelper detectionHelper)
        {
            // The hive goes through ToSCCMHive here and ToWin32Hive in BuildDetectionMethodHelper,
            // so a round trip keeps the hive only while the two stay inverse. DataType is the
            // ToString text of RegistryValueType, stored beside the typed value.
            ASCMDetectionClause detectionClause = new ASCMDetectionClause(session)
            {
                DetectionType = DetectionTypes.Registry,
                AssociatedWith32BitAppOn64Bit = detectionHelper.Is64BitKey,
                RegistryKey = detectionHelper.RegistryKey,
                RegistryHive = ASCMDetectionClause.ToSCCMHive(detectionHelper.RegistryHive),
                RegistryValue = detectionHelper.RegistryValueName,
                RegistryValueType = detectionHelper.RegistryValueType,
                DataType = detectionHelper.RegistryValueType.ToString(),
                UseDefaultKeyValue = detectionHelper.UseDefaultKeyValue,
                Value = detectionHelper.Value,
                Operator = detectionHelper.Operator,
                CheckForExistenceOnly = detectionHelper.CheckExistsOnly
            };
            return BuildDetectionMethod(session, package, installer, detectionClause, detectionHelper.Connector);
        }

        public static ASCMDetectionMethod CreateMsiDetectionMethod(Session session, ASCMPackage package, ASCMInstaller installer, MsiDetectionMethodHelper detectionHelper)
        {
            // When the helper has no product code (null or empty), the package's ProductCode is
            // stored instead, and BuildDetectionMethodHelper later returns that stored code as is.
            ASCMDetectionClause detectionClause = new ASCMDetectionClause(session)
            {
                DetectionType = DetectionTypes.WindowsInstaller,
                MsiProductCode = string.IsNullOrEmpty(detectionHelper.MsiProductCode) ? package.ProductCode : detectionHelper.MsiProductCode,
                CheckForExistenceOnly = detectionHelper.CheckExistsOnly,
                Value = detectionHelper.Value,
                MsiProperty = detectionHelper.MsiProperty,
                Operator = detectionHelper.Operator
            };
            return BuildDetectionMethod(session, package, installer, detectionClause, detectionHelper.Connector);
        }

        /// <summary>
        /// Each as cast gives null unless the installer's runtime type matches, so only the
        /// matching installer property is set and any other installer type leaves both null.
        /// Nothing is committed here; the new objects live in the session until the caller saves
        /// it.
        /// </summary>
        private static ASCMDetectionMethod BuildDetectionMethod(Session session, ASCMPackage package, ASCMInstaller installer, ASCMDetectionClause detectionClause, ConnectorOperator connector)
        {
            ASCMDetectionMethod detectionMethod = new ASCMDetectionMethod(session)
            {
                MsiInstaller = installer as ASCMMsiInstaller,
                ScriptInstaller = installer as ASCMScriptInstaller,
                Connector = connector,
                Package = package,
                DetectionClause = detectionClause
            };
            return detectionMethod;
        }
        /// <summary>
        /// Reverse of the builders. The switch fills the fields specific to each kind; an
        /// unrecognised DetectionType leaves helper null, skips the shared copy and returns null.
        /// </summary>
        public static DetectionMethodHelper BuildDetectionMethodHelper(ASCMDetectionMethod detectionMethod, ASCMDetectionClause detectionClause)
        {
            DetectionMethodHelper helper = null;
            switch (detectionClause.DetectionType)
            {
                case DetectionTypes.FileSystem:
                    helper = new FileDetectionMethodHelper()
                    {
                        Is64BitFile = detectionClause.AssociatedWith32BitAppOn64Bit,
                        FileSystemType = detectionClause.FileSystemType,
                        FileSystemName = detectionClause.FileSystemName,
                        FileSystemPath = detectionClause.FileSystemPath,
                        FileSystemProperty = detectionClause.FileSystemProperty,
                    };
                    break;
                case DetectionTypes.Registry:
                    helper = new RegistryDetectionMethodHelper()
                    {
                        Is64BitKey = detectionClause.AssociatedWith32BitAppOn64Bit,
                        RegistryKey = detectionClause.RegistryKey,
                        RegistryHive = ASCMDetectionClause.ToWin32Hive(detectionClause.RegistryHive),
                        RegistryValueName = detectionClause.RegistryValue,
                        RegistryValueType = detectionClause.RegistryValueType,
                        DataType = detectionClause.RegistryValueType.ToString(),
                        UseDefaultKeyValue = detectionClause.UseDefaultKeyValue
                    };
                    break;
                case DetectionTypes.WindowsInstaller:
                    helper = new MsiDetectionMethodHelper()
                    {
                        MsiProductCode = detectionClause.MsiProductCode,
                        MsiProperty = detectionClause.MsiProperty
                    };
                    break;
                case DetectionTypes.Script:
                    helper = new ScriptDetectionMethodHelper()
                    {
                        ScriptContent = detectionClause.ScriptContent,
                        ScriptType = detectionClause.ScriptType,
                        RunScriptAs32Bit = detectionClause.RunScriptAs32Bit
                    };
                    break;
            }
            // Fields every kind shares: Id comes from the method's Oid and Connector from the
            // method rather than the clause.
            if (helper != null)
            {
                helper.Id = detectionMethod.Oid;
                helper.Connector = detectionMethod.Connector;
                helper.DetectionType = detectionClause.DetectionType;
                helper.Value = detectionClause.Value;
                helper.CheckExistsOnly = detectionClause.CheckForExistenceOnly;
                helper.Operator = detectionClause.Operator;
            }
            return helper;
        }
        public ASCMDetectionMethod(Session session) : base(session) { }
        /// <summary>
        /// Belongs to Session.DefaultSession rather than to a session passed in.
        /// </summary>
        public ASCMDetectionMethod() : base(Session.DefaultSession) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}
