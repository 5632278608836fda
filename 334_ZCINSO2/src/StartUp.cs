using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;

namespace ZCINSO2
{
    /// <summary>
    /// The stock-card report (menu 10.15.35), after its sibling 274_INSO1T: the filter FrmLoc, the
    /// browse of the command's first procedure, F7 prints the tagged items through FrmPrintSocthda.
    /// All state is static and shared by the filter, the browse and the key handlers.
    /// </summary>
    class StartUp : StartupBase
    {
        private static FrmLoc _frmSearch;
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        /// <summary>Holds "tbInfo" (written by FrmLoc) and the browsed table "Table".</summary>
        public static DataSet DataSourceReport = new DataSet();
        private static int KindStyleReport = -1;
        public static DataRow CommandInfo;
        private static SqlCommand cmd;
        private static string startDate, endDate;
        private static string condition;
        /// <summary>The command's parameter: "1" browses and prints the tagged items, "2" the summary.</summary>
        public static string Kieu_in = "1";

        public override void Run()
        {
            Namespace = "ZCINSO2";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                if (CommandInfo == null) return;
                Kieu_in = CommandInfo["parameter"].ToString().Trim();
                if (Kieu_in == "") Kieu_in = "1";
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString());
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs the browse procedure (store_proc before '|') with the print type, the dates and the
        /// filter; the first call opens the browse, later calls refresh it.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, string ma_kho, string ten_kho, object StartDate, object EndDate, string filter, bool KindReport)
        {
            try
            {
                condition = filter;
                startDate = StartDate == null || string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                endDate = EndDate == null || string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd = new SqlCommand("Exec @Store @Kieu_in, @StartDate, @EndDate, @Condition");
                cmd.Parameters.Add("@Store", SqlDbType.VarChar).Value = CommandInfo["store_proc"].ToString().Split('|')[0];
                cmd.Parameters.Add("@Kieu_in", SqlDbType.VarChar).Value = Kieu_in;
                cmd.Parameters.Add("@StartDate", SqlDbType.Char, 8).Value = startDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = endDate;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = condition;
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                ds.Tables[0].TableName = "Table";
                // tbInfo stays; only the browsed table is replaced.
                if (DataSourceReport.Tables.Contains("Table")) DataSourceReport.Tables.Remove("Table");
                DataTable dShow;
                if (Kieu_in == "1")
                {
                    dShow = ds.Tables[0].Copy();
                    DataSourceReport.Tables.Add(dShow);
                }
                else
                {
                    dShow = ds.Tables[1].Copy();
                    DataSourceReport.Tables.Add(ds.Tables[0].Copy());
                }

                string title = M_LAN.Equals("V")
                    ? "Thẻ kho: " + (string.IsNullOrEmpty(ma_kho) ? "" : " Kho - " + ma_kho)
                    : "Stock card: " + (string.IsNullOrEmpty(ma_kho) ? "" : ten_kho + " - " + ma_kho);
                if (isFirstLoad)
                {
                    KindStyleReport = KindReport ? 0 : 1;
                    oBrowse = new FormBrowse(StartupBase.SysObj, dShow.DefaultView, GetTableShow(KindStyleReport, Kieu_in));
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(title);
                    if (Kieu_in == "2")
                        oBrowse.SetRowColorByTag("tag", "0", Color.FromRgb(0, 0, 0), true);
                    oBrowse.frmBrw.LanguageID = "ZCINSO2_2";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
                else
                {
                    string sTable = GetTableShow(KindStyleReport, Kieu_in);
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fieldLayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, sTable, dShow);
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, sTable);
                    oBrowse.frmBrw.oBrowse.DataSource = dShow.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(title);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A tags all rows, Ctrl+U untags them, Space toggles the active row.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
                SelectEntry();
        }

        private static void SelectEntry()
        {
            DataRecord dr = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dr == null || dr.RecordType != RecordType.DataRecord) return;
            Cell cell = dr.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull) cell.Value = true;
            else cell.Value = !(bool)cell.Value;
        }

        private static void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord dr = oBrowse.DataGrid.Records[i] as DataRecord;
                if (dr == null) continue;
                dr.Cells["tag"].Value = tag;
                dr.Cells["tag"].EndEditMode();
                dr.Update();
            }
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool isFreeSheet = !Convert.ToString(_frmSearch.cbMauBaoCao2.Value).Equals("1");
            CallGridVouchers(false, _frmSearch.txtKho.Text, _frmSearch.lblTenKho.Text, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.GetFilter(), isFreeSheet);
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke(new Action(() => { _frmSearch.TxtStartDateTime.Focus(); }), DispatcherPriority.Background, null);
            _frmSearch.Closing += (s, args) =>
            {
                if (browseClosed) return;
                args.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// The browse layout of the command: Vbrowse1/Ebrowse1 for layout 0, Vbrowse2/Ebrowse2 for
        /// layout 1, each "print type 1 | print type 2".
        /// </summary>
        private static string GetTableShow(int mau_bc, string kieu_in)
        {
            string column = (M_LAN == "V" ? "Vbrowse" : "Ebrowse") + (mau_bc == 0 ? "1" : "2");
            string[] t_bw = CommandInfo[column].ToString().Split('|');
            return kieu_in == "1" || t_bw.Length < 2 ? t_bw[0] : t_bw[1];
        }

        /// <summary>
        /// Prints: with print type 1 the tagged items, through the print procedure (store_proc
        /// after '|'); the print window gets the header row, the two detail tables and the items.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord != null)
            {
                if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
                oBrowse.ActiveRecord.Update();
            }

            string Condition = condition;
            DataTable dsFilter = DataSourceReport.Tables["Table"].Copy();
            if (Kieu_in == "1")
            {
                dsFilter.DefaultView.RowFilter = "tag=1";
                dsFilter = dsFilter.DefaultView.ToTable();
                SelectAll(false);
                if (dsFilter.Rows.Count == 0)
                {
                    ExMessageBox.Show(2055, StartupBase.SysObj, "Chọn vật tư trước khi in!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                Condition += " AND ma_vt in (";
                for (int i = 0; i < dsFilter.Rows.Count; i++)
                {
                    Condition += "'" + dsFilter.Rows[i]["ma_vt"].ToString().Replace("'", "''") + "'";
                    if (i != dsFilter.Rows.Count - 1) Condition += ",";
                }
                Condition += ")";
            }
            dsFilter.TableName = "tbFilter";

            SqlCommand sqlcmd = new SqlCommand("Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate, @EndDate, @Condition");
            sqlcmd.Parameters.Add("@StartDate", SqlDbType.Char, 8).Value = startDate;
            sqlcmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = endDate;
            sqlcmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;
            DataSet dsPrint = StartupBase.SysObj.ExcuteReader(sqlcmd);

            // The header row: the filter's tbInfo with the item fields the print window fills per item.
            DataTable tbInfo = DataSourceReport.Tables["tbInfo"].Copy();
            foreach (string c in new[] { "ma_vt", "ten_vt", "ten_vt2", "dvt", "tk_vt" })
                if (!tbInfo.Columns.Contains(c)) tbInfo.Columns.Add(c);

            FrmPrintSocthda frmPrint = new FrmPrintSocthda();
            frmPrint.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["title"].ToString() : CommandInfo["title2"].ToString());
            frmPrint.DsPrint.Tables.Add(tbInfo);
            DataTable tbRpt01 = dsPrint.Tables[0].Copy();
            tbRpt01.TableName = "Table";
            frmPrint.DsPrint.Tables.Add(tbRpt01);
            DataTable tbRpt0X = (dsPrint.Tables.Count > 1 ? dsPrint.Tables[1] : dsPrint.Tables[0]).Copy();
            tbRpt0X.TableName = "Table1";
            frmPrint.DsPrint.Tables.Add(tbRpt0X);
            frmPrint.DsPrint.Tables.Add(dsFilter);
            frmPrint.ShowDialog();
        }
    }
}
