// Stand-in for the DevExpress report designer (XtraReports.UserDesigner), XtraEditors repository items and
// the XtraVerticalGrid property grid, written for this project because the DevExpress libraries are not
// available here. Only what the project's code uses. The designer form holds its design panel, the panel's
// property-grid service and the editors registered on it; showing the designer is not part of the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner.Native;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Events;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem { }

    public class RepositoryItemTextEdit : RepositoryItem { }

    public class RepositoryItemLookUpEdit : RepositoryItem
    {
        public object DataSource { get; set; }
    }

    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value) { Description = description; Value = value; }
        public string Description { get; set; }
        public object Value { get; set; }
    }

    public class ImageComboBoxItemCollection : IEnumerable<ImageComboBoxItem>
    {
        readonly List<ImageComboBoxItem> items = new List<ImageComboBoxItem>();
        public int Count { get { return items.Count; } }
        public ImageComboBoxItem this[int index] { get { return items[index]; } }
        public void Add(ImageComboBoxItem item) { items.Add(item); }
        // Adds one item per value of the enum, described by the value's name.
        public void AddEnum(Type enumType)
        {
            foreach (object value in Enum.GetValues(enumType)) Add(new ImageComboBoxItem(value.ToString(), value));
        }
        public IEnumerator<ImageComboBoxItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class RepositoryItemImageComboBox : RepositoryItem
    {
        public ImageComboBoxItemCollection Items { get; } = new ImageComboBoxItemCollection();
    }
}

namespace DevExpress.XtraVerticalGrid
{
    public class RowProperties
    {
        public string Caption { get; set; } = "";
        public string FieldName { get; set; } = "";
    }

    public class BaseRow
    {
        public RowProperties Properties { get; } = new RowProperties();
    }

    // Editors used for every property of a given type.
    public class DefaultEditorCollection
    {
        readonly Dictionary<Type, RepositoryItem> editors = new Dictionary<Type, RepositoryItem>();
        public int Count { get { return editors.Count; } }
        public void Add(Type type, RepositoryItem editor) { editors[type] = editor; }
        public RepositoryItem this[Type type]
        {
            get { RepositoryItem e; return editors.TryGetValue(type, out e) ? e : null; }
        }
    }

    public class PropertyGridControl : Control
    {
        public DefaultEditorCollection DefaultEditors { get; } = new DefaultEditorCollection();

        // Raised when the grid picks the editor of a record cell; a handler may replace it.
        public event GetCustomRowCellEditEventHandler CustomRecordCellEdit;

        // The editor for a row's cell: the default editor of the property type, unless a
        // CustomRecordCellEdit handler replaces it.
        public RepositoryItem GetRecordCellEdit(BaseRow row, Type propertyType)
        {
            var e = new GetCustomRowCellEditEventArgs(row, DefaultEditors[propertyType]);
            CustomRecordCellEdit?.Invoke(this, e);
            return e.RepositoryItem;
        }
    }
}

namespace DevExpress.XtraVerticalGrid.Events
{
    public class GetCustomRowCellEditEventArgs : EventArgs
    {
        public GetCustomRowCellEditEventArgs(BaseRow row, RepositoryItem repositoryItem)
        {
            Row = row;
            RepositoryItem = repositoryItem;
        }
        public BaseRow Row { get; private set; }
        public RepositoryItem RepositoryItem { get; set; }
    }

    public delegate void GetCustomRowCellEditEventHandler(object sender, GetCustomRowCellEditEventArgs e);
}

namespace DevExpress.XtraReports.UserDesigner.Native
{
    public class PropertyGridService
    {
        public PropertyGridService(PropertyGridControl propertyGrid) { PropertyGrid = propertyGrid; }
        public PropertyGridControl PropertyGrid { get; private set; }
    }
}

namespace DevExpress.XtraReports.UserDesigner
{
    // The designer surface of a design form; it offers the designer services.
    public class XRDesignPanel : Panel
    {
        readonly PropertyGridService propertyGridService;

        public XRDesignPanel()
        {
            var grid = new PropertyGridControl { Dock = DockStyle.Right };
            Controls.Add(grid);
            propertyGridService = new PropertyGridService(grid);
        }

        public XtraReport Report { get; private set; }
        public string FileName { get; set; } = "";

        public void OpenReport(XtraReport report) { Report = report; }

        public new object GetService(Type serviceType)
        {
            if (serviceType == typeof(PropertyGridService)) return propertyGridService;
            return base.GetService(serviceType);
        }
    }

    public class XRDesignFormEx : Form
    {
        internal const string DesignerNotSupported =
            "The report designer is not part of the DevExpress stand-in (it needs the vendor's designer).";

        public XRDesignFormEx()
        {
            DesignPanel = new XRDesignPanel { Dock = DockStyle.Fill };
            Controls.Add(DesignPanel);
        }

        public XRDesignPanel DesignPanel { get; private set; }
        public string FileName
        {
            get { return DesignPanel.FileName; }
            set { DesignPanel.FileName = value; }
        }

        public void OpenReport(XtraReport report) { DesignPanel.OpenReport(report); }

        public new DialogResult ShowDialog() { throw new NotSupportedException(DesignerNotSupported); }
        public new void Show() { throw new NotSupportedException(DesignerNotSupported); }
    }
}
