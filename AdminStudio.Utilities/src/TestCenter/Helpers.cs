using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Linq;
using Microsoft.Deployment.WindowsInstaller.Package;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using AdminStudio.Logger;

namespace AdminStudio.Utilities.TestCenter
{
    public static class Helpers
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string path, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath, int shortPathLength);

        public static object GetObjectFieldValue(object obj, string propertyName)
        {
            // Reads only private or internal instance fields declared on the runtime type, so
            // public fields and fields inherited from a base class return null here, as does a
            // missing field name.
            FieldInfo fieldInfo = obj.GetType().GetField(propertyName, BindingFlags.NonPublic | BindingFlags.Instance);
            return fieldInfo != null ? fieldInfo.GetValue(obj) : null;
        }

        /// <summary>
        /// The returned queryable owns an open database handle, which the caller closes by
        /// disposing it when done.
        /// </summary>
        public static Microsoft.Deployment.WindowsInstaller.Linq.QDatabase GetMsiDatabase(string packagePath)
        {
            return new Microsoft.Deployment.WindowsInstaller.Linq.QDatabase(packagePath, DatabaseOpenMode.Direct);
        }

        public static TransformErrors GetSupressKeysFromTransform(string transformFile)
        {
            TransformErrors suppressErrors;
            using (SummaryInfo transformSummaryInfo = new SummaryInfo(transformFile, false))
            {
                // The low 16 bits of the transform's character-count summary property hold the
                // error conditions it was created to suppress, so masking with 0xffff leaves only
                // those flags.
                suppressErrors = (TransformErrors)(transformSummaryInfo.CharacterCount & 0xffff);
            }
            // Code page mismatches are always suppressed, even when the transform itself does not
            // ask for it.
            if ((suppressErrors & TransformErrors.ChangeCodePage) != TransformErrors.ChangeCodePage)
                suppressErrors |= TransformErrors.ChangeCodePage;

            return suppressErrors;
        }

        /// <summary>
        /// Method to delete the Cab files that are added by applying MST during Capture/Test/Fix operation.
        /// </summary>
        /// <param name="msiTmpPath">Temporary Package path</param>
        /// <param name="msiOriginalPath">Original Package path</param>
        /// <param name="mstPath">Transform File Path</param>
        public static void DeleteCabsAddedByTransform(string msiTmpPath, string msiOriginalPath, string mstPath)
        {
            // Snapshot of the Media table's cabinet names before the transform, so that only
            // cabinets the transform introduced are deleted afterwards.
            List<string> currentLstOfMediaEntity = new List<string>(); // Cab file list before Mst Execution.

            // Tracking Cabs files added by Mst
            List<string> lstOfCabs = new List<string>(); // List of Tmp Cabs files added by Mst 
            // Any failure while opening the package or applying the transform is swallowed. The
            // deletion loop then works on whatever lists were filled, and if the second list was
            // never read, nothing is deleted.
            try
            {
                using (InstallPackage pInstaller = new InstallPackage(msiTmpPath, DatabaseOpenMode.Direct))
                {
                    var db = pInstaller.AsQueryable();
                    currentLstOfMediaEntity = db.Medias.Select(m => m.Cabinet).ToList();

                    TransformErrors suppressErrors = Helpers.GetSupressKeysFromTransform(mstPath);
                    pInstaller.ApplyTransform(mstPath, suppressErrors);

                    // The same queryable is read again after ApplyTransform, so it reflects the
                    // transformed Media table.
                    lstOfCabs = db.Medias.Select(m => m.Cabinet).ToList();
                    db.Close();
                    db.Dispose();

                    pInstaller.Close();
                }
            }
            catch (Exception)
            {
            }

            //Deleting Tmp Cabs added by Mst
            foreach (string strCabFileName in lstOfCabs)
            {
                // Names beginning with "#" refer to cabinets embedded as streams inside the
                // package, so no file on disk is deleted for them.
                if (!string.IsNullOrEmpty(strCabFileName) && !strCabFileName.StartsWith("#"))
                {
                    // A cabinet already listed before the transform belongs to the package itself
                    // and must be kept. With duplicate names, every copy counts as existing.
                    if (!currentLstOfMediaEntity.Contains(strCabFileName))
                    {
                        try
                        {
                            // Cab File will be in same folder as MSI's
                            File.Delete(Path.Combine(Path.GetDirectoryName(msiOriginalPath), strCabFileName));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates .mst file
        /// </summary>
        /// <param name="fixPath">temp folder path - where resolved data are placed </param>
        /// <param name="appliedTransfomsList">MST files path list to be applied</param>
        /// <param name="fixFileName">file name</param>
        public static bool GenerateTransform(string fixPath, List<string> appliedTransfomsList, string fixFileName)
        {
            // Expects tempSource.msi and tempTarget.msi to already exist in fixPath. The transform
            // captures the changes that turn the source into the target.
            bool result = false;
            string mstFile = fixFileName + ".mst";
            var sourceFilePath = Path.Combine(fixPath, "tempSource.msi");
            var targetFilePath = Path.Combine(fixPath, "tempTarget.msi");
            var mstPath = Path.Combine(fixPath, mstFile);

            //create the transform between the source and the target
            using (Database dbSourceCopy = new Database(sourceFilePath))
            {
                using (Database dbTarget = new Database(targetFilePath))
                {
                    // Locks only on this local instance, which no other thread can see, so the
                    // lock does not serialize calls across threads.
                    lock (dbTarget)
                    {
                        if (dbTarget.GenerateTransform(dbSourceCopy, mstPath))
                        {
                            // Zero for both values writes a summary that suppresses no errors and
                            // requests no validations when the transform is later applied.
                            TransformErrors transformErrors = 0;
                            TransformValidations transformValidations = 0;

                            dbTarget.CreateTransformSummaryInfo(dbTarget, mstPath, transformErrors, transformValidations);

                            result = true;
                        }
                        else
                        {
                            // Reaching here means the databases have no differences or the
                            // transform could not be written. Either way the caller gets an
                            // exception, never a false return.
                            throw new Exception("Error during creation of transform file.");
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Merge the temporary fix folder with msi and mst path
        /// </summary>
        /// <param name="msiPath">MSI path</param>
        /// <param name="tempFixFolder">temporary fix folder</param>
        /// <param name="fixFileName">name of the fix package</param>
        public static bool FinishRemediation(string msiPath, string tempFixFolder, string fixFileName)
        {
            string mstFile = fixFileName + ".mst";
            string cabFile = fixFileName + ".cab";
            //get source and destination Paths
            var sourceCabPath = Path.Combine(tempFixFolder, cabFile);
            var sourceMstPath = Path.Combine(tempFixFolder, mstFile);

            var rootPath = Path.GetDirectoryName(msiPath);
            var destCabPath = Path.Combine(rootPath, cabFile);
            var destMstPath = Path.Combine(rootPath, mstFile);

            //copy cab file from temporary folder
            if (File.Exists(sourceCabPath))
            {
                // File.Copy without overwrite throws if the target exists, so any older fix file
                // is removed first.
                if (File.Exists(destCabPath))
                {
                    File.Delete(destCabPath);
                }
                File.Copy(sourceCabPath, destCabPath);
            }

            // copy mst file from temporary folder
            if (File.Exists(sourceMstPath))
            {
                if (File.Exists(destMstPath))
                {
                    File.Delete(destMstPath);
                }
                File.Copy(sourceMstPath, destMstPath);
            }

            // Empties the temp folder of files, which includes the source files just copied, but
            // leaves its subfolders. This method only ever returns true, and failures surface as
            // exceptions.
            foreach (var file in Directory.GetFiles(tempFixFolder))
            {
                File.Delete(file);
            }
            return true;
        }


        /// <summary>
        /// Encodes certain sql characters 
        /// </summary>
        /// <param name="val">string to be encoded</param>
        public static string EscapeSqlCharacters(string val)
        {
            // Backslashes are doubled first. If quotes were escaped first, the backslash added
            // before each quote would be doubled again. Example: a'b\ becomes a\'b\\.
            val = val.Replace(@"\", @"\\");
            val = val.Replace(@"'", @"\'");
            return val;
        }

        /// <summary>
        /// Gets number the bits set to 1
        /// </summary>
        /// <param name="lValue">enum value</param>
        /// <returns>count of bits</returns>
        public static int GetSetBitCount(LastFixState lValue)
        {
            int iBitSet = 0;

            while (lValue != 0)
            {
                // Clearing the lowest set bit each pass makes the loop run once per set bit.
                // Example: 0b1011 goes to 0b1010, then 0b1000, then 0, giving a count of 3.
                lValue = lValue & (lValue - 1);
                iBitSet++;
            }

            return iBitSet;
        }


        /// <summary>
        /// Replace string with character contained in the arrays
        /// </summary>
        /// <param name="replaceArray">array of characters to be replaced</param>
        /// <param name="replaceWithArray">array of characters to replace with</param>
        public static string FormatString(string inputString, string[] replaceArray, string[] replaceWithArray)
        {
            string returnString = inputString;
            // Uses the longer array's length, so both arrays must be the same length. Otherwise
            // indexing past the shorter one throws IndexOutOfRangeException.
            int nlenght = Math.Max(replaceArray.Length, replaceWithArray.Length);
            for (int i = 0; i < nlenght; i++)
            {
                returnString = returnString.Replace(replaceArray[i], replaceWithArray[i]);
            }
            // Line breaks are removed after the replacements, so a replacement value that contains
            // a newline loses it as well.
            returnString = returnString.Replace("\r\n", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty);
            return returnString;
        }
        /// <summary>
        /// Format string by spacing delimiter around inputString if already not spaced and inputstring contains spaces.
        /// </summary>
        public static string FormatStringWithSpacing(string inputstring, char delimiter = '\"', bool force = false, bool removeShort83Name = false)
        {
            inputstring = inputstring.Trim(' ');
            if (removeShort83Name)
                inputstring = inputstring.Contains('|') ? inputstring.Split('|').Last() : inputstring;

            // The ternary binds looser than ||, so this is simply force or contains-a-space.
            bool needsSpacing = force || inputstring.ToLower().Contains(" ") ? true : false;
            // Input that already starts and ends with the delimiter is returned unchanged, so
            // quoting is never applied twice.
            if (needsSpacing == false || (needsSpacing && inputstring.ToLower().StartsWith(Convert.ToString(delimiter)) && inputstring.ToLower().EndsWith(Convert.ToString(delimiter))))
                return inputstring;
            else
                return string.Format("{0}{1}{0}", delimiter, inputstring);
        }

        public static TestSummaryItem GetTestSummaryItem(string xml)
        {
            TestSummaryItem testSummaryItem = new TestSummaryItem();

            if (string.IsNullOrEmpty(xml))
            {
                return testSummaryItem; 
            }

            var xDoc = XDocument.Parse(xml);
            // Fixes and the children read below (FixMode, FixDescription) are looked up in the
            // root's default namespace.
            var fixElement = xDoc.Root.Element(xDoc.Root.GetDefaultNamespace() + "Fixes");
            if (fixElement != null && fixElement.HasElements)
            {
                foreach (var item in fixElement.Elements())
                {
                    // Mode "P" marks the advanced fix and any other mode the basic one. When
                    // several fixes share a mode, the last one wins.
                    if (item.Element(xDoc.Root.GetDefaultNamespace() + "FixMode").Value == "P")
                    {
                        testSummaryItem.AdvancedFixDescription = item.Element(xDoc.Root.GetDefaultNamespace() + "FixDescription").Value;
                        testSummaryItem.HasAdvancedFix = true;
                    }
                    else
                    {
                        testSummaryItem.BasicFixDescription = item.Element(xDoc.Root.GetDefaultNamespace() + "FixDescription").Value;
                        testSummaryItem.HasBasicFix = true;
                    }

                }
            }

            testSummaryItem.ManualFixDescription = GetValueFromNode(xDoc, "RuleResolutionText");
            testSummaryItem.MoreInfoLink = GetValueFromNode(xDoc, "RuleMoreInfo");
            testSummaryItem.SeverityType = GetValueFromNode(xDoc, "RuleErrorLevel");
            testSummaryItem.TestBriefDescription = GetValueFromNode(xDoc, "RuleDescriptionText");
            testSummaryItem.TestDescription = GetValueFromNode(xDoc, "RuleBackground");

            // A missing or non-numeric subcheck count becomes 0, but a missing element throws
            // earlier, inside GetValueFromNode.
            testSummaryItem.TestSubchecks = int.TryParse(GetValueFromNode(xDoc, "RuleSubchecks"), out int subchecks) ? subchecks : 0;

            return testSummaryItem;
        }

        private static string GetValueFromNode(XDocument doc, string name)
        {
            // Matches by local name in any namespace. First() throws InvalidOperationException
            // when the element is absent.
            return doc.Descendants().Where(x => x.Name.LocalName.Equals(name)).First().Value;
        }

        public static string GetValueByKey(string xmlDoc, string keyValue)
        {
            var XNodeList = XDocument.Parse(xmlDoc).Descendants().Where(d => d.Name.LocalName.Equals("key")).Where(d1 => d1.Value.Equals(keyValue));
            XElement keyValueNode = XNodeList.FirstOrDefault();
            if (keyValueNode != null)
            {
                // In a plist the value follows its key as the next node. This returns the value
                // element's name, such as "true" or "false", not its text. The cast throws if that
                // next node is a comment or text node.
                var valueNode = (XElement)keyValueNode.NextNode;
                if (valueNode != null)
                    return valueNode.Name.LocalName;
                else
                    return string.Empty;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Method to get value of specific Dictionary key from Plist file.
        /// </summary>
        /// <param name="xmlDoc">Plist file content</param>
        /// <param name="keyValue">Dict Key</param>
        /// <returns>Dict value for specified key.</returns>
        public static List<string> GetDictionaryByKey(string xmlDoc, string keyValue)
        {
            List<string> keysList = new List<string>();
            XmlDocument xDoc = new XmlDocument();
            // A null resolver stops external DTDs and entities from being fetched while the plist
            // is parsed.
            xDoc.XmlResolver = null;

            try
            {
                xDoc.LoadXml(xmlDoc);
                XmlNodeList xNodeDictKeys = xDoc.SelectNodes("//dict/key");
                if (xNodeDictKeys.Count > 0)
                {
                    foreach (XmlNode node in xNodeDictKeys)
                    {
                        // NextSibling is assumed to exist: a trailing key makes this throw, and
                        // the catch below logs it and returns only the keys gathered so far.
                        if (node.InnerText.Equals(keyValue) && node.NextSibling.Name.Equals("dict"))
                        {
                            foreach (XmlNode childNode in node.NextSibling.ChildNodes)
                            {
                                if (childNode.Name.Equals("key"))
                                {
                                    keysList.Add(childNode.InnerText);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.logger.Error(string.Format("Could not extract plist keys. {0}", ex.Message));
                return keysList;
            }

            return keysList;
        }
    }
}
