/*
 * Collects a report filter: a date range, an account, a txtma_vv code, a unit code and extra
 * conditions from the GridSearch grid. The OK handler validates these and writes the dates into
 * StartUp.dtInfo. It then hides the form and passes everything to StartUp.CallReport. On load, the
 * grid is wired to the shared StartupBase and StartUp objects and the account box is filled from
 * StartUp.AccountFilter, which the OK handler writes back after each run. A second path,
 * btnXem_khai_bao_Click, opens a browse window over the thcp table and saves each edited row with
 * a parameterized UPDATE.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Threading;
using JalroTra;

namespace ZCCOVVTH3
{
    /// <summary>
    /// Interaction logic for FrmCOVVTH3.xaml
    /// </summary>
    public partial class FrmCOVVTH3 : FormFilter
    {
        /// <summary>
        /// Passed unchanged to StartUp.CallReport; nothing in this class sets it to false.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmCOVVTH3()
        {
            InitializeComponent();
            
            // The system object and display language are set in the constructor, before the Loaded
            // handler runs.
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;

            // Grid wiring and the account prefill are deferred to FrmFilter_Loaded.
            this.Loaded += new RoutedEventHandler(FrmFilter_Loaded);
        }
        
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;

            txttk_gt.Text = StartUp.AccountFilter;
            // SearchInit runs after the text is set. The lost-focus handler is then called
            // directly with null arguments to fill the account name label; the handler never reads
            // its event arguments, so null is accepted.
            txttk_gt.SearchInit();
            txttk_gt_PreviewLostFocus(txttk_gt,null);
            this.txtngay_ct1.Focus();
        }
        /// <summary>
        /// Static, and replaced each time Edit runs.
        /// </summary>
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowseF3;
        # region /* Control Event */

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // This is an exact type match, so a subclass of TextBoxAutoComplete holding focus
                // skips this check.
                if ((System.Windows.Input.Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete))))
                {
                    TextBoxAutoComplete tbac = System.Windows.Input.Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (tbac.ParentControl != null)
                    {
                        // If the focused lookup box rejects its current value, OK is abandoned and
                        // the form stays open.
                        if (!tbac.ParentControl.CheckLostFocus())
                            return;
                    }
                }

                // Commits any cell still being edited, so its value is included when the SQL
                // filter is generated.
                this.GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);                           
                GridSearch._GenerateSQLString();//From SmReport


                // Stored as short date strings in the current culture, with the time part dropped.
                StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(this.txtngay_ct1.Value).Date.ToShortDateString();
                StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(this.txtngay_ct2.Value).Date.ToShortDateString();

                // Hidden rather than closed, so the form instance survives after the report
                // starts.
                this.Hide();
               
                //--------Call Report--------                
                StartUp.AccountFilter = txttk_gt.Text.Trim();
                StartUp.CallReport(isFirstLoad, this.txtngay_ct1.Value, this.txtngay_ct2.Value, txtma_vv.Text.Trim(), GetAdvStringCondition(),this.txtMaDVCS.Text.Trim());
            }
        }      

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }              

        private void txtma_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // A null RowResult means the code matched no row, so the name label is cleared.
            if (txtma_vv.RowResult == null)
                tblten_vv.Text = "";
            else tblten_vv.Text = StartupBase.M_LAN == "V" ? txtma_vv.RowResult["ten_vv"].ToString() : txtma_vv.RowResult["ten_vv2"].ToString();
        }

        #endregion /* Control Event */

        #region /* Function */
        public string GetAdvStringCondition()
        {
            // The " 1 = 1 " seed lets a condition always be appended with " AND ". An empty filter
            // returns just " 1 = 1 "; a filter "X" gives " 1 = 1  AND X". Only element 0 of
            // arrStrFilter is used.
            string l_Condition = " 1 = 1 ";

            #region /* LIST ITEMS */
            //Cac dieu kien tu functionFilter            
            if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                l_Condition = l_Condition + " AND " + GridSearch.arrStrFilter[0];
            #endregion
            return l_Condition;
        }

        #endregion /* Function */

        private void txttk_gt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name is shown only when the box has text and the lookup found a row.
            if (!String.IsNullOrEmpty(txttk_gt.Text.Trim()) && txttk_gt.RowResult != null)
            {
                // Here M_LAN is trimmed and uppercased before comparing, whereas
                // txtma_vv_LostFocus compares it exactly.
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblNametk_gt.Text = txttk_gt.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblNametk_gt.Text = txttk_gt.RowResult["ten_tk2"].ToString();
                }
            }
            else
                lblNametk_gt.Text = "";
        }

        // Function
        private bool CheckValid()
        {
            // Every check is guarded by kq, so only the first failure shows a message and moves
            // focus; later checks are skipped.
            bool kq = true;
            if (kq && (this.txtngay_ct1.Value == null || this.txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(4265, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                kq = false;
                this.txtngay_ct1.Focus();
            }

            if (kq && !this.txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(4270, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                kq = false;
                this.txtngay_ct1.Focus();
                this.txtngay_ct1.SelectAll();
            }

            if (kq && (this.txtngay_ct2.Value == null || this.txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(4280, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                kq = false;
                this.txtngay_ct2.Focus();
            }

            if (kq && !this.txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(4285, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                kq = false;
                this.txtngay_ct2.Focus();
                this.txtngay_ct2.SelectAll();
            }

            // The casts rely on both values being DateTime, which the earlier checks support.
            // Equal start and end dates pass.
            if (kq && (DateTime)this.txtngay_ct1.Value > (DateTime)this.txtngay_ct2.Value)
            {
                ExMessageBox.Show(4290, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                kq = false;
                this.txtngay_ct1.Focus();
                this.txtngay_ct1.SelectAll();
            }

            return kq;
        }

        private void frmCOVVTH3_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
            }
        }

        private void Edit()
        {
            string sp_ten = StartUp.CommandInfo["store_proc"].ToString();
            // Loads every thcp row ordered by stt; arrayFields[0] supplies the column layout for
            // the browse window.
            SqlCommand oSqlCommand = new SqlCommand(("select * from thcp order by stt"));

            DataSet oDataSet = StartupBase.SysObj.ExcuteReader(oSqlCommand);
            oBrowseF3 = new FormBrowse(StartupBase.SysObj, oDataSet.Tables[0].DefaultView, StartUp.arrayFields[0]);
            // Pressing Esc in the browse grid closes its window through oBrowseF3_Esc.
            oBrowseF3.Esc += new FormBrowse.GridKeyUp_Esc(oBrowseF3_Esc);
            oBrowseF3.frmBrw.oBrowse.RecordUpdated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordUpdatedEventArgs>(oBrowse_RecordUpdated);
            oBrowseF3.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowseF3.frmBrw.Title = "Sua cach tinh";
            oBrowseF3.frmBrw.LanguageID = "ZCCOVVTH3_1";
            // Modal call that blocks until the browse window closes. Any saving happens row by row
            // in oBrowse_RecordUpdated.
            oBrowseF3.ShowDialog();
        }

        private void oBrowse_RecordUpdated(object sender, Infragistics.Windows.DataPresenter.Events.RecordUpdatedEventArgs e)
        {
            // Each cell value is read as text before being bound as a parameter.
            string name = e.Record.Cells["name"].Value.ToString();
            string name2 = e.Record.Cells["name2"].Value.ToString();
            string tk = e.Record.Cells["tk"].Value.ToString();
            string tk_du = e.Record.Cells["tk_du"].Value.ToString();
            string loai = e.Record.Cells["loai"].Value.ToString();
            string field_name = e.Record.Cells["field_name"].Value.ToString();

            string sp_ten = StartUp.CommandInfo["store_proc"].ToString();
            // The row is located by field_name, and its tk, tk_du, name, loai and name2 values are
            // overwritten.
            SqlCommand oSqlCommand = new SqlCommand(("update thcp set tk = @tk, tk_du = @tk_du, name = @name, loai = @loai, name2 = @name2 where field_name = @field_name"));
            oSqlCommand.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            oSqlCommand.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = tk_du;
            oSqlCommand.Parameters.Add("@name", SqlDbType.NVarChar).Value = name;
            oSqlCommand.Parameters.Add("@loai", SqlDbType.VarChar).Value = loai;
            oSqlCommand.Parameters.Add("@name2", SqlDbType.NVarChar).Value = name2;
            oSqlCommand.Parameters.Add("@field_name", SqlDbType.NVarChar).Value = field_name;

            // Runs once per updated record, so each edit is written immediately rather than
            // batched.
            StartupBase.SysObj.ExcuteNonQuery(oSqlCommand);
        }

        private void oBrowseF3_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }

        private void btnXem_khai_bao_Click(object sender, RoutedEventArgs e)
        {
            // Opens the thcp editor without affecting the filter fields on this form.
            Edit();
        }
    }    
}
