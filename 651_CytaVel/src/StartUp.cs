/*
 * Entry point plus shared helpers for the report controls. Run looks up the command row for
 * Menu_Id, caches the currency code, user id and M_ma_dvcs in static fields, then shows FrmMain
 * modally. The static helpers read those fields, so Run must have filled them before any report
 * loads. GetBusinessCenterInfo fetches one dmbusinesscenter row by id. The other helpers turn that
 * row's donvitinh and mo_ta_bd columns into labels, a flag and column colours. GetReportContent
 * maps a report code to the control that ShowBD hosts.
 */
using System;
using System.CodeDom;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using SmErrorLib;

namespace CytaVel
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Load_DonViTinh compares this code with VND, ignoring case, and otherwise puts it in the
        /// label.
        /// </summary>
        public static string M_MA_NT0 = "";
        public static int M_User_Id = 0;
        /// <summary>
        /// UC_BaoCaoSoDuTk copies this into its filter box when constructed.
        /// </summary>
        public static string M_MA_DVCS_ = "";
        public override void Run()
        {
            Namespace = "CytaVel";
            try
            {
                // Without a command row for Menu_Id, nothing is cached and no window opens.
                commandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (commandInfo != null)
                {
                    M_MA_NT0 = SysObj.GetOption("M_MA_NT0").ToString();
                    M_User_Id = Int32.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                    M_MA_DVCS_ = SysObj.M_ma_dvcs.Trim();
                    
                    // The title uses column bar when M_LAN is "V" and bar2 otherwise. ShowDialog
                    // blocks, so Run returns only after the main form closes.
                    FrmMain _frm = new FrmMain { Title = LorlaNor.SysFunc.Cat_Dau((StartupBase.M_LAN.Equals("V")) ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString()) };
                    _frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, the user-id parse or the form goes to
                // ErrorLog.CatchMessage and does not propagate.
                ErrorLog.CatchMessage(ex);
            }
        }
        public static DataTable dmBusinessCenter = new DataTable();
        static SqlCommand cmd;
        public static DataRow commandInfo;
        /// <summary>
        /// The argument is matched against the id column. Rows[0] throws IndexOutOfRangeException
        /// when no row has that id, so callers must pass an existing id.
        /// </summary>
        public static DataRow GetBusinessCenterInfo(string ma_bao_cao)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "select * from dmbusinesscenter where id = @id";
            cmd.Parameters.Add("@id", SqlDbType.VarChar).Value = ma_bao_cao.Trim();
            DataRow dr = JalroTra.StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Rows[0];
            return dr;
        }
        public static void To_mau(BasicGridView grid)
        {
            // Each call adds another handler, so a grid should be passed once. On every change all
            // records are walked, and only data records that currently have a RecordPresenter are
            // styled.
            grid.RecordsInViewChanged += delegate(object s, RecordsInViewChangedEventArgs args)
            {
                                            for (int i = 0; i < grid.Records.Count; i++)
                                            {
                                                DataRecord r = grid.Records[i] as DataRecord;
                                                if (r != null)
                                                {
                                                    RecordPresenter rp = RecordPresenter.FromRecord(r);
                                                    // If the row's bold column is "1", the record is
                                                    // bold. Anything else resets it to normal, so a
                                                    // presenter never keeps a weight set on an earlier
                                                    // pass.
                                                    if (rp != null && r.RecordType == RecordType.DataRecord)
                                                        if ((r.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                                        {
                                                            rp.FontWeight = System.Windows.FontWeights.Bold;
                                                        }
                                                        else
                                                        {
                                                            rp.FontWeight = System.Windows.FontWeights.Normal;
                                                        }
                                                }
                                            }
                                        };
        }
        /// <summary>
        /// Maps donvitinh code 0, 1 or 2 to a label in the M_LAN language. Any other code falls
        /// through to an empty string.
        /// </summary>
        public static string Load_DonViTinh(DataRow drInfo)
        {
            if (M_MA_NT0.Trim().ToUpper() == "VND")
            {
                switch (drInfo["donvitinh"].ToString().Trim())
                {
                    case "0":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            return "Đồng";
                        }
                        else
                        {
                            return "VND";
                        }
                    case "1":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            return "Nghìn đồng";
                        }
                        else
                        {
                            return "Thousand VND";
                        }
                    case "2":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            return "Triệu đồng";
                        }
                        else
                        {
                            return "Million VND";
                        }
                }
            }
            else
            {
                // Other currencies use M_MA_NT0 in the label. For example, code "1" with currency
                // USD and M_LAN not "V" gives "Thousand USD", and code "0" gives the bare currency
                // code in either language.
                switch (drInfo["donvitinh"].ToString().Trim())
                {
                    case "0":
                        return M_MA_NT0;
                    case "1":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            return "Nghìn " + M_MA_NT0;
                        }
                        else
                        {
                            return "Thousand " + M_MA_NT0;
                        }
                    case "2":
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            return "Triệu " + M_MA_NT0;
                        }
                        else
                        {
                            return "Million " + M_MA_NT0;
                        }
                }
            }
            return "";
        }
        public static string Load_DonViTinh_2(DataRow drInfo)
        {
            // The prefix follows M_LAN. For example, code 2 with VND and a non-"V" setting gives
            // "UOM: Million VND".
            string str = (StartupBase.M_LAN.Equals("V")) ? "Đơn vị tính: " : "UOM: ";
            return str +  Load_DonViTinh(drInfo);
        }

        public static bool Get_HienThiSoLuong(DataRow RowInfo)
        {
            // mo_ta_bd holds segments separated by ';', each with fields separated by ':'. The
            // method returns true when the second field of the first segment is "1", so "a:1;b:2"
            // gives true and "a:0" gives false. A first segment without ':' throws
            // IndexOutOfRangeException.
            string cau_hinh = RowInfo["mo_ta_bd"].ToString().Trim();
            string[] al= cau_hinh.Split(';');
            string[] chars = al[0].ToString().Split(':');
            if (chars[1].Trim().Equals("1"))
                return true;
            return false;
        }

        public static SolidColorBrush Get_MauCot(DataRow RowInfo,int column_index)
        {
            string cau_hinh = RowInfo["mo_ta_bd"].ToString().Trim();
            string cau_hinh2 = RowInfo["mo_ta_bd"].ToString().Trim();
            // This reads the second segment, so a value with no ';' throws
            // IndexOutOfRangeException.
            string[] al= cau_hinh2.Split(';');
            string[] chars = al[1].ToString().Split(':');
            Type typeColor = typeof(Colors);
            PropertyInfo[] piColors = typeColor.GetProperties();
            // The field at column_index is parsed as an integer and used as an index into the
            // public static properties of Colors returned by reflection. With segment "3:7" and
            // column_index 1, the index is 7.
            Color newColor = (Color)piColors[Int32.Parse(chars[column_index].Trim())].GetValue(null, null);
            SolidColorBrush brushColors = new SolidColorBrush(newColor);
            return brushColors;
        }

        public StartUp()
        {
        }
        /// <summary>
        /// Passes id and true to the chosen control. BaoCaoPhatSinhNoTk, BaoCaoPhatSinhCoTk and
        /// BCPStheoTieukhoan all build UC_BaoCaoPhatSinhTk, and an unknown code returns null.
        /// </summary>
        public static UserControl GetReportContent(string ma_bao_cao,string id)
        {
            UserControl uc = null;
            switch (ma_bao_cao)
            {
                case "DoanhThuChiPhi":
                    uc = new UC_DoThiDanhThuChiPhi(id,true);
                    break;
                case "KetQuaKinhDoanh":
                    uc = new UC_BaoCaoKetQuaKinhDoanh(id,true);
                    break;
                case "SoSanhDoanhThu":
                    uc = new UC_DoThiSoSanhDoanhThu(id,true);
                    break;
                case "SoSanhChiPhi":
                    uc = new UC_DoThiSoSanhChiPhi(id,true);
                    break;
                case "DoanhThuKhachHang":
                    uc = new UC_BaoCaoDoanhThuKhachHang(id,true);
                    break;
                case "BaoCaoDoanhThuTheoKhachHang":
                    uc = new UC_BaoCaoDoanhThuTheoKhachHang(id, true);
                    break;
                case "DoanhThuMatHang":
                    uc = new UC_BaoCaoDoanhThuMatHang(id, true);
                    break;
                case "TongKetTaiSan":
                    uc = new UC_BaoCaoTongKetTaiSan(id,true);
                    break;
                case "LuuSyvarioTienTe":
                    uc = new UC_BaoCaoLuuSyvarioTienTe(id,true);
                    break;
                case "CanDoiKeKoan":
                    uc = new UC_BaoCaoCanDoiKeKoan(id,true);
                    break;
                case "DoanhThuKhoanMuc":
                    uc = new UC_DoThiDoanhThuKhoanMuc(id,true);
                    break;
                case "ChiPhiYeuTo":
                    uc = new UC_DoThiChiPhiYeuTo(id,true);
                    break;
                case "DorsarelNoPhaiThu":
                    uc = new UC_BaoCaoDorsarelNoPhaiThu(id,true);
                    break;
                case "BaoCaoSoDuTk":
                    uc = new UC_BaoCaoSoDuTk(id,true);
                    break;
                case "BaoCaoPhatSinhNoTk":
                    uc = new UC_BaoCaoPhatSinhTk(id,true   );
                    break;
                case "BaoCaoPhatSinhCoTk":
                    uc = new UC_BaoCaoPhatSinhTk(id,true);
                    break;
                case "BCPStheoTieukhoan":
                    uc = new UC_BaoCaoPhatSinhTk(id,true);
                    break;
                case "BCDoanhthuGiavon":
                    uc = new UC_BaocaoDoanhthuGiavon(id, true);
                    break;
                case "BCDTGV2nam":
                    uc = new UC_BCDTGV2nam(id, true);
                    break;
                case "DorsarelNoPhaiThuQuaHan":
                    uc = new UC_BaoCaoDorsarelNoPhaiThuQuaHan(id, true);
                    break;
                case "DorsarelNoPhaiTra":
                    uc = new UC_BaoCaoDorsarelNoPhaiTra(id, true);
                    break;
                case "DorsarelNoPhaiTraQuaHan":
                    uc = new UC_BaoCaoDorsarelNoPhaiTraQuaHan(id, true);
                    break;
            }
            return uc;
        }
    }
}
