/*
 * Finds signtool.exe under the Windows 10 SDK bin folder, preferring the highest versioned
 * subfolder and picking the x64 or x86 copy by operating system bitness. An empty result means the
 * SDK folder is absent.
 */
using System;
using System.IO;
using System.Linq;

namespace AdminStudio.Utilities.Signing.SignPackageService
{
    internal static class SignToolInfo
    {
        internal static string SignToolBaseLocation => @"C:\Program Files (x86)\Windows Kits\10\bin";

        internal static string GetSignToolLocation()
        {
            if (!Directory.Exists(SignToolBaseLocation))
            {
                return string.Empty;
            }

            var dirs = Directory.GetDirectories(SignToolBaseLocation).Select(x =>
            {
                var info = new DirectoryInfo(x);
                return info.Name;
            });


            // Keeps only four-part numeric folder names whose build part is at least 17713, e.g.
            // 10.0.17763.0 but not 10.0.17134.0.
            var dirList = dirs.Where(d =>
            {
                var parts = d.Split('.');
                return parts.Length == 4 && int.Parse(parts[0]) >= 10 && int.Parse(parts[1]) >= 0 &&
                       int.Parse(parts[2]) >= 17713 && int.Parse(parts[3]) >= 0;
            }).ToList();

            // With no matching version folder, the tool is looked for directly under bin.
            if (!dirList.Any())
            {
                return $@"{SignToolBaseLocation}\{GetOperatingSystemBit()}\signtool.exe";
            }

            // To make sure SignTool supports all the available Operating System, Selecting the latest version of SignTool
            var max = dirList.OrderByDescending(x => x).First();

            return $@"{SignToolBaseLocation}\{max}\{GetOperatingSystemBit()}\signtool.exe";
        }

        /// <summary>
        /// Operating system bitness, not process bitness, decides the folder, so a 32-bit process
        /// on 64-bit Windows gets the x64 tool.
        /// </summary>
        private static string GetOperatingSystemBit()
        {
            return Environment.Is64BitOperatingSystem ? "x64" : "x86";
        }
    }
}
