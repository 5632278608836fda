/*
 * Static helpers for the report dashboard. They load the list of active report definitions from
 * dmbusinesscenter, turn it into combo box items, and map a report code to the user control that
 * renders it. GetEditInfo and GetBusinessCenterInfo refresh one definition row through
 * Res.DmBusinessCenter and fill its account-list columns from the Res.CommandTtqd parameter rows.
 * Other helpers build the unit-of-measure label, bold grid rows flagged in a "bold" column, and
 * read a display flag and column colours packed into the mo_ta_bd text. The report list is cached
 * in tblbc; LoadDsBc replaces that cache each time it runs.
 */
using System;
using System.Linq;

using System.Data;
using System.Data.SqlClient;
using DalnoLio;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using System.Windows;
using Infragistics.Windows.DataPresenter;


namespace FenveDor
{
    public class Func
    {
        #region Local Variable

        /// <summary>
        /// Cached report list written by LoadDsBc and read through DataBc, which loads it on first
        /// use when nothing has filled it yet.
        /// </summary>
        static DataTable tblbc;

        #endregion

        #region Load báo cáo

        /// <summary>
        /// Re-reads the definition row for id from the database into Res.DmBusinessCenter's cached
        /// table before building the result, so an editor sees current values; if that refresh
        /// fails, the older cached row is used.
        /// </summary>
        public static DataRow GetEditInfo(string id)
        {
            Res.DmBusinessCenter.UpdateRow(id);
            return GetBusinessCenterInfo(id);
        }

        /// <summary>
        /// Returns the cached definition row itself, not a copy, after writing into it the DS_TK_CO
        /// and DS_TK_NO parameters found for its ma_bao_cao and the current Res.Tt_qd. It also
        /// writes tk1 and tk2 when loai_tk asks for them.
        /// </summary>
        public static DataRow GetBusinessCenterInfo(string id)
        {
            var edtrow = Res.DmBusinessCenter.GetRow(id);
            string ma_bao_cao = edtrow["ma_bao_cao"].ToString().Trim();
            string loai_tk = edtrow["loai_tk"].ToString().Trim();
            string loaind1 = edtrow["no_co1"].ToString().Trim();
            string loaicc1 = edtrow["no_co2"].ToString().Trim();
            // Any loai_tk other than "0" turns on tk1; only "3" also turns on tk2.
            bool loaitk = loai_tk != "0";
            bool httong = loai_tk == "3";
            string DS_TK_CO = "";
            string DS_TK_NO = "";
            DataRowView[] drr = Res.CommandTtqd.GetRows(ma_bao_cao);
            // With no parameter rows for this report, the row goes back with its account columns
            // untouched.
            if (drr == null || drr.Length == 0) return edtrow.Row;
            // tk1 and tk2 are rewritten on every pass, so their final values are the lists as they
            // stand after the last row; a list not yet reached is still "" on earlier passes.
            foreach (var row in drr)
            {
                string name = row["name"].ToString();
                switch (name)
                {
                    case "DS_TK_CO":
                        edtrow["danh_sach_tk_co"] = DS_TK_CO = row["para"].ToString();
                        break;
                    case "DS_TK_NO":
                        edtrow["danh_sach_tk_no"] = DS_TK_NO = row["para"].ToString();
                        break;
                    default:
                        break;
                }
                if (loaitk)
                {
                    // no_co1 equal to "1" puts DS_TK_NO into tk1; any other value puts DS_TK_CO
                    // there. no_co2 chooses for tk2 in the same way.
                    if (loaind1 == "1")
                        edtrow["tk1"] = DS_TK_NO;
                    else edtrow["tk1"] = DS_TK_CO;
                }
                if (httong)
                {
                    if (loaicc1 == "1") edtrow["tk2"] = DS_TK_NO;
                    else edtrow["tk2"] = DS_TK_CO;
                }
            }
            return edtrow.Row;
        }
        #endregion

        #region Đơn vị tính

        /// <summary>
        /// Lay Don vi tinh trong bao cao dashboard 
        /// </summary>

        public static string Load_DonViTinh(DataRow drInfo)
        {
            // donvitinh "0", "1" and "2" mean units, thousands and millions; M_LAN "V" gives
            // Vietnamese words and anything else English, and other codes give "". For a VND home
            // currency the words are fixed; otherwise the currency code is appended, e.g. M_MA_NT0
            // "USD", donvitinh "2", English gives "Million USD".
            if(StartupBase.M_MA_NT0 == "VND")
            {
               switch(drInfo["donvitinh"].ToString().Trim())
               {
                    case "0":
                        return (StartupBase.M_LAN.Equals("V") ? "Đồng" : "VND");

                    case "1":
                        return (StartupBase.M_LAN.Equals("V") ? "Nghìn đồng" : "Thousand VND");

                    case "2":
                        return (StartupBase.M_LAN.Equals("V") ? "Triệu đồng" : "Million VND");

                    default:
                        return "";
                }
            }
            else
            {
                switch (drInfo["donvitinh"].ToString().Trim())
                {
                    case "0":
                        return StartupBase.M_MA_NT0;
                    case "1":
                        return (StartupBase.M_LAN.Equals("V") ? "Nghìn " : "Thousand ") + StartupBase.M_MA_NT0;

                    case "2":
                        return (StartupBase.M_LAN.Equals("V") ? "Triệu " : "Million ") + StartupBase.M_MA_NT0;

                    default:
                        return "";
                }
            }
        }

        public static string Load_DonViTinh_2(DataRow drInfo)
        {
           // Example: English, VND, donvitinh "1" gives "UOM: Thousand VND"; an unknown code
           // leaves just the prefix.
           return (StartupBase.M_LAN.Equals("V") ? "Đơn vị tính: " : "UOM: ") + Load_DonViTinh(drInfo);
        }

        #endregion

        #region Tô màu cho cột header
        /// <summary>
        /// Adds a handler that runs every time the records in view change and sets each data
        /// record's presenter to bold when its row's "bold" column is "1", and to normal otherwise.
        /// Records with no presenter yet are skipped. Each call adds one more handler, so call it
        /// once per grid.
        /// </summary>
        public static void To_mau(BasicGridView grid)
        {
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        var recordPresenter = RecordPresenter.FromRecord(record);

                        if (recordPresenter != null && record.RecordType == RecordType.DataRecord)
                        {
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1")) recordPresenter.FontWeight = FontWeights.Bold;
                            else recordPresenter.FontWeight = FontWeights.Normal;
                        }
                    }
                }
            };
        }
        #endregion

        #region Lấy màu cho header của grid
        /// <summary>
        /// mo_ta_bd holds ';'-separated segments of ':'-separated values. This returns true when
        /// the value after the first ':' of the first segment is "1", e.g. "a:1;b:3:5" gives true.
        /// </summary>
        public static bool Get_HienThiSoLuong(DataRow RowInfo)
        {

            string[] str = RowInfo["mo_ta_bd"].ToString().Trim().Split(';');
            string[] str1 = str[0].ToString().Split(':');
            return str1[1].Trim().Equals("1") ? true : false;
        }

        /// <summary>
        /// Uses the second segment of mo_ta_bd, splits it on ':', parses element column_index as an
        /// int, and takes the Colors property at that position in the array GetProperties returns.
        /// For "a:1;b:3:5" and column_index 1, index 3 is used. Element 0 is the text before the
        /// first ':', so real columns start at 1.
        /// </summary>
        public static SolidColorBrush Get_MauCot(DataRow RowInfo, int column_index)
        {
            string a = RowInfo["mo_ta_bd"].ToString().Trim();
            string[] str = RowInfo["mo_ta_bd"].ToString().Trim().Split(';');
            string[] str1 = str[1].ToString().Split(':');
            Type colorsType = typeof(Colors);
            PropertyInfo[] propList = colorsType.GetProperties();
            Color color = (Color)propList[int.Parse(str1[column_index].Trim())].GetValue(null, null);
            SolidColorBrush solidcolorbrush = new SolidColorBrush(color);
            return solidcolorbrush;
        }

        #endregion

        /// <summary>
        /// Builds a new control for definition id from a report code. Several codes share one
        /// control: the four PhatSinh-style codes, the two Dothi_SoSanh codes and the Dothi_PS
        /// pair. Unknown codes give null, which callers treat as nothing to show.
        /// </summary>
        public static UserControl GetReportContent(string ma_bao_cao, string id)
        {
            switch (ma_bao_cao)
            {
                case "KetQuaKinhDoanh":
                    return new Components.UC_BaoCaoKetQuaKinhDoanh(id);
                case "BaoCaoDoanhThuTheoKhachHang":
                    return new Components.UC_BaoCaoDoanhThuTheoKhachHang(id);
                case "DoanhThuMatHang":
                    return new Components.UC_BaoCaoDoanhThuMatHang(id);
                case "TongKetTaiSan":
                    return new Components.UC_BaoCaoTongKetTaiSan(id);
                case "LuuSyvarioTienTe":
                    return new Components.UC_BaoCaoLuuSyvarioTienTe(id);
                case "CanDoiKeKoan":
                    return new Components.UC_BaoCaoCanDoiKeKoan(id);
                case "DorsarelNoPhaiThu":
                    return new Components.UC_BaoCaoDorsarelNoPhaiThu(id);
                case "BaoCaoSoDuTk":
                    return new Components.UC_BaoCaoSoDuTk(id);
                case "BaoCaoPhatSinhNoTk":
                    return new Components.UC_BaoCaoPhatSinhTk(id);
                case "BaoCaoPhatSinhCoTk":
                    return new Components.UC_BaoCaoPhatSinhTk(id);
                case "BCPStheoTieukhoan":
                case "BCPStheokhoanmuc":
                    return new Components.UC_BaoCaoPhatSinhTk(id);
                case "BCDoanhthuGiavon":
                    return new Components.UC_BaocaoDoanhthuGiavon(id);
                case "BCDTGV2nam":
                    return new Components.UC_BCDTGV2nam(id);
                case "DorsarelNoPhaiThuQuaHan":
                    return new Components.UC_BaoCaoDorsarelNoPhaiThuQuaHan(id);
                case "DorsarelNoPhaiTra":
                    return new Components.UC_BaoCaoDorsarelNoPhaiTra(id);
                case "DorsarelNoPhaiTraQuaHan":
                    return new Components.UC_BaoCaoDorsarelNoPhaiTraQuaHan(id);
                case "Dothi_SoSanhDoanhThu":
                case "Dothi_SoSanhChiphi":
                    return new Dothi.UC_DoThiDanhThuChiPhi(id);
                case "Dothi_SosanhDoanhThuChiPhi":
                    return new Dothi.UC_Dothi_SosanhDoanhThuChiPhi(id);
                case "Dothi_PS_Tieukhoan":
                case "Dothi_PS_Khoanmuc":
                    return new Dothi.UC_Dothi_BCTieukhoan(id);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Clears the panel first, so a null item or an unknown code leaves it empty. item.Value
        /// holds the report code and item.Tag the definition id, as ReportList sets them. Controls
        /// that implement IBusinessCenter are flagged IsDashboard before they are added.
        /// </summary>
        internal static void AddReport(Panel panel, ExComboBoxDataItem item)
        {
            panel.Children.Clear();
            if (item == null) return;
            var ctrl = GetReportContent(item.Value.ToString().Trim(), item.Tag.ToString().Trim());
            if (ctrl == null) return;
            if (ctrl is IBusinessCenter)
            {
                var c = (IBusinessCenter)ctrl;
                c.IsDashboard = true;
            }
            panel.Children.Add(ctrl);
        }

        /// <summary>
        /// Opens the report in a separate, non-modal ShowBC window.
        /// </summary>
        public static void PhongToBaoCao(string ma_bao_cao, string id, string ma_dvcs)
        {
            ShowBC frm = new ShowBC(ma_bao_cao, id, ma_dvcs);
            frm.Show();
        }

        private static DataTable DataBc
        {
            get {
                if (tblbc == null) LoadDsBc();
                return tblbc;
            }
        }

        /// <summary>
        /// Queries on every call and replaces the cache. Only rows with status 1 that are not
        /// hidden are read, ordered by vitri1 and then loai_bao_cao. Res's static constructor also
        /// calls this.
        /// </summary>
        public static DataTable LoadDsBc()
        {
            var cmd = new SqlCommand();
            cmd.CommandText = "select id, ma_phan_he, ma_bao_cao, ten, ten2, vitri, vitri_theo_ph " +
                            " from dmbusinesscenter WHERE status = 1 AND ISNULL(hide_yn, 0) != 1 order by vitri1, loai_bao_cao ";
            tblbc = Sql.ExcuteReader(cmd).Tables[0];
            return tblbc;
        }

        /// <summary>
        /// An empty ma_phan_he returns the cached table itself. Otherwise the matching rows are
        /// copied into a new table. When nothing matches, an empty clone keeps the columns, because
        /// CopyToDataTable throws on an empty sequence.
        /// </summary>
        public static DataTable GetDsBc(string ma_phan_he)
        {
            if (ma_phan_he == "") return DataBc;
            var rs = DataBc.Rows.Cast<DataRow>().Where(x => x["ma_phan_he"].ToString().Trim() == ma_phan_he).ToArray();
            if (rs.Length == 0) return DataBc.Clone();
            return rs.CopyToDataTable();
        }

        /// <summary>
        /// Makes one item per report, with both names for display, ma_bao_cao as Value and id as
        /// Tag. AddReport and ReportPanel read those two back.
        /// </summary>
        internal static Infragistics.Windows.Editors.ComboBoxItemsProvider ReportList(string ma_phan_he)
        {         
            DataTable tbl = GetDsBc(ma_phan_he);
            var ip = new Infragistics.Windows.Editors.ComboBoxItemsProvider();
            foreach (DataRow r in tbl.Rows)
            {
                var item = new ExComboBoxDataItem();
                item.DisplayText = r["ten"].ToString().Trim();
                item.DisplayText2 = r["ten2"].ToString().Trim();
                item.Value = r["ma_bao_cao"].ToString().Trim();
                item.Tag = r["id"].ToString().Trim();
                ip.Items.Add(item);
            }
            return ip;
        }
    }
}
