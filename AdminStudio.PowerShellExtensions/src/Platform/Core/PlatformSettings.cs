/*
 * Keeps the cmdlets' platform settings in an XML file as ten child elements under one root, one
 * element per property. The constructor first sets every property to an empty string or None, then
 * overlays whatever the file holds. Each public setter changes one property and at once rewrites
 * the whole file through Encode, so after any setter call the file holds the object's full state.
 * The output technologies are a flag set: FormatOutputTech writes them as comma-separated names,
 * and the constructor reads them back with Enum.TryParse.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace AdminStudio.Platform.Core
{
    /// <summary>
    /// The cmdlets' platform settings, kept in the file PlatformSettings.xml beside the cmdlet
    /// assembly (the folder the module is imported from). Set-ASConfigPlatform creates the file
    /// (new PlatformSettings(path) then Encode) and calls one setter per parameter with no save
    /// of its own, so every setter writes the file at once. The getters read what the
    /// constructor loaded.
    /// </summary>
    public class PlatformSettings
    {
        public const string SettingsFileName = "PlatformSettings.xml";

        private const string RootElement = "PlatformSettings";

        private readonly string _settingsPath;

        /// <summary>
        /// Gives the settings file's path and whether the file exists.
        /// </summary>
        public static bool CheckSettingsFile(out string settingsPath)
        {
            // The path is built even when the file is absent, so a caller can pass it to the
            // constructor and then call Encode to create the file.
            string folder = Path.GetDirectoryName(typeof(PlatformSettings).Assembly.Location);
            settingsPath = Path.Combine(folder, SettingsFileName);
            return File.Exists(settingsPath);
        }

        /// <summary>
        /// Loads the file at the path when it exists; otherwise every setting starts empty and
        /// nothing is written until Encode or a setter runs.
        /// </summary>
        public PlatformSettings(string settingsPath)
        {
            // Every property is given a non-null value before the file is read, so the getters
            // return empty strings rather than null when the file or one of its elements is
            // missing.
            _settingsPath = settingsPath;
            ConnectionString = string.Empty;
            GroupName = string.Empty;
            AACProjectFile = string.Empty;
            HardTimeout = string.Empty;
            SoftTimeout = string.Empty;
            OutputPath = string.Empty;
            OutputTech = enOutputTech.None;
            AppVServerHost = string.Empty;
            AppVServerPort = string.Empty;
            AppVServerProtocol = string.Empty;

            if (File.Exists(settingsPath))
            {
                // A file that is not well-formed XML makes XDocument.Load throw out of the
                // constructor.
                XElement root = XDocument.Load(settingsPath).Root;
                // Read returns an empty string for a missing element, so a file that lacks some
                // elements still loads and leaves those settings empty.
                ConnectionString = Read(root, nameof(ConnectionString));
                GroupName = Read(root, nameof(GroupName));
                AACProjectFile = Read(root, nameof(AACProjectFile));
                HardTimeout = Read(root, nameof(HardTimeout));
                SoftTimeout = Read(root, nameof(SoftTimeout));
                OutputPath = Read(root, nameof(OutputPath));
                AppVServerHost = Read(root, nameof(AppVServerHost));
                AppVServerPort = Read(root, nameof(AppVServerPort));
                AppVServerProtocol = Read(root, nameof(AppVServerProtocol));

                enOutputTech outputTech;
                // Enum.TryParse accepts the comma list that FormatOutputTech writes: "AppV, MSI"
                // gives 1 | 8 = 9. Empty or unknown text fails to parse, and OutputTech stays
                // None.
                if (Enum.TryParse(Read(root, nameof(OutputTech)), out outputTech))
                {
                    OutputTech = outputTech;
                }
            }
        }

        #region Settings

        /// <summary>
        /// The private setters mean values change only through the Set methods, and each of those
        /// saves the file.
        /// </summary>
        public string ConnectionString { get; private set; }

        public string GroupName { get; private set; }

        public string AACProjectFile { get; private set; }

        public string HardTimeout { get; private set; }

        public string SoftTimeout { get; private set; }

        public string OutputPath { get; private set; }

        public enOutputTech OutputTech { get; private set; }

        public string AppVServerHost { get; private set; }

        public string AppVServerPort { get; private set; }

        public string AppVServerProtocol { get; private set; }

        public string GetConnectionString()
        {
            return ConnectionString;
        }

        #endregion

        #region Setters

        public void SetConnectionString(string connectionString)
        {
            // A null argument is stored as an empty string, which keeps the getters non-null.
            ConnectionString = connectionString ?? string.Empty;
            // Encode writes the whole file, so setting several values costs one file write per
            // setter call.
            Encode();
        }

        public void SetTargetGroup(string groupName)
        {
            GroupName = groupName ?? string.Empty;
            Encode();
        }

        public void SetAACProjectFile(string aacProjectFile)
        {
            AACProjectFile = aacProjectFile ?? string.Empty;
            Encode();
        }

        public void SetHardTimeout(string hardTimeout)
        {
            HardTimeout = hardTimeout ?? string.Empty;
            Encode();
        }

        public void SetSoftTimeout(string softTimeout)
        {
            SoftTimeout = softTimeout ?? string.Empty;
            Encode();
        }

        public void SetOutputPath(string outputPath)
        {
            OutputPath = outputPath ?? string.Empty;
            Encode();
        }

        public void SetAppVServerHost(string host)
        {
            AppVServerHost = host ?? string.Empty;
            Encode();
        }

        public void SetAppVServerPort(string port)
        {
            AppVServerPort = port ?? string.Empty;
            Encode();
        }

        public void SetAppVServerProtocol(string protocol)
        {
            AppVServerProtocol = protocol ?? string.Empty;
            Encode();
        }

        public void SetBuildAppV(bool build)
        {
            SetOutputTech(enOutputTech.AppV, build);
        }

        public void SetBuildCitrix(bool build)
        {
            SetOutputTech(enOutputTech.XenApp, build);
        }

        public void SetBuildMsix(bool build)
        {
            SetOutputTech(enOutputTech.Msix, build);
        }

        public void SetBuildThinApp(bool build)
        {
            SetOutputTech(enOutputTech.ThinApp, build);
        }

        public void SetBuildMSI(bool build)
        {
            SetOutputTech(enOutputTech.MSI, build);
        }

        private void SetOutputTech(enOutputTech flag, bool build)
        {
            // Setting a flag ORs it in and clearing it masks it out, leaving the other flags
            // alone: with AppV | MSI (9), SetBuildMSI(false) gives 9 & ~8 = 1, which is AppV
            // alone.
            OutputTech = build ? OutputTech | flag : OutputTech & ~flag;
            Encode();
        }

        #endregion

        /// <summary>
        /// Writes every setting to the settings file, creating its folder when needed.
        /// </summary>
        public void Encode()
        {
            // Read looks elements up by name, so the order written here does not matter when the
            // file is loaded.
            var root = new XElement(RootElement,
                new XElement(nameof(ConnectionString), ConnectionString),
                new XElement(nameof(GroupName), GroupName),
                new XElement(nameof(AACProjectFile), AACProjectFile),
                new XElement(nameof(HardTimeout), HardTimeout),
                new XElement(nameof(SoftTimeout), SoftTimeout),
                new XElement(nameof(OutputPath), OutputPath),
                new XElement(nameof(OutputTech), FormatOutputTech(OutputTech)),
                new XElement(nameof(AppVServerHost), AppVServerHost),
                new XElement(nameof(AppVServerPort), AppVServerPort),
                new XElement(nameof(AppVServerProtocol), AppVServerProtocol));

            // Path.GetDirectoryName returns an empty string for a bare file name; no folder is
            // created then, and Save resolves the name against the current directory.
            string folder = Path.GetDirectoryName(_settingsPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Save replaces any existing file at the path with the current state.
            new XDocument(root).Save(_settingsPath);
        }

        /// <summary>
        /// The flags by name ("AppV, MSI"); MSI and MSIPackage share a value, so each flag is
        /// named here rather than by Enum.ToString.
        /// </summary>
        internal static string FormatOutputTech(enOutputTech outputTech)
        {
            var names = new System.Collections.Generic.List<string>();
            if (outputTech.HasFlag(enOutputTech.AppV)) names.Add(nameof(enOutputTech.AppV));
            if (outputTech.HasFlag(enOutputTech.XenApp)) names.Add(nameof(enOutputTech.XenApp));
            if (outputTech.HasFlag(enOutputTech.ThinApp)) names.Add(nameof(enOutputTech.ThinApp));
            if (outputTech.HasFlag(enOutputTech.MSI)) names.Add(nameof(enOutputTech.MSI));
            if (outputTech.HasFlag(enOutputTech.Msix)) names.Add(nameof(enOutputTech.Msix));
            // With no flags set the text is "None", which parses back to 0. With 24 set the text
            // is "MSI, Msix". MSIPackage has no check of its own because it has the same value as
            // MSI.
            return names.Count == 0 ? nameof(enOutputTech.None) : string.Join(", ", names);
        }

        private static string Read(XElement root, string name)
        {
            // The null-conditional call lets Read return an empty string when it gets a null root.
            XElement element = root?.Element(name);
            return element == null ? string.Empty : element.Value;
        }
    }
}
