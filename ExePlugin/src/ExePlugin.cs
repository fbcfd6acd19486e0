/*
 * Imports a Windows executable installer into the package catalog. Import validates the PE header
 * and records architecture, icon and PE data, then classifies the installer kind and pulls product
 * details from whatever metadata that kind carries. It then lists the neighbouring setup files,
 * extracts embedded MSI packages into a temporary folder, summarises the PE files found there and
 * proposes silent install and uninstall command lines. The ExeType chosen by
 * ExtractCustomExeDetails is passed by hand to every later step, and the IsPackageExtractable
 * field gates child-package extraction. UpgradePackage reruns most of the same chain, or on a
 * refresh only recomputes the command lines from the stored type.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.Shared.Commands;
using AdminStudio.Common;
using AdminStudio.Logger;
using AdminStudio.PluginInfo;
using AdminStudio.PluginInfo.AdminStudio.UD;
using AdminStudio.PluginInfo.AdminStudio.UD.Data;
using AdminStudio.PluginInfo.Collections;
using AdminStudio.Utilities;
using AdminStudio.Utilities.PluginHelpers;
using AdminStudio.Utilities.Provider;
using AdminStudio.PluginInfo.Storages;
using AdminStudio7zLib;
using ExeType = AdminStudio.Utilities.PluginHelpers.ExeHelper.ExeType;

namespace ExePlugin
{
    /// <summary>
    /// Import plugin for .exe installers; the ISupportImport and ISupportPluginUpgrade members
    /// below share the same extraction helpers, so a change to one helper affects both import and
    /// upgrade.
    /// </summary>
    public class ExePlugin : BaseMsiImportPlugin, ISupportFileImport, ISupportImport, ISupportPluginUpgrade, ISupportPackageFeedImport
    {
        /// <summary>
        /// Version string given to the base constructor and to the RegisteredPlugin record built in
        /// Initialize.
        /// </summary>
        private const string PLUGINVERSION = "7.0";
        /// <summary>
        /// Key of the install command-line import property; the same key is also looked up in
        /// CustomData at the start of Import.
        /// </summary>
        private const string INSTALLCMDLINE = "InstallCommandLine";
        /// <summary>
        /// Key of the uninstall command-line import property written by SetCommandlineSwitches.
        /// </summary>
        private const string UNINSTALLCMDLINE = "UninstallCommandLine";
        private const string ERROR_MESSAGE_LEGACY = "\t Unable to find commandline properties for the legacy package.";
        /// <summary>
        /// Set true by the constructor and cleared only by GetExePackageType when a section named
        /// ".WISE" is found; AddSuitePackages skips child-package extraction while it is false.
        /// </summary>
        private bool IsPackageExtractable;

        /// <summary>
        /// Constructor of the Import Plugin
        /// </summary>
        public ExePlugin() : base
            (
            "Legacy Installer Import Plugin",
            "Installation package (.exe)",
            new Guid("{1A4C3CFC-B78B-4550-846B-102B7390DD80}"),
            PLUGINVERSION,
            AFActionType.Import
            )
        {
            IsPackageExtractable = true;
        }

        public override RegisteredPlugin Initialize()
        {
            List<PluginExtraSupport> lstPluginExtraSupport = new List<PluginExtraSupport>();

            // Registration record: the empty extra-support list, the assembly file name, the "exe"
            // extension and a 16-pixel icon read from an embedded resource of this assembly.
            RegisteredPlugin newPlugin = new RegisteredPlugin(ID, Name, Description, "ExePlugin.dll", "exe", GetTypeIcon("ExePlugin.Exe16.png", Assembly.GetExecutingAssembly()), PLUGINVERSION, lstPluginExtraSupport, true, PluginAction);
            return newPlugin;
        }

        /// <summary>
        /// Returns a list of tables and or storages in the import data that should be brought over to the AdminStudio database
        /// </summary>
        public override IEnumerable<string> CustomDataForImport()
        {
            // Names of the tables and storages whose imported rows are copied to the database,
            // returned in the order added.
            List<string> CustomStorage = new List<string>();

            CustomStorage.Add("cstblPackage");
            CustomStorage.Add("cstblSetupFiles");
            CustomStorage.Add("cstblPEApplicationData");
            CustomStorage.Add("cstblPEDriverData");
            CustomStorage.Add("ASCMPackageJavaSummary");
            return CustomStorage;
        }

        /// <summary>
        /// Returns true if the target has a valid PE file (Exe)
        /// </summary>
        public override bool ValidateTarget(string file)
        {
            // Only the extension is checked, case-insensitively, so "Setup.EXE" passes and null or
            // empty is rejected; the file content is validated later by Import through the PE
            // header.
            return !string.IsNullOrEmpty(file) && Path.GetExtension(file).Equals(".exe", StringComparison.OrdinalIgnoreCase);
        }

        #region Import Method

        /// <summary>
        /// Imports an exe and populates the ImportData
        /// </summary>
        IImportData ISupportImport.Import(IActionData actionData, IImportData importData)
        {
            //Initialize Action and Logging
            InitAction(actionData);
            ReportMessage(String.Format("{0} => ExePlugin: Importing {1}", DateTime.Now, FileName));

            //Create Instances
            ASTempDirectory tempFolder = new ASTempDirectory();
            // The header is parsed once here, both to reject non-executables and to read the
            // bitness recorded as Architecture.
            PeHeaderReader reader = new PeHeaderReader(FileName);

            //Check if the exe is valid or not
            if (!reader.IsPEHeaderValid || !reader.IsExecutableImage)
            {
                // Thrown before anything is written to the catalog, so a rejected file leaves
                // importData untouched.
                throw new Exception("File is not a valid executable");
            }

            //Add architecture as import property
            var architecture = (reader.Is64Bit) ? "X64" : "X86";
            // Only Is64Bit is tested; any image that is not 64-bit is recorded as "X86".
            Dictionary<string, object> colValues = new Dictionary<string, object>();
            colValues.Add("Architecture", architecture);
            importData.AddToCatalog("csPackageInfo", colValues, true);

            // The EXE package type is also set on upgrade; both paths must agree.
            importData.PkgType = (int)PackageType.eptEXE;

            //Fetch icon
            ReportMessage("\tExtracting Application Icon...");
            // The icon may be null; the next message reports "Failed" in that case and import
            // carries on.
            importData.Icon = GetFileIcon(FileName);

            ReportMessage("\tIcon Extraction " + (importData.Icon != null ? "Complete" : "Failed"));

            ReportMessage("\tExtracting PE header information...");
            ExtractPeHeaderInfo(importData);
            ReportMessage("\tPE header extraction complete");

            // A command line supplied by the caller in CustomData is recorded before
            // classification, with false as the last argument, the same flag
            // SetCommandlineSwitches uses; the ini readers pass true.
            string installCommandLine = null;
            CustomData.TryGetValue(INSTALLCMDLINE, out installCommandLine);
            if(!string.IsNullOrEmpty(installCommandLine))
            {
                importData.SetImportProperty(INSTALLCMDLINE, installCommandLine, false);
            }

            ExeType packageType = ExeType.Unknown;
            // Sets packageType through ref and fills product fields from the installer's embedded
            // or neighbouring metadata; the short-lived tempFolder is used only for that metadata.
            ExtractCustomExeDetails(importData, ref packageType, tempFolder);

            #region Import Custom Data

            Dictionary<string, object> ExePackageTypeAddValues = new Dictionary<string, object>();
            // The enum description, not the numeric value, is stored; UpgradePackage later reads
            // it back from ASCMPackageData and parses it with GetEnumFromDescription, so
            // descriptions must stay stable.
            ExePackageTypeAddValues.Add("ExePackageType", packageType.GetEnumDescription());

            importData.AddToCatalog("csExePackageType", ExePackageTypeAddValues, true);

            #endregion

            #region setup.exe processing
            //Fetch setup files
            ReportMessage("\tEnumerating setup files...");
            // Setup files are taken from the directory holding the exe.
            string baseSetupFilesPath = Path.GetDirectoryName(FileName);

            // The last argument is the length of the base path plus one separator: for "C:\Setup"
            // it is 9, while for a root such as "C:\" (GetParent returns null and the root already
            // ends with a separator) it is the plain length 3.
            RegisterSetupFiles(importData, baseSetupFilesPath, "*.*", Directory.GetParent(baseSetupFilesPath) == null ? baseSetupFilesPath.Length : baseSetupFilesPath.Length + 1, true);
            // The metadata folder is released here; the child-package folder below is separate and
            // may outlive this call.
            tempFolder.Dispose();
            #endregion

            // This folder is shared by AddSuitePackages, ExtractIAExeDetails,
            // ExtractFileSummaryInformation and ExtractJavaSummaryInformation, so it must be
            // assigned before any of them runs.
            importData.SuiteData.TempPath = new ASTempDirectory();
            ReportMessage("\tExtracting files from the package...");
            AddSuitePackages(packageType, importData);

            // Must follow AddSuitePackages, because the extra details are read from files that
            // extraction placed in SuiteData.TempPath.
            ExtractAdditionalPackageInfo(importData, packageType);

            ExtractFileSummaryInformation(importData);
            ExtractJavaSummaryInformation(importData, importData.SuiteData.TempPath);

            // Runs last so that the switches for the detected type are applied after any command
            // line stored from CustomData or an ini file.
            SetCommandlineSwitches(packageType, importData);

            // With a null list the lifted comparison is false, so the folder is kept; it is
            // disposed only when the list exists but is empty, for example when extraction
            // succeeded but found no .msi file.
            if (importData.SuitePackages?.Count <= 0)
                importData.SuiteData.TempPath.Dispose();

            ReportMessage(string.Format("{0} => Data Extraction Complete.", DateTime.Now));
            return importData;
        }

        #endregion

        private void ExtractAdditionalPackageInfo(IImportData importData, ExeType packageType)
        {
            // Only IA_Exe has an extra step; every other type falls through to nothing.
            switch (packageType)
            {
                case ExeType.IA_Exe:
                    ExtractIAExeDetails(importData);
                    break;
                default:
                    break;
            }
        }

        private string GetAttributeValue(XElement item,string attributeName)
        {
            // Looks through the grandchildren of item for the first element whose first attribute
            // equals attributeName and returns its text; callers test CheckNodeExists first
            // because FirstOrDefault yields null when nothing matches.
            return item.Elements().Elements().Where(x => x.FirstAttribute.Value == attributeName).FirstOrDefault().Value.ToString();
        }

        private bool CheckNodeExists(XElement item, string attributeName)
        {
            // Same search predicate as GetAttributeValue, used as its existence guard.
            return item.Elements().Elements().Where(x => x.FirstAttribute.Value == attributeName).FirstOrDefault() != null;
        }

        /// <summary>
        /// Reads the InstallScript.iap_xml file that child-package extraction left under ExecuteZip
        /// in the suite temp folder and stores the installer and product details found there.
        /// </summary>
        private void ExtractIAExeDetails(IImportData importData)
        {
            Dictionary<string, object> IAInstallerProperties = new Dictionary<string, object>();
            try
            {
                if (File.Exists(importData.SuiteData.TempPath + @"\ExecuteZip\InstallScript.iap_xml"))
                {
                    XDocument doc = XDocument.Load(importData.SuiteData.TempPath + @"\ExecuteZip\InstallScript.iap_xml");

                    // The version is built from every attribute value of versionID joined with
                    // dots in document order, so attributes with values 5, 0 and 1 give "5.0.1".
                    var ExeVersion = doc.Root.Element("essentialScriptInfo").Element("versionID");
                    IAInstallerProperties.Add("IAExeVersion",string.Join(".", ExeVersion.Attributes().Select(x => x.Value)));

                    // Only the children of the first object element under installationObjects are
                    // scanned.
                    foreach (XElement item in doc.Root.Element("installationObjects").Element("object").Elements())
                    {
                        if (item.FirstAttribute.Value == "installerInfoData")
                        {
                            // Each field falls back to an empty string when its node is absent;
                            // the product name fills both ProductName and DisplayedProductName.
                            importData.ProductName = importData.DisplayedProductName = CheckNodeExists(item, "productName") ? GetAttributeValue(item, "productName") : string.Empty;
                            importData.ProductCode = CheckNodeExists(item, "productID") ? GetAttributeValue(item, "productID") : string.Empty;
                            importData.UpgradeCode = CheckNodeExists(item, "upgradeCode") ? GetAttributeValue(item, "upgradeCode") : string.Empty;
                            importData.ProductVersion = CheckNodeExists(item, "productVersion") ? GetAttributeValue(item, "productVersion") : string.Empty;
                            // Dictionary.Add throws on a repeated key, so a second
                            // installerInfoData item raises ArgumentException; the catch below
                            // then logs it and no catalog row is written.
                            IAInstallerProperties.Add("ProductDescription", CheckNodeExists(item, "productDescription") ? GetAttributeValue(item, "productDescription") : string.Empty);
                            IAInstallerProperties.Add("VendorName", CheckNodeExists(item, "vendorName") ? GetAttributeValue(item, "vendorName") : string.Empty);
                            IAInstallerProperties.Add("SupportURL", CheckNodeExists(item, "supportURL") ? GetAttributeValue(item, "supportURL") : string.Empty);
                            IAInstallerProperties.Add("License", CheckNodeExists(item, "license") ? GetAttributeValue(item, "license") : string.Empty);
                            IAInstallerProperties.Add("Copyright", CheckNodeExists(item, "copyright") ? GetAttributeValue(item, "copyright") : string.Empty);
                            IAInstallerProperties.Add("InstallerName", CheckNodeExists(item, "installerName") ? GetAttributeValue(item, "installerName") : string.Empty);
                            IAInstallerProperties.Add("ProductURL", CheckNodeExists(item, "productURL") ? GetAttributeValue(item, "productURL") : string.Empty);
                        }
                        // The scan stops at the icon-name item, so installer info placed after it
                        // is never read.
                        if (item.FirstAttribute.Value == "installerIconImageName")
                        {
                            IAInstallerProperties.Add("InstallerIconImageName", item.Value);
                            // Ends the loop once the icon name has been taken.
                            break;
                        }
                    }

                    // Reached only when the whole file parsed without an exception.
                    importData.AddToCatalog("csExeInstallAnywhereInfo", IAInstallerProperties, true);
                    ReportMessage("\tSuccessfully parsed Installscript.iap_xml file");
                }
                else
                {
                    ReportMessage("\tInstallscript.iap_xml not available in temp location");
                }
            }
            catch (Exception  ex)
            {
                // Parse failures are logged and swallowed, so import continues without
                // InstallAnywhere details.
                Logging.logger.Error(string.Format("Failed to parse Installscript.iap_xml {0}", ex.Message));
            }
        }

        /// <summary>
        /// The order of the tests matters: the MSI wrapper check runs first, then the suite check,
        /// then the setup.ini check, and only an exe matching none of them is classified from its
        /// section headers. Each helper reports a match by returning 1.
        /// </summary>
        private void ExtractCustomExeDetails(IImportData importData, ref ExeType packageType, ASTempDirectory tempFolder)
        {
            if (ExeHelper.IsMsiExePackage(FileName) == 1)
            {
                packageType = ExeType.MSI_Exe;
                ExtractMsiExeInfo(importData, tempFolder);
            }
            else if (ExeHelper.IsSuiteExePackage(FileName) == 1)
            {
                packageType = ExeType.Suite_Exe;
                ExtractSuiteExeInfo(importData, tempFolder);
            }
            else if (ExeHelper.IsExePackage(FileName) == 1)
            {
                packageType = ExeType.IS_Exe;
                ExtractISExeInfo(importData, tempFolder);
            }
            else
            {
                // The neighbouring .ini file is read for any exe that reached this branch,
                // whatever type the headers give.
                packageType = GetExePackageType(FileName); //Logic written based on the the header pattern
                ExtractIniFileInfo(importData);
            }

            // ExtractWiseExeInfo is reachable only through the header-based branch, since the
            // earlier branches never set Wise_Exe.
            if (packageType == ExeType.Wise_Exe)
            {
                ExtractWiseExeInfo(importData, tempFolder);
            }
        }

        /// <summary>
        /// Walks the section headers in file order, looking only at sections named in keyWords.
        /// .wixburn and .WISE decide the type by name alone, while the other sections have their
        /// raw bytes searched for the keywords put into a trie. The first section that yields a
        /// type other than Unknown ends the walk: a .data section without a match lets a later
        /// .rsrc match decide.
        /// </summary>
        private ExeType GetExePackageType(string fileName)
        {
            ExeType exeType = ExeType.Unknown;
            // Names must match exactly, case included; they are compared after trimming the NUL
            // padding of the fixed-width PE section name.
            List<string> keyWords = new List<string> { ".wixburn", ".WISE", ".data", ".rdata", ".rsrc", "DATA", ".ndata" };
            string WiseKeyword = "wise0132.dll";
            try
            {
                PeHeaderReader reader = new PeHeaderReader(fileName);
                if (reader.IsPEHeaderValid && reader.IsExecutableImage)
                {
                    // One read-only stream is shared by every section read of this walk.
                    using (FileStream peFile = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        foreach (PeHeaderReader.IMAGE_SECTION_HEADER header in reader.ImageSectionHeaders)
                        {
                            string processingHeaderName = header.Section.Trim('\0');
                            if (keyWords.Contains(processingHeaderName))
                            {
                                switch (processingHeaderName)
                                {
                                    case ".wixburn":
                                        exeType = ExeType.WiX_Exe;
                                        break;
                                    case ".WISE":
                                        exeType = ExeType.Wise_Exe;
                                        // A .WISE section also turns off child-package extraction
                                        // for this plugin instance.
                                        IsPackageExtractable = false;
                                        break;
                                    case ".data":
                                        Trie dataTrie = new Trie();
                                        dataTrie.Insert(WiseKeyword, "WiseScript Installer");
                                        exeType = ProcessSectionHeaderData(header, reader, peFile, dataTrie);
                                        break;
                                    case ".ndata":
                                        Trie ndataTrie = new Trie();
                                        ndataTrie.Insert("nullsoft", "Nullsoft Installer");
                                        ndataTrie.Insert("nsis", "Nullsoft Installer");
                                        exeType = ProcessSectionHeaderData(header, reader, peFile, ndataTrie);
                                        break;
                                    case ".rdata":
                                        Trie rdataTrie = new Trie();
                                        rdataTrie.Insert("installscript", "InstallScript Installer");
                                        rdataTrie.Insert("installshield", "InstallShield Installer");
                                        rdataTrie.Insert("advanced installer", "Advanced Installer");
                                        rdataTrie.Insert(WiseKeyword, "WiseScript Installer");
                                        exeType = ProcessSectionHeaderData(header, reader, peFile, rdataTrie);
                                        break;
                                    case ".rsrc":
                                        Trie rsrcTrie = new Trie();
                                        rsrcTrie.Insert("installanywhere", "InstallAnywhere Installer");
                                        rsrcTrie.Insert(WiseKeyword, "WiseScript Installer");
                                        exeType = ProcessSectionHeaderData(header, reader, peFile, rsrcTrie);
                                        break;
                                    case "DATA":
                                        Trie DATATrie = new Trie();
                                        DATATrie.Insert("inno setup", "Inno Setup Installer");
                                        exeType = ProcessSectionHeaderData(header, reader, peFile, DATATrie);
                                        break;
                                    default:
                                        break;
                                }
                                // First non-Unknown result wins; an Unknown result lets the walk
                                // move on to later sections.
                                if (exeType != ExeType.Unknown)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logging.logger.Error(string.Format("Unable to Identify the exe type. {0}",ex));
                // Any failure, including an unreadable file, is logged and turns into Unknown, so
                // classification itself never throws.
                return ExeType.Unknown;
            }
            return exeType;
        }

        /// <summary>
        /// Maps the section's virtual address to a file offset, reads SizeOfRawData bytes (or
        /// VirtualSize when the raw size is zero), decodes them and looks for trie keywords. The
        /// text the trie returns is turned into an ExeType through the enum descriptions, so every
        /// value inserted into a trie must equal an ExeType description exactly; anything else
        /// yields Unknown.
        /// </summary>
        private ExeType ProcessSectionHeaderData(PeHeaderReader.IMAGE_SECTION_HEADER header, PeHeaderReader reader, FileStream stream, Trie keywords)
        {
            ExeType exeType = ExeType.Unknown;
            try
            {
                uint FileOffset = reader.VirtualAddressToFileOffset(header.VirtualAddress);
                uint sizeOfRawDataForHeader = header.SizeOfRawData > 0 ? header.SizeOfRawData : header.VirtualSize;
                string headerData = GetHeaderData((int)sizeOfRawDataForHeader, FileOffset, stream);
                if(!string.IsNullOrEmpty(headerData))
                    exeType =  keywords.Search(headerData).GetEnumFromDescription<ExeType>(ExeType.Unknown);
            }
            catch (Exception ex)
            {
                // Read or mapping errors are logged and give Unknown for this section only.
                Logging.logger.Error(ex.Message);
                return exeType;
            }
            return exeType;
        }

        /// <summary>
        /// Reads a block of the file as text from an absolute offset; buffer bytes that the single
        /// Read call does not fill stay zero.
        /// </summary>
        private string GetHeaderData(int sizeOfRawData, long offset, FileStream stream)
        {
            Byte[] buffer = new byte[sizeOfRawData];
            stream.Seek(offset, SeekOrigin.Begin);
            stream.Read(buffer, 0, sizeOfRawData);
            // Decoding binary data as UTF-8 turns invalid sequences into replacement characters,
            // while ASCII keyword text survives for the trie search.
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Extracts Product Version, Product Name, Displayed Product Name, Manufacturer and Comments
        /// from the setup.xml embedded in the suite exe.
        /// </summary>
        private bool ExtractSuiteExeInfo(IImportData importData, ASTempDirectory temppath)
        {
            // A return of 0 means setup.xml could not be unpacked; the caller's temp folder is
            // disposed here before returning false.
            if (ExeHelper.UnpackFileFromSuiteExe(FileName, "setup.xml", temppath) == 0)
            {
                temppath.Dispose();
                return false;
            }

            string containingFile = Path.Combine(temppath, "setup.xml");

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(containingFile);
                XmlNamespaceManager context = new XmlNamespaceManager(doc.NameTable);
                // The prefix must be registered before the XPath queries below can select
                // namespaced elements.
                context.AddNamespace("ishield", "installshield/2014/bootstrap");
                // If there is no ARPInfo element, SelectSingleNode returns null and the loop
                // throws; the catch returns false and leaves setup.xml in place.
                foreach(XmlNode node in doc.SelectSingleNode("//ishield:ARPInfo", context).ChildNodes)
                {
                    // Each child name gets a suffix test against these words in turn, and the
                    // first matching branch wins.
                    if(StringExtensions.EndsWithIgnoreCase("Version", node.Name))
                    {
                        importData.ProductVersion = node.InnerText;
                    }
                    else if(StringExtensions.EndsWithIgnoreCase("DisplayName", node.Name))
                    {
                        importData.ProductName = importData.DisplayedProductName = node.InnerText;
                    }
                    else if(StringExtensions.EndsWithIgnoreCase("Publisher", node.Name))
                    {
                        // The Publisher and Comments nodes hold the name of another element rather
                        // than the value; that element is looked up anywhere in the document, and
                        // the field is left unchanged when it is missing.
                        var valueNode = doc.SelectSingleNode("//ishield:" + node.InnerText, context);
                        if (valueNode != null)
                        {
                            importData.Manufacturer = valueNode.InnerText;
                        }
                    }
                    else if(StringExtensions.EndsWithIgnoreCase("Comments", node.Name))
                    {
                        var valueNode = doc.SelectSingleNode("//ishield:" + node.InnerText, context);
                        if (valueNode != null)
                        {
                            importData.Comments = valueNode.InnerText;
                        }
                    }
                }
                // Clean-up happens only on success; failures return false without deleting the
                // file.
                File.Delete(containingFile);
                temppath.Dispose();
                return true;
            }
            catch(Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Extracts Product Version, Product Name, Displayed Product Name and Manufacturer from the Wise script
        /// embedded in the exe, falling back to the exe's file version.
        /// </summary>
        private bool ExtractWiseExeInfo(IImportData importData, ASTempDirectory temppath)
        {
            // Records whether either script pass found a version; if neither did, the fallback at
            // the end uses the exe's own version resource.
            bool gotVersion = false;

            var szPath = new StringBuilder();
            // The capacity is set before the call so the native helper has room to write back the
            // path of the file it unpacked.
            szPath.Capacity = 333;

            // A nonzero return means the script was unpacked and szPath holds its location.
            if (ExeHelper.UnpackFileFromWiseExe(FileName, temppath, szPath) != 0)
            {
                try
                {
                    string text = File.ReadAllText(szPath.ToString());
                    int begin;
                    int end = -1;
                    // The global block runs from "item: Global" up to the next "item: " marker; if
                    // either marker is missing, none of its fields are read.
                    begin = text.IndexOf("item: Global");
                    if (begin != -1)
                    {
                        end = text.IndexOf("item: ", begin + 1);
                        if (end != -1)
                        {
                            string block = text.Substring(begin, end - begin);

                            // A value runs from just after the key to the end of its line and is
                            // trimmed, so "Version File=2.1\r\n" gives "2.1"; a value on the last
                            // line with no newline makes Substring throw, and the catch then skips
                            // the remaining parsing.
                            begin = block.IndexOf("Version File=");
                            if (begin != -1)
                            {
                                begin = begin + "Version File=".Length;
                                end = block.IndexOf('\n', begin);
                                importData.ProductVersion = block.Substring(begin, end - begin).Trim();
                                gotVersion = true;
                            }
                            begin = block.IndexOf("Title=");
                            if (begin != -1)
                            {
                                begin = begin + "Title=".Length;
                                end = block.IndexOf('\n', begin);
                                string title = block.Substring(begin, end - begin).Trim();
                                // Everything from " Installation" onward is cut, so a title "Foo
                                // Installation" becomes "Foo".
                                begin = title.IndexOf(" Installation");
                                if (begin != -1)
                                {
                                    title = title.Substring(0, begin);
                                }
                                importData.ProductName = importData.DisplayedProductName = title;
                            }
                            begin = block.IndexOf("Version Company=");
                            if (begin != -1)
                            {
                                begin = begin + "Version Company=".Length;
                                end = block.IndexOf('\n', begin);
                                importData.Manufacturer = block.Substring(begin, end - begin).Trim();
                            }
                        }
                    }

                    // A registry entry is written as "New Value=" before "Value Name=", so the
                    // version is the text between the last "New Value=" ahead of the marker and
                    // the marker itself; "New Value=3.0\r\n Value Name=DisplayVersion" gives
                    // "3.0", overriding any version from the global block.
                    begin = text.IndexOf("Value Name=DisplayVersion");
                    if (begin != -1)
                    {
                        end = text.LastIndexOf("New Value=", begin);
                        if (end != -1)
                        {
                            end = end + "New Value=".Length;
                            importData.ProductVersion = text.Substring(end, begin - end).Trim();
                            gotVersion = true;
                        }
                    }

                    // The publisher is found the same way and overrides the company taken from the
                    // global block.
                    begin = text.IndexOf("Value Name=Publisher");
                    if (begin != -1)
                    {
                        end = text.LastIndexOf("New Value=", begin);
                        if (end != -1)
                        {
                            end = end + "New Value=".Length;
                            importData.Manufacturer = text.Substring(end, begin - end).Trim();
                        }
                    }

                    // Keeps the displayed name equal to ProductName after all the overrides above.
                    importData.DisplayedProductName = importData.ProductName;

                    // Deleted only when the whole pass succeeded.
                    File.Delete(szPath.ToString());
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // Second pass: the exe is opened as an archive and SETUP.WSE is extracted into the
                // same temp folder, so this pass can run even when the native unpack failed.
                using (ArchiveFile archive = new ArchiveFile(FileName, null, 0, false))
                {
                    var items = new List<string>();
                    items.Add("SETUP.WSE");
                    archive.ExtractItems(items, temppath);

                    string containingFile = Path.Combine(temppath, "SETUP.WSE");
                    string text = File.ReadAllText(containingFile);
                    int begin = 0;
                    int end = -1;

                    // Every "item: Set Variable" block is checked, and a later APPTITLE assignment
                    // overwrites an earlier one, so the last one wins; ++begin moves past the
                    // current match so the search always advances.
                    while ((begin = text.IndexOf("item: Set Variable", begin)) != -1)
                    {
                        end = text.IndexOf("item: ", begin + 1);
                        // A Set Variable block with no following "item: " marker is skipped.
                        if (end != -1)
                        {
                            string block = text.Substring(begin, end - begin);
                            int index = 0;
                            if ((index = block.IndexOf("Variable=APPTITLE")) != -1)
                            {
                                // The first "Value=" anywhere in the block is used, read up to the
                                // end of its line.
                                if ((index = block.IndexOf("Value=")) != -1)
                                {
                                    index += "Value=".Length;
                                    end = block.IndexOf('\n', index);
                                    importData.ProductName = importData.DisplayedProductName = block.Substring(index, end - index).Trim();
                                }
                            }
                        }
                        ++begin;
                    }

                    File.Delete(containingFile);
                }
            }
            catch (Exception)
            {
            }

            // Fallback order: the FileVersion string, trimmed; otherwise the four numeric parts
            // when the major part is nonzero, such as 1.2.3.4. If neither applies, ProductVersion
            // keeps whatever it held before.
            if (!gotVersion)
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(FileName);
                // If we haven't been able to get the version from the Wise, use the version of the EXE.
                if (!string.IsNullOrEmpty(versionInfo.FileVersion))
                {
                    importData.ProductVersion = versionInfo.FileVersion;
                    importData.ProductVersion = importData.ProductVersion.Trim();
                }
                else if (versionInfo.FileMajorPart != 0)
                {
                    importData.ProductVersion = string.Format("{0}.{1}.{2}.{3}", versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);
                }
            }

            // Returns true whatever the passes found, since their failures are swallowed.
            return true;
        }

        /// <summary>
        /// Get Package Details from InstallShield exe file
        /// </summary>
        private bool ExtractISExeInfo(IImportData importData, ASTempDirectory temppath)
        {
            // A return of 0 means setup.ini could not be unpacked from the exe.
            if (ExeHelper.UnpackFileFromExe(FileName, "setup.ini", temppath) == 0)
            {
                return false;
            }

            string containingFile = Path.Combine(temppath, "setup.ini");
            IniFile iniFile = new IniFile(containingFile);

            if (iniFile.Exists())
            {
                ReportMessage("\tScanning ini file...");
                // CmdLine from the Startup section is combined with the exe name inside one pair
                // of quotes: for setup.exe and "/s" the stored value is "\"setup.exe /s\"".
                string installCommandLine = iniFile.Read("CmdLine", "Startup");
                if (!string.IsNullOrEmpty(installCommandLine))
                {
                    importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0} {1}\"", Path.GetFileName(FileName), installCommandLine), true);
                }
                // Braces are added around ProductGUID, so an absent value gives "{}".
                importData.ProductCode = "{" + iniFile.Read("ProductGUID", "Startup") + "}";
                importData.Manufacturer = iniFile.Read("CompanyName", "Startup");
                importData.ProductName = iniFile.Read("Product", "Startup");
                importData.DisplayedProductName = importData.ProductName;
                string language = iniFile.Read("Default", "Languages");
                if (!string.IsNullOrEmpty(language))
                {
                    // The first two characters are dropped and the rest is parsed as hex, so
                    // "0x0409" becomes 1033; a value that is not hex throws FormatException, which
                    // this method does not catch.
                    importData.ProductLanguage = Int32.Parse(language.Remove(0, 2), System.Globalization.NumberStyles.HexNumber);
                }
                ReportMessage("\tini file data extraction complete");
                try
                {
                    // A failed delete is ignored, since the data has already been read.
                    File.Delete(containingFile);
                }
                catch (Exception)
                {
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the embedded setup.ini to find the inner msi, then gets Package Code, Product Code, Upgrade Code, Manufacturer, Comments,
        /// bitness, Product Name, Displayed Product Name, Product Version and Product Language from it and processes its tables.
        /// </summary>
        /// <param name="temppath">temporary location for iniFile on disk</param>
        private bool ExtractMsiExeInfo(IImportData importData, ASTempDirectory temppath)
        {
            // The wrapper's setup.ini names the inner MSI, which is unpacked next and read through
            // the Windows Installer database API.
            if (ExeHelper.UnpackFileFromMsiExe(FileName, "setup.ini", temppath) == 0)
            {
                return false;
            }

            string containingFile = Path.Combine(temppath, "setup.ini");
            IniFile iniFile = new IniFile(containingFile);

            if (iniFile.Exists())
            {
                ReportMessage("\tScanning ini file...");
                string innerPackage = iniFile.Read("PackageName", "Startup");
                if (!string.IsNullOrEmpty(innerPackage))
                {
                    string msifilePath = Path.Combine(temppath, innerPackage);
                    // Rejects a package name that resolves outside the temp folder, such as
                    // "..\x.msi", before anything is unpacked under that name.
                    if (!IsPathInsideFolder(msifilePath, temppath))
                    {
                        ReportMessage(String.Format("\tInvalid package name {0} in ini file", innerPackage));
                        return false;
                    }

                    if (ExeHelper.UnpackFileFromMsiExe(FileName, innerPackage, temppath) == 0)
                    {
                        return false;
                    }

                    // The database is opened read-only, and DeleteOnClose removes the extracted
                    // .msi when the package is disposed at the end of the using block.
                    using (InstallPackage package = new InstallPackage(msifilePath, DatabaseOpenMode.ReadOnly))
                    {
                        package.DeleteOnClose(msifilePath);

                        package.Message += delegate(string s, object[] args)
                        {
                            // Package messages are forwarded, tab-indented, to the import progress
                            // log.
                            ReportMessage("\t" + s, args);
                        };

                        ReportMessage("\tPopulating base MSI properties");

                        // In a Windows Installer package the Revision Number summary property
                        // holds the package code.
                        importData.PackageCode = package.SummaryInfo.RevisionNumber;
                        importData.ProductCode = package.Property["ProductCode"];
                        importData.UpgradeCode = package.Property["UpgradeCode"];
                        importData.Manufacturer = package.Property["Manufacturer"];
                        importData.Comments = package.SummaryInfo.Comments;
                        // Stored as the text "True" or "False" from IsMsi64Bit.
                        importData.ImportProperties.Add("Is64Bit", IsMsi64Bit(package).ToString());

                        importData.ProductName = package.Property["ProductName"];
                        importData.DisplayedProductName = importData.ProductName;

                        importData.ProductVersion = package.Property["ProductVersion"];

                        int productLanguage;
                        // A missing or non-numeric ProductLanguage gives 0.
                        importData.ProductLanguage = productLanguage = int.TryParse(package.Property["ProductLanguage"], out productLanguage) ? productLanguage : 0;

                        AddPackagePropertiesTable(importData);

                        // If ISProductConfigurationInstanceProperty is not removed, then many directories are created in cstblDirecotry.
                        try
                        {
                            package.Execute("DROP TABLE ISProductConfigurationInstanceProperty");
                        }
                        catch
                        {
                        }
                        MsiDirectoryParser dirParser = new MsiDirectoryParser();
                        // Tables are processed after the table drop above, so ProcessPackageTables
                        // never sees ISProductConfigurationInstanceProperty.
                        ProcessPackageTables(importData, LoadKnownTableMappings(), package, dirParser);
                    }


                    ReportMessage("\tini file data extraction complete");
                    try
                    {
                        // A failed delete is ignored.
                        File.Delete(containingFile);
                    }
                    catch (Exception)
                    {
                    }

                    return true;
                }
            }

            // Reached when setup.ini is missing or has no PackageName.
            return false;
        }


        /// <summary>
        /// Both paths are normalised, and the folder is given exactly one trailing separator so a
        /// sibling such as "C:\T2\x.msi" does not pass for folder "C:\T". The comparison ignores
        /// case, and "C:\T\..\x.msi" resolves to "C:\x.msi" and is rejected.
        /// </summary>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Set bit level property of msi
        /// </summary>
        /// <param name="package">instance of installpackage</param>
        /// <returns>true if the template is for 64 bit msi, otheriwse false</returns>
        private bool IsMsi64Bit(InstallPackage package)
        {
            // The Template summary property lists the platform before the languages.
            string template = package.SummaryInfo.Template;

            if (string.IsNullOrEmpty(template))
                return false;

            // Any of the three platform tokens counts as 64-bit: "x64;1033" gives true and
            // "Intel;1033" gives false.
            return (template.Contains("Intel64") || template.Contains("x64") || template.Contains("AMD64"));
        }

        /// <summary>
        /// For Legacy MSI Package (.MSI or/and .EXE) - Get the Package type, Package Code, Product Code and Upgrade Code from the .ini file.
        /// </summary>
        private bool ExtractIniFileInfo(IImportData importData)
        {
            // The ini file sits beside the exe with the same base name: C:\pkg\setup.exe is paired
            // with C:\pkg\setup.ini.
            FileInfo iniFileInfo = new FileInfo(Path.ChangeExtension(FileName, ".ini"));

            IniFile iniFile = new IniFile(iniFileInfo.FullName.ToString());

            if (!iniFile.Exists())
            {
                return false;
            }

            ReportMessage("\tScanning ini file...");
            string installCommandLine = iniFile.Read("CmdLine", "Startup");
            if (!string.IsNullOrEmpty(installCommandLine))
            {
                importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0} {1}\"", Path.GetFileName(FileName), installCommandLine), true);
            }
            // The Type property is set whenever the ini file exists, whatever its contents.
            importData.SetImportProperty("Type", "InstallShield MSI Installer", true);

            // The three codes always overwrite earlier values, even with empty strings when the
            // keys are absent.
            importData.PackageCode = iniFile.Read("PackageCode", "Startup");
            importData.ProductCode = iniFile.Read("ProductCode", "Startup");
            importData.UpgradeCode = iniFile.Read("UpgradeCode", "Startup");
            // Name and version from the ini only fill fields still empty after the earlier
            // extraction.
            importData.DisplayedProductName = string.IsNullOrEmpty(importData.DisplayedProductName) ? iniFile.Read("Product", "Startup") : importData.DisplayedProductName;
            importData.ProductVersion = string.IsNullOrEmpty(importData.ProductVersion) ? iniFile.Read("ProductVersion", "Startup") : importData.ProductVersion;
            ReportMessage("\tini file data extraction complete");

            return true;
        }

        private void AddSuitePackages(ExeType packageType, IImportData importData)
        {
            // Children are registered only when the flag allows it and the helper reports success;
            // every .msi found at any depth becomes a SuitePackage carrying just its path, with
            // the other constructor arguments given as empty strings and fixed numbers. On failure
            // SuitePackages is left unchanged.
            if (IsPackageExtractable && ExeHelper.ExtractSuitPackageFiles(importData.FileName, importData.SuiteData.TempPath, packageType))
            {
                string[] packages = Directory.GetFiles(importData.SuiteData.TempPath, "*.msi", SearchOption.AllDirectories);
                importData.SuitePackages = new List<SuitePackage>();
                foreach (string package in packages)
                {
                    importData.SuitePackages.Add(new SuitePackage(string.Empty, string.Empty, string.Empty, package, -1, 0, -1));
                }
            }
            else
            {
                ReportMessage(String.Format("\tUnable to extract child packages from {0}", importData.FileName));
            }
        }

        /// <summary>
        /// Applies a fixed switch pattern for the detected type; for setup.exe with IS_Exe the
        /// lines are "\"setup.exe\" /s" and "\"setup.exe\" /x". Some uninstall values hold only
        /// switches without the exe name. Unknown sets nothing and only logs a notice, and any type
        /// without a case also sets nothing.
        /// </summary>
        private void SetCommandlineSwitches(ExeType packageType, IImportData importData)
        {
            ReportMessage("\tProcessing package to fetch default command line arguments...");

            switch (packageType)
            {
                case ExeType.Wise_Exe:
                    {
                        importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0}\" /s", Path.GetFileName(FileName)), false);
                        importData.SetImportProperty(UNINSTALLCMDLINE, " /s", false);
                    }
                    break;

                case ExeType.Unknown:
                    {
                        string MessteToLog = "\tDue to the nature of this vendor setup, a silent command line argument cannot be suggested.";
                        Logging.logger.Info(MessteToLog);
                        ReportMessage(MessteToLog);
                        break;
                    }

                case ExeType.MSI_Exe:
                    {
                        // The inner quotes are part of the stored text: for setup.exe the install
                        // line is "setup.exe" /s /v" /qb", the quoted /qb being a separate quoted
                        // fragment after /v.
                        importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0}\" /s /v\" /qb\"",Path.GetFileName(FileName)), false);
                        importData.SetImportProperty(UNINSTALLCMDLINE, string.Format("\"{0}\" /s /x /v\" /qb\"", Path.GetFileName(FileName)), false);
                    }
                    break;

                case ExeType.IS_Exe:
                    {
                        importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0}\" /s", Path.GetFileName(FileName)), false);
                        importData.SetImportProperty(UNINSTALLCMDLINE, string.Format("\"{0}\" /x", Path.GetFileName(FileName)), false);
                    }
                    break;

                case ExeType.IA_Exe:
                    {
                        importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0}\" -i silent", Path.GetFileName(FileName)), false);
                        importData.SetImportProperty(UNINSTALLCMDLINE, " -i silent", false);
                    }
                    break;

                case ExeType.Suite_Exe:
                    {
                        importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0}\" /silent", Path.GetFileName(FileName)), false);
                        importData.SetImportProperty(UNINSTALLCMDLINE, string.Format("\"{0}\" /silent -remove", Path.GetFileName(FileName)), false);
                    }
                    break;

                case ExeType.NetFX_Exe:
                    {
                        importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0}\" /i /quiet /norestart", Path.GetFileName(FileName)), false);
                        importData.SetImportProperty(UNINSTALLCMDLINE, string.Format("\"{0}\" /x /quiet /norestart", Path.GetFileName(FileName)), false);
                    }
                    break;

                case ExeType.Generic_Exe:
                    {
                        importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0}\" /S",Path.GetFileName(FileName)), false);
                        importData.SetImportProperty(UNINSTALLCMDLINE, " /S", false);
                    }
                    break;

                case ExeType.NSIS_Exe:
                    {
                        importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0}\" /verysilent /norestart", Path.GetFileName(FileName)), false);
                        importData.SetImportProperty(UNINSTALLCMDLINE, " /verysilent /norestart", false);
                    }
                    break;

                case ExeType.WiX_Exe:
                    {
                        importData.SetImportProperty(INSTALLCMDLINE, string.Format("\"{0}\" -s -norestart",Path.GetFileName(FileName)), false);
                        importData.SetImportProperty(UNINSTALLCMDLINE, string.Format("\"{0}\" -uninstall -s -norestart",Path.GetFileName(FileName)), false);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Searches the suite temp folder, at every depth, once for each of five extensions. Each
        /// valid PE file gets its own row through FillPeHeaderInformation, and the capability flags
        /// of all of them are ORed into one cstblPESummary row.
        /// </summary>
        protected void ExtractFileSummaryInformation(IImportData importData)
        {
            string[] extensions = new string[] { "exe", "com", "sys", "dll", "ocx" };

            // The query is lazy, so Count and the loop below each repeat the directory search.
            IEnumerable<string> fileNames = extensions.Select(x => "*." + x).SelectMany(x => Directory.GetFiles(importData.SuiteData.TempPath, x, SearchOption.AllDirectories));
            // No matching files means no summary row is written at all.
            if (fileNames.Count() <= 0)
                return;
            bool Has16BitFile = false, Has32BitFile = false, Has64BitFile = false, HasDriver = false, UsesDotNet = false, HasSelfRegisterFile = false, HasTSAwareFile = false;
            int pkgRowId = 0;
            foreach (string file in fileNames)
            {
                if (File.Exists(file))
                {
                    PeHeaderReader peHeaderReader = new PeHeaderReader(file);
                    if (peHeaderReader.IsPEHeaderValid)
                    {
                        // pkgRowId advances only for valid PE files, so their rows are numbered 1,
                        // 2, 3 in enumeration order.
                        string TableInformation = peHeaderReader.FillPeHeaderInformation(file, ++pkgRowId, importData);
                        if (TableInformation.Length > 0)
                        {
                            ReportMessage(TableInformation);
                        }

                        Has16BitFile |= peHeaderReader.Is16Bit;
                        Has32BitFile |= peHeaderReader.Is32Bit;
                        Has64BitFile |= peHeaderReader.Is64Bit;
                        UsesDotNet |= peHeaderReader.Is64Bit;
                        HasDriver |= peHeaderReader.IsDriver;
                        HasSelfRegisterFile |= peHeaderReader.IsSelfRegistering;
                        HasTSAwareFile |= peHeaderReader.IsTSAware;
                    }
                }
            }

            Dictionary<string, object> colValues = new Dictionary<string, object>();

            // The summary row uses -1 in place of a file row id.
            colValues.Add("PkgRowId_", -1);
            colValues.Add("Has16BitFile", ((Has16BitFile) ? 1 : 0));
            colValues.Add("Has32BitFile", ((Has32BitFile) ? 1 : 0));
            colValues.Add("Has64BitFile", ((Has64BitFile) ? 1 : 0));
            colValues.Add("HasDriver", ((HasDriver) ? 1 : 0));
            colValues.Add("UsesDotNET", ((UsesDotNet) ? 1 : 0));
            colValues.Add("HasTSAwareFile", ((HasTSAwareFile) ? 1 : 0));
            colValues.Add("HasSelfRegisteringFile", ((HasSelfRegisterFile) ? 1 : 0));
            colValues.Add("Deleted", 0);

            importData.AddToCatalog("cstblPESummary", colValues, true);
        }

        #region ISupportPluginUpgrade Methods
        
        /// <summary>
        /// Gets a list of custom tables to pass to UpgradePackage
        /// </summary>
        public IEnumerable<string> GetCustomTablesForUpgrade()
        {
            // The tables passed to UpgradePackage; unlike CustomDataForImport this list includes
            // ASCMPackageData, which the refresh path reads.
            return new List<string>() { "cstblPEApplicationData", "cstblPEDriverData", "ASCMPackageJavaSummary", "ASCMPackageData" };
        }

        /// <summary>
        /// Only the major part of the stored version is compared: "5.9" needs a reimport while
        /// "6.0" or "7.0" needs nothing. A null or malformed string makes the Version constructor
        /// throw.
        /// </summary>
        public PluginUpgradeType IsPluginUpgradeRequired(string currentVersion)
        {
            Version importedVersion = new Version(currentVersion);
            Version currentPluginVersion = new Version(this.PluginVersion);
            if (importedVersion.Major < 6)  
            {
                return PluginUpgradeType.ReimportRequired;
            }
            else
            {
                return PluginUpgradeType.None;
            }
        }

        /// <summary>
        /// A refresh only recomputes command lines from the stored package type. Any other update
        /// type reruns classification, child extraction and the file summaries, but it skips the PE
        /// checks, the icon, the setup-file listing and the final SetCommandlineSwitches call that
        /// Import performs.
        /// </summary>
        public IImportData UpgradePackage(IActionData actionData, IImportData importData, string updateType)
        {
            InitAction(actionData);
            importData.PkgType = (int)PackageType.eptEXE;

            if (updateType == ASPackageUpdateType.RefreshPackage.ToString())
            {
                // The stored type is read back from the ASCMPackageData row whose StorageName is
                // csExePackageType, using the description Import wrote into EntityValue.
                IEnumerable<ICustomStorage> customData = importData.Catalog.Where(props => props.StorageName.Equals("ASCMPackageData", StringComparison.OrdinalIgnoreCase));
                if (customData.Any())
                {
                    var packageTypeRow = customData.FirstOrDefault().Rows.FirstOrDefault(x => x["StorageName"].Equals("csExePackageType"));
                    if (packageTypeRow != null)
                    {
                        // A description that no longer matches any ExeType gives Unknown, which
                        // only logs a notice and sets no switches.
                        ExeType exeType = packageTypeRow["EntityValue"].ToString().GetEnumFromDescription<ExeType>(ExeType.Unknown);
                        SetCommandlineSwitches(exeType, importData);
                    }
                }

                // The refresh path creates no temp folders and returns the same importData.
                return importData;
            }
           

            ASTempDirectory tempFolder = new ASTempDirectory();

            ExeType packageType = ExeType.Unknown;
            ExtractCustomExeDetails(importData, ref packageType, tempFolder);

            #region Import Custom Data

            Dictionary<string, object> exePackageTypeValues = new Dictionary<string, object>();
            exePackageTypeValues.Add("ExePackageType", packageType.GetEnumDescription());

            importData.AddToCatalog("csExePackageType", exePackageTypeValues, true);

            #endregion

            #region setup.exe processing

            // Released right after classification, since the remaining steps work in
            // SuiteData.TempPath.
            tempFolder.Dispose();

            #endregion

            importData.SuiteData.TempPath = new ASTempDirectory();
            ReportMessage("\tExtracting files from the package");
            AddSuitePackages(packageType, importData);

            ExtractAdditionalPackageInfo(importData, packageType);

            ExtractFileSummaryInformation(importData);
            ExtractJavaSummaryInformation(importData, importData.SuiteData.TempPath);

            // Same lifetime rule as in Import: the folder survives when child packages were found
            // or when SuitePackages stayed null.
            if (importData.SuitePackages?.Count <= 0)
                importData.SuiteData.TempPath.Dispose();

            return importData;
        }
        #endregion
    }
}
