/*
 * A WPF form edits one record made of three lookup fields (product, production order, department)
 * and a detail grid, GrdCt, whose rows live in the second table of dsTmp. When a lookup box loses
 * focus, its handler copies names from the chosen lookup row into labels. It uses the plain column
 * when StartupBase.M_LAN is "V" and the column ending in "2" otherwise. Grid keys add a row (F4,
 * Ctrl+N) through NewRowCt or delete the active row (F8) after a confirmation. Clearing ma_vt in a
 * cell asks whether to keep entering lines and removes that row on No. Every add and remove goes
 * through dsTmp.Tables[1], so that dataset must hold at least two tables before the grid is used.
 */
using System; 
using System.Collections.Generic;
using System.ComponentModel; 
using System.Windows;
using System.Windows.Controls; 
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using Infragistics.Windows; 
using Infragistics.Controls; 
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events; 
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using LordeVik;
using SmErrorLib;
using JalroTra;
using Infragistics.Controls.Editors;
using Infragistics.Documents.Report;
using SmReport;
using Infragistics.Windows.Themes;
using JalroTra.ControlLib;
using LorlaNor;
using SmDefine;

namespace SOHDTT
{
    /// <summary>
    /// Interaction logic for FrmCapNhat.xaml
    /// </summary>
    public partial class FrmCapNhat : JalroTra.Form
    {
        #region khai bao        
       
       /// <summary>
       /// Detail rows sit in Tables[1] and are removed by their DefaultView position, so the view's
       /// row order has to match GrdCt's record order or the wrong row is removed.
       /// </summary>
       System.Data.DataSet dsTmp;
       /// <summary>
       /// Copied into the "tag" column of every detail row that NewRowCt creates.
       /// </summary>
       private string sTag = string.Empty;
       /// <summary>
       /// Set from the four-argument constructor, together with the next two fields.
       /// </summary>
       private string sso_lsxOld = string.Empty;
       private string sMabphtOld = string.Empty;
       private string sMaspOld = string.Empty;
       public  bool isCloseForm = false;
       private JalroTra.CodeValueBindingObject Voucher_Lan0;//Mã tham chiếu trong cmb
       private JalroTra.CodeValueBindingObject M_IP_SL;//Mã tham chiếu trong cmb
       /// <summary>
       /// Taken from the "IsInEditMode" resource; EnableEditMode sets it and GrdCt_GotFocus reads
       /// it.
       /// </summary>
       private JalroTra.EditModeBindingObject FormInEditMode;//Check 
       /// <summary>
       /// Both constructors fill this with the same three lookup boxes.
       /// </summary>
       private JalroTra.AutoCompleteTextBox[] alist = null;
       public  bool IsOk = false;
        #endregion  

        #region Ham khoi tao
        public FrmCapNhat()
        {
            InitializeComponent();
            // FindResource throws if the key is not defined, so the XAML must declare
            // IsInEditMode.
            FormInEditMode = (JalroTra.EditModeBindingObject)this.FindResource("IsInEditMode");                                    
            // In copy mode the confirm panel shows a Save button.
            if (StartUp.currActionTask == ActionTask.Copy) GridOkCancel.ButtonType = ConfirmButtonType.Save; // was Confirmation.CancelSave            
           alist = new JalroTra.AutoCompleteTextBox[] { txtMa_sp,txtSo_lsx,txtMa_bpht};
        }
        /// <summary>
        /// Unlike the parameterless constructor, this one also loads the window icon and binds the
        /// system object before storing the passed values.
        /// </summary>
        public FrmCapNhat(string tag,string so_lsx,string mabpht,string masp)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this); 
            BindingSysObj = StartupBase.SysObj;         
            sTag = tag;
            sso_lsxOld = so_lsx;
            sMabphtOld = mabpht;
            sMaspOld = masp;
            FormInEditMode = (JalroTra.EditModeBindingObject)this.FindResource("IsInEditMode");                        
            if (StartUp.currActionTask == ActionTask.Copy) GridOkCancel.ButtonType = ConfirmButtonType.Save; // was Confirmation.CancelSave            
            alist = new JalroTra.AutoCompleteTextBox[] { txtMa_sp, txtSo_lsx, txtMa_bpht };
        }
        #endregion

        #region Su Kien
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {                       
        }
        private void Form_Closed(object sender, EventArgs e)
        {            
        }


        /// <summary>
        /// Turning edit mode off also makes GrdCt_GotFocus stop adding a blank row.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {// Hàm Enable hoac diasable form
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion

        #region ConfirmGridView
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {            
        }

        /// <summary>
        /// Closes without saving anything.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion        
        #region  GridDtl

        /// <summary>
        /// Only the ma_vt column is handled. A blank code asks whether to continue: No removes the
        /// row and focuses OK, Yes reopens the cell. A filled code copies ten_vt, ten_vt2 and dvt
        /// from the lookup's chosen row.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (GrdCt.ActiveCell != null)
            {
                switch (e.Cell.Field.Name)
                {
                    case "ma_vt":
                        {
                            // A null editor value leaves the row as it is; DBNull and blank text
                            // go to the prompt below.
                            if (e.Editor.Value == null) return;
                            var txt1 = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as JalroTra.ControlHostEditor) as JalroTra.AutoCompleteTextBox;
                            DataRecord recordRows = GrdCt.ActiveRecord as DataRecord;
                            DataRowView rowView = recordRows.DataItem as DataRowView;

                            if (e.Editor.Value is DBNull || string.IsNullOrEmpty(e.Editor.Value.ToString().Trim()))
                            {
                                // Message 795 asks whether to keep entering lines; No is the
                                // default button.
                                if (ExMessageBox.Show(795, StartupBase.SysObj, "Có nhập tiếp không?", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                {

                                    if (recordRows != null)
                                    {
                                        int index = 0;
                                        int nIndex = 0;
                                        Cell cellAc = GrdCt.ActiveCell;
                                        index = recordRows.Index;
                                        // When the only row is blanked, a new blank row is added
                                        // first. Example: one row, add gives two, row 0 is
                                        // removed, and one blank row remains, so the grid never
                                        // ends up empty here.
                                        if (recordRows.Index == 0)
                                        {
                                            if (GrdCt.Records.Count == 1)
                                                this.GrdCt_AddNewRecord(null, null);
                                        }
                                        else if (recordRows.Index == (GrdCt.Records.Count - 1))
                                        {
                                            index = recordRows.Index - 1;
                                        }

                                        nIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                                        // Drops the pending edit before the row is removed, so it
                                        // is not written back.
                                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                                        if (nIndex >= 0)
                                        {
                                            // Removal uses the record's own index; AcceptChanges
                                            // then marks every remaining row of the table as
                                            // unchanged.
                                            dsTmp.Tables[1].Rows.Remove(dsTmp.Tables[1].DefaultView[recordRows.Index].Row);
                                            dsTmp.Tables[1].AcceptChanges();

                                            // After a removal the last record becomes active,
                                            // whichever row was removed.
                                            if (GrdCt.Records.Count > 0)
                                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                                        }
                                    }


                                    // Deferred to Background priority so the focus moves only
                                    // after the grid has finished its own edit-end handling.
                                    this.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        GridOkCancel.pnlButton.btnOk.Focus();
                                    }), DispatcherPriority.Background);
                                }
                                else
                                {
                                    // Reopens the same cell with the lookup list shown, so the
                                    // user can pick a code.
                                    this.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        txt1.IsShowGrid = true;
                                        GrdCt.ActiveCell = e.Cell;
                                        GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                    }), DispatcherPriority.Background);
                                }
                            }
                            else 
                            {
                                // Names are copied only when the lookup has a chosen row;
                                // otherwise the name cells keep their old values.
                                if (txt1.RowResult != null)
                                {
                                    e.Cell.Record.Cells["ten_vt"].Value = txt1.RowResult["ten_vt"];
                                    e.Cell.Record.Cells["ten_vt2"].Value = txt1.RowResult["ten_vt2"];
                                    e.Cell.Record.Cells["dvt"].Value = txt1.RowResult["dvt"];  
                                }
                              }
                        }
                        break;
                }
            }
         }
        /// <summary>
        /// Called directly with null arguments; it always returns true, even when NewRowCt logged
        /// an error.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {            
             NewRowCt();
            return true;            
        }
        /// <summary>
        /// After records are deleted, focus moves to OK once the grid settles.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                GridOkCancel.pnlButton.btnOk.Focus();            
            }),DispatcherPriority.Background);
        }


        private void GrdCt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

            switch (e.Key)
            {
                // A new row is added only if the active row already has ma_vt, so blank rows
                // cannot pile up. The new row is appended, made active and opened at ma_vt.
                case Key.F4:
                    DataRecord rc = GrdCt.ActiveRecord as DataRecord;
                    if (rc == null || rc.Cells["ma_vt"].Value == null || rc.Cells["ma_vt"].Value.ToString() == "") return;
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                    break;
                case Key.F8:
                    // Message 1530 asks for confirmation; answering No keeps the row.
                    if (ExMessageBox.Show(1530, StartupBase.SysObj, "Có chắc chắn xóa không?", "Example Accounting 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                    DataRecord r = GrdCt.ActiveRecord as DataRecord;
                    if (r != null)
                    {
                        int index = 0;
                        int nIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        index = r.Index;
                        // Any open edit is discarded first so the deleted row is not committed.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);


                        if (nIndex >= 0)
                        {
                            // The same position is then re-selected. Example: with 3 rows,
                            // deleting index 2 leaves 2 rows, so index 2 >= 2 and record 1 becomes
                            // active. Deleting index 0 activates the row that was second.
                            dsTmp.Tables[1].Rows.Remove(dsTmp.Tables[1].DefaultView[index].Row);
                            dsTmp.Tables[1].AcceptChanges();                            

                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[index >= GrdCt.Records.Count ? GrdCt.Records.Count - 1 : index];
                            else
                            {
                                // With no rows left, focus moves to the OK button.
                                this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    GridOkCancel.pnlButton.btnOk.Focus();
                                }), System.Windows.Threading.DispatcherPriority.Background);
                            }
                        }
                    }


                    break;
            }
        }
        /// <summary>
        /// Ctrl+N does the same as F4. Keyboard state is read rather than e.Key, so either Ctrl key
        /// works.
        /// </summary>
        private void GrdCt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                DataRecord rc = GrdCt.ActiveRecord as DataRecord;
                if (rc == null || rc.Cells["ma_vt"].Value == null || rc.Cells["ma_vt"].Value.ToString() == "") return;
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
     
                GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["ma_vt"];
            }

        }
        #endregion

       

     

        #region So_lsx

        /// <summary>
        /// Fills the production-order name and its ngay_lkh date from the chosen row; both labels
        /// are cleared when there is no chosen row.
        /// </summary>
        private void txtSo_lsx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (this.txtSo_lsx != null)
            {
                if (txtSo_lsx.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lblTenLsx.Text = txtSo_lsx.RowResult["ten_lsx"].ToString();
                    else
                        lblTenLsx.Text = txtSo_lsx.RowResult["ten_lsx2"].ToString();
                    lblNgayLsx.Value = txtSo_lsx.RowResult["ngay_lkh"];
                }
                else
                {
                    lblTenLsx.Text = "";
                    lblNgayLsx.Value = DBNull.Value;
                }
            }
            else
            {
                lblTenLsx.Text = "";
                lblNgayLsx.Value = DBNull.Value;
            }

        }

        #endregion

        #region Ma_bpth
        /// <summary>
        /// Same pattern for the department name, with no date label.
        /// </summary>
        private void txtMa_bpht_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMa_bpht != null)
            {
                if (txtMa_bpht.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lblTen_bpht.Text = txtMa_bpht.RowResult["ten_bpht"].ToString();
                    else
                        lblTen_bpht.Text = txtMa_bpht.RowResult["ten_bpht2"].ToString();

                }
                else
                {
                    lblTen_bpht.Text = ""; 
                }
            }
            else
            {
                lblTen_bpht.Text = "";
            }
        }
    #endregion

        #region Ma_sp
        /// <summary>
        /// Fills the product name and copies doi_tuong_gt into its text box. With no chosen row,
        /// both are left unchanged rather than cleared.
        /// </summary>
        private void txtMa_sp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {

            if (this.txtMa_sp != null)
            {
                if (txtMa_sp.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                        lblTenSp.Text = txtMa_sp.RowResult["ten_vt"].ToString();
                    else
                        lblTenSp.Text = txtMa_sp.RowResult["ten_vt2"].ToString();
                   txtDoi_tuong_gt.Text=  txtMa_sp.RowResult["doi_tuong_gt"].ToString();
                   // Passes true only when called from the focus event, since a direct call would
                   // pass a null e.
                   ValidDoi_tuong_gt(e != null);
                }
                

            }
            else
            {
                lblTenSp.Text = "";
                txtDoi_tuong_gt.Text = "";
            }
         
 

        }



        #endregion

        #region Button

        /// <summary>
        /// Each new detail row carries sTag, empty ngay_hl1/ngay_hl2 dates and sl_dm 0. A failure
        /// is logged through ErrorLog and not rethrown, so callers go on as if the row exists.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow r = dsTmp.Tables[1].NewRow();
                r["tag"] = sTag;
                r["ngay_hl1"] = DBNull.Value;
                r["ngay_hl2"] = DBNull.Value;
                r["sl_dm"] = 0;
                dsTmp.Tables[1].Rows.Add(r);            
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region DataGridView (NewRecord)

        #endregion

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void GridOkCancel_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void pnlButton_GotFocus(object sender, RoutedEventArgs e)
        {

        }
        #region tungay

        private void txtDenngay_GotFocus(object sender, RoutedEventArgs e)
        {
          
        }

        private void txtDenngay_LostFocus(object sender, RoutedEventArgs e)
        {
          
        }
        #endregion
        #region Denngay

        private void txtTungay_GotFocus(object sender, RoutedEventArgs e)
        {
          
        }

        private void txtTungay_LostFocus(object sender, RoutedEventArgs e)
        {
           
        }
        #endregion

        private void txtDoi_tuong_gt_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {

        }
        /// <summary>
        /// Returns at once in view mode.
        /// </summary>
        private void ValidDoi_tuong_gt(bool focus)
        {
            if (StartUp.currActionTask == ActionTask.View) return;
        }

        /// <summary>
        /// In edit mode, an empty grid gets one blank row when it takes focus. This is done at
        /// Background priority so the focus change completes first.
        /// </summary>
        private void GrdCt_GotFocus(object sender, RoutedEventArgs e)
        {
            if (FormInEditMode.IsEditMode == false) return;
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
               if(GrdCt.Records.Count==0)
                   this.GrdCt_AddNewRecord(null, null);
            }), DispatcherPriority.Background);
        }

    }
}
