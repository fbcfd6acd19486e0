/*
 * Turns an XML description of displayable features into grid properties, then fits each grid row
 * with an editor. LoadView reads every DisplayableFeature element, takes its current value from
 * featureValues or builds fallback text, and adds a CustomProperty to the given grid data. After
 * the grid has created its rows, SetEditors walks the category rows, matches each CustomProperty
 * to its row by PUniqueName, and installs the editor that SetEditorStyle picks from the property's
 * type. DefaultMessage and IncludeDefaultValue shape the fallback text, so set them before
 * LoadView runs.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Rows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AdminStudio.Utilities.Model
{
    public class BaseCustomGridControl : UserControl
    {
        public string DefaultMessage { get; set; }
        public bool IncludeDefaultValue { get; set; }

        public BaseCustomGridControl()
        {
            this.DefaultMessage = string.Empty;
            this.IncludeDefaultValue = false;
        }

        /// <summary>
        /// The XML is parsed when the query is built, so malformed XML throws here, while the
        /// projection runs lazily in the foreach. Each DisplayableFeature needs a Value element:
        /// Element returns null for a missing one, and reading .Value then throws. The other child
        /// elements may be absent and become null. The same gridView instance is filled and
        /// returned.
        /// </summary>
        public BaseCustomUIGridData LoadView(BaseCustomUIGridData gridView, string customUIXML, Dictionary<string, string> featureValues)
        {
            var features = from el in XDocument.Parse(customUIXML).Descendants("DisplayableFeature")
                           select
                               new
                               {
                                   Name = (string)el.Element("Name"),
                                   DisplayName = (string)el.Element("DisplayName"),
                                   Category = (string)el.Element("Category"),
                                   CategoryDisplayName = (string)el.Element("CategoryDisplayName"),
                                   Edit = (string)el.Element("Edit"),
                                   Type = (string)el.Element("Type"),
                                   Value = (object)el.Element("Value").Value,
                                   ValueOptions = (string)el.Element("ValueOptions"),
                               };

            foreach (var feature in features)
            {
                string value;
                // featureValues must not be null, and a feature without a Name element makes
                // TryGetValue throw. A missing key and a stored null both lead to the fallback
                // text.
                featureValues.TryGetValue(feature.Name, out value);

                if (value == null)
                {
                    value = SetFeatureDefaultValue(feature.Value);
                }

                // Only the exact lowercase text "true" makes a feature editable. "True", a missing
                // element or any other text leaves it read-only, because the inverted flag is
                // passed as the read-only argument.
                bool editable = feature.Edit != null ? feature.Edit == "true" ? true : false : false;

                if (feature.ValueOptions != null)
                {
                    // Commas and semicolons both separate choices, so "A,B;C" yields three
                    // options. Entries are not trimmed, so "A, B" yields " B".
                    string[] valueOptions = feature.ValueOptions.Split(new[] { ',', ';' });
                    gridView.Add(new CustomProperty(valueOptions, feature.Name, feature.DisplayName, feature.Value, value, feature.Category, feature.Type, !editable, true, feature.Category, feature.CategoryDisplayName));
                }
                else
                {
                    gridView.Add(new CustomProperty(feature.Name, feature.DisplayName, feature.Value, value, feature.Category, feature.Type, !editable, true, feature.Category, feature.CategoryDisplayName));
                }
            }

            return gridView;
        }

        /// <summary>
        /// Example: DefaultMessage "Not set" with IncludeDefaultValue true and value 5 gives "Not
        /// set (5)". With IncludeDefaultValue false it gives "Not set", and with an empty
        /// DefaultMessage it gives "5".
        /// </summary>
        private String SetFeatureDefaultValue(object value)
        {
            string defaultMessage = string.Empty;

            if (string.IsNullOrEmpty(this.DefaultMessage))
            {
                defaultMessage = value.ToString();
            }
            else
            {
                defaultMessage = this.IncludeDefaultValue ? string.Format("{0} ({1})", this.DefaultMessage, value) : this.DefaultMessage;
            }

            return defaultMessage;
        }

        /// <summary>
        /// sender must be a PropertyGridControl and every item in e a CustomProperty, or the cast
        /// throws. Only rows found under category rows get editors. Each category scans the whole
        /// collection, so each category configures any matching child row. An unknown option type
        /// sets RowEdit to null.
        /// </summary>
        public void SetEditors(object sender, IEnumerable e)
        {
            PropertyGridControl PGrid = sender as PropertyGridControl;

            ApplicationModelOptions.SetRegularFont(PGrid);

            foreach (BaseRow row in PGrid.Rows)
            {
                if (row is CategoryRow)
                {
                    CategoryRow catRow = (CategoryRow)row;
                    IEnumerator customPropertyCollection = e.GetEnumerator();

                    while (customPropertyCollection.MoveNext())
                    {
                        if (catRow.HasChildren)
                        {
                            CustomProperty property = (CustomProperty)customPropertyCollection.Current;
                            BaseRow editorRow = catRow.ChildRows.GetRowByFieldName(property.PUniqueName);
                            if (editorRow != null && editorRow is EditorRow)
                            {
                                editorRow.Properties.RowEdit = SetEditorStyle(property.POptionType, property.PComboValues);
                                editorRow.Properties.ReadOnly = property.PReadOnly;
                            }
                        }
                    }
                }
            }
        }

        private RepositoryItem SetEditorStyle(string property, object[] extras)
        {
            // Type names match case-insensitively, so Bool, BOOLEAN and bool all pick the
            // True/False list. A null type throws.
            switch (property.ToLower())
            {
                case "bool":
                case "boolean":
                    RepositoryItemComboBox booleanCombo = new RepositoryItemComboBox();
                    booleanCombo.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
                    booleanCombo.Items.Add("True");
                    booleanCombo.Items.Add("False");
                    return booleanCombo;

                case "combobox":
                    RepositoryItemComboBox uneditable = new RepositoryItemComboBox();
                    uneditable.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
                    if (extras != null && extras.Count() > 0)
                    {
                        uneditable.Items.AddRange(extras);
                    }
                    return uneditable;

                // Same as combobox, except that Standard text editing lets the user type a value
                // that is not in the list.
                case "comboboxedit":
                    RepositoryItemComboBox editable = new RepositoryItemComboBox();
                    editable.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
                    if (extras != null && extras.Count() > 0)
                    {
                        editable.Items.AddRange(extras);
                    }
                    return editable;

                case "int":
                    RepositoryItemSpinEdit spinner = new RepositoryItemSpinEdit();
                    if (extras != null && extras.Count() > 0)
                    {
                        // Extras are joined with commas and re-split on comma, semicolon and
                        // space. So {"Min=1","Max=10"} and "Min=1; Max=10" both give MinValue 1
                        // and MaxValue 10. Each Min or Max token must contain "=". Other keys and
                        // empty tokens are skipped, and a non-numeric bound keeps the spin
                        // editor's default.
                        var range = string.Join(",", extras).Split(new[] { ',', ';', ' ' });
                        for (int i = 0; i < range.Length; i++)
                        {
                            string[] arr = range[i].Split(new[] { '=' });
                            switch (arr[0])
                            {
                                case "Min":
                                    int min;
                                    if (int.TryParse(arr[1], out min))
                                        spinner.MinValue = min;
                                    break;
                                case "Max":
                                    int max;
                                    if (int.TryParse(arr[1], out max))
                                        spinner.MaxValue = max;
                                    break;
                            }
                        }
                    }
                    return spinner;

                case "date":
                    return new RepositoryItemDateEdit();

                case "time":
                    return new RepositoryItemTimeEdit();

                case "color":
                    return new RepositoryItemColorEdit();

                case "buttonedit":
                    RepositoryItemButtonEdit button = new RepositoryItemButtonEdit();
                    button.ButtonClick += SharedLocationClick;
                    return button;

                case "filebrowser":
                    RepositoryItemButtonEdit fileBrowserButton = new RepositoryItemButtonEdit();
                    // The first extra becomes the OpenFileDialog filter that FileBrowserClick
                    // reads later. Without extras the filter is empty.
                    fileBrowserButton.Tag = (extras != null && extras.Any()) ? extras[0] : string.Empty;
                    fileBrowserButton.ButtonClick += FileBrowserClick;
                    return fileBrowserButton;
            }

            return null;
        }

        /// <summary>
        /// The button editor's parent must be the PropertyGridControl. Cancelling the dialog leaves
        /// the value unchanged. Otherwise the grid editor is shown again before the chosen folder
        /// path is written into the editor's text.
        /// </summary>
        private void SharedLocationClick(object sender, ButtonPressedEventArgs e)
        {
            ButtonEdit button = (ButtonEdit)sender;
            PropertyGridControl PGrid = (PropertyGridControl)button.Parent;

            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                PGrid.ShowEditor();
                button.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void FileBrowserClick(object sender, ButtonPressedEventArgs e)
        {
            ButtonEdit caller = sender as ButtonEdit;

            if (caller == null)
            {
                return;
            }

            PropertyGridControl PGrid = (PropertyGridControl)caller.Parent;
            // The filter text must follow the OpenFileDialog "description|pattern" form, or
            // setting Filter throws. FilterIndex 1 selects the first pair, and only one existing
            // file can be chosen.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = ((RepositoryItem)caller.Properties).Tag.ToString();
            ofd.FilterIndex = 1;
            ofd.CheckFileExists = true;
            ofd.Multiselect = false;

            if (ofd.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            PGrid.ShowEditor();
            caller.Text = ofd.FileName;
        }
    }
}
