/*
 * Builds new rows for the form's grids. One method appends a row to the third table of the shared
 * transaction dataset for the current voucher. Its sequence number is one past the highest one
 * used in either the detail table or that table. It also fills default values in before adding the
 * row. Another method adds a detail row only when the selected tab is not the one named "tiNK",
 * and a helper parses objects to integers with a fallback.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Input;
using DalnoLio;
using SmVcLib4;
using SmErrorLib;

namespace POCTPNB
{
    /// <summary>
    /// Interaction logic for FrmPoctpnb.xaml
    /// </summary>
    public partial class FrmPoctpnb : FormTrans
    {
        #region Biến, hàm dùng trong Grid NK

        /// <summary>
        /// Returns true once the row has been added. If anything throws, for example when the
        /// header view has no row, it logs the error and returns false.
        /// </summary>
        private bool NewRowCtGt()
        {
            try
            {
                var row = StartUpTrans.DsTrans.Tables[2].NewRow();
                //Gán các giá trị mặc định


                var stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                row["stt_rec"] = stt_rec;

                //Sinh số thứ tự (stt_rec0)
                var tmp = 0;
                var tmp1 = 0; //Số lớn nhất của bảng chi tiết
                var tmp2 = 0; //Số lớn nhất của bảng chi tiết giá thành
                if (GrdCt.Records.Count > 0)
                {
                    // Max compares stt_rec0 as strings, so it picks the lexically largest value.
                    // If that value fails to parse, TryParse leaves tmp1 at 0.
                    var xx = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && 
                                                                                      b.Field<string>("stt_rec") == stt_rec).Max(x => x.Field<string>("stt_rec0"));
                    if (xx != null) int.TryParse(xx.ToString(), out tmp1);
                }

                if (GrdCtgt.Records.Count > 0)
                {
                    var stt_rec0 = StartUpTrans.DsTrans.Tables[2].
                                    AsEnumerable().
                                    Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec).
                                    Max(x => x.Field<string>("stt_rec0"));
                    if (stt_rec0 != null) int.TryParse(stt_rec0.ToString(), out tmp2);
                }

                // The larger of the two maximums is used so the new number collides with neither
                // table. For example, detail max 3 and cost max 5 give 5, which is incremented to
                // 6.
                tmp = (tmp1 >= tmp2) ? tmp1 : tmp2;

                tmp++;

                row["stt_rec0"] = string.Format(DalnoLio.Sys.Var.M_FORMAT_STT_REC0, tmp);  //chinh format cua mau 

                row["ma_ct"] = StartupBase.Ma_ct;

                row["loai_hd"] = "     "; //Không xóa dòng này vì bị ghi đè dữ liệu lên cột mã KH khi xử lý event GridView_InitNewRecord.

                row["ngay_ct"] = txtNgay_ct.Value;
                row["so_luong"] = 0;
                row["gia_nt"] = 0;
                row["gia"] = 0;
                row["t_tien_nt"] = 0;
                row["t_tien"] = 0;
                row["thue_suat"] = 0;
                row["t_thue_nt"] = 0;
                row["t_thue"] = 0;
                // The payment term and due date come from the header only when the grid has no
                // records yet.
                if (GrdCtgt.Records.Count == 0)
                {
                    row["ma_thck"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thck"];
                    row["han_tt"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tt"];
                }

                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[2].DefaultView, row, 2);

                SmVcLib4.StartUpTrans.DsTrans.Tables[2].Rows.Add(row);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }


        /// <summary>
        /// Returns true when a detail row was added. Returns false when no tab is selected or the
        /// "tiNK" tab is selected.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            //Nếu tab đang chọn không phải Tab nhập khẩu thì thêm dòng chi tiết
            var item = TabInfo.SelectedItem as TabItemEx;
            if (item != null && !item.Name.Equals("tiNK"))
            {
                NewRowCt();
                return true;
            }
            return false;
        }

        public int ParseInt(object obj, int defaultvalue)
        {
            var tmp = defaultvalue;
            // A null object makes the method parse the text of defaultvalue, which always
            // succeeds. Text that is not a number, such as "abc", falls back to defaultvalue.
            if (!int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out tmp)) tmp = defaultvalue;
            return tmp;
        }
        #endregion
    }
}
