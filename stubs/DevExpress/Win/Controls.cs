// Stand-in for DevExpress WinForms controls (DevExpress.XtraEditors, .XtraEditors.Controls, .XtraEditors.Repository,
// DevExpress.XtraVerticalGrid, .XtraVerticalGrid.Rows, DevExpress.Utils): plain WinForms-based shapes with only the
// members the project's grid code uses; this stand-in draws no grid or in-place editors of its own.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraVerticalGrid.Rows;

namespace DevExpress.Utils
{
    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
    }

    public class AppearanceObject
    {
        public AppearanceObject()
        {
            Font = Control.DefaultFont;
            Options = new AppearanceOptions();
        }

        public Font Font { get; set; }
        public AppearanceOptions Options { get; private set; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles
    {
        Standard,
        DisableTextEditor,
        HideTextEditor
    }

    public class ButtonPressedEventArgs : EventArgs
    {
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ComboBoxItemCollection : Collection<object>
    {
        public void AddRange(object[] items)
        {
            foreach (var item in items) Add(item);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem
    {
        public object Tag { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class RepositoryItemButtonEdit : RepositoryItem
    {
        public TextEditStyles TextEditStyle { get; set; }

        /// <summary>
        /// Nothing in this stub ever raises ButtonClick, whereas in DevExpress clicking one of the
        /// editor's buttons raises it.
        /// </summary>
        public event ButtonPressedEventHandler ButtonClick;
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public RepositoryItemComboBox()
        {
            Items = new ComboBoxItemCollection();
        }

        public ComboBoxItemCollection Items { get; private set; }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
    }

    public class RepositoryItemDateEdit : RepositoryItemButtonEdit
    {
    }

    public class RepositoryItemTimeEdit : RepositoryItemButtonEdit
    {
    }

    public class RepositoryItemColorEdit : RepositoryItemButtonEdit
    {
    }
}

namespace DevExpress.XtraEditors
{
    public class ButtonEdit : TextBox
    {
        public ButtonEdit()
            : this(new RepositoryItemButtonEdit())
        {
        }

        public ButtonEdit(RepositoryItemButtonEdit properties)
        {
            Properties = properties;
        }

        public RepositoryItemButtonEdit Properties { get; private set; }
    }
}

namespace DevExpress.XtraVerticalGrid.Rows
{
    public class RowProperties
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public RepositoryItem RowEdit { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class VGridRows : Collection<BaseRow>
    {
        // Searches these rows and their children.
        public BaseRow GetRowByFieldName(string fieldName)
        {
            foreach (var row in this)
            {
                if (row.Properties.FieldName == fieldName) return row;
                var child = row.ChildRows.GetRowByFieldName(fieldName);
                if (child != null) return child;
            }
            return null;
        }
    }

    public abstract class BaseRow
    {
        protected BaseRow(string fieldName)
        {
            Properties = new RowProperties { FieldName = fieldName };
            ChildRows = new VGridRows();
        }

        public RowProperties Properties { get; private set; }
        public VGridRows ChildRows { get; private set; }

        public bool HasChildren
        {
            get { return ChildRows.Count > 0; }
        }
    }

    public class CategoryRow : BaseRow
    {
        public CategoryRow(string caption)
            : base(null)
        {
            Properties.Caption = caption;
        }
    }

    public class EditorRow : BaseRow
    {
        public EditorRow(string fieldName)
            : base(fieldName)
        {
        }
    }
}

namespace DevExpress.XtraVerticalGrid
{
    public class VGridAppearanceCollection
    {
        public VGridAppearanceCollection()
        {
            ModifiedRecordValue = new AppearanceObject();
        }

        public AppearanceObject ModifiedRecordValue { get; private set; }
    }

    public class PropertyGridControl : Control
    {
        public PropertyGridControl()
        {
            Rows = new VGridRows();
            Appearance = new VGridAppearanceCollection();
        }

        public VGridRows Rows { get; private set; }
        public VGridAppearanceCollection Appearance { get; private set; }

        // This stand-in has no in-place editor to open.
        public void ShowEditor()
        {
        }
    }
}
