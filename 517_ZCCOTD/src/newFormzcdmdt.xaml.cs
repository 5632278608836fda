/*
 * Edits or adds one row of table zcdmdt through a grid bound to newDataTable. The caller must fill
 * newDataTable before the window loads, because loading reads its first row. On load, a detached
 * copy of that row is kept as OldRow. In Add mode, a new row is seeded from it and appended; in
 * Edit mode, OldRow is used as the original values for the keyed update on OK. OK validates the
 * start date, saves, clears newDataTable and closes. Cancel closes without writing.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmDefine;
using LordeVik;
using SmReport;
using LorlaNor;
using SmErrorLib;

namespace ZCCOTD
{
    /// <summary>
    /// Interaction logic for newFormzcdmdt.xaml
    /// </summary>
    public partial class newFormzcdmdt : FormList
    {
        /// <summary>
        /// Row 0 must exist before Loaded fires; LoadForm runs outside the try block, so an empty
        /// table raises an unhandled exception there.
        /// </summary>
        public DataTable newDataTable;
        private DataRow OldRow = null;
        private SmDefine.ActionTask currActionTask;
        private CodeValueBindingObject IsInEditMode = null;
        public newFormzcdmdt(ActionTask Task)
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this); tblvnd.Text = StartupBase.M_MA_NT0;
            currActionTask = Task;

            switch (Task)
            {
                case ActionTask.Add:
                    this.Title = (StartupBase.M_LAN != "V" ? "Add": "Them dieu chinh du toan");
                    break;
                case ActionTask.Edit:
                    this.Title = (StartupBase.M_LAN != "V" ? "Edit" : "Sua dieu chinh du toan");
                    break;
                default:
                    break;
            }
        }

        private void LoadForm()
        {
            // These option values become display formats: the _nt fields use the foreign-currency
            // formats and the others the base ones.
            string m_ip_tien = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            string m_ip_tien_nt = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            string m_ip_gia = StartupBase.SysObj.GetOption("M_IP_GIA").ToString();
            string m_ip_gia_nt = StartupBase.SysObj.GetOption("M_IP_GIA_NT").ToString();

            DataTable fieldList = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            // The code box's MaxLength comes from the ma_td4 column's length in
            // StartUp.sqlTableName.
            this.txtma_td.MaxLength = ListFunc.GetLengthColumn(fieldList, "ma_td4");
            this.txtsl_td1.Format = m_ip_tien_nt;
            this.txtsl_td2_nt.Format = m_ip_gia_nt;
            this.txtsl_td3_nt.Format = m_ip_tien_nt;
            this.txtsl_td2.Format = m_ip_gia;
            this.txtsl_td3.Format = m_ip_tien;
           
            string ma_nt = newDataTable.Rows[0]["ma_nt"].ToString().Trim();
            // A blank currency is treated as the base currency.
            if (ma_nt == "")  ma_nt = StartupBase.M_MA_NT0;

            // Foreign-currency amounts are editable only for another currency; for example, blank
            // or equal to M_MA_NT0 makes both read-only.
            this.txtsl_td2_nt.IsReadOnly = (ma_nt == StartupBase.M_MA_NT0);
            this.txtsl_td3_nt.IsReadOnly = (ma_nt == StartupBase.M_MA_NT0);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Copy() detaches the snapshot, so edits made through the binding do not change
            // OldRow.
            OldRow = newDataTable.Copy().Rows[0];
            IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
            LoadForm();

            try
            {
                txtma_td.Focus();
                switch (currActionTask)
                {
                    case ActionTask.Add:
                        // The new row takes ma_vv from StartUp.ma_td1 and copies amounts, date and
                        // note from the first row; other columns stay at their defaults.
                        DataRow NewRow = newDataTable.NewRow();
                        NewRow["ma_vv"] = StartUp.ma_td1;
                        NewRow["sl_td1"] = OldRow["sl_td1"];
                        NewRow["sl_td2"] = OldRow["sl_td2"];
                        NewRow["sl_td3"] = OldRow["sl_td3"];
                        NewRow["sl_td2_nt"] = OldRow["sl_td2_nt"];
                        NewRow["sl_td3_nt"] = OldRow["sl_td3_nt"];
                        NewRow["ngay1"] = OldRow["ngay1"];
                        NewRow["ngay1"] = OldRow["ngay1"];
                        NewRow["ghi_chu"] = OldRow["ghi_chu"];
                        newDataTable.Rows.Add(NewRow);
                        // Add mode keeps no original row; save then takes the insert branch, which
                        // does not read OldRow.
                        OldRow = null;
                        // IsInEditMode is a resource from the window's XAML, so setting it true
                        // affects whatever is bound to it there.
                        IsInEditMode.Value = true;
                        break;
                    case ActionTask.Edit:
                        OldRow = newDataTable.Copy().Rows[0];
                        IsInEditMode.Value = true;
                        break;
                    default:
                        break;
                }

                gridMain.DataContext = newDataTable;
                txtsl_td1.Focus();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void save()
        {
            // Changes are accepted before writing; the database call receives OldRow and row 0
            // explicitly.
            this.newDataTable.AcceptChanges();
            int result = 0;
            if (currActionTask == SmDefine.ActionTask.Edit)
            {
                if (OldRow != null)
                {
                    // The update locates the record by "id" using OldRow, with row 0 supplying the
                    // new values. If OldRow is null, nothing is written.
                    result = ListFunc.updateRowInDatabaseByKey("zcdmdt", "id", OldRow, this.newDataTable.Rows[0], StartupBase.SysObj, "id");
                }
            }
            else
                result = LordeVik.ListFunc.inserRowInDataBase("zcdmdt", this.newDataTable.Rows[0], StartupBase.SysObj, "id");
        }

        private bool CheckValid()
        {
            // Only the start date is checked; on failure the first tab is selected so the field is
            // visible before it gets focus.
            if (!txtngay_hl.IsValueValid)
            {

                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(111, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtngay_hl.Focus();
                return false;
            }            
            return true;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (this.CheckValid())
            {
                save();
                // The table is cleared after a successful save, so only a confirmed OK leaves it
                // null.
                newDataTable = null;
                this.Close();
            }
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtma_td1_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty lookup result gives a blank description; otherwise the language picks
            // ten_vv or ten_vv2.
            tblma_td1_des.Text = txtma_td1.RowResult == null ? "" : txtma_td1.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString();
        }
    }
}
