/*
 * Supports the option grids. ApplicationModelOption is one stored option record, and
 * ApplicationModelOptions maps internal class names to display captions and restyles a grid's
 * modified values. The two ASCMPropertyValue types build named lists of selectable values with
 * display text and order. ApplicationModelOptions derives from BaseCustomUIGridData, which
 * BaseCustomGridControl.LoadView fills, and BaseCustomGridControl.SetEditors calls SetRegularFont
 * on each grid it configures.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Rows;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// DefaultValue and OptionValue are both strings whatever OptionType says, so a consumer that
    /// needs a typed value must parse it.
    /// </summary>
    public class ApplicationModelOption
    {
        public int OID { get; set; }
        public string ClassName { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int DisplayOrder { get; set; }

        public string OptionType { get; set; }
        public int OptimisticLockField { get; set; }
        public int GCRecord { get; set; }
        public string DefaultValue { get; set; }
        public string OptionValue { get; set; }
    }

    public class ApplicationModelOptions : BaseCustomUIGridData
    {
        /// <summary>
        /// Static lookup shared by every instance. Keys match case-sensitively, and the General
        /// caption is stored with a leading carriage return that GetDisplayableClassName returns
        /// unchanged.
        /// </summary>
        private static Dictionary<string, string> DisplayableClassText = new Dictionary<string, string>
        {
            { "ASCMApplication", "\rGeneral" },
            { "ASCMAppvContent", "App-V Content" },
            { "ASCMAppxContent", "AppX Content" },
            { "ASCMAppxUserExperience", "AppX User Experience" },
            { "ASCMCatalog", "Catalog" },
            { "ASCMIpaContent", "IPA Content" },
            { "ASCMMsiContent", "MSI Content" },
            { "ASCMMsiInstaller", "MSI Installer" },
            { "ASCMMsiUserExperience", "MSI User Experience" },
            { "ASCMScriptContent", "Script Content" },
            { "ASCMScriptInstaller", "Script Installer" },
            { "ASCMScriptUserExperience", "Script User Experience" },
            { "ASAppPortal", "App Portal" },
            { "ASCMApkContent", "APK Content" },
            { "ASCMAppxDeepLinkUserExperience", "AppX Link User Experience" }
        };

        /// <summary>
        /// Returns the caption for a known class name and null for any other name, because
        /// TryGetValue leaves the out value at its default on a miss. A null className throws.
        /// </summary>
        public static string GetDisplayableClassName(string className)
        {
            string displayableClassName;

            DisplayableClassText.TryGetValue(className, out displayableClassName);

            return displayableClassName;
        }

        /// <summary>
        /// Builds a regular-style copy of the grid's current modified-value font and sets UseFont,
        /// without which the appearance font would not be applied.
        /// </summary>
        public static void SetRegularFont(PropertyGridControl PGrid)
        {
            PGrid.Appearance.ModifiedRecordValue.Font = new System.Drawing.Font(PGrid.Appearance.ModifiedRecordValue.Font, System.Drawing.FontStyle.Regular);
            PGrid.Appearance.ModifiedRecordValue.Options.UseFont = true;
        }
    }

    public class ASCMPropertyValueEnum
    {
        public string EnumValue { get; set; }
        public string DisplayText { get; set; }
        public int DisplayOrder { get; set; }

        public ASCMPropertyValueEnum()
        {
        }

        public ASCMPropertyValueEnum(string enumValue, string text, int order)
        {
            this.EnumValue = enumValue;
            this.DisplayText = text;
            this.DisplayOrder = order;
        }

        /// <summary>
        /// Returning DisplayText lets list and combo editors show the caption instead of the type
        /// name.
        /// </summary>
        public override string ToString()
        {
            return this.DisplayText;
        }
    }

    public class ASCMPropertyValueGroupType
    {
        public string EnumName { get; set; }
        public List<ASCMPropertyValueEnum> EnumProperties { get; set; }

        public ASCMPropertyValueGroupType()
        {
            this.EnumProperties = new List<ASCMPropertyValueEnum>();
        }

        public ASCMPropertyValueGroupType(string name)
        {
            this.EnumName = name;
            this.EnumProperties = new List<ASCMPropertyValueEnum>();
        }

        /// <summary>
        /// Appends without checking for an existing EnumValue, so duplicates are kept in insertion
        /// order. DisplayOrder is only stored, never used for sorting here.
        /// </summary>
        public void Add(string enumValue, string text, int order)
        {
            this.EnumProperties.Add(new ASCMPropertyValueEnum(enumValue, text, order));
        }
    }
}
