/*
 * Provides a grid-cell combo editor whose choices are the units held in the current row. Its Value
 * is bound to the enclosing CellValuePresenter's Value. Each time the drop-down opens or the
 * editor takes keyboard focus, UpdateDvt reads the row's DataRowView, rewrites the one-column
 * tblDvt in place, sets Value from the row's dvt field and pushes it to the cell. Closing the
 * drop-down re-reads the cell into the editor. tblDvt.DefaultView is assigned as ItemsSource once,
 * so every refresh edits that same view instead of replacing it.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using LordeVik;
using SmErrorLib;

namespace JalroTra
{
    public class ComboBox2Dvt : XamComboEditor
    {
        /// <summary>
        /// When "1" on an editable control, UpdateDvt offers the row's dmvt_dvt_hai value as a
        /// second choice; the default "0" leaves only one choice.
        /// </summary>
        public static readonly DependencyProperty HaiDvtProperty =
            DependencyProperty.Register("HaiDvt", typeof(string), typeof(ComboBox2Dvt), 
            new UIPropertyMetadata("0"));
        private Window _parentctrl;
        /// <summary>
        /// Holds a single string column dvt, added in the constructor; its DefaultView is the items
        /// source for the control's whole lifetime.
        /// </summary>
        private DataTable tblDvt = new DataTable("tbl2Dvt");
        private string _colma_vt= "ma_vt";

        public ComboBox2Dvt()
        {
            tblDvt.Columns.Add("dvt", typeof(string));
            base.ItemsSource = tblDvt.DefaultView;

            base.ValuePath = "dvt";
            base.DisplayMemberPath = "dvt";
            BindingEx bind = new BindingEx("Value");
            // FindAncestor ties Value to the nearest CellValuePresenter, so the binding resolves
            // only when the editor is hosted inside a grid cell.
            bind.RelativeSource = new System.Windows.Data.RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(CellValuePresenter) };
            this.SetBinding(ValueProperty, bind);

            DropDownOpened += ComboBox2Dvt_DropDownOpened;
            this.DropDownClosed += ComboBox2Dvt_DropDownClosed;
        }

        void ComboBox2Dvt_DropDownClosed(object sender, RoutedEventArgs e)
        {

            BindingExpression expre = this.GetBindingExpression(ValueEditor.ValueProperty);
            if (expre != null)
            {
                // Reloads the cell's value into the editor once the list closes.
                expre.UpdateTarget();
            }
           
        }

        private void ComboBox2Dvt_DropDownOpened(object sender, RoutedEventArgs e)
        {
            DataRecord rec = this.DataContext as DataRecord;
            UpdateDvt(rec);
        }

        public bool IsDataChanged { get; set; }

        public string OldValue { get; set; }

        /// <summary>
        /// DataContext is expected to be the row's DataRecord; anything else, or a record without a
        /// DataItem, makes UpdateDvt return at once.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e) 
        {
            DataRecord rec = this.DataContext as DataRecord;
            UpdateDvt(rec);
            base.OnGotKeyboardFocus(e);
        }
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // This runs before focus arrives, so it records whether DisplayText differs from
            // OldValue at that moment.
            this.IsDataChanged = this.OldValue != DisplayText;
            base.OnPreviewGotKeyboardFocus(e);
        }
        
        public string HaiDvt
        {
            get
            {
                return (string)GetValue(HaiDvtProperty);
            }
            set
            {
                SetValue(HaiDvtProperty, value);
            }
        }
        public string ColumnMa_vt
        {
            get
            {
                return this._colma_vt;
            }
            set
            {
                _colma_vt = value;
            }
        }

        /// <summary>
        /// Builds one or two choices in dtable: dmvt_dvt first, then either the record's own dvt
        /// when the control is read-only or disabled, or a non-empty dmvt_dvt_hai when HaiDvt is
        /// "1". Any exception is swallowed, so the list may be left partly updated.
        /// </summary>
        public void UpdateDvt(DataRecord rec)
        {
            if (rec == null || rec.DataItem==null)
            {
                return;
            }

            try
            {
                DataRowView mav = rec.DataItem as DataRowView;

                DataTable dtable = tblDvt.Clone();

                dtable.Rows.Add(mav["dmvt_dvt"].ToString());
                
                if (this.IsReadOnly || !this.IsEnabled)
                {
                    dtable.Rows.Add(mav["dvt"].ToString());
                }
                else if (this.HaiDvt == "1")
                {
                    string haidvt = mav["dmvt_dvt_hai"].ToString();
                    if (haidvt != "")
                    {
                        dtable.Rows.Add(haidvt);
                    }
                }
                dtable.AcceptChanges();
                // Resizes tblDvt to match dtable: with 1 row present and 2 wanted, AddNew runs
                // once; with 2 present and 1 wanted, the last row is deleted.
                for(int i= tblDvt.DefaultView.Count;i<dtable.Rows.Count;i++)
                {
                    tblDvt.DefaultView.AddNew();
                }
                while(tblDvt.DefaultView.Count>dtable.Rows.Count)
                {
                    DataRowView drv = tblDvt.DefaultView[tblDvt.DefaultView.Count-1];
                    drv.Delete();
                }

                for (int i = 0; i < tblDvt.DefaultView.Count; i++)
                {
                    for (int j = 0; j < tblDvt.Columns.Count; j++)
                    {
                        DataRowView drv = tblDvt.DefaultView[i];
                        drv.BeginEdit();
                        drv[j] = dtable.Rows[i][j];
                        drv.EndEdit();
                    }
                }

                this.Value = mav["dvt"].ToString();

                BindingExpression bindexpr = this.GetBindingExpression(ValueEditor.ValueProperty);

                // When the row's dvt is not among the choices, the first choice is selected and
                // written back to the record's dvt cell.
                if (this.SelectedIndex < 0)
                {
                    this.SelectedIndex = 0;
                    CellValuePresenter cvp = bindexpr.DataItem as CellValuePresenter;
                    cvp.Record.Cells["dvt"].Value = tblDvt.DefaultView[0][0];
                }
                
                if (bindexpr != null)
                { 
                    bindexpr.UpdateSource();
                }
            }
            catch (Exception)
            {
            }
        }
        
        public Window ParentControl
        {
            get
            {
                // The owning window is looked up on first access and then cached.
                if (this._parentctrl == null)
                {
                    this._parentctrl = Window.GetWindow(this);
                }
                return this._parentctrl;
            }
        }
    }
}
