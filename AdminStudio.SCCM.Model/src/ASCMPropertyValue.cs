/*
 * Persists one configuration setting as a string Value tied to an ASCMProperty definition, and
 * through XPO associations to an application, a content item or one of several installer records.
 * FormattedValue and DisplayText sit on top of Value: FormattedValue renders dates and
 * Classification enum names, while DisplayText maps stored values to enumeration display text,
 * category names or template names. PopulateDefaultValue fills Value from caller input or from the
 * property default, and dispatches on Property.Class to helpers that read package and application
 * data. For install command lines, a base command is built first and ResolveInstallCommandLine
 * then merges caller arguments, drops repeated tokens and folds several TRANSFORMS= tokens into
 * one. Most members dereference Property, so it must be set first.
 */
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AdminStudio.SCCM.Model
{
    public class ASCMPropertyValue : XPObject
    {
        /// <summary>
        /// Matched at the start of tokens: case-sensitively in SetInstallerCommandLine and
        /// case-insensitively in ResolveInstallCommandLine.
        /// </summary>
        private const string TRANSFORMS = "TRANSFORMS=";
        /// <summary>
        /// Matches a single space only when an even number of double quotes lies both before and
        /// after it, so Regex.Split breaks a command line at spaces outside quoted sections. For
        /// example msiexec /i "My App.msi" /qn splits into msiexec, /i, "My App.msi" and /qn.
        /// </summary>
        private const string COMMANDLINEPATTERN = @"(?<=^[^""]*(?:""[^""]*""[^""]*)*) (?=(?:[^""]*""[^""]*"")*[^""]*$)";

        /// <summary>
        /// Cache for PropertyEnumerations, filled on first read and not persisted.
        /// </summary>
        [NonPersistent]
        private XPCollection<ASCMPropertyValueEnum> _propertyEnums;

        /// <summary>
        /// Of the installer references, PopulateASCMContent reads only the Msi, Script, Appx and
        /// Msix ones.
        /// </summary>
        private ASCMApplication fApplication;
        private ASCMMsiInstaller fMsiInstaller;
        private ASCMScriptInstaller fScriptInstaller;
        private ASCMContent fContent;
        private ASCMProperty fProperty;
        private string fValue;
        private ASCMAppxInstaller fAppxInstaller;
        private ASCMIpaInstaller fIpaInstaller;
        private ASCMApkInstaller fApkInstaller;
        private ASCMIpaDeepLinkInstaller fIpaDeepLinkInstaller;
        private ASCMApkDeepLinkInstaller fApkDeepLinkInstaller;
        private ASCMAppxDeepLinkInstaller fAppxDeepLinkInstaller;
        private ASCMXapDeepLinkInstaller fXapDeepLinkInstaller;
        private ASCMMsixInstaller fMsixInstaller;

        /// <summary>
        /// Reading re-renders DateTime-typed properties as a short date when the text parses, and
        /// returns Classification values as the enum member name; anything else comes back
        /// unchanged. Enum.Parse accepts a member name or its numeric form, so a stored number
        /// reads back as the name of the member with that number, and text matching neither throws.
        /// </summary>
        [NonPersistent]
        public string FormattedValue
        {
            get
            {
                // A null Value returns before Property is touched, so reading works even while
                // Property is unset.
                if ( Value == null)
                    return Value;

                // typeof(DateTime).Name is the plain name DateTime, so Property.Type is compared
                // against that string.
                if (Property.Type == typeof(DateTime).Name)
                {
                    DateTime dateTime;

                    // TryParse and ToShortDateString both use the current culture; unparseable
                    // text is returned as stored rather than failing.
                    if (DateTime.TryParse(Value, out dateTime))
                        return dateTime.ToShortDateString();

                    return Value;
                }
                else if (Property.Name == "Classification")
                {
                    return ((AdminStudio.Utilities.Classifications)Enum.Parse(typeof(AdminStudio.Utilities.Classifications), Value)).ToString();
                }
                else
                {
                    return Value;
                }
            }

            // Classification input is normalized through Enum.Parse, so a numeric string is stored
            // as the member name, and input that is no Classifications member throws before Value
            // changes. Every other property stores the input as given.
            set
            {
                Value = (value != null && Property.Name == "Classification")
                    ? Enum.Parse(typeof(AdminStudio.Utilities.Classifications), value).ToString()
                    : value;

                this.TruncateField(GetType().GetProperty("Value"));
            }
        }

        /// <summary>
        /// Enumeration rows whose Enum column equals this property's name, loaded once through
        /// Session and kept in _propertyEnums; a later change to Property does not reload them.
        /// </summary>
        XPCollection<ASCMPropertyValueEnum> PropertyEnumerations
        {
            get
            {
                if (_propertyEnums == null)
                    _propertyEnums = new XPCollection<ASCMPropertyValueEnum>(Session, new BinaryOperator("Enum", Property.Name));

                return _propertyEnums;
            }
        }

        /// <summary>
        /// Text for display, chosen in order: enumeration text, Category names, Template name, then
        /// FormattedValue.
        /// </summary>
        [NonPersistent]
        public string DisplayText
        {
            get
            {
                // Because Value is checked first, a null Value skips the enumeration lookup and
                // falls through to the Category, Template and FormattedValue branches; a Value
                // with no matching row is returned raw.
                if (Value != null && PropertyEnumerations.Any())
                {
                    ASCMPropertyValueEnum fSelectedEnum = PropertyEnumerations.FirstOrDefault(prop => prop.Value == Value);
                    return fSelectedEnum == null ? Value : fSelectedEnum.DisplayText;
                }
                else if (Property.Name == "Category")
                {
                    if (!string.IsNullOrEmpty(Value))
                    {
                        // For example, Value 3,7 is split into 3 and 7, and the categories
                        // returned for those IDs are joined back with commas; an empty or null
                        // Category value yields null.
                        var appCategories = ASCategories.GetCategoriesByID(Session, Value.Split(','));
                        return string.Join(",", appCategories);
                    }
                    else
                        return null;
                }
                else if (Property.Name == "Template")
                {
                    // An unknown TemplateID yields an empty string, not the raw Value.
                    ASTemplates template = Session.FindObject<ASTemplates>(new BinaryOperator("TemplateID", Value));
                    return (template != null) ? template.Name : String.Empty;
                }
                else
                {
                    return this.FormattedValue;
                }
            }

            // Maps display text back to a stored value only when _propertyEnums has already been
            // loaded, for example by an earlier DisplayText read; otherwise the text is stored
            // unchanged. When loaded rows exist, text matching no row's DisplayText makes First
            // throw, and with several matches the first in collection order wins.
            set
            {
                if (_propertyEnums != null)
                {
                    Value = PropertyEnumerations.Any()
                        ? PropertyEnumerations.First(prop => prop.DisplayText == value).Value
                        : value;
                }
                else
                {
                    Value = value;
                }

                if (Value != null)
                    this.TruncateField(Value.GetType());
            }
        }

        /// <summary>
        /// A non-empty property default always wins over package data. Otherwise Description takes
        /// the package comments only when they are non-empty, Publisher and SoftwareVersion take
        /// the manufacturer and product version even when null, and any other name leaves Value
        /// untouched.
        /// </summary>
        void PopulateASCMApplication(ASCMPackage package)
        {
            if (!string.IsNullOrEmpty(Property.DefaultValue))
            {
                FormattedValue = Property.DefaultValue;
                return;
            }

            switch (Property.Name)
            {
                case "Description":
                    {
                        if (!string.IsNullOrEmpty(package.Comments))
                        {
                            FormattedValue = package.Comments;
                        }
                        break;
                    }
                case "Publisher":
                    {
                        FormattedValue = package.Manufacturer;
                        break;
                    }
                case "SoftwareVersion":
                    {
                        FormattedValue = package.ProductVersion;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Same default-first rule as PopulateASCMApplication. LocalizedDisplayName copies the
        /// application name, while Icon sets no value here and instead passes this object to the
        /// application's AddApplicationIcon.
        /// </summary>
        void PopulateASCMCatalog(ASCMApplication application)
        {
            if (!string.IsNullOrEmpty(Property.DefaultValue))
            {
                FormattedValue = Property.DefaultValue;
                return;
            }

            switch (Property.Name)
            {
                case "LocalizedDisplayName":
                    {
                        FormattedValue = application.Name;
                        break;
                    }
                case "Icon":
                    {
                        application.AddApplicationIcon(this);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the msiexec install command for an MSI package. With no current value it starts
        /// from msiexec /i and the quoted file name, then appends the property default verbatim
        /// with no space added. With a current value it keeps that text but strips its TRANSFORMS=
        /// and PATCH= tokens, so the package's patch and transform commands appended afterwards
        /// take their place. The result goes through ResolveInstallCommandLine with the .msi
        /// extension.
        /// </summary>
        public void SetInstallerCommandLine(ASCMPackage package, string userInputInstallCommandLine = "")
        {
            string transform = ASCMTransformFile.GetTransformsCommand(package);
            string patchCommand = ASCMPatchFile.GetPatchesCommand(package);
            StringBuilder returnValueCommandline = new StringBuilder();
            string userFileName = string.Empty;

            if (string.IsNullOrWhiteSpace(FormattedValue))
            {
                // The original MSI name is used when SoftwareRepositoryFlag is 1. userFileName
                // stays empty when a value already exists, so ResolveInstallCommandLine then
                // matches caller tokens only by the .msi extension.
                userFileName = Path.GetFileName(package.SoftwareRepositoryFlag == 1 ? package.OriginalMsiFileName : package.FileName);
                returnValueCommandline.Append(string.Format("msiexec /i \"{0}\"", userFileName));

                if (!string.IsNullOrWhiteSpace(Property.DefaultValue))
                    returnValueCommandline.Append(Property.DefaultValue);
            }
            else
            {
                returnValueCommandline.Append(FormattedValue);
                string[] commandlineParts = Regex.Split(FormattedValue, COMMANDLINEPATTERN);

                foreach (string commandlinePart in commandlineParts)
                {
                    if (commandlinePart.StartsWith(TRANSFORMS) || commandlinePart.StartsWith("PATCH="))
                    {
                        // Each matching token is removed together with the space before it, and
                        // every occurrence of that text goes; a token at the very start has no
                        // leading space and stays.
                        returnValueCommandline.Replace(string.Format(" {0}", commandlinePart), string.Empty);
                        continue;
                    }
                }
            }

            // Patches are appended before transforms, each after a space and only when the package
            // reports a non-blank command.
            if (!string.IsNullOrWhiteSpace(patchCommand))
                returnValueCommandline.Append(string.Format(" {0}", patchCommand));

            if (!string.IsNullOrWhiteSpace(transform))
                returnValueCommandline.Append(string.Format(" {0}", transform));

            ResolveInstallCommandLine(returnValueCommandline.ToString(), userFileName, ".msi", userInputInstallCommandLine);
        }

        /// <summary>
        /// When reached from PopulateDefaultValue, a caller value for anything but
        /// InstallCommandLine has already been applied there, so for UninstallCommandLine
        /// userInputCommandLine is null here and the generated msiexec /x ProductCode /q is used.
        /// </summary>
        void PopulateASCMMsiInstaller(ASCMPackage package, string userInputCommandLine)
        {
            switch (PropertyName)
            {
                case "InstallCommandLine":
                    SetInstallerCommandLine(package, userInputCommandLine);
                    return;
                case "UninstallCommandLine":
                    FormattedValue = userInputCommandLine ?? string.Format("msiexec /x {0} /q", package.ProductCode);
                    return;
                case "SourceUpdateProductCode":
                    FormattedValue = package.ProductCode;
                    return;
                // Any other MSI installer property takes the default, which may be null.
                default:
                    FormattedValue = Property.DefaultValue;
                    break;
            }
        }

        /// <summary>
        /// The install command is the quoted installer file name, followed after a space by the
        /// property default when one exists: setup.exe with default /S gives "setup.exe" /S. That
        /// line is then merged with caller arguments through ResolveInstallCommandLine using the
        /// .exe extension. Every other property takes its default.
        /// </summary>
        void PopulateASCMScriptInstaller(ASCMPackage package, string userInputInstallCommandLine)
        {
            if (Property.Name == "InstallCommandLine")
            {
                string userFileName = Path.GetFileName(package.SoftwareRepositoryFlag == 1 ? package.OriginalMsiFileName : package.FileName);             
                string installerFile = string.Format(@"""{0}""", userFileName);

                FormattedValue = string.IsNullOrWhiteSpace(Property.DefaultValue)
                    ? installerFile
                    : string.Format("{0} {1}", installerFile, Property.DefaultValue);

                ResolveInstallCommandLine(FormattedValue, userFileName, ".exe", userInputInstallCommandLine);
            }
            else
                FormattedValue = Property.DefaultValue;
        }

        /// <summary>
        /// With an MSI, script, Appx or MSIX installer attached, an OnSlowNetwork default of
        /// DownloadContentForStreaming becomes DoNothing and OnFastNetwork is left as it is.
        /// Without those installers, an OnFastNetwork default of DoNothing becomes Download when
        /// the content's installer is ASCMAppvInstaller or ASCMAppV5XInstaller. Everything else
        /// takes the property default.
        /// </summary>
        void PopulateASCMContent()
        {
            if(Property.Name == "OnSlowNetwork" && Property.DefaultValue == "DownloadContentForStreaming")
            {
                if (MsiInstaller != null || ScriptInstaller != null || AppxInstaller != null || MsixInstaller != null)
                {
                    FormattedValue = "DoNothing";
                    return;
                }
            }

            if(Property.Name == "OnFastNetwork" && (MsiInstaller != null || ScriptInstaller != null || AppxInstaller != null || MsixInstaller != null))
            {
                // Returning here keeps whatever Value already holds, which may be null for a new
                // object.
                return;
            }

            if(Property.Name=="OnFastNetwork" && Property.DefaultValue == "DoNothing")
            {
                // Content must be set here; it is read only for OnFastNetwork with a DoNothing
                // default.
                if(Content.Installer is ASCMAppvInstaller || Content.Installer is ASCMAppV5XInstaller)
                {
                    FormattedValue = "Download";
                    return;
                }
            }

            FormattedValue = Property.DefaultValue;
        }

        /// <summary>
        /// A caller entry in defaultValues keyed by the property name is applied directly, except
        /// InstallCommandLine on non-PS1 packages, which falls through so the generated command can
        /// absorb it. Otherwise Property.Class selects the helper, and a class not listed leaves
        /// Value unchanged.
        /// </summary>
        public void PopulateDefaultValue(ASCMApplication application, ASCMPackage package, Dictionary<string, string> defaultValues)
        {
            // Stays null when defaultValues has no entry, and the helpers treat null as no caller
            // input.
            string userInputCommnadLine;

            //1st check coammndline passed.
            if (defaultValues.TryGetValue(PropertyName, out userInputCommnadLine))
            {
                // A caller UninstallCommandLine, or any other non-install property, is always
                // taken as given, while a caller InstallCommandLine is taken as given only for
                // eptPS1 packages.
                if ((package.Flags.In( PackageType.eptPS1) && PropertyName.In("InstallCommandLine", "UninstallCommandLine")) ||
                    (PropertyName != "InstallCommandLine"))
                {
                    FormattedValue = userInputCommnadLine;
                    return;
                }
            }           

            switch (Property.Class)
            {
                case "ASCMApplication":
                    PopulateASCMApplication(package);
                    break;
                case "ASCMCatalog":
                    PopulateASCMCatalog(application);
                    break;
                case "ASAppPortal":
                    PopulateASAppPortal();
                    break;
                case "ASCMMsiInstaller":
                    PopulateASCMMsiInstaller(package,userInputCommnadLine);
                    break;
                case "ASCMScriptInstaller":
                    PopulateASCMScriptInstaller(package,userInputCommnadLine);
                    break;
                // These classes take the property default with no package-specific logic.
                case "ASCMScriptUserExperience":
                case "ASApplication":
                case "ASCMMsiUserExperience":
                case "ASCMAppxUserExperience":
                case "ASCMApplicationDistribution":
                case "ASCMAppxDeepLinkUserExperience":
                case "ASCMMsixUserExperience":
                    FormattedValue = Property.DefaultValue;
                    break;
                // All content classes share PopulateASCMContent, which reads the installer
                // associations and Content.
                case "ASCMMsiContent":
                case "ASCMScriptContent":
                case "ASCMAppvContent":
                case "ASCMAppxContent":
                case "ASCMIpaContent":
                case "ASCMApkContent":
                case "ASCMApkDeepLinkContent":
                case "ASCMIpaDeepLinkContent":
                case "ASCMAppkDeepLinkContent":
                case "ASCMAppxDeepLinkContent":
                case "ASCMXapDeepLinkContent":
                case "ASCMMsixContent":
                    PopulateASCMContent();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A null or empty default is stored as an empty string, never null.
        /// </summary>
        void PopulateASAppPortal()
        {
            FormattedValue = string.IsNullOrEmpty(Property.DefaultValue) ? string.Empty : Property.DefaultValue;
        }

        /// <summary>
        /// Merges caller arguments into a generated command and stores the normalized result in
        /// FormattedValue. Caller tokens that contain the installer file name (ignoring case), or
        /// that end in fileExtension once quotes are trimmed, are dropped, and the rest is appended
        /// after a space.
        /// </summary>
        void ResolveInstallCommandLine(string formattedValue, string userFileName, string fileExtension, string userInputInstallCommandLine)
        {
            if (!string.IsNullOrWhiteSpace(userInputInstallCommandLine))
            {
                string updatedComandLine = userInputInstallCommandLine;

                foreach (string commandlinePart in Regex.Split(userInputInstallCommandLine.Trim(), COMMANDLINEPATTERN))
                {
                    if ((!string.IsNullOrEmpty(userFileName) && commandlinePart.Contains(userFileName, StringComparison.OrdinalIgnoreCase)) ||
                        commandlinePart.Trim('"').EndsWith(fileExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        // Removal targets the token followed by a space, so a matching token with
                        // nothing after it is kept.
                        updatedComandLine = updatedComandLine.Replace(string.Format("{0} ", commandlinePart), string.Empty);
                        continue;
                    }
                }
                // For example, base msiexec /i "app.msi" with caller text msiexec /i "app.msi" /qn
                // drops the quoted file token, giving msiexec /i "app.msi" msiexec /i /qn, and the
                // Distinct below reduces that to msiexec /i "app.msi" /qn.
                formattedValue = string.Format("{0} {1}", formattedValue, updatedComandLine.Trim());
            }

            // Distinct compares ordinally and case-sensitively and keeps the first occurrence, so
            // /QN and /qn both survive.
            List<string> commandLineVariables = Regex.Split(formattedValue, COMMANDLINEPATTERN).Distinct().ToList();
            List<string> transformsValues = new List<string>();

            var transforms = commandLineVariables.Where(x => x.StartsWith(TRANSFORMS, StringComparison.OrdinalIgnoreCase));
            // Merging happens only with two or more TRANSFORMS tokens; a single one is left as
            // written. For example, TRANSFORMS=a.mst and TRANSFORMS="a.mst;b.mst" become one token
            // TRANSFORMS="a.mst;b.mst", with names deduplicated ignoring case and the merged token
            // moved to the end.
            if (transforms.Count() > 1)
            {
                foreach (var transform in transforms)
                {
                    transformsValues.AddRange(transform.Replace(TRANSFORMS, "", StringComparison.OrdinalIgnoreCase).Trim('"').Split(';'));
                }

                if (transformsValues.Count > 0)
                {
                    string transforsmValue = string.Format("{0}\"{1}\"", TRANSFORMS, string.Join(";", transformsValues.Distinct(StringComparer.OrdinalIgnoreCase)));

                    commandLineVariables = commandLineVariables.Except(transforms).ToList();
                    commandLineVariables.Add(transforsmValue);
                }
            }

            // Assigning through FormattedValue rather than Value runs its setter, including the
            // Classification handling.
            FormattedValue = string.Join(" ", commandLineVariables);
        }

        /// <summary>
        /// Loads every property value of the application whose property name is a key in
        /// propertyValues, and assigns the mapped text through FormattedValue. Several rows sharing
        /// one name all receive the same text. Nothing here commits the session, and the collection
        /// is disposed after the loop.
        /// </summary>
        public static void UpdatePropertyValues(Session session, ASCMApplication application, Dictionary<string, string> propertyValues)
        {
            using (var properties = new XPCollection<ASCMPropertyValue>(session, new BinaryOperator("Application", application) & new InOperator("Property.Name", propertyValues.Keys)))
            {
                foreach (var property in properties)
                    property.FormattedValue = propertyValues[property.PropertyName];
            }
        }

        /// <summary>
        /// DisplayName and PropertyName pass straight through to Property and throw when it is
        /// unset.
        /// </summary>
        public string DisplayName
        {
            get { return this.Property.DisplayName; }
        }

        public string PropertyName
        {
            get { return this.Property.Name; }
        }

        public ASCMPropertyValue(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Without a session argument the object binds to XPO's Session.DefaultSession.
        /// </summary>
        public ASCMPropertyValue()
            : base(Session.DefaultSession)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Each association setter goes through SetPropertyValue, so XPO records the change for
        /// saving.
        /// </summary>
        [Association("ASCMPropertyValueReferencesASCMApplication")]
        public ASCMApplication Application
        {
            get
            {
                return fApplication;
            }
            set
            {
                SetPropertyValue("Application", ref fApplication, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMMsiInstaller")]
        public ASCMMsiInstaller MsiInstaller
        {
            get
            {
                return fMsiInstaller;
            }
            set
            {
                SetPropertyValue("MsiInstaller", ref fMsiInstaller, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMScriptInstaller")]
        public ASCMScriptInstaller ScriptInstaller
        {
            get
            {
                return fScriptInstaller;
            }
            set
            {
                SetPropertyValue("ScriptInstaller", ref fScriptInstaller, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMContent")]
        public ASCMContent Content
        {
            get
            {
                return fContent;
            }
            set
            {
                SetPropertyValue("Content", ref fContent, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMProperty")]
        public ASCMProperty Property
        {
            get
            {
                return fProperty;
            }
            set
            {
                SetPropertyValue("Property", ref fProperty, value);
            }
        }

        /// <summary>
        /// Size(-1) makes XPO map Value to an unlimited-length column.
        /// </summary>
        [Size(-1)]
        public string Value
        {
            get
            {
                return fValue;
            }
            set
            {
                SetPropertyValue("Value", ref fValue, value);
            }
        }

        /// <summary>
        /// Appx is one of the four installer kinds whose presence PopulateASCMContent checks.
        /// </summary>
        [Association("ASCMPropertyValueReferencesASCMAppxInstaller")]
        public ASCMAppxInstaller AppxInstaller
        {
            get
            {
                return fAppxInstaller;
            }
            set
            {
                SetPropertyValue("AppxInstaller", ref fAppxInstaller, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMIpaInstaller")]
        public ASCMIpaInstaller IpaInstaller
        {
            get
            {
                return fIpaInstaller;
            }
            set
            {
                SetPropertyValue("IpaInstaller", ref fIpaInstaller, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMApkInstaller")]
        public ASCMApkInstaller ApkInstaller
        {
            get
            {
                return fApkInstaller;
            }
            set
            {
                SetPropertyValue("ApkInstaller", ref fApkInstaller, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMIpaDeepLinkInstaller")]
        public ASCMIpaDeepLinkInstaller IpaDeepLinkInstaller
        {
            get
            {
                return fIpaDeepLinkInstaller;
            }
            set
            {
                SetPropertyValue("IpaDeepLinkInstaller", ref fIpaDeepLinkInstaller, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMApkDeepLinkInstaller")]
        public ASCMApkDeepLinkInstaller ApkDeepLinkInstaller
        {
            get
            {
                return fApkDeepLinkInstaller;
            }
            set
            {
                SetPropertyValue("ApkDeepLinkInstaller", ref fApkDeepLinkInstaller, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMAppxDeepLinkInstaller")]
        public ASCMAppxDeepLinkInstaller AppxDeepLinkInstaller
        {
            get
            {
                return fAppxDeepLinkInstaller;
            }
            set
            {
                SetPropertyValue("AppxDeepLinkInstaller", ref fAppxDeepLinkInstaller, value);
            }
        }

        [Association("ASCMPropertyValueReferencesASCMXapDeepLinkInstaller")]
        public ASCMXapDeepLinkInstaller XapDeepLinkInstaller
        {
            get
            {
                return fXapDeepLinkInstaller;
            }
            set
            {
                SetPropertyValue("XapDeepLinkInstaller", ref fXapDeepLinkInstaller, value);
            }
        }

        /// <summary>
        /// MSIX is the last of the four installer kinds whose presence PopulateASCMContent checks.
        /// </summary>
        [Association("ASCMPropertyValueReferencesASCMMsixInstaller")]
        public ASCMMsixInstaller MsixInstaller
        {
            get
            {
                return fMsixInstaller;
            }
            set
            {
                SetPropertyValue("MsixInstaller", ref fMsixInstaller, value);
            }
        }
    }
}
