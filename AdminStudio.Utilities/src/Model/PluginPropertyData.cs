/*
 * Describes one plugin property by name, value, category and plugin ID, and, through its base
 * class, can also hold CustomProperty items for a property grid.
 */
namespace AdminStudio.Utilities.Model
{
    public class PluginPropertyData : BaseCustomUIGridData
    {
        private string DataType;
        private bool ReadOnly;

        public string Name { get; set; }

        public string Value { get; set; }

        public string Category { get; set; }

        public int PluginID { get; set; }

        public PluginPropertyData()
        {
        }

        /// <summary>
        /// With only a name and value given, the property is typed "string", read-only and placed
        /// in category "General".
        /// </summary>
        public PluginPropertyData(string property, string val, string dataType = "string", bool readOnly = true, string category = "General")
        {
            Name = property;
            Value = val;
            DataType = dataType;
            ReadOnly = readOnly;
            Category = category;
        }
    }
}
