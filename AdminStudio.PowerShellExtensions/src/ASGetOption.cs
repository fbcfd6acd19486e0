/*
 * Reads one named property from the option group chosen by OptionType and writes it. Unlike the
 * getters that import assemblies, this cmdlet builds ApplicationInterface straight from
 * ManagedConnectionString, with no prefix stripping. A literal "Null" reply, in any case, is
 * written as an empty string.
 */
using System;
using System.Management.Automation;

using AdminStudio.Platform.Core;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASOptionProperty")]
    public class ASGetOption : BaseCmdLet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public OptionType OptionType { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string PropertyName { get; set; }

        /// <summary>
        /// Both parameters are Mandatory, and this check adds no further test of their values.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASGetOptionProperty";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            ApplicationInterface aplicationInterface = new ApplicationInterface(ManagedConnectionString);

            string asOptionProperty = aplicationInterface.GetASOptionsProperty(OptionType, PropertyName);

            WriteObject(asOptionProperty.Equals("Null", StringComparison.OrdinalIgnoreCase) ? String.Empty : asOptionProperty);
        }
    }

}
