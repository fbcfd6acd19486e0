using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AutomatedApplicationConverter;

namespace AdminStudio.Platform.Core
{
    /// <summary>How a package is repackaged on the virtual machine.</summary>
    public enum enRepackagingStrategy
    {
        SingleStepDirect,
        SingleStepSnapShot
    }

    public delegate void ConverterMessageDelegate(string message);

    /// <summary>
    /// Automated Application Converter front end for the conversion cmdlets. The AAC settings
    /// (project) file is an XML file: the run's options on its root (output formats, output
    /// folder, virtual machine platform, whether transforms beside a package are used) and one
    /// Package element per package with the options it was added with, its transforms and, once a
    /// conversion starts, one Output element per format naming the folder the result goes to
    /// (OutputPath\package name\App-VPackage, CitrixProfile, ThinAppPackage, MSIPackage or Msix,
    /// the folders auto-import knows). A file with no text is an empty project. Options set here are
    /// written to the project by AddPackage (the package's own) and by the conversions (the
    /// run's); an option not set leaves what the project holds. Repackaging is the converter
    /// engine's work.
    /// </summary>
    public class ApplicationConverter
    {
        private readonly string _aacSettingsFile;

        public ApplicationConverter(string aacSettingsFile)
        {
            _aacSettingsFile = aacSettingsFile;
            _transforms = new List<string>();
        }

        public event ConverterMessageDelegate On_ConverterMessage;

        private enOutputTech _outputTech;
        private string _outputPath;
        private string _commandLine;
        private int? _softTimeout;
        private int? _hardTimeout;
        private enRepackagingStrategy? _repackagingStrategy;
        private bool _isCompressed;
        private List<string> _transforms;
        private bool _applyTransforms;
        private string _vmPlatform;

        public void SetOutputTechOptions(enOutputTech outputTech) { _outputTech = outputTech; }
        public void SetOutputPath(string outputPath) { _outputPath = outputPath; }
        public void SetCommandLine(string commandLine) { _commandLine = commandLine; }
        public void SetSoftTimeout(int minutes) { _softTimeout = minutes; }
        public void SetHardTimeout(int minutes) { _hardTimeout = minutes; }
        public void SetRepackagingStrategy(enRepackagingStrategy strategy) { _repackagingStrategy = strategy; }
        public void SetIsCompressed() { _isCompressed = true; }
        public void SetTransformsList(List<string> transforms) { _transforms = transforms ?? new List<string>(); }
        public void ApplyTransforms(bool apply) { _applyTransforms = apply; }
        public void SetVMPlatform(string vmPlatform) { _vmPlatform = vmPlatform; }

        /// <summary>
        /// Adds a package to the AAC project (a package already listed is replaced);
        /// cleanProjectFile empties the project's package list first. The message tells what was
        /// done, or why nothing was.
        /// </summary>
        public bool AddPackage(string packagePath, bool cleanProjectFile, ref string message)
        {
            if (!File.Exists(packagePath))
            {
                message = string.Format("Could not find the package file [{0}].", packagePath);
                return false;
            }

            XDocument project;
            if (!TryLoad(_aacSettingsFile, out project, out message))
                return false;

            XElement packages = Packages(project);
            if (cleanProjectFile)
                packages.RemoveAll();
            AddPackage(packages, Path.GetFullPath(packagePath), _transforms);
            project.Save(_aacSettingsFile);

            message = string.Format("Package [{0}] added to the AAC project [{1}]; it lists {2} package(s).", packagePath, _aacSettingsFile, packages.Elements("Package").Count());
            return true;
        }

        /// <summary>Converts the packages listed in the AAC settings file.</summary>
        public bool ConvertUsingAACFile(string aacSettingsFile, bool wait)
        {
            XDocument project;
            string message;
            if (!TryLoad(aacSettingsFile, out project, out message))
            {
                Report(message);
                return false;
            }
            return Run(project, aacSettingsFile, wait);
        }

        /// <summary>
        /// Converts every package (.msi, .exe) in the folder and its subfolders: they become the
        /// project's package list, each with the .mst files beside it when transforms are applied.
        /// </summary>
        public bool Convert(string folderPath, bool wait)
        {
            XDocument project;
            string message;
            if (!TryLoad(_aacSettingsFile, out project, out message))
            {
                Report(message);
                return false;
            }

            XElement packages = Packages(project);
            packages.RemoveAll();
            foreach (string package in Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories)
                .Where(file => new[] { ".msi", ".exe" }.Contains(Path.GetExtension(file).ToLowerInvariant())).OrderBy(file => file))
            {
                List<string> transforms = _applyTransforms ? Directory.GetFiles(Path.GetDirectoryName(package), "*.mst").OrderBy(file => file).ToList() : _transforms;
                AddPackage(packages, Path.GetFullPath(package), transforms);
            }
            Report(string.Format("{0} package(s) found in [{1}].", packages.Elements("Package").Count(), folderPath));
            return Run(project, _aacSettingsFile, wait);
        }

        /// <summary>
        /// Writes the run's options and each package's output folders into the project, then has
        /// the engine convert it.
        /// </summary>
        private bool Run(XDocument project, string projectFile, bool wait)
        {
            XElement root = project.Root;
            if (_outputTech != enOutputTech.None)
                root.SetElementValue("OutputTech", PlatformSettings.FormatOutputTech(_outputTech));
            if (!string.IsNullOrEmpty(_outputPath))
                root.SetElementValue("OutputPath", _outputPath);
            if (!string.IsNullOrEmpty(_vmPlatform))
                root.SetElementValue("VMPlatform", _vmPlatform);
            if (_applyTransforms)
                root.SetElementValue("ApplyTransforms", true);

            enOutputTech outputTech;
            Enum.TryParse((string)root.Element("OutputTech"), out outputTech);
            string outputPath = (string)root.Element("OutputPath");
            if (string.IsNullOrEmpty(outputPath))
                outputPath = Path.GetDirectoryName(Path.GetFullPath(projectFile));

            foreach (XElement package in Packages(project).Elements("Package"))
            {
                package.Elements("Output").Remove();
                string name = Path.GetFileNameWithoutExtension((string)package.Attribute("Path"));
                foreach (KeyValuePair<enOutputTech, string> folder in OutputFolders.Where(folder => outputTech.HasFlag(folder.Key)))
                    package.Add(new XElement("Output", new XAttribute("Format", folder.Key), Path.Combine(outputPath, name, folder.Value)));
            }
            project.Save(projectFile);

            var engine = new ConversionEngine();
            engine.Message += Report;
            return engine.ConvertProject(projectFile, wait);
        }

        private static readonly Dictionary<enOutputTech, string> OutputFolders = new Dictionary<enOutputTech, string>
        {
            { enOutputTech.AppV, "App-VPackage" },
            { enOutputTech.XenApp, "CitrixProfile" },
            { enOutputTech.ThinApp, "ThinAppPackage" },
            { enOutputTech.MSI, "MSIPackage" },
            { enOutputTech.Msix, "Msix" }
        };

        /// <summary>The package with the options set on this converter.</summary>
        private void AddPackage(XElement packages, string packagePath, IEnumerable<string> transforms)
        {
            packages.Elements("Package").Where(package => string.Equals((string)package.Attribute("Path"), packagePath, StringComparison.OrdinalIgnoreCase)).Remove();
            var element = new XElement("Package", new XAttribute("Path", packagePath), new XAttribute("IsCompressed", _isCompressed));
            if (_commandLine != null)
                element.SetAttributeValue("CommandLine", _commandLine);
            if (_softTimeout.HasValue)
                element.SetAttributeValue("SoftTimeout", _softTimeout);
            if (_hardTimeout.HasValue)
                element.SetAttributeValue("HardTimeout", _hardTimeout);
            if (_repackagingStrategy.HasValue)
                element.SetAttributeValue("RepackagingStrategy", _repackagingStrategy);
            element.Add(transforms.Select(transform => new XElement("Transform", transform)));
            packages.Add(element);
        }

        private static XElement Packages(XDocument project)
        {
            XElement packages = project.Root.Element("Packages");
            if (packages == null)
                project.Root.Add(packages = new XElement("Packages"));
            return packages;
        }

        private static bool TryLoad(string projectFile, out XDocument project, out string message)
        {
            project = null;
            message = null;
            try
            {
                string text = File.ReadAllText(projectFile);
                project = string.IsNullOrWhiteSpace(text) ? new XDocument(new XElement("AACProject")) : XDocument.Parse(text);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Xml.XmlException)
            {
                message = string.Format("The AAC project [{0}] can't be read: {1}", projectFile, ex.Message);
                return false;
            }
        }

        private void Report(string message)
        {
            On_ConverterMessage?.Invoke(message);
        }
    }
}
