/*
 * A tab item that hosts a single DataGridViewEx and sets up its columns in code for a list of
 * named option values. The constructor builds one field layout with auto-generation turned off, so
 * only the fields added here appear. Callers fill the grid with data through the DataGrid
 * property. No field allows editing, and the layout forbids adding or deleting records.
 */
using System;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Windows;
using System.Data.SqlClient;

namespace SmOptions
{
    public class TabOption : ExTabItem
    {
        /// <summary>
        /// SubKey is plain storage; this class never reads it.
        /// </summary>
        string m_SubKey;
        public string SubKey
        {
            get
            {
                return m_SubKey;
            }
            set
            {
                m_SubKey = value;
            }
        }

        DataGridViewEx dataGrid = new DataGridViewEx();

        public TabOption()
        {
            // The Grid wrapper stretches the data grid to fill the tab's content area.
            Grid grd = new Grid();
            grd.Children.Add(dataGrid);

            Content = grd;

            dataGrid.Name = "dgView";
            dataGrid.GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;
            dataGrid.FieldLayoutSettings.AutoGenerateFields = false;
            dataGrid.FieldSettings.AllowGroupBy = true;

            FieldLayout fl = new FieldLayout();
            fl.Settings.AllowAddNew = false;
            fl.Settings.AllowDelete = false;
            dataGrid.FieldLayouts.Add(fl);

            // Besides AllowEdit, the editor style marks the text editor read-only and right-aligns
            // both the editor and its content.
            Field f = new Field("Stt", "Stt");
            f.Settings.Width = new FieldLength(45);
            f.Settings.AllowEdit = false;
            fl.Fields.Add(f);
            System.Windows.Style style = new System.Windows.Style(typeof(Infragistics.Windows.Editors.XamTextEditor));
            Setter st = new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true);
            style.Setters.Add(st);
            st = new Setter(Infragistics.Windows.Editors.ValueEditor.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Right);
            style.Setters.Add(st);
            st = new Setter(Infragistics.Windows.Editors.ValueEditor.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right);
            style.Setters.Add(st);
            f.Settings.EditorStyle = style;

            Field fDescript = new Field("Descript", "Tên tham số");
            fDescript.Settings.Width = new FieldLength(550);
            // Exactly one description column shows: Descript when StartupBase.M_LAN equals "V",
            // and Descript2 otherwise. Both use the same 550 width.
            fDescript.Visibility = StartupBase.M_LAN.Equals("V") ? Visibility.Visible : Visibility.Collapsed;
            fDescript.Settings.AllowEdit = false;
            fl.Fields.Add(fDescript);
            Field fDescript2 = new Field("Descript2", "Name");
            fDescript2.Settings.Width = new FieldLength(550);
            fDescript2.Visibility = StartupBase.M_LAN.Equals("V") ? Visibility.Collapsed : Visibility.Visible;
            fDescript2.Settings.AllowEdit = false;
            fl.Fields.Add(fDescript2);

            // Value is shown but not editable in the grid, so changes to it have to come from
            // outside the grid.
            Field fValue = new Field("Value", "Giá trị");
            fValue.Settings.Width = new FieldLength(247);
            fValue.Settings.AllowEdit = false;
            fl.Fields.Add(fValue);

            // Name, FormatType, InputMask and Default get zero width and zero maximum cell width,
            // so they stay in the layout but take up no visible space.
            Field fName = new Field("Name", "Tên biến");
            fName.Settings.Width = new FieldLength(0);
            fName.Settings.CellMaxWidth = 0;
            fName.Settings.AllowEdit = false;
            fl.Fields.Add(fName);
            Field fFormatType = new Field("FormatType", "Kiểu dữ liệu");
            fFormatType.Settings.Width = new FieldLength(0);
            fFormatType.Settings.CellMaxWidth = 0;
            fFormatType.Settings.AllowEdit = false;
            fl.Fields.Add(fFormatType);
            Field fInputMask = new Field("InputMask", "Mask");
            fInputMask.Settings.Width = new FieldLength(0);
            fInputMask.Settings.CellMaxWidth = 0;
            fInputMask.Settings.AllowEdit = false;
            fl.Fields.Add(fInputMask);
            Field fDefault = new Field("Default", "Mặc định");
            fDefault.Settings.Width = new FieldLength(0);
            fDefault.Settings.CellMaxWidth = 0;
            fDefault.Settings.AllowEdit = false;
            fl.Fields.Add(fDefault);

        }

        /// <summary>
        /// Returns the grid instance created with this tab, so callers can bind data to it and
        /// handle selection on it.
        /// </summary>
        public DataGridViewEx DataGrid
        {
            get
            {
                return dataGrid;
            }
        }
    }
}
