/*
 * Loads a property-list XML file and maps each key in the root dict to the element that follows
 * it, so values can be read by key name. The parsed document is kept as well, and IsValidFile only
 * reports whether a document was parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AdminStudio.Utilities
{
    public sealed class PList
    {
        public PList()
        {
        }

        public PList(string file)
        {
            LoadPlist(file);
        }

        public bool IsValidFile => plist != null;

        Dictionary<string, object> _featureList { get; set; }

        public bool ResetToPlist(string file)
        {
            return LoadPlist(file);
        }

        bool LoadPlist(string file)
        {
            // A missing file returns false before any field changes, so a failed ResetToPlist
            // keeps the data loaded earlier.
            if (File.Exists(file) == false)
                return false;

            try
            {
                _featureList = new Dictionary<string, object>();
                plist = XDocument.Load(file);
                foreach (var element in plist.Root.Element("dict").Elements())
                {
                    if (element.Name.LocalName != "key")
                        continue;

                    // A key followed by a comment, by text or by nothing yields null here and is
                    // skipped.
                    var child = element.NextNode as XElement;
                    if (child == null)
                        continue;

                    // Only direct children of the root dict are indexed; a repeated key makes Add
                    // throw, which the catch turns into false.
                    _featureList.Add(element.Value, child);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool ValidatePlist(string[] keys)
        {
            foreach (var key in keys)
            {
                if (string.IsNullOrEmpty(GetValueByKey(key)))
                    return false;
            }
            return true;
        }

        public string GetValueByKey(string key)
        {
            if (IsValidFile == false)
                return null;

            object elememntChild;
            if (!_featureList.TryGetValue(key, out elememntChild))
                return null;

            // Value is the element's concatenated text, so an empty element such as a bare true
            // reads as an empty string, and ValidatePlist then counts that key as missing.
            return ((XElement)elememntChild).Value;
        }

        #region Child list

        public List<KeyValuePair<string, string>> GetValueFromChildren(string xml)
        {
            var list = new List<KeyValuePair<string, string>>();
            var doc = XDocument.Load(xml);

            return list;
        }

        #endregion


        XDocument plist;

        public bool IsKeyPresent(string keyValue)
        {
            // Unlike GetValueByKey, this searches every descendant, so keys inside nested dicts
            // also count.
            var result = plist.Descendants().Where(x => x.Name.LocalName == "key" && x.Value == keyValue);
            return result != null &&  result.Count() > 0;

        }
    }
}
