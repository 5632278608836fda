/*
 * Shows a drop-down of units for a grid cell, taken from the row the cell belongs to. The item
 * list is a one-column table whose default view is the items source. UpdateDvt rebuilds that list
 * from the record's DataRowView each time the drop-down opens or the editor gets keyboard focus.
 * The editor's Value is bound to the enclosing CellValuePresenter, so the chosen unit goes back to
 * the cell, and closing the drop-down reloads the editor from the cell.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SmErrorLib;
using LordeVik;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmDefine;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
namespace JalroTra
{
    public class ComboBox2Dvt : Infragistics.Windows.Editors.XamComboEditor
    {
        /// <summary>
        /// Only the string "1" lets an editable control offer the row's second unit; the default
        /// "0" and any other value leave just the first.
        /// </summary>
        public static readonly DependencyProperty HaiDvtProperty = DependencyProperty.Register("HaiDvt", typeof(string), typeof(ComboBox2Dvt),
            new UIPropertyMetadata("0"));        
        public bool IsDataChanged { get; set; }
        public string OldValue { get; set; }
        /// <summary>
        /// The single table behind ItemsSource. UpdateDvt changes its rows in place rather than
        /// replacing it, so the bound view stays the same object.
        /// </summary>
        DataTable tblDvt = new DataTable("tbl2Dvt");
        public ComboBox2Dvt()
        {
            tblDvt.Columns.Add("dvt", typeof(string));
            this.ItemsSource = tblDvt.DefaultView;
            this.ValuePath = "dvt";
            this.DisplayMemberPath = "dvt";
            BindingEx be = new BindingEx("Value");
            be.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Infragistics.Windows.DataPresenter.CellValuePresenter)
            };
            this.SetBinding(XamComboEditor.ValueProperty, be);
            this.DropDownOpened += new EventHandler<RoutedEventArgs>(ComboBox2Dvt_DropDownOpened);
            this.DropDownClosed += new EventHandler<RoutedEventArgs>(ComboBox2Dvt_DropDownClosed);
        }
        /// <summary>
        /// After the drop-down closes, the editor is reloaded from the cell's value, so what it
        /// shows matches what the cell holds.
        /// </summary>
        void ComboBox2Dvt_DropDownClosed(object sender, RoutedEventArgs e)
        {
            BindingExpression be= this.GetBindingExpression(XamComboEditor.ValueProperty);
            if (be != null) be.UpdateTarget();
        }

        void ComboBox2Dvt_DropDownOpened(object sender, RoutedEventArgs e)
        {
            DataRecord rec = this.DataContext as DataRecord;
            UpdateDvt(rec);
        }
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            DataRecord rec = this.DataContext as DataRecord;
            UpdateDvt(rec);
            base.OnGotKeyboardFocus(e);
        }
        /// <summary>
        /// Preview focus runs before OnGotKeyboardFocus, so this compares OldValue with the text
        /// shown before UpdateDvt refreshes the list and value.
        /// </summary>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            IsDataChanged = OldValue != this.DisplayText;
            base.OnPreviewGotKeyboardFocus(e);
        }

        public string HaiDvt
        {
            get { return (string)GetValue(HaiDvtProperty); }
            set { SetValue(HaiDvtProperty, value); }
        }
        string _colma_vt = "ma_vt";
        public string ColumnMa_vt
        {
            get
            {
                return _colma_vt;
            }
            set
            {
                _colma_vt = value;
            }
        }
        /// <summary>
        /// Example: with dmvt_dvt "kg", dmvt_dvt_hai "t" and HaiDvt "1" on an editable control, the
        /// list becomes kg, t; when read-only or disabled it becomes kg plus the row's current dvt
        /// instead. Every exception is caught and ignored.
        /// </summary>
        public void UpdateDvt(DataRecord rec)
        {
            if (rec == null||rec.DataItem==null) return;
            try
            {
                DataRowView view = rec.DataItem as DataRowView;
                // The ma_loai check runs only when the layout has that field, because indexing a
                // missing cell would throw; "90" keeps the existing list.
                if (rec.FieldLayout.Fields.Any(x => x.Name == "ma_loai"))
                {
                    string maloai = rec.Cells["ma_loai"].Value.ToString().Trim();
                    if (maloai == "90") return;
                }
                DataTable tblResult = tblDvt.Clone();
                tblResult.Rows.Add(view["dmvt_dvt"].ToString());
                if (this.IsReadOnly || !this.IsEnabled)
                {
                    tblResult.Rows.Add(view["dvt"].ToString());
                }
                else
                {
                    if (HaiDvt == "1")
                    {
                        string dvt2 = view["dmvt_dvt_hai"].ToString();
                        if (dvt2 != "")
                        {
                            tblResult.Rows.Add(dvt2);
                        }
                    }
                }
                tblResult.AcceptChanges();
                // These two loops resize tblDvt to the result's count. Going from 1 row to 2,
                // AddNew runs once; going from 3 rows to 1, the last row is deleted twice.
                for (int i = tblDvt.DefaultView.Count; i < tblResult.Rows.Count; i++)
                    tblDvt.DefaultView.AddNew();
                while (tblDvt.DefaultView.Count > tblResult.Rows.Count)
                {
                    DataRowView viewDvt = tblDvt.DefaultView[tblDvt.DefaultView.Count - 1];
                    viewDvt.Delete();
                }
                for (int i = 0; i < tblDvt.DefaultView.Count; i++)
                    for (int j = 0; j < tblDvt.Columns.Count; j++)
                    {
                        DataRowView viewDvt = tblDvt.DefaultView[i];
                        viewDvt.BeginEdit();
                        viewDvt[j] = tblResult.Rows[i][j];
                        viewDvt.EndEdit();
                    }
                this.Value = view["dvt"].ToString();
                BindingExpression be = this.GetBindingExpression(XamComboEditor.ValueProperty);
                // Falls back to the first item, which is always dmvt_dvt, and writes it into the
                // record's dvt cell so the row agrees with the editor.
                if (this.SelectedIndex < 0)
                {
                    this.SelectedIndex = 0;
                    CellValuePresenter cell=be.DataItem as CellValuePresenter;
                    cell.Record.Cells["dvt"].Value = tblDvt.DefaultView[0][0];
                }
                if (be != null)
                    be.UpdateSource();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Filled on first read. While the control is not in a window, GetWindow gives null, which
        /// is not kept, so later reads look again.
        /// </summary>
        private Window _parentctrl = null;
        public Window ParentControl
        {
            get
            {
                if (_parentctrl == null)
                    _parentctrl = Window.GetWindow(this);
                return _parentctrl;
            }
        }
    }
}
