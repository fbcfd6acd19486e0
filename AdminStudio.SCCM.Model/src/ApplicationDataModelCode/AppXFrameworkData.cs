/*
 * Holds descriptive fields for one entry as plain settable strings with no validation or defaults;
 * Version and MinVersion are strings too, so ordering them needs parsing first.
 */
using System;

namespace AdminStudio.SCCM.Model.ApplicationDataModelCode
{
    public class AppXFrameworkData
    {
        public string DisplayName { get; set; }

        public string FileName { get; set; }

        public string Publisher { get; set; }

        public string PublisherId { get; set; }

        public string Version { get; set; }

        public string Name { get; set; }

        public string MinVersion { get; set; }

        public string ProcessorArchitecture { get; set; }

        public string IncludedWithPackage { get; set; }
    }
}
