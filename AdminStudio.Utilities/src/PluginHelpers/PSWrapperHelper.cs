/*
 * Adds a transform reference to the install calls in a PowerShell wrapper script and rewrites the
 * script in place. Execute-MSI lines that name the given MSI either gain a -Transform argument or
 * have the new transform merged into their existing transform list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.IO;

namespace AdminStudio.Utilities.PluginHelpers
{
    public class PSWrapperHelper
    {
        /// <summary>
        /// Returns an empty string both on success and when the script or transform file is
        /// missing. Any exception becomes a returned message instead of being thrown.
        /// </summary>
        public static string AddTransformToPs1Script(string ps1FileName, string msiFileName, string transformToAdd)
        {
            string returnValue = string.Empty;
            string updatedLine = string.Empty;
            string line = string.Empty;
            string originalString = string.Empty;
            const string chunkToSearch = " -Transform ";
            List<string> allTransforms = new List<string>();
            try
            {
                if (!File.Exists(ps1FileName) || !File.Exists(transformToAdd))
                {
                    return returnValue;
                }
                var lines = File.ReadAllLines(ps1FileName);
                // Keeps only active install calls: lines that name the MSI file, that are not
                // uninstall actions (checked case-insensitively), and that do not start with '#'
                // after trimming.
                var matchingLines = lines != null? lines.Where(x => x.Contains("Execute-MSI") && !x.ToLower().Contains("-action uninstall") && x.Contains(Path.GetFileName(msiFileName)) && !x.Trim().TrimStart("\t".ToCharArray()).StartsWith("#")) : null;
                if (matchingLines == null)
                {
                    return returnValue;
                }
                foreach (var sourceLine in matchingLines)
                {
                    updatedLine = sourceLine;
                    allTransforms.Clear();

                    if (!sourceLine.Contains(chunkToSearch))
                    {
                        // With no existing transform, the full transform path is appended in
                        // quotes, giving ` -Transform "C:\t\x.mst"`.
                        updatedLine = string.Format("{0}{1}\"{2}\"", updatedLine, chunkToSearch, transformToAdd);
                    }
                    else
                    {
                        // Twelve is the length of " -Transform ", so the slice starts right after
                        // it.
                        originalString = line = sourceLine.Substring(sourceLine.IndexOf(chunkToSearch) + 12);
                        // Cuts off each segment ending in ".mst", strips ';' and quotes, then
                        // requotes it. For `"$dirFiles\a.mst";"$dirFiles\b.mst"`, this gives
                        // `"$dirFiles\a.mst"` and `"$dirFiles\b.mst"`.
                        while (line.Contains(".mst"))
                        {
                            string trString = line.Substring(0, line.IndexOf(".mst") + 4);
                            line = line.Replace(trString, "");
                            trString = trString.Replace(";", "").Trim("\"".ToCharArray());
                            if (!trString.StartsWith("\""))
                            {
                                trString = "\"" + trString;
                            }
                            if (!trString.EndsWith("\""))
                            {
                                trString += "\"";
                            }
                            allTransforms.Add(trString);
                        }
                        // Rewrites the new transform relative to $dirFiles. C:\pkg\Files\new.mst
                        // becomes "$dirFiles\new.mst", and it is added only when no
                        // case-insensitive match is already listed.
                        string relativeTransform = "\"" + transformToAdd.Replace(Path.GetDirectoryName(transformToAdd), "$dirFiles") + "\"";
                        if (allTransforms.Where(x => x.EqualsIgnoreCase(relativeTransform)).Count() <= 0)
                        {
                            allTransforms.Add(relativeTransform); ;
                        }
                        // Replaces the original transform text with the semicolon-joined list,
                        // then appends any leftover text longer than five characters after a
                        // space.
                        updatedLine = string.Format("{0} {1}",sourceLine.Replace(originalString, string.Join(";", allTransforms.ToArray())), (line.Length > 5 ? line.Trim() : ""));
                    }
                    // Array.IndexOf writes the change back at the first line equal to the source
                    // line.
                    lines[Array.IndexOf<string>(lines, sourceLine)] = updatedLine;
                }
                File.WriteAllLines(ps1FileName, lines);
            }
            catch (Exception ex)
            {
                returnValue = string.Format("Unable to add transform {0} to the package script file due to {1}", transformToAdd, ex.Message);
            }
            return returnValue;
        }
    }
}
