/*
 * Handles the e-invoice parts of the FrmInsoctpxf voucher form: clickable links for related
 * document numbers, releasing and cancelling the current voucher's e-invoice, enabling the
 * matching buttons, saving the mail-delivery flag, and recomputing tax totals. Release and cancel
 * follow the same path: CALMEVIA.Run, a checkVoucherEdit guard, building dsPhatHanh from the
 * StartUp.M_STORE_PH_HDDT procedure plus a one-row argument table and the currency table, loading
 * EInfo from inforConnectService, PreData, then ProcessEI, StartUp.refresh and LoadButtonPhatHanh.
 * The fields tbltt, dsPhatHanh, pattern, serial, qshdddt and despattern carry state between these
 * methods. PreData reads dsPhatHanh, so it must run after that dataset is built. UpdateTienThue
 * and UpdateTongThue write computed tax values back into the detail and header rows of
 * StartUpTrans.DsTrans.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Themes;
using LorlaNor;
using SmVoucherLib;
using JalroTra;
using SmDefine;
using CALMEVIA;
using FA11Einvoice;

namespace Insoctpxf
{
public partial class FrmInsoctpxf : FormTrans
{
    #region Inol_hddt_giay
    /// <summary>
    /// Rebuilds pnlSo_ct_tt on every text change, with one blue underlined TextBlock per non-empty
    /// comma-separated entry. pnlSo_ct_tt_PreviewMouseLeftButtonUp later matches a clicked block's
    /// text against so_ct0 in TableTT.
    /// </summary>
    private void lblSo_ct_tt_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (pnlSo_ct_tt == null) return;
        pnlSo_ct_tt.Children.Clear();
        // Clearing the cache makes the next TableTT access query cttt30 again, so links resolve
        // against the voucher that is current now and not one loaded earlier.
        tbltt = null;
        // The panel was already cleared above, so when DrillDownType is not "1" it stays empty and
        // no links are shown.
        if (BrowseHelper.DrillDownType != "1") return;
        var tbl = sender as System.Windows.Controls.TextBox;
        if (tbl.Text.Trim() == "") return;
        // Example: "A01, ,B02" splits into "A01", " " and "B02". The blank middle entry is
        // skipped, and the blocks read "A01," and "B02".
        var arr = tbl.Text.Trim().Split(',');
        for (var i = 0; i < arr.Length; i++)
        {
            var hddt = arr[i].Trim();
            if (hddt == "")
            {
                continue;
            } 
            // The comma test uses the position in the split array, not the count of blocks shown.
            // For "A01,B02," the empty last entry is skipped, yet "B02" sits at index 1 of 3 and
            // so still gets a trailing comma.
            if (i < arr.Length - 1)
                hddt += ",";
            var txt = new System.Windows.Controls.TextBlock();
            txt.Text = hddt;
            txt.Foreground = System.Windows.Media.Brushes.Blue;
            txt.Margin = new System.Windows.Thickness(0, 0, 5, 0);
            txt.Cursor = System.Windows.Input.Cursors.Hand;
            txt.TextDecorations = TextDecorations.Underline;
            pnlSo_ct_tt.Children.Add(txt);
        }
    }

    /// <summary>
    /// Loads the cttt30 rows reached through stt_rec_tt from the current voucher's cttt30 row and
    /// caches them in tbltt. The cache lasts until lblSo_ct_tt_TextChanged sets tbltt back to null.
    /// </summary>
    private System.Data.DataTable TableTT
    {
        get
        {

            if (tbltt != null)
                return tbltt;

            var sqlquery =
                "SELECT b.stt_rec, b.stt_rec_pn, b.ma_ct, b.so_ct, b.so_ct0 FROM cttt30 a JOIN cttt30 b ON a.stt_rec_tt = b.stt_rec WHERE a.stt_rec = @stt_rec";

            var cmd = new System.Data.SqlClient.SqlCommand(sqlquery);
            // The key is taken from the header row at iRow of the transaction table.
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value =
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
            tbltt = JalroTra.Sql.ExcuteReader(cmd).Tables[0];

            return tbltt;
        }
    }

    /// <summary>
    /// Turns a clicked link back into a voucher. Commas are trimmed from both ends, and the first
    /// TableTT row whose trimmed so_ct0 matches supplies ma_ct and stt_rec_pn to
    /// EditVoucherFromBrowse. With no matching row, nothing happens.
    /// </summary>
    private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        var txt = e.Source as System.Windows.Controls.TextBlock;
        var so_ct = txt.Text.Trim(',');
        var row = TableTT.Rows.Cast<System.Data.DataRow>().FirstOrDefault(x => x["so_ct0"].ToString().Trim() == so_ct);
        if (row == null) return;
        string ma_ct = row["ma_ct"].ToString();
        string stt_rec = row["stt_rec_pn"].ToString();
        LorlaNor.SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, JalroTra.StartupBase.SysObj.M_ProcessName);
    }

    /// <summary>
    /// Looks up mau_hd and so_seri in dmqs for the ma_qs of the first visible row in dsPhatHanh
    /// table 0, so dsPhatHanh must already be filled. It then pushes pattern, serial and despattern
    /// into the CALMEVIA static fields. Example: mau_hd "P1" and so_seri "S1" give qshdddt "P1|S1".
    /// </summary>
    public void PreData()
    {
        var sql = new System.Data.SqlClient.SqlCommand("SELECT mau_hd, so_seri FROM dmqs where ma_qs=@ma_qs"
        );
        sql.Parameters.Add("@ma_qs", System.Data.SqlDbType.Char).Value =
            dsPhatHanh.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim();
        var datatable = JalroTra.Sql.ExcuteReader(sql).Tables[0];
        // When ma_qs has no row in dmqs, the earlier pattern and serial are kept, and those values
        // are still passed to CALMEVIA.
        if (datatable.Rows.Count > 0)
        {
            pattern = datatable.Rows[0]["mau_hd"].ToString().Trim();
            serial = datatable.Rows[0]["so_seri"].ToString().Trim();
            qshdddt = string.Format("{0}|{1}", pattern, serial);
            // M_LAN "V" selects the Vietnamese wording. Any other value selects English, for
            // example " according to pattern P1, serial S1".
            despattern = M_LAN.Equals("V")
                ? string.Format(" theo mẫu số {0}, ký hiệu {1}", pattern, serial)
                : string.Format(" according to pattern {0}, serial {1}", pattern, serial);
        }

        CALMEVIA.CALMEVIA.pattern = pattern;
        CALMEVIA.CALMEVIA.serial = serial;
        CALMEVIA.CALMEVIA.despattern = despattern;
    }
    
    /// <summary>
    /// Release flow for the current PXF voucher. It stops early when checkVoucherEdit reports the
    /// voucher under mode 2, when the procedure returns no rows, when the unit has no e-invoice
    /// account, or when the status check fails.
    /// </summary>
    private void btnPhatHanh_Click(object sender, RoutedEventArgs e)
    {
        // CALMEVIA.Run is called before checkVoucherEdit.
        CALMEVIA.CALMEVIA.Run();
        // When checkVoucherEdit returns true, only showListVoucherEdit(2) runs, and nothing below
        // is built or released.
        if (CALMEVIA.CALMEVIA.checkVoucherEdit( "PXF",
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(),
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 2))
        {
            CALMEVIA.CALMEVIA.showListVoucherEdit(2);
        }
        else
        {
            #region tạo bảng dsPhatHanh
            // tblWhere records the command text and the filter arguments in one row. It is
            // appended to dsPhatHanh, so ProcessEI receives the arguments together with the data.
            var tblWhere = new System.Data.DataTable();
            tblWhere.Columns.Add("text", typeof (string));
            tblWhere.Columns.Add("ma_ct", typeof (string));
            tblWhere.Columns.Add("PhFilter", typeof (string));
            tblWhere.Columns.Add("isRep", typeof (string));
            tblWhere.Columns.Add("CtFilter", typeof (string));
            tblWhere.Columns.Add("GtFilter", typeof (string));
            tblWhere.Columns.Add("lst_stt_rec", typeof (string));

            var sql = new System.Data.SqlClient.SqlCommand("exec " + StartUp.M_STORE_PH_HDDT +
                                                    " @ma_ct, @PhFilter,@isRep, @CtFilter, @GtFilter");
            sql.Parameters.Add("@ma_ct", System.Data.SqlDbType.Char).Value = "PXF";
            // PhFilter limits the procedure to the current voucher by embedding its trimmed
            // stt_rec as text in the filter.
            sql.Parameters.Add("@PhFilter", System.Data.SqlDbType.NVarChar, 4000).Value = string.Format(" stt_rec = '{0}'",
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
            var isRep = 0;
            // isRep is the number of dmhdtt rows whose stt_rec1 equals the current voucher. If the
            // scalar text is not numeric, TryParse leaves isRep at 0.
            var countCmd = new System.Data.SqlClient.SqlCommand(
                "SELECT COUNT(*) FROM dmhdtt WHERE stt_rec1 = @stt_rec");
            countCmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value =
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            var isRepo =
                JalroTra.Sql.ExcuteScalar(countCmd);
            int.TryParse(isRepo.ToString().Trim(), out isRep);
            sql.Parameters.Add("@isRep", System.Data.SqlDbType.Int).Value = isRep;
            // "1=1" in CtFilter and GtFilter adds no further restriction to the procedure's
            // selection.
            sql.Parameters.Add("@CtFilter", System.Data.SqlDbType.NVarChar, 4000).Value = "1=1";
            sql.Parameters.Add("@GtFilter", System.Data.SqlDbType.NVarChar, 4000).Value = "1=1";

            tblWhere.Rows.Add(new Object[]
            {
                sql.CommandText, //the text
                "PXF", //ma_ct
		        string.Format(" stt_rec = '{0}'",
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()), //ngayPhFilter
		        isRep, //isRep
		        "1=1", //ngayCtFilter
		        "1=1", //ngayGtFilter
                "" //lst_stt_rec
            });
            // dsPhatHanh is replaced on every click. Procedure result sets come first, then
            // tblWhere, then the currency table.
            dsPhatHanh = JalroTra.Sql.ExcuteReader(sql);
            dsPhatHanh.Tables.Add(tblWhere);

            // Only the first returned row is tagged. check_CT_KS later selects rows by this tag,
            // and AcceptChanges clears the row's modified state.
            if (dsPhatHanh.Tables[0].Rows.Count > 0)
            {
                dsPhatHanh.Tables[0].Rows[0]["tag"] = 1;
                dsPhatHanh.AcceptChanges();
            }
                
            else
            {
                // With no rows to release, the HDA mode 9 check may show its list, and the method
                // returns in either case.
                if (CALMEVIA.CALMEVIA.checkVoucherEdit("HDA",
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(),
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 9))
                {
                    CALMEVIA.CALMEVIA.showListVoucherEdit(9);
                }
                return;
            }
            // StartUp.GetDmnt supplies the currency table that is added after tblWhere.
            dsPhatHanh.Tables.Add(StartUp.GetDmnt());
            dsPhatHanh.AcceptChanges();
            #endregion 
    
            #region lấy thông tin cấu hình thôngtin hóa đơn điện tử
                var sql123 = new System.Data.SqlClient.SqlCommand();
                // inforConnectService returns the unit's e-invoice connection settings. An empty
                // result shows message 3011 and stops before PreData or ProcessEI.
                sql123.CommandText = "EXEC inforConnectService @ma_dvcs";
                sql123.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
                var dsConnectEinvoiceInfo = JalroTra.Sql.ExcuteReader(sql123);
                if (dsConnectEinvoiceInfo.Tables[0].Rows.Count == 0)
                {
                    JalroTra.ExMessageBox.Show(3011,
                "Đơn vị [" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() +
                    "] chưa khai báo tài khoản hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                else
                {
                    const string M_LINK_HDDT = "M_LINK_HDDT";
                    const string M_PROXY_SERVER = "M_PROXY_SERVER";

                    // EInfo takes the service link from the system variable M_LINK_HDDT, the proxy
                    // from option M_PROXY_SERVER and the unit from the header's ma_dvcs. It is
                    // filled before Load receives the connection rows.
                    EInfo.urlFastService = JalroTra.StartupBase.SysObj.GetSysVar(M_LINK_HDDT).ToString().Trim();
                    EInfo.proxyServer = JalroTra.StartupBase.SysObj.GetOption(M_PROXY_SERVER).ToString().Trim();
                    EInfo.Unit = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
                    EInfo.Load(dsConnectEinvoiceInfo);
                }
                // The release is refused with message 4454 only when the first row's
                // tinh_trang_hddt is "0" and isRep is exactly 1. For example, isRep 2 with status
                // "0" passes on to PreData.
                if (dsPhatHanh.Tables[0].Rows[0]["tinh_trang_hddt"].ToString().Trim().Equals("0") && isRep ==1 )
                {
                    ExMessageBox.Show(4454, "Quy trình phát hành hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // PreData runs here because it reads ma_qs from the freshly built dsPhatHanh.
                    PreData();
                    #endregion 

                    #region Phát hành
                    // The same mode value 2 goes to ProcessEI. The voucher is then reloaded by
                    // stt_rec, and the buttons are re-evaluated from its new tinh_trang_hddt.
                    CALMEVIA.CALMEVIA.ProcessEI(2, dsPhatHanh,StartUp.Type_HD, false);
                    StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadButtonPhatHanh();
                }
            #endregion 
        }
    }
    #endregion 

        /// <summary>
        /// hàm hiển thị tỷ giá hóa đơn
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            // The label uses the system base currency M_MA_NT0 only when M_RELEASED_FC is "0" and
            // that currency is not VND. In every other case it uses the voucher's ma_nt, for
            // example "Ex. rate (USD/VND)" for ma_nt USD in English mode.
            if (StartUp.M_RELEASED_FC.Equals("0") && !JalroTra.Sys.Option.M_MA_NT0.Equals("VND"))
            tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", JalroTra.Sys.Option.M_MA_NT0) : string.Format("Ex. rate ({0}/VND)", JalroTra.Sys.Option.M_MA_NT0);
            else
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim()) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
      
        }

        /// <summary>
        /// hàm disable và enabale button phát hành theo điều kiện
        /// </summary>
        public void LoadButtonPhatHanh()
        {

            // All four buttons start disabled, so only those enabled below end up active. In edit
            // mode the method returns with all of them off.
            SetLabelTyGiaHD();
            btnPhatHanh.IsEnabled = false;
            btnHuyHDDT1.IsEnabled = false;
            btnHuyHDDT2.IsEnabled = false;
            btnHuyHDDT3.IsEnabled = false;
            if (IsInEditMode.Value)
                return;
            // Buttons are considered only when sd_hddt_yn is not "0" and the voucher status is
            // "2". Every status branch below depends on this.
            if ((!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("0")) && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
            {
                string status = "";

                status = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim();

                // tinh_trang_hddt "0" enables release. "2" or "3" enables both cancel buttons.
                // "9", or "4" with the dmhdtt check, enables btnHuyHDDT3. Any other value leaves
                // all buttons disabled.
                if (status.Equals("0"))
                {
                    btnPhatHanh.IsEnabled = true;
                    btnPhatHanh.Content = (StartUpTrans.M_LAN.Equals("V") ? "Phát hành" : "Released");
                }
                if (status.Equals("2") || status.Equals("3"))
                {
                    btnHuyHDDT1.IsEnabled = true;
                    btnHuyHDDT1.Content = (StartUpTrans.M_LAN.Equals("V") ? "Hủy hđ & không xóa c.từ" : "Canceled and not delete voucher");

                    btnHuyHDDT2.IsEnabled = true;
                    btnHuyHDDT2.Content = (StartUpTrans.M_LAN.Equals("V") ? "Hủy hđ & xóa c.từ" : "Canceled and delete voucher");
                }

                if (status.Equals("9"))
                {
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                    {
                        btnHuyHDDT3.IsEnabled = true;
                        btnHuyHDDT3.Content = (StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "_Delete voucher of invoice canceled");
                    }
                }
                bool visible = false;
                if (status.Equals("4"))
                {
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                    {
                        // right(left(stt_rec1,4),3) takes characters 2 to 4 of stt_rec1. For
                        // example, "AHDS123" yields "HDS" and is excluded, so only a non-HDS link
                        // row makes the button visible.
                        var cmd = new System.Data.SqlClient.SqlCommand("SELECT 1 FROM dmhdtt WHERE stt_rec0 = @stt_rec AND right(left(stt_rec1,4),3) != 'HDS'");
                        cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                        var ds = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
                        if (ds.Rows.Count > 0) visible = true;
                    }
                }
                if (visible)
                {
                    btnHuyHDDT3.IsEnabled = true;
                    btnHuyHDDT3.Content = (StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled");
                }

            }
        
        }
    /// <summary>
    /// hàm hủy hđdt và xóa c.từ
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
        private void btnHuyHDDT_Click(object sender, RoutedEventArgs e)
        {
            // Passing true makes HuyHDDT set isdelete_voucher to 1 on every returned row before
            // the cancel is processed.
            HuyHDDT(true);
        }

        /// <summary>
        /// hàm hủy hđdt không xóa c.từ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHuyHDDT1_Click(object sender, RoutedEventArgs e)
        {
            // Passing false leaves isdelete_voucher as the procedure returned it.
            HuyHDDT(false);
        }

        /// <summary>
        /// Returns true as soon as a tagged row fails either closing-date check: first the check
        /// for that row's ma_ct with "1", then the general check for its ngay_ct. With no tagged
        /// rows the result is false, so the cancel may proceed.
        /// </summary>
        private bool check_CT_KS(System.Data.DataSet ds)
        {
            var code_equip = false;
            var list = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();
            if (list.Count > 0)
            {
                foreach (var item in list)
                {
                    var day = DateTime.Parse(item["ngay_ct"].ToString().Trim());
                    if (!LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, day, item["ma_ct"].ToString().Trim(), "1"))
                    {
                        code_equip = true; break;
                    }
                    if (!LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, day))
                    {
                        code_equip = true; break;
                    }
                }
            }
            return code_equip;
        }
        /// <summary>
        /// hàm xử lý hủy hóa đơn điện tử
        /// </summary>
        /// <param name="isDelVoucher">Kiểm tra hủy hóa đơn có xóa chứng từ hay không</param>
        public void HuyHDDT(bool isDelVoucher)
        {
            #region Huy EInvoice
            // Cancel flow. Like the release flow, it uses mode 9 in place of 2, and it returns at
            // once when the voucher is reported under that mode.
            CALMEVIA.CALMEVIA.Run();
            if (CALMEVIA.CALMEVIA.checkVoucherEdit(
          "PXF",
          StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(),
          StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 9))
            {
                CALMEVIA.CALMEVIA.showListVoucherEdit(9);
                return;
            }
            #region tạo bảng dsPhatHanh
            var tblWhere = new System.Data.DataTable();
            tblWhere.Columns.Add("text", typeof(string));
            tblWhere.Columns.Add("ma_ct", typeof(string));
            tblWhere.Columns.Add("PhFilter", typeof(string));
            tblWhere.Columns.Add("isRep", typeof(string));
            tblWhere.Columns.Add("CtFilter", typeof(string));
            tblWhere.Columns.Add("GtFilter", typeof(string));
            tblWhere.Columns.Add("lst_stt_rec", typeof(string));

            var sql = new System.Data.SqlClient.SqlCommand("exec " + StartUp.M_STORE_PH_HDDT +
                                                    " @ma_ct, @PhFilter,@isRep, @CtFilter, @GtFilter");
            sql.Parameters.Add("@ma_ct", System.Data.SqlDbType.Char).Value = "PXF";
            sql.Parameters.Add("@PhFilter", System.Data.SqlDbType.NVarChar, 4000).Value = string.Format(" stt_rec = '{0}'",
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
            var isRep = 0;
            var countCmd = new System.Data.SqlClient.SqlCommand(
                "SELECT COUNT(*) FROM dmhdtt WHERE stt_rec1 = @stt_rec");
            countCmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value =
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            var isRepo =
                JalroTra.Sql.ExcuteScalar(countCmd);
            int.TryParse(isRepo.ToString().Trim(), out isRep);
            sql.Parameters.Add("@isRep", System.Data.SqlDbType.Int).Value = isRep;
            sql.Parameters.Add("@CtFilter", System.Data.SqlDbType.NVarChar, 4000).Value = "1=1";
            sql.Parameters.Add("@GtFilter", System.Data.SqlDbType.NVarChar, 4000).Value = "1=1";

            tblWhere.Rows.Add(new Object[]
            {
                sql.CommandText, //the text
                "PXF", //ma_ct
		        string.Format(" stt_rec = '{0}'",
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()), //ngayPhFilter
		        isRep, //isRep
		        "1=1", //ngayCtFilter
		        "1=1", //ngayGtFilter
                "" //lst_stt_rec
            });
            dsPhatHanh = JalroTra.Sql.ExcuteReader(sql);
            dsPhatHanh.Tables.Add(tblWhere);

            // isdelete_voucher is set only if the procedure returned that column. Without it, a
            // delete-and-cancel proceeds without the flag.
            if (isDelVoucher)
            {
                foreach (System.Data.DataRow dr in dsPhatHanh.Tables[0].Rows)
                {
                    if(dsPhatHanh.Tables[0].Columns.Contains("isdelete_voucher"))
                        dr["isdelete_voucher"] = 1;
                }
                dsPhatHanh.AcceptChanges();
            }




            // With no rows, the second mode 9 check may show its list, and both branches end the
            // method without cancelling.
            if (dsPhatHanh.Tables[0].Rows.Count > 0)
            {
                dsPhatHanh.Tables[0].Rows[0]["tag"] = 1;
                dsPhatHanh.AcceptChanges();
            }
            else
            {
                if (CALMEVIA.CALMEVIA.checkVoucherEdit("PXF",
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(),
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 9))
                {
                    CALMEVIA.CALMEVIA.showListVoucherEdit(9);
                    return;
                }
                return;

            }
            dsPhatHanh.Tables.Add(StartUp.GetDmnt());
            dsPhatHanh.AcceptChanges();
            #endregion
            #region Lấy thông tin cùa hình hóa đơn điện tử
            var sql123 = new System.Data.SqlClient.SqlCommand();
            sql123.CommandText = "EXEC inforConnectService @ma_dvcs";
            sql123.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
            var dsConnectEinvoiceInfo = JalroTra.Sql.ExcuteReader(sql123);
            if (dsConnectEinvoiceInfo.Tables[0].Rows.Count == 0)
            {
                JalroTra.ExMessageBox.Show(3011,
            "Đơn vị [" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() +
                "] chưa khai báo tài khoản hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                const string M_LINK_HDDT = "M_LINK_HDDT";
                const string M_PROXY_SERVER = "M_PROXY_SERVER";

                EInfo.urlFastService = JalroTra.StartupBase.SysObj.GetSysVar(M_LINK_HDDT).ToString().Trim();
                EInfo.proxyServer = JalroTra.StartupBase.SysObj.GetOption(M_PROXY_SERVER).ToString().Trim();
                EInfo.Unit = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
                EInfo.Load(dsConnectEinvoiceInfo);
            }

            #endregion 
            // The checks run in order: closing dates first (message 1610), then the GalnoRa
            // partner with tinh_trang_hddt "3" (message 4455). Only if both pass does the cancel
            // continue.
            if (check_CT_KS(dsPhatHanh))
            {
                JalroTra.ExMessageBox.Show(1610, "Dữ liệu đã khóa sổ, không được hủy hóa đơn?", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (FA11Einvoice.EInfo.Partner == FA11Einvoice.EInfo.PARTNER.GalnoRa && dsPhatHanh.Tables[0].Rows[0]["tinh_trang_hddt"].ToString().Trim().Equals("3"))
            {
                JalroTra.ExMessageBox.Show(4455, "Quy trình hủy hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                PreData();

                // The cancel goes ahead only if the dialog reports IsLogined. Its first data row
                // supplies so_bb, ngay_bb and ly_do to DestroyInfo before ProcessEI. Closing the
                // dialog otherwise leaves the invoice untouched, although PreData has already
                // updated CALMEVIA.
                FrmLogin frm = new FrmLogin();
                frm.ShowDialog();
                if (frm.IsLogined)
                {
                    System.Data.DataRow dr = frm.data.Rows[0];
                    DestroyInfo.Load(dr["so_bb"].ToString().Trim(), dr["ngay_bb"], dr["ly_do"].ToString().Trim());

                    CALMEVIA.CALMEVIA.ProcessEI(9, dsPhatHanh, StartUp.Type_HD, false);
                    StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    LoadButtonPhatHanh();
                }
            }

            #endregion 
        }
        /// <summary>
        ///             Format txtHt_tt from end to first character
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Moving the caret to position 0 when focus leaves makes a long value show from its
            // first character.
            txtHt_tt.SelectionStart = 0;
        }

        /// <summary>
        /// Bổ xung chức năng Gửi hóa đơn đã phát hành trong mạng tới người mua qua email 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChkIsRecieve_Mail_Click(object sender, RoutedEventArgs e)
        {
            // The new checkbox state is captured here, before any of the branches below reset the
            // checkbox.
            bool isRecieve_mail = bool.Parse(ChkIsRecieve_Mail.IsChecked.ToString());

             // While isReleased reports a non-zero value, the checkbox is restored from
             // ph86.isrecieve_mail, message -1579 is shown, and nothing is saved.
             if (FormTrans.isReleased("PXF", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) != 0)
            {
                var sql11 = new System.Data.SqlClient.SqlCommand("SELECT isrecieve_mail FROM ph86 WHERE stt_rec = @stt_rec");
                sql11.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                ChkIsRecieve_Mail.IsChecked = int.Parse(JalroTra.Sql.ExcuteScalar(sql11).ToString()).Equals(1) ? true : false;
                ExMessageBox.Show(-1579, "Hóa đơn đang được phát hành không thể sửa!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
             else
            {

                // After refreshData, a non-zero txtstatus also blocks saving. It sets IsEInvoice
                // and reloads the stored flag from ph86.
                refreshData();
                 if (int.Parse(txtstatus.Text) != 0)
                 {
                     IsEInvoice = true;
                     var sql11 = new System.Data.SqlClient.SqlCommand("SELECT isrecieve_mail FROM ph86 WHERE stt_rec = @stt_rec");
                     sql11.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                     ChkIsRecieve_Mail.IsChecked = int.Parse(JalroTra.Sql.ExcuteScalar(sql11).ToString()).Equals(1)
                         ? true
                         : false;
                 }
                else
                 {
                // The captured state is put back after refreshData and saved through
                // Update_RecieveMail as 1 when checked and 0 otherwise.
                ChkIsRecieve_Mail.IsChecked = isRecieve_mail;
                int check_binding = 0;
                if (ChkIsRecieve_Mail.IsChecked == true) check_binding = 1;
                string M_LINK_HDDT_BINDING = "EXEC Update_RecieveMail @ma_ct, @stt_rec, @isrecieve_mail";
                var sql = new System.Data.SqlClient.SqlCommand(M_LINK_HDDT_BINDING);
                sql.Parameters.Add("@ma_ct", System.Data.SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct"].ToString().Trim();
                sql.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                sql.Parameters.Add("@isrecieve_mail", System.Data.SqlDbType.Int).Value = check_binding;
                JalroTra.Sql.ExcuteNonQuery(sql);
            }
        }
        }

        private void ChkPx_gia_dd_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedPx_gia_dd.Value = ChkPx_gia_dd.IsChecked.Value;
        }

        private void btnHuyHDDT3_Click(object sender, RoutedEventArgs e)
        {
            // Sets status 3 in the header table named by DmctInfo m_phdbf, then posts, writes the
            // V_HuyHDDT log entry, and reloads. If the reloaded status is 3, LoadButtonPhatHanh
            // leaves every e-invoice button disabled because it requires status "2".
            var sql11 = new System.Data.SqlClient.SqlCommand(string.Format("UPDATE {0} SET [status] = 3 WHERE stt_rec = @stt_rec", StartUpTrans.DmctInfo["m_phdbf"].ToString())
                );
            sql11.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            JalroTra.Sql.ExcuteNonQuery(sql11);
            Post();
            WritePhLog(SmDefine.ActionTask.None, "V_HuyHDDT");
            StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// Recomputes one detail line's tax unless IsInEInvoice is set. When sua_thue is 0, thue_nt
        /// is tien_nt times the cell's thue_suati over 100, rounded to M_ROUND_NT. Example: tien_nt
        /// 1000 at 10 gives 100. Header totals are refreshed whatever sua_thue is.
        /// </summary>
        private void UpdateTienThue(DataRecord rec)
        {
            if (IsInEInvoice.Value) return;
            System.Data.DataRowView h = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRowView dr_dt = rec.DataItem as DataRowView;
            var ty_gia = JalroTra.Sys.Data.ToDec(h["ty_gia"]);
            int sua_tien = JalroTra.Sys.Data.ToInt(h["sua_tien"]);
            var selrow = rec.DataItem as System.Data.DataRowView;
            CellCollection cells = rec.Cells;
            decimal thue_suat = JalroTra.Sys.Data.ToDec(rec.Cells["thue_suati"].Value);
            decimal tien_nt = JalroTra.Sys.Data.ToDec(dr_dt["tien_nt"]);
            decimal tien = JalroTra.Sys.Data.ToDec(dr_dt["tien"]);
            int sua_thue = JalroTra.Sys.Data.ToInt(h["sua_thue"]);
            decimal thue_nt = 0;
            decimal thue = 0;
            if (sua_thue == 0)
            {
                thue_nt = LorlaNor.SysFunc.Round(tien_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                thue = LorlaNor.SysFunc.Round(tien * thue_suat / 100, StartUpTrans.M_ROUND);
                // When the header currency is the base currency M_MA_NT0, the local tax copies
                // thue_nt so the two amounts cannot differ by rounding.
                if(h["ma_nt"].ToString().Trim().Equals(JalroTra.Sys.Option.M_MA_NT0))
                    thue = thue_nt;
                dr_dt["thue_nt"] = thue_nt;
                dr_dt["thue"] = thue;

            }
            UpdateTongThue();
        }

        /// <summary>
        /// Recomputes header tax totals unless IsInEInvoice is set. With M_MUTI_TAX_HDDT "1", they
        /// are sums of the detail lines. Otherwise, when sua_thue is 0, they come from the header
        /// rate. Example: t_tien_nt 200 at 10% with rate 25 gives t_thue_nt 20 and t_thue 500.
        /// </summary>
        private void UpdateTongThue()
        {
            if (IsInEInvoice.Value) return;
            var h = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var t_tien_nt = JalroTra.Sys.Data.ToDec(h["t_tien_nt"]);
            var t_tien = JalroTra.Sys.Data.ToDec(h["t_tien"]);
            var thue_suat = JalroTra.Sys.Data.ToDec(h["thue_suat"]);
            int sua_thue = JalroTra.Sys.Data.ToInt(h["sua_thue"]);
            var t_thue_nt = JalroTra.Sys.Data.ToDec(h["t_thue_nt"]);
            var t_thue = JalroTra.Sys.Data.ToDec(h["t_thue"]);

            if ((StartUp.M_MUTI_TAX_HDDT == "1"))
            {
                t_thue_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue_nt");
                t_thue = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue");
                h["t_thue_nt"] = t_thue_nt;
                h["t_thue"] = t_thue;
            }
            else
            {
                if (sua_thue == 0)
                {
                    // Foreign-currency tax rounds to M_ROUND_NT. Base-currency tax rounds to
                    // M_ROUND and is then copied to t_thue unchanged.
                    if (!txtma_nt.Text.Trim().Equals(JalroTra.Sys.Option.M_MA_NT0))
                        t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                    else
                        t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND);
                    if (txtma_nt.Text.Trim().Equals(JalroTra.Sys.Option.M_MA_NT0))
                        //cho phep fobid dd co vnd thi dd = thue_nt
                        t_thue = t_thue_nt;
                    else
                        t_thue = LorlaNor.SysFunc.Round(JalroTra.Sys.Data.ToDec(t_thue_nt) * txtTy_gia.nValue, StartUpTrans.M_ROUND);
                    h["t_thue_nt"] = t_thue_nt;
                    h["t_thue"] = t_thue;
                }
            }
            // The grand totals are always amount plus tax. When sua_thue is non-zero they use the
            // tax values already stored in the header.
            h["t_tt_nt"] = t_tien_nt + t_thue_nt;
            h["t_tt"] = t_tien + t_thue;
        }

        /// <summary>
        /// Sums a detail column over rows that are not deleted and whose stt_rec equals the
        /// header's stt_rec. Null cells are skipped, and with no matching rows the result is 0.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname)
        {
            var h = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal value = 0;
            var sum = datatable.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(b => b.Field<string>("stt_rec") == h["stt_rec"].ToString()).Sum(x => x.Field<decimal?>(columnname));
            if (sum.HasValue) value = JalroTra.Sys.Data.ToDec(sum);
            return value;
        }

}
}
