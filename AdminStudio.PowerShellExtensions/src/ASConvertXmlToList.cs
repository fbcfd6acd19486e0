/*
 * Loads an XML file and turns the children of its root into a nested dictionary, written to the
 * pipeline as one object. A leaf element maps its local name to its text. An element with children
 * maps a numbered name to a dictionary that ElementsToDictionary builds from its children by the
 * same rule, one level deeper each time.
 */
using System.Collections.Generic;
using System.Management.Automation;
using System.Xml.Linq;
using AdminStudio.Logger;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsLifecycle.Invoke, "ASConvertXmlToList")]
    public class ASConvertXmlToList : BaseCmdLet
    {
        /// <summary>
        /// Xml that needs to be converted into a key - Value pair
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Xml that needs to be converted into a keyvalue pair.")]
        public string XmlPath { get; set; }

        protected override bool EnsureMinimumParametersPassed()
        {
            if (string.IsNullOrWhiteSpace(XmlPath))
            {
                return false;
            }
            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return nameof(ASConvertXmlToList);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            try
            {
                var xDocument = XDocument.Load(XmlPath);
                var dictionary = new Dictionary<string, object>();

                // Counter appended to the names of elements that have children; only those
                // elements advance it, so for <A>x</A><B><C/></B><D><E/></D> the keys are "A",
                // "B1" and "D2".
                int dictPrefix = 1;
                foreach (var element in xDocument.Root.Elements())
                {
                    if (!element.HasElements)
                    {
                        // Dictionary.Add throws on a duplicate key, so two leaf elements with the
                        // same local name at one level end in the catch below.
                        dictionary.Add(element.Name.LocalName, element.Value);
                    }
                    else
                    {
                        dictionary.Add(string.Format("{0}{1}", element.Name.LocalName, dictPrefix++), ElementsToDictionary(element.Elements()));
                    }
                }

                WriteObject(dictionary);
            }
            catch (System.Exception ex)
            {
                // The error is logged and reported as an error record, then rethrown, so the
                // caller gets both the record and the exception.
                Logging.logger.Error(ex.Message);
                WriteError(new ErrorRecord(ex, "-1", ErrorCategory.InvalidOperation, null));
                throw;
            }            
        }

        private Dictionary<string, object> ElementsToDictionary(IEnumerable<XElement> elements)
        {
            var dictionary = new Dictionary<string, object>();

            // Each level has its own counter starting at 1, so numbering restarts inside every
            // nested dictionary.
            int dictPrefix = 1;
            foreach (var element in elements)
            {
                if (!element.HasElements)
                {
                    dictionary.Add(element.Name.LocalName, element.Value);
                }
                else
                {
                    dictionary.Add(string.Format("{0}{1}", element.Name.LocalName, dictPrefix++), ElementsToDictionary(element.Elements()));
                }
            }

            return dictionary;
        }
    }
}
