using System;
using System.Collections.Generic;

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
    /// Automated Application Converter front end for the conversion cmdlets: collects the options
    /// of one run against an AAC settings (project) file. Repackaging itself needs the converter
    /// engine and its virtual machines, which are not part of this tree: the methods that would
    /// start it throw NotSupportedException naming the settings file.
    /// </summary>
    public class ApplicationConverter
    {
        private readonly string _aacSettingsFile;

        public ApplicationConverter(string aacSettingsFile)
        {
            _aacSettingsFile = aacSettingsFile;
            _transforms = new List<string>();
            _repackagingStrategy = enRepackagingStrategy.SingleStepSnapShot;
        }

        public event ConverterMessageDelegate On_ConverterMessage;

        private enOutputTech _outputTech;
        private string _outputPath;
        private string _commandLine;
        private int _softTimeout;
        private int _hardTimeout;
        private enRepackagingStrategy _repackagingStrategy;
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

        /// <summary>Adds a package to the AAC project; cleanProjectFile empties the project first.</summary>
        public bool AddPackage(string packagePath, bool cleanProjectFile, ref string message)
        {
            throw EngineMissing();
        }

        /// <summary>Converts the packages listed in the AAC settings file.</summary>
        public bool ConvertUsingAACFile(string aacSettingsFile, bool wait)
        {
            throw EngineMissing();
        }

        /// <summary>Converts every package in the folder.</summary>
        public bool Convert(string folderPath, bool wait)
        {
            throw EngineMissing();
        }

        private NotSupportedException EngineMissing()
        {
            string message = string.Format("The Automated Application Converter engine is not available, so the project '{0}' cannot be run.", _aacSettingsFile);
            On_ConverterMessage?.Invoke(message);
            return new NotSupportedException(message);
        }
    }
}
