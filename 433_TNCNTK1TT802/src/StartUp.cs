using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using SmReport;

namespace TNCNTK1_TT80_2
{
    /// <summary>
    /// Module entry point: asks for the month or quarter (Glthuetk1nALoc), loads the declaration
    /// lines from the command's stored procedure into a browse grid, writes edited values back,
    /// and offers print (F7) and XML export (F4). Written after the TT80 module's StartUp
    /// (019_TNCNTK1TT80), for this module's monthly or quarterly filter.
    /// </summary>
    public class StartUp : StartupBase
    {
        private static DataSet dsTNCNTK1;
        private static DataRow drCommandInfo;
        private FormBrowse oBrowse;
        public static string Ma_nt0 = "VND";
        public static string M_VERSION_HTKK = "";

        private static DataTable dtInfo;
        public static DataTable dtTNCNTK1;
        public static DataTable dtSub1;
        public static DataTable dtSub2;
        private static SqlCommand cmdQuery;
        /// <summary>
        /// Holds a single row bound to the filter dialog; row 0 carries ma_bp and mau_bc and is
        /// read back in GenSql.
        /// </summary>
        private static DataTable dtFilter = new DataTable("Filter");
        private int nmau_bc;
        public static int nLanbosung = 0;
        public static int Nam1;
        public static int Ky1;
        public static int Ky2;
        public static int qui;
        /// <summary>True when the filter asked for a month, false for a quarter.</summary>
        public static bool isBaoCaoThang;
        public static string sParam;
        public static DateTime M_ngay_ct0;
        public static DateTime M_ngay_ct1;
        public static DateTime M_ngay_ct2;
        private Glthuetk1nALoc loc;
        private static string M_MST = "";
        private static string M_DIA_CHI = "Liên hệ với Northwind để biết thêm chi tiết";
        private static string M_DIA_CHI2 = "Liên hệ với Northwind để biết thêm chi tiết";
        private static string M_TINH_THANH = "";
        private static string M_QUAN_HUYEN = "";
        private static string M_PHONE = "";
        private static string M_FAX = "";
        private static string M_EMAIL = "";
        public static string K_XML = "";
        public static string Ip_gia;
        public static string Ip_gia_nt;
        public static string Ip_tien;
        public static string Ip_tien_nt;
        public static string Ip_sl;
        public static int Bo_sung = 0;
        private string _ten_gd;
        private string _ten_ktt;

        public override void Run()
        {
            Namespace = "TNCNTK1_TT80_2";
            Show(Menu_Id);
        }

        public static string TemplateFields { get; set; }

        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            // Any language code other than "V" takes the Ebrowse1, Title2 and Bar2 columns.
            if (M_LAN == "V")
            {
                TemplateFields = drCommandInfo["Vbrowse1"].ToString();
            }
            else
            {
                TemplateFields = drCommandInfo["Ebrowse1"].ToString();
            }

            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            _ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            _ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();
            try
            {
                DataTable dtReg = SysObj.GetRegInfo();
                // Address lines come from rows 5 and 6 of the registration table; with fewer rows
                // the exception is swallowed and the earlier values stay.
                M_DIA_CHI = dtReg.Rows[5]["content"].ToString();
                M_DIA_CHI2 = dtReg.Rows[6]["content"].ToString();
            }
            catch (Exception) { }
            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_VERSION_HTKK = (string)SysObj.GetOption("M_VER_HTKK_NEW");
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();

            Ip_gia = (string)SysObj.GetOption("M_IP_GIA");
            Ip_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
            Ip_tien = (string)SysObj.GetOption("M_IP_TIEN");
            Ip_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            Ip_sl = (string)SysObj.GetOption("M_IP_SL");

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("bosunglan");
            dtInfo.Columns.Add("M_MST");
            dtInfo.Columns.Add("M_DIA_CHI");
            dtInfo.Columns.Add("M_DIA_CHI2");
            dtInfo.Columns.Add("M_TINH_THANH");
            dtInfo.Columns.Add("M_QUAN_HUYEN");
            dtInfo.Columns.Add("M_PHONE");
            dtInfo.Columns.Add("M_FAX");
            dtInfo.Columns.Add("M_EMAIL");
            dtInfo.Columns.Add("ky1", typeof(int));
            dtInfo.Columns.Add("ky2", typeof(int));
            dtInfo.Columns.Add("qui", typeof(int));
            dtInfo.Columns.Add("nam", typeof(int));
            dtInfo.Columns.Add("ngay1", typeof(DateTime));
            dtInfo.Columns.Add("ngay2", typeof(DateTime));
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ma_bp", typeof(string));
            dtFilter.Columns.Add("mau_bc", typeof(int));
            dtFilter.Rows.Add(new object[] { "", 1 });
            loc = new Glthuetk1nALoc();
            loc.DataContext = dtFilter;

            loc.XuLy = this;
            List<ComboBoxDataItem> mau = new List<ComboBoxDataItem>();
            mau.Add(new ComboBoxDataItem("1", M_LAN == "V" ? "Mẫu " + Ma_nt0 : "Form " + Ma_nt0));
            mau.Add(new ComboBoxDataItem("2", M_LAN == "V" ? "Mẫu ngoại tệ" : "Form Fc"));
            loc.cboMauBc.ItemsSource = mau;
            loc.cboMauBc.DisplayMemberPath = "DisplayText";
            loc.cboMauBc.ValuePath = "Value";
            loc.cboMauBc.Value = "1";
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V")
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            // When the host process is not ZalnoVel, the module shuts the application down on
            // cancel or on an empty result; inside ZalnoVel it only returns, so the host keeps
            // running.
            if (!loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown();
                }

                return;
            }

            sParam = drCommandInfo["parameter"].ToString();
            GenSql();

            dsTNCNTK1 = SysObj.ExcuteReader(cmdQuery);
            if (dsTNCNTK1 == null || dsTNCNTK1.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown();
                }

                return;
            }

            // The procedure must return at least three result sets in this order: declaration
            // lines, then the two sub tables used by the report.
            dtTNCNTK1 = dsTNCNTK1.Tables[0];
            dtSub1 = dsTNCNTK1.Tables[1];
            dtSub2 = dsTNCNTK1.Tables[2];

            // A DataTable can belong to only one DataSet; this works because dtFilter is recreated
            // on every Show.
            dsTNCNTK1.Tables.Add(dtFilter);


            nmau_bc = 0;
            string strBrowse = "";
            if (M_LAN == "V")
            {
                strBrowse = drCommandInfo["Vbrowse1"].ToString();
            }
            else
            {
                strBrowse = drCommandInfo["Ebrowse1"].ToString();
            }

            oBrowse = new FormBrowse(SysObj, dtTNCNTK1.DefaultView, strBrowse);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);

            // The write-back handler is attached only when one of the sub tables has rows.
            if (dtSub1.Rows.Count > 0 || dtSub2.Rows.Count > 0)
            {
                oBrowse.DataGrid.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(DataGrid_EditModeEnded);
            }

            // Inserting at index 2 pushes the item that was there to index 3, and that item is
            // then hidden. For items A,B,C,D this gives A,B,XML,C(hidden),D.
            object tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tb != null)
            {
                ToolBar tb0 = tb as ToolBar;
                var exportXml = new ToolBarButton();
                exportXml.BorderBrush = System.Windows.Media.Brushes.Transparent;
                exportXml.Name = "btnF4";
                exportXml.Text = "Xuất XML";
                exportXml.ToolTip = "F4";
                exportXml.ImagePath = @"Images\AddNew.png";
                exportXml.Click += new RoutedEventHandler(exportXml_Click);

                tb0.Items.Insert(2, exportXml);
                (tb0.Items[3] as ToolBarButton).Visibility = System.Windows.Visibility.Collapsed;
            }


            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "tncntk1Browse";
            
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Ctrl+L reopens the filter window that was kept after ShowDialog. The Closing handler
        /// cancels the close and hides the window, so the same instance and its values can be
        /// reused.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;

            loc.Visibility = Visibility.Visible;

            // Focus is deferred to Background priority so it runs after the window has become
            // visible and finished layout.
            loc.Dispatcher.BeginInvoke(new Action(() => loc.txtYear1.Focus()), System.Windows.Threading.DispatcherPriority.Background);

            loc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                loc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Only a changed gia_tri cell is saved. The database row and the matching rows in both sub
        /// tables get the same value, so a print reflects the edit without reloading.
        /// </summary>
        void DataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (e.Cell.IsDataChanged && e.Cell.Field.Name.Equals("gia_tri"))
            {
                DataRowView row = e.Cell.Record.DataItem as DataRowView;

                /*Update Data*/
                SqlCommand cmd = new SqlCommand();
                // The table name comes from sParam inside brackets, with "]" doubled so the name
                // stays a single identifier. Because the match uses LIKE, "%" or "_" in ma_so act
                // as wildcards.
                cmd.CommandText = "Update [" + sParam.Replace("]", "]]") + "] SET gia_tri = @gia_tri WHERE ma_so LIKE @ma_so";
                cmd.Parameters.Add("@gia_tri", SqlDbType.Decimal).Value = e.Cell.Value;
                cmd.Parameters.Add("@ma_so", SqlDbType.VarChar).Value = row["ma_so"].ToString().Trim();
                SysObj.ExcuteNonQuery(cmd);

                /*Cap nhat lai du lieu bang Data1*/
                if (dtSub1.Rows.Count > 0)
                {
                    var dt1 = dtSub1.Select("ma_so LIKE '" + row["ma_so"].ToString().Trim() + "'");
                    if (dt1.Length > 0)
                    {
                        foreach (var row2 in dt1)
                        {
                            row2["gia_tri"] = e.Cell.Value;
                        }
                    }
                }

                /*Cap nhat lai du lieu bang Data2*/
                if (dtSub2.Rows.Count > 0)
                {
                    var dt1 = dtSub2.Select("ma_so LIKE '" + row["ma_so"].ToString().Trim() + "'");
                    if (dt1.Length > 0)
                    {
                        foreach (var row2 in dt1)
                        {
                            row2["gia_tri"] = e.Cell.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the stored procedure call from the filter window: a month of Nam1 (monthly
        /// report, qui 0) or a quarter of it (qui 1 to 4, its months Ky1 to Ky2).
        /// </summary>
        public void GenSql()
        {
            Nam1 = Convert.ToInt32(loc.txtYear1.Value);
            if (isBaoCaoThang)
            {
                qui = 0;
                Ky1 = Convert.ToInt32(loc.txtThang.Value);
                Ky2 = Ky1;
            }
            else
            {
                qui = Convert.ToInt32(loc.txtPeriod.Value);
                Ky1 = (qui - 1) * 3 + 1;
                Ky2 = qui * 3;
            }
            dtFilter.Rows[0]["ma_bp"] = loc.txtBpns.Text.Trim();
            string ma_bp = dtFilter.Rows[0]["ma_bp"].ToString();
            DateTime ngay1 = new DateTime(Nam1, Ky1, 1);
            DateTime ngay2 = new DateTime(Nam1, Ky2, DateTime.DaysInMonth(Nam1, Ky2));
            M_ngay_ct1 = ngay1;
            M_ngay_ct2 = ngay2;
            // The first day of the last month of the period is the ngay_ct of the report info row.
            DateTime ngaythanhtoan = new DateTime(Nam1, Ky2, 1);
            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(new object[] { ngaythanhtoan, _ten_gd, _ten_ktt, nLanbosung, M_MST, M_DIA_CHI, M_DIA_CHI2, M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL, Ky1, Ky2, qui, Nam1 });
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;

            // Dates go as yyyyMMdd strings, a form SQL Server reads the same way under any
            // language setting.
            cmdQuery.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", ngay1);
            cmdQuery.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", ngay2);
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = loc.txtMaDVCS.Text.Trim();
            cmdQuery.Parameters.Add("@Mau_VND_NT", SqlDbType.VarChar).Value = loc.cboMauBc.Value.ToString();
            cmdQuery.Parameters.Add("@TableMau", SqlDbType.VarChar).Value = sParam;
            cmdQuery.Parameters.Add("@ma_bpns", SqlDbType.VarChar).Value = ma_bp;
            // A filter that is empty or contains "1=1" counts as no filter, and @Advance is not
            // sent at all.
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
            {
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
            }
        }

        /// <summary>
        /// Ctrl+R reruns the last query and keeps the cursor on the same row index. Only the main
        /// table is swapped; dtSub1 and dtSub2 keep the rows from the earlier load.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int index = 0;
            if (oBrowse.DataGrid.ActiveRecord != null && oBrowse.DataGrid.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                index = oBrowse.DataGrid.ActiveRecord.Index;
            }

            DataSet dsNew = SysObj.ExcuteReader(cmdQuery);
            // If the reload returns nothing, the grid keeps its current data.
            if (dsTNCNTK1 == null || dsNew == null)
            {
                return;
            }

            dsTNCNTK1 = dsNew;
            dtTNCNTK1 = dsTNCNTK1.Tables[0];
            oBrowse.DataGrid.DataSource = dtTNCNTK1.DefaultView;

            // The old index is restored only if it still exists in the new result.
            if (index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            }
            oBrowse.SetActiveRecord();
        }

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            // oBrowse_F4 gets null sender and args here, so it must not use them.
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk1nAF4 f4 = new Glthuetk1nAF4();
            if (M_LAN == "V")
                f4.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                f4.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            f4.ShowDialog();
        }

        /// <summary>
        /// Record presenters exist only for rows in view, so bold and editable styling is reapplied
        /// every time the visible records change.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += delegate
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;

                    if (record != null)
                    {
                        var recordPresenter = Infragistics.Windows.DataPresenter.RecordPresenter.FromRecord(record);
                        if (recordPresenter != null && record.RecordType == RecordType.DataRecord)
                        {
                            // bold = "1" draws the row bold; any other value resets it to normal,
                            // because presenters are reused for different rows.
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                recordPresenter.FontWeight = FontWeights.Bold;
                            else
                                recordPresenter.FontWeight = FontWeights.Normal;
                        }

                        var row = record.DataItem as DataRowView;

                        // Only rows with kind = "2" get an editable gia_tri cell.
                        bool editable = row["kind"].ToString().Equals("2");
                        {
                            var cPresenter = CellValuePresenter.FromCell(record.Cells["gia_tri"]);
                            if (cPresenter != null)
                            {
                                var editor = cPresenter.Editor as XamNumericEditor;
                                if (editor != null)
                                {
                                    editor.IsReadOnly = !editable;
                                }
                            }
                        }
                    }
                }
            };
            // Loaded can fire again when the grid is reattached. Unhooking here keeps
            // RecordsInViewChanged from being subscribed twice.
            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Report dataset order is info, main lines, sub1, sub2. The main table goes through
        /// DefaultView.ToTable, so the grid's current filter and sort apply. The ma_so sort set on
        /// the sub table views stays on them afterwards.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager reportManager = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet ds2 = new DataSet();
            ds2.Tables.Add(dtInfo.Copy());
            ds2.Tables.Add(dtTNCNTK1.DefaultView.ToTable());
            dtSub1.DefaultView.Sort = "ma_so";
            dtSub2.DefaultView.Sort = "ma_so";
            ds2.Tables.Add(dtSub1.DefaultView.ToTable());
            ds2.Tables.Add(dtSub2.DefaultView.ToTable());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds2, "TableTNCNTK1");
            reportManager.Preview(ds2);
        }

        public static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;
            if (fieldList == null || fieldList.Length == 0)
                return;
            DataColumnCollection dataColumnCollection = data.Columns;
            string[] arrStr = fieldList.Split(";".ToCharArray());
            foreach (string str1 in arrStr)
            {
                string[] strArray = str1.Split(":".ToCharArray());
                dataColumnCollection.Contains(strArray[0]);
            }
        }

    }
}
