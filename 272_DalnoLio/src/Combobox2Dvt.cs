using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Input;
using System.Windows.Data;

namespace DalnoLio
{
    /// <summary>
    /// Combobox listing the main unit (dmvt_dvt) and the second unit (dmvt_dvt_hai)
    /// Based on XamCombobox of Infragistics
    /// </summary>
    public class ComboBox2Dvt : XamComboEditor
    {
        /// <summary>
        /// translate property HaiDvt (on / off) to control Item list
        /// </summary>
        public static readonly DependencyProperty HaiDvtProperty = DependencyProperty.Register("HaiDvt", typeof(String), typeof(ComboBox2Dvt),new UIPropertyMetadata("0"));
 
        private DataTable tblDvt = new DataTable("tbl2Dvt");
        private String _colma_vt = "ma_vt";
        /// <summary>
        /// control the combo box control
        /// </summary>
        public ComboBox2Dvt()
        {
            // The one-column table's DefaultView stays the ItemsSource for the life of the
            // control. UpdateDvt edits its rows in place instead of replacing it.
            tblDvt.Columns.Add("dvt", typeof(String));
            this.ItemsSource = tblDvt.DefaultView;
            this.ValuePath = "dvt";
            this.DisplayMemberPath = "dvt";
            BindingEx myBinding = new BindingEx("Value");
            // Value is bound to the enclosing CellValuePresenter's Value, so the editor only works
            // inside a grid cell.
            myBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(CellValuePresenter) };
            base.SetBinding(ValueProperty, myBinding);
            this.DropDownOpened += new EventHandler<RoutedEventArgs>(ComboBox2Dvt_DropDownOpened);
            this.DropDownClosed += new EventHandler<RoutedEventArgs>(ComboBox2Dvt_DropDownClosed);
        }

        /// <summary>
        /// When Drop down action close => DropdownClosed event update the filed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ComboBox2Dvt_DropDownClosed(object sender, RoutedEventArgs e)
        {
            // After the list closes, Value is read back from the cell.
            var exp1 = this.GetBindingExpression(ValueProperty);
            if (exp1 != null) exp1.UpdateTarget();
        }

        /// <summary>
        /// When Drop down item, update the DataRowView which the combox in 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ComboBox2Dvt_DropDownOpened(object sender, RoutedEventArgs e)
        {
            var rec = this.DataContext as DataRecord;
            UpdateDvt(rec);
        }

        /// <summary>
        /// To determine DisplayChanges
        /// </summary>
        public Boolean IsDataChanged { get; set; }

        /// <summary>
        /// First value of combo box
        /// </summary>
        public String OldValue { get; set; }

        /// <summary>
        /// Update Item List Change when the GotKeyboardFocus to this ComboBox
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            var rec = this.DataContext as DataRecord;
            UpdateDvt(rec);
            base.OnGotKeyboardFocus(e);
        }

        /// <summary>
        /// First value of combo box 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // This runs before focus arrives. While OldValue is unset, IsDataChanged is true
            // unless DisplayText is also null.
            IsDataChanged = (OldValue != this.DisplayText);
            base.OnPreviewGotKeyboardFocus(e);
        }
  
        /// <summary>
        ///  Status of the second unit in the combo.
        ///  = 1 second unit shown in combo box
        ///  = 0 ( or different from 1) second unit not shown in combobox.
        /// </summary>
        public String HaiDvt
        {
            get { return (String)GetValue(HaiDvtProperty); }
            set
            {
                SetValue(HaiDvtProperty, value);
            }
        }

        /// <summary>
        /// Item code Column name, default "ma_vt"
        /// </summary>
        public String ColumnMa_vt
        {
            get { return _colma_vt; }
            set { _colma_vt = value; }
        }

        /// <summary>
        /// Update Item_List from the dta in record
        /// </summary>
        /// <param name="rec"></param>
        public void UpdateDvt(DataRecord rec)
        {
            
            // The list always starts with dmvt_dvt. When read-only or disabled, the row's current
            // dvt is added. Otherwise, when HaiDvt is "1", a non-empty dmvt_dvt_hai is added. For
            // example, "kg" and "g" with HaiDvt "1" give ["kg", "g"].
            if (rec == null || rec.DataItem == null) return;
            try
            {
                var drRow = rec.DataItem as DataRowView;
                DataTable dt = tblDvt.Clone();
                dt.Rows.Add(new object[] { drRow["dmvt_dvt"].ToString() });
                if (this.IsReadOnly || !this.IsEnabled)
                    dt.Rows.Add(new object[] { drRow["dvt"].ToString() });
                else if (HaiDvt == "1")
                {
                    var dvtHai = drRow["dmvt_dvt_hai"].ToString();
                    if (dvtHai != "") dt.Rows.Add(new object[] { dvtHai });
                }
                dt.AcceptChanges();
                // The view is grown or shrunk to the new row count and the values are then copied
                // row by row, which keeps the same ItemsSource instance.
                for (int i = tblDvt.DefaultView.Count; i < dt.Rows.Count; i++) tblDvt.DefaultView.AddNew();
                while (tblDvt.DefaultView.Count > dt.Rows.Count)
                {
                    var dv = tblDvt.DefaultView[tblDvt.DefaultView.Count - 1];
                    dv.Delete();
                   
                }
  
                for (int i = 0; i < tblDvt.DefaultView.Count; i++)
                    for (int j = 0; j < tblDvt.Columns.Count; j++)
                    {
                        DataRowView dv = tblDvt.DefaultView[i];
                        dv.BeginEdit();
                        dv[j] = dt.Rows[i][j];
                        dv.EndEdit();
                    }
                // If the row's dvt is not in the new list, the first unit is selected and written
                // to the cell's "dvt".
                this.Value = drRow["dvt"].ToString();
                var bindingexpression = this.GetBindingExpression(ValueProperty);
                if (this.SelectedIndex < 0)
                {
                    this.SelectedIndex = 0;
                    var cv = bindingexpression.DataItem as CellValuePresenter;
                    cv.Record.Cells["dvt"].Value = tblDvt.DefaultView[0][0];
                }
                // Pushes the value back to the cell.
                if (bindingexpression != null) bindingexpression.UpdateSource();
            }
            catch (Exception)
            {
                
            }
           
        }

        Window _parentctrl = null;
        public Window ParentControl
        {
            get
            {
                // The window is looked up on first access and cached. A null result is looked up
                // again on the next access.
                if (_parentctrl == null) _parentctrl =Window.GetWindow(this);
                return _parentctrl;
            }
        }      
    }
}
