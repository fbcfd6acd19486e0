/*
 * Reads macOS installer packages for cataloging: it parses the package's Distribution XML to find
 * the root app and the bundled packages, extracts archives and nested Payload files through the
 * 7-Zip wrapper, and reads bundle metadata from the property lists it finds. A typical path
 * extracts the package, locates Distribution with TryGetDistributionFile, picks the root app with
 * GetDistributedRootApp or GetAppsByPriority, then pulls plists with ExtractFilesByType or
 * GetRootAppPlists and reads them with GetPlistPackageInformation. Suites reuse that chain per
 * bundled package through AddSuiteAppsToCatalog and FillSuitePackageData. The only instance state
 * is the reporting callback, which is used for progress and warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using AdminStudio7zLib;

namespace AdminStudio.Utilities.PluginHelpers
{
    public class MacAppHelper
    {
          
        /// <summary>
        /// Called without a null check wherever progress or warnings are reported, so the
        /// constructor argument must not be null.
        /// </summary>
        private ReportMessageDelegate _reportMessage;

        private const string labelPList = "PLIST";
        /// <summary>
        /// Matched in three ways: case-sensitively as a substring of archive item names,
        /// case-insensitively in GetPayloadFiles, and as a case-sensitive suffix in GetPayloadFile.
        /// </summary>
        private const string labelPayload = "Payload";
        /// <summary>
        /// Compared with the result of Path.GetExtension, which includes the leading dot, so the
        /// comparison is exact and case-sensitive.
        /// </summary>
        private const string labelExtnPlist = ".plist";
        private const string labelExtnIcns = ".icns";

        public delegate void ReportMessageDelegate(string text, MessageType messageType);

        public MacAppHelper(ReportMessageDelegate reportMessage)
        {
            _reportMessage = reportMessage;
        }

        #region Distribution

        /// <summary>
        /// The pattern has no wildcard, so only a top-level file named exactly "Distribution"
        /// matches. Returns true when one is found, and false with file set to null otherwise.
        /// </summary>
        public bool TryGetDistributionFile(string targetDirectory, out string file)
        {
            // Get the true distribution file exists in the package
            var files = (Directory.GetFiles(targetDirectory, "Distribution", SearchOption.TopDirectoryOnly));

            // A package can be having more than one distribution file.
            file = files.FirstOrDefault();
            return files != null && files.Count() > 0;
        }

        /// <summary>
        /// Returns a single-entry dictionary that holds the whole Distribution text under the key
        /// "Distribution".
        /// </summary>
        public Dictionary<string, object> GetDistribution(string file)
        {
            var additionals = new Dictionary<string, object>();
            using (var sr = new StreamReader(file))
            {
                additionals.Add("Distribution", sr.ReadToEnd());
            }
            return additionals;
        }

        /// <summary>
        /// Walks the choices-outline lines in document order and returns the first non-empty result
        /// from GetPackageRef. For each line, its child lines are tried before the line itself, so
        /// for a line "a" that contains line "b", "b" is resolved first. Returns an empty string
        /// when there is no choices-outline or no line resolves.
        /// </summary>
        public string GetDistributedRootApp(string distFile)
        {
            XDocument document = XDocument.Load(distFile);

            XElement choiceOutlineRoot = document.Root.Elements("choices-outline").FirstOrDefault();
            if (choiceOutlineRoot == null)
                return string.Empty;

            string rootApp = string.Empty;

            foreach(var element in choiceOutlineRoot.Elements())
            {
                if (element.HasElements)
                {
                    foreach (var subElement in element.Elements())
                    {
                        rootApp = GetPackageRef(document, subElement);
                        if (rootApp.Length > 0)
                            return rootApp;
                    }
                }

                rootApp = GetPackageRef(document, element);
                if (rootApp.Length > 0)
                    return rootApp;
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps the line's choice attribute to the choice element with the same id, then uses the
        /// id of that choice's first pkg-ref to scan the root-level pkg-ref elements. A non-empty
        /// text value becomes the candidate, and later matches overwrite earlier ones. A pkg-ref
        /// with child elements ends the scan, and the path of its first bundle under bundle-version
        /// is used if present. Example: text "#App.pkg" with no children gives "#App.pkg".
        /// </summary>
        private string GetPackageRef(XDocument doc, XElement element)
        {
            XElement choiceEle = doc.Root.Elements("choice").Where(x => x.Attribute("id").Value == element.Attribute("choice").Value).FirstOrDefault();
            string rootApp = string.Empty;

            if (choiceEle != null && choiceEle.Element("pkg-ref") != null)
            {
                string id = choiceEle.Element("pkg-ref").Attribute("id").Value;
                    
                foreach (XElement xElement in doc.Root.Elements("pkg-ref").Where(y => y.Attribute("id").Value == id))
                {
                    if (xElement.Value.Length > 0 || xElement.HasElements)
                    {
                        rootApp = !string.IsNullOrEmpty(xElement.Value) ? xElement.Value : rootApp;
                        if (xElement.HasElements)
                        {
                            var bundleVersion = xElement.Elements("bundle-version");
                            if (bundleVersion != null && bundleVersion.Count() > 0)
                            {
                                var elements = bundleVersion.First().Elements("bundle");
                                if (elements != null && elements.Count() > 0)
                                    rootApp = elements.First().Attribute("path").Value;
                            }

                            return rootApp;
                        }
                    }
                }
            }
            return rootApp;
        }

        /// <summary>
        /// Collects the non-empty text of each root-level pkg-ref in document order, then drops the
        /// first entry. AddSuiteAppsToCatalog treats the remainder as the bundled packages. If no
        /// pkg-ref has text, RemoveAt throws ArgumentOutOfRangeException.
        /// </summary>
        public IEnumerable<string> GetPackagesFromDistFile(string distFile)
        {
            List<string> pkgs = new List<string>();
            XDocument document = XDocument.Load(distFile);
            document.Root.Elements("pkg-ref").ToList()
            .ForEach(element =>
            {
                if(element.Value.Length > 0)
                    pkgs.Add(element.Value);
            });
            pkgs.RemoveAt(0);
            return pkgs;
        }

        #endregion

        #region Plist

        /// <summary>
        /// Tries the candidate plists in the given order. The first that passes ValidatePlist for
        /// the four bundle keys and has a non-empty CFBundleIdentifier supplies the product data
        /// and is reported through plistFile. If none qualifies, both the result and plistFile are
        /// null.
        /// </summary>
        public Dictionary<string, object> GetPlistPackageInformation(IEnumerable<string> files, string packageFileName, out string plistFile)
        {
            PList pList = new PList();

            foreach (var file in files)
            {
                pList.ResetToPlist(file);
                if (pList.ValidatePlist(new[] { "CFBundleIdentifier", "CFBundleExecutable", "CFBundleIconFile", "CFBundleVersion" }))
                {
                    _reportMessage(string.Format("\t Processing property list file {0}.", file), MessageType.Info);

                    if (!string.IsNullOrEmpty(pList.GetValueByKey("CFBundleIdentifier")))
                    {
                        plistFile = file;
                        return new Dictionary<string, object>
                        {
                            { "ProductCode", pList.GetValueByKey("CFBundleIdentifier") },
                            { "ProductVersion", pList.GetValueByKey("CFBundleVersion") },
                            { "ProductName", pList.GetValueByKey("CFBundleName") ?? Path.GetFileNameWithoutExtension(packageFileName) },
                            { "Manufacturer", pList.GetValueByKey("NSHumanReadableCopyright") },
                            { "ProductLanguage", 1033 }
                        };
                    }
                }
            }
            plistFile = null;
            return null;
        }

        /// <summary>
        /// Each key maps to a flag. True stores the result of IsKeyPresent, and false stores the
        /// key's value. Because the input is a dictionary, its keys are unique and Add cannot
        /// collide.
        /// </summary>
        public Dictionary<string, object> GetPlistCustomData(Dictionary<string, bool> keys, string plistFile)
        {
            var dicKeysEnum = keys.GetEnumerator();
            PList pList = new PList();
            pList.ResetToPlist(plistFile);
            object plistValue;
            Dictionary<string, object> additionals = new Dictionary<string, object>();
            while (dicKeysEnum.MoveNext())
            {
                if (dicKeysEnum.Current.Value)
                {
                    plistValue = pList.IsKeyPresent(dicKeysEnum.Current.Key);
                }
                else
                {
                    plistValue = pList.GetValueByKey(dicKeysEnum.Current.Key);
                }
                additionals.Add(dicKeysEnum.Current.Key, plistValue);
            }
            return additionals;
        }

        #endregion

        #region Jamf Pkg

        /// <summary>
        /// For each top-level outline line, takes the id of its first leaf line, collects the
        /// pkg-ref ids of every choice element with that id, and resolves them through GetRootApps.
        /// The results are appended in outline order. Returns null when the outline is missing or
        /// empty; otherwise it may return an empty list.
        /// </summary>
        public List<string> GetAppsByPriority(string file)
        {
            var document = XDocument.Load(file);

            var choiceOutlineRoot = document.Root.Elements("choices-outline").FirstOrDefault();
            if (choiceOutlineRoot == null || !choiceOutlineRoot.HasElements)
                return null;

            List<string> rootApps = new List<string>();
            foreach (var element in choiceOutlineRoot.Elements())
            {
                string lineId = GetLineItemId(new List<XElement> { element });
                var choiceElement = document.Root.Elements("choice").Where(x => x.Attribute("id").Value == lineId);
                if (choiceElement.Count() > 0)
                {
                    foreach (var choice in choiceElement)
                    {
                        var pkgrefIds = GetPackageRefIds(choice);
                        var rootapp = GetRootApps(pkgrefIds, document.Root.Elements("pkg-ref"));
                        rootApps.AddRange(rootapp.ToList());
                    }
                }
            }
            return rootApps;
        }

        /// <summary>
        /// Descends by taking the first element at every level and returns the choice attribute of
        /// the first leaf it reaches. The choice attributes of enclosing lines are ignored. For
        /// example, line a containing line b containing leaf c gives "c". An empty sequence gives
        /// null.
        /// </summary>
        private string GetLineItemId(IEnumerable<XElement> elements)
        {
            foreach (XElement element in elements)
            {
                if (!element.HasElements)
                    return element.Attribute("choice").Value;

                return GetLineItemId(element.Elements());
            }
            return null;
        }

        private IEnumerable<string> GetPackageRefIds(XElement element)
        {
            List<string> pkgRefIds = new List<string>();
            // Only direct children whose local name is pkg-ref count, so namespaced pkg-ref
            // elements match too, and their ids keep document order.
            if (element.HasElements)
                element.Elements().Where(x => x.Name.LocalName == "pkg-ref").ToList().ForEach(x => pkgRefIds.Add(x.Attribute("id").Value));

            return pkgRefIds;
        }

        /// <summary>
        /// Each id is checked against every root pkg-ref that has it. A pkg-ref with children
        /// contributes the path of the first bundle under its first bundle-version. A pkg-ref
        /// without children contributes its text only when installKBytes exists and is above 10, so
        /// "4" is skipped and "2048" is kept. A non-numeric installKBytes makes Convert.ToInt64
        /// throw.
        /// </summary>
        private IEnumerable<string> GetRootApps(IEnumerable<string> pkgRefIds, IEnumerable<XElement> pkgrefs)
        {
            var refEnum = pkgRefIds.GetEnumerator();
            var allbundles = new List<string>();
            while (refEnum.MoveNext())
            {
                foreach(var reference in pkgrefs.Where(x => x.Attribute("id").Value == refEnum.Current))
                {
                    if (reference.HasElements)
                    {
                        var versionElements = reference.Elements("bundle-version");
                        if (versionElements != null && versionElements.Count() > 0)
                        {
                            var bundleElements = versionElements.First().Elements("bundle");
                            if (bundleElements != null && bundleElements.Count() > 0)
                            {
                                allbundles.Add(bundleElements.First().Attribute("path").Value);
                            }
                        }
                    }
                    else
                    {
                        var installBytesAttr = reference.Attribute("installKBytes");
                        if (installBytesAttr != null && Convert.ToInt64(installBytesAttr.Value) > 10)
                        {
                            allbundles.Add(reference.Value);
                        }
                    }
                }
            }
            return allbundles;
        }

        #endregion Jamf

        #region 7zip Extraction

        /// <summary>
        /// Either extracts everything and returns true, or throws for an invalid archive, so the
        /// return value is never false.
        /// </summary>
        public bool ExtractArchive(string file, string targetDirectory)
        {
            using (var archive = new ArchiveFile(file, null, 0, false))
            {
                if (archive.IsValid)
                {
                    archive.ExtractAll(targetDirectory);
                }
                else
                {
                    throw new Exception(string.Format("\t Invalid archive file {0}. Hence failing the Import.", file));
                }
            }

            return true;
        }

        /// <summary>
        /// Searches the archive for files of the requested types inside an .app Contents tree,
        /// excluding Frameworks, Resources, Plugins and .bundle paths. If any are found, it
        /// extracts them and all .icns files and returns the plists found on disk. If none are
        /// found, it extracts the whole archive to PLIST\1 and recurses into the first item whose
        /// name contains "Payload". It returns null when neither applies.
        /// </summary>
        public IEnumerable<string> ExtractFilesByType(string file, string targetDirectory, string[] fileTypes = null)
        {
            var innerPath = (string)null;
            fileTypes = fileTypes ?? new string[] { labelExtnPlist };
            // Path.Combine with one argument returns it unchanged, so output goes next to the
            // archive file and the passed targetDirectory is replaced.
            targetDirectory = Path.Combine(Path.GetDirectoryName(file));

            using (var archive = new ArchiveFile(file, 0, false))
            {
                // files in the app contents
                var sourceFiles = archive.Items.Where(item =>
                    (Path.GetExtension(GetCleanPath(item.Key)).In(fileTypes)) &&
                    item.Key.Contains(@".app\") &&
                    item.Key.Contains("\\Contents") &&
                    !item.Key.ContainsAny(new[] { @"\Frameworks", @"\Resources", @"\Plugins", ".bundle" }, true)).Select(item => item.Value.FileName);

                // GetCleanPath strips the separators, so the whole key is tested as one name. For
                // example, "A.app\Contents\Info" becomes "A.appContentsInfo", and "Payload" can
                // match anywhere in the path.
                var payload = archive.Items.Where(x => Path.GetFileNameWithoutExtension(GetCleanPath(x.Key)).Contains(labelPayload));
                innerPath = payload != null && payload.Count() > 0 ? payload.First().Value.FileName : string.Empty;

                // if there is the plist files then extract them
                if (sourceFiles.Count() > 0)
                {
                    archive.ExtractItems(sourceFiles, targetDirectory);
                    var icnsfiles = archive.Items.Where(icns => Path.GetExtension(GetCleanPath(icns.Key)) == labelExtnIcns).Select(icns => icns.Value.FileName);
                    archive.ExtractItems(icnsfiles, targetDirectory);

                    // Lists every .plist under the folder, including earlier extractions, ordered
                    // by path length so that shorter paths such as a top-level Contents\Info.plist
                    // come first for callers that take the first valid entry.
                    return GetExtractedFiles(targetDirectory, wildcard: labelExtnPlist).OrderBy(element => element.Length);
                }
                else
                {
                    archive.ExtractAll(Path.Combine(targetDirectory, "PLIST", "1"));

                    // there are no files in the app contents
                    if (sourceFiles.Count() == 0 && string.IsNullOrEmpty(innerPath))
                        return null;
                }
            }

            if (!string.IsNullOrEmpty(innerPath))
            {
                // Or, get the Payload file and filter some files and Extract
                return ExtractFilesByType(Path.Combine(targetDirectory, "PLIST", "1", innerPath), Path.Combine(targetDirectory, "PLIST", "1"));
            }

            return null;
        }

        /// <summary>
        /// Extracts each payload into directory\count (for example "C:\t" with count 1 gives
        /// "C:\t\1"), then looks for payload-named files in that folder and recurses with count +
        /// 1. The first exception reports a warning and returns false, skipping the remaining
        /// payloads.
        /// </summary>
        public bool ExtractAllPayloads(List<string> payloads, string directory, int count = 1)
        {
            foreach (var file in payloads)
            {
                try
                {
                    directory = string.Format(@"{0}\{1}", directory, count);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    FileInfo fileInfo = new FileInfo(file);

                    _reportMessage(string.Format("\t Extracting Payload {0} into temp folder.", file), MessageType.Info);
                    
                    this.ExtractArchive(fileInfo.FullName, directory);
                    var _payloads = this.GetPayloadFiles(directory);

                    if (_payloads.Count > 0)
                    {
                        ExtractAllPayloads(_payloads, directory, count + 1);
                    }
                }
                catch (Exception ex)
                {
                    _reportMessage(string.Format("\t Extraction failed for {0} with an exception : {1}", file, ex.Message), MessageType.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the raw archive keys without cleaning. An archive whose only item contains
        /// "Payload" is extracted to PLIST\1 and recursed into. Otherwise, root-app plists and all
        /// .icns files are extracted to targetDirectory, and their full paths are returned with the
        /// shortest key first. Returns null when there is neither a plist set nor a payload.
        /// </summary>
        public IEnumerable<string> GetRootAppPlists(string file, string targetDirectory)
        {
            var innerPath = string.Empty;
            string iPath = string.Empty;
            IEnumerable<string> fileList = null;

            using (var archive = new ArchiveFile(file, null, 0, false))
            {
                var payload = archive.Items.Where(x => Path.GetFileNameWithoutExtension(x.Key).Contains(labelPayload));
                innerPath = payload != null && payload.Count() > 0 ? payload.First().Value.FileName : string.Empty;

                if (archive.Items.Count() == 1 && !string.IsNullOrEmpty(innerPath))
                {
                    iPath = Path.Combine(targetDirectory, "PLIST", "1");
                    archive.ExtractAll(iPath);
                }
                else
                {
                    // files in the app contents
                     var rootAppFiles = archive.Items.Keys.Where(x => x.Contains(@".app\") && 
                        x.Contains("\\Contents") && 
                        Path.GetExtension(x) == labelExtnPlist && 
                        !x.ContainsAny(new[] { @"\Frameworks", @"\Resources", @"\Plugins" }, true));
                    archive.ExtractItems(rootAppFiles, targetDirectory);

                    var icnsfiles = archive.Items.Where(icns => Path.GetExtension(icns.Key) == labelExtnIcns).Select(icns => icns.Value.FileName);
                    archive.ExtractItems(icnsfiles, targetDirectory);

                    fileList = rootAppFiles.OrderBy(element => element.Length).Select(element => Path.Combine(targetDirectory, element));
                }
            }

            if (fileList != null)
                return fileList;
            else if (innerPath.Length > 0)
                return GetRootAppPlists(Path.Combine(iPath, innerPath), iPath);

            return null;
        }

        #endregion

        #region SUites

        /// <summary>
        /// Handles every pkg-ref after the first listed in Distribution. For each one, it locates
        /// its Payload file under the Distribution folder, extracts the plists, and keeps each
        /// non-empty bundle record that FillSuitePackageData produces, skipping the root app's
        /// identifier.
        /// </summary>
        public List<Dictionary<string, string>> AddSuiteAppsToCatalog(string rootAppId, string fileName, string distFile, string targetDirectory)
        {
            IEnumerable<string> pkgs = GetPackagesFromDistFile(distFile);

            var sourceFiles = Directory.GetDirectories(targetDirectory);

            string file;
            string fileDir = Path.GetDirectoryName(distFile);
            List<Dictionary<string, string>> additionalList = new List<Dictionary<string, string>>();
            foreach (var pkg in pkgs)
            {
                // A leading '#' is stripped, so a reference of "#Helper.pkg" resolves to
                // Helper.pkg in the Distribution file's folder.
                file = Path.Combine(fileDir, pkg.Trim().TrimStart(new char[] { '#' }));
                var payloadFile = GetPayloadFile(file);

                // Extract Payload File
                if (payloadFile != null)
                {
                    var _files = this.ExtractFilesByType(payloadFile, targetDirectory);

                    if (_files != null && _files.Count() > 0)
                    {
                        var matchingValues = FillSuitePackageData(_files, fileName, rootAppId);

                        if (matchingValues != null && matchingValues.Count > 0)
                        {
                            additionalList.Add(matchingValues);
                            _reportMessage("\t Bundled package added.", MessageType.Info);
                        }
                    }
                }
            }
            return additionalList;
        }

        /// <summary>
        /// Skips any plist whose CFBundleIdentifier matches rootAppId by EqualsIgnoreCase. It
        /// returns the first record that has both a ProductCode and a PackageName, and otherwise
        /// returns the dictionary as it stands, which may be empty.
        /// </summary>
        public Dictionary<string, string> FillSuitePackageData(IEnumerable<string> plists, string fileName, string rootAppId = "")
        {
            PList pList = new PList();
            var _matches = new Dictionary<string, string>();
            foreach (var plistFile in plists)
            {
                pList.ResetToPlist(plistFile);

                // Get the additionals
                if (pList.ValidatePlist(new[] { "CFBundleIdentifier" }))
                {
                    if (!string.IsNullOrEmpty(rootAppId) &&
                        pList.GetValueByKey("CFBundleIdentifier").EqualsIgnoreCase(rootAppId))
                        continue;

                    _reportMessage(string.Format("\t Processing property list file {0}.", plistFile), MessageType.Info);

                    _matches.Add("PackageName", pList.GetValueByKey("CFBundleName") ?? Path.GetFileNameWithoutExtension(fileName));
                    _matches.Add("ProductCode", pList.GetValueByKey("CFBundleIdentifier"));
                    _matches.Add("ProductVersion", pList.GetValueByKey("CFBundleVersion"));
                    // Keeps the path from the "\." marker onward, dropping the "\." itself. For
                    // "C:\x\.\A.app\Contents\Info.plist", IndexOf returns 4, and removing 6
                    // characters leaves "\A.app\Contents\Info.plist".
                    _matches.Add("FileName", plistFile.Remove(0, plistFile.IndexOf(@"\.\") + 2));

                   if (!string.IsNullOrEmpty(_matches["ProductCode"]) && !string.IsNullOrEmpty(_matches["PackageName"]))
                    {
                        _reportMessage(string.Format("\t Adding package {0} to catalog.", _matches["PackageName"]), MessageType.Info);

                        return _matches;
                    }
                }
            }
            return _matches;
        }

        #endregion

        #region Helply Methods

        /// <summary>
        /// Lists files depth-first. A wildcard of "*.*" keeps every file, and any other value is
        /// compared exactly with the extension, so ".plist" works but "*.plist" matches nothing. An
        /// exception while scanning one folder stops that folder, and the files gathered so far are
        /// kept.
        /// </summary>
        public List<string> GetExtractedFiles(string path, string wildcard = "*.*")
        {
            List<string> fileList = new List<string>();
            try
            {
                foreach (string fileSource in Directory.GetFiles(path))
                {
                    if (wildcard == "*.*")
                        fileList.Add(fileSource);
                    else
                    {
                        if (Path.GetExtension(fileSource) == wildcard)
                            fileList.Add(fileSource);
                    }
                }

                foreach (string directory in Directory.GetDirectories(path))
                {
                    fileList.AddRange(GetExtractedFiles(directory, wildcard));
                }
            }
            catch { }
            return fileList;
        }

        /// <summary>
        /// At each level, the first child folder whose path ends with endsWith short-circuits the
        /// search and returns that folder's subfolders, discarding results already gathered from
        /// earlier siblings.
        /// </summary>
        private IEnumerable<string> GetDirectories(string target, string endsWith)
        {
            var dirList = new List<string>();
            foreach (string directory in Directory.GetDirectories(target))
            {
                if(directory.EndsWith(endsWith))
                {
                    return Directory.GetDirectories(directory);
                }
                else
                {
                    dirList.AddRange(GetDirectories(directory, endsWith));
                }
            }
            return dirList;
        }

        public List<string> GetPayloadFiles(string path)
        {
            // The test is a case-insensitive substring check on the full path, so files inside a
            // folder whose name contains "payload" also match.
            return GetExtractedFiles(path, "*.*").FindAll(x => x.ToLower().Contains(labelPayload.ToLower()));
        }

        private string GetFrameworkArchive(string path)
        {
            // Returns the first file named "Frameworks" that has some extension, or an empty
            // string if there is none.
            foreach (var file in GetExtractedFiles(path, "*.*").Where(x => Path.GetFileNameWithoutExtension(x) == "Frameworks"))
            {
                if (Path.GetExtension(file).Length > 0)
                    return file;
            }
            return string.Empty;
        }

        public string GetPayloadFile(string directory)
        {
            // Because the suffix test is case-sensitive and uses the full path, only a file whose
            // name ends exactly in "Payload" matches. Returns null if none is found.
            return GetExtractedFiles(directory, "*.*").Where(x => x.EndsWith(labelPayload)).FirstOrDefault();
        }

        public string GetCleanPath(string path)
        {
            // On Windows, path separators are among the removed characters, so
            // "A.app\Contents\Info.plist" becomes "A.appContentsInfo.plist".
            return Path.GetInvalidFileNameChars().Aggregate(path, (current, c) => current.Replace(c.ToString(), String.Empty));
        }

        #endregion
    }
}
