/*
 * Validates and saves the voucher being edited in the form, then posts it. V_Nhan works on the
 * shared DsTrans data set, keyed by stt_rec: table 0 is the header (its DefaultView[0]), table 1
 * the item details and table 2 the VAT invoice rows. In edit mode it checks header, detail and tax
 * fields, reporting problems with a message and by focusing the control at fault. It then
 * recomputes amounts and unit prices and copies header values onto child rows. It writes the
 * header, detail, optional extension, tax and inventory tables through DataProvider, runs
 * StartUp.CheckData on the saved data, advances document numbers for new or copied vouchers, and
 * starts Post on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using SmVoucherLib;
using Infragistics.Windows.DataPresenter;
using static JalroTra.Sql;
using static JalroTra.Sql.Schema;
using System.Data;
using static JalroTra.StartupBase;
using static JalroTra.Sys;
using System.Windows;
using JalroTra;
using SmErrorLib;
using System.Threading;
using LorlaNor;
using SmDefine;
using System.Data.SqlClient;
using System.Windows.Controls.Primitives;
using static DalnoLio.DataExtensions;

namespace Insoctpng
{
    public partial class FrmInsoctpng : FormTrans
    {
        /// <summary>
        /// The local flag records that a check has failed. Some checks only set it and let later
        /// checks still run and show their messages, while others return at once. Every write to
        /// the database sits behind a !flag test, so any failed check stops the save. An exception
        /// anywhere in this method is logged by the catch at the end, and nothing after the
        /// throwing step runs.
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                // AcceptChanges commits pending edits in all three tables. Rows marked Deleted are
                // removed and the rest become Unchanged, so the views and sums below see only live
                // rows.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                // dr0 is the header row view. Its amount fields are read here, before
                // UpdateAllGiaSauck and Sum_ALL run further down. The same reference is used later
                // to blank the header invoice fields.
                DataRowView dr0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                string strSttRec = dr0["stt_rec"].ToString().Trim();
                decimal t_tien_sau_ck_nt, t_tien_sau_ck;
                // The second argument to ParseDecimal is the fallback value passed for fields that
                // are empty or unreadable.
                decimal ty_gia = ParseDecimal(dr0["ty_gia"], 0M);
                decimal t_cp_nt = ParseDecimal(dr0["t_cp_nt"], 0M);
                decimal t_cp = ParseDecimal(dr0["t_cp"], 0M);
                t_tien_sau_ck_nt = ParseDecimal(dr0["t_tien_sau_ck_nt"], 0M);
                t_tien_sau_ck = ParseDecimal(dr0["t_tien_sau_ck"], 0M);
                // Header charges are added to the after-discount totals so they can be compared
                // with the VAT invoice totals later. Example: t_tien_sau_ck_nt 1000 plus t_cp_nt
                // 50 gives 1050.
                t_tien_sau_ck_nt = t_tien_sau_ck_nt + t_cp_nt;
                t_tien_sau_ck = t_tien_sau_ck + t_cp;
                decimal t_tien_nt_gt = 0M, t_tien_gt = 0M, t_ck_nt1 = 0M, t_ck1 = 0M;
                // Filters table 1 to this voucher's stt_rec and groups by the trimmed key. The
                // Where already fixes the key, so the array holds zero or one group, and it
                // carries the summed cp_nt and cp.
                var tbl1 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == strSttRec).GroupBy(c => c["stt_rec"].ToString().Trim()).Select(x => new
                {
                    cp_nt = x.Sum(d => (d["cp_nt"]).ToDec()),
                    cp = x.Sum(d => (d["cp"]).ToDec())
                }).ToArray();
                if (tbl1.Any())
                {
                    t_ck_nt1 = tbl1[0].cp_nt;
                    t_ck1 = tbl1[0].cp;
                }
                // Sums t_tien_nt and t_tien over this voucher's VAT rows. As above, there is at
                // most one group. When table 2 has no rows for the voucher, both totals stay 0.
                // These sums are compared with the voucher total before saving.
                var tbl2 = StartUpTrans.DsTrans.Tables[2].AsEnumerable().Where(b => b.Field<string>("stt_rec") == strSttRec).GroupBy(c => c["stt_rec"].ToString().Trim()).Select(x => new
                {
                    t_tien_nt = x.Sum(d => (d["t_tien_nt"]).ToDec()),
                    t_tien = x.Sum(d => (d["t_tien"]).ToDec())
                }).ToArray();
                if (tbl2.Any())
                {
                    t_tien_nt_gt = tbl2[0].t_tien_nt;
                    t_tien_gt = tbl2[0].t_tien;
                }

                // Validation and saving happen only in edit mode. Outside it, the method only
                // commits the tables and computes the local sums.
                if (IsInEditMode.Value)
                {
                    bool flag = false;
                    // Ends any open cell edit in both grids so typed values reach the bound tables
                    // before the checks below read them.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // When focus is inside an auto-complete box, its parent lookup control
                    // validates the entry first. If that check returns false, the save stops
                    // without a message of its own.
                    if ((Keyboard.FocusedElement).GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        var modifyComboBox = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (modifyComboBox.ParentControl != null)
                        {
                            if (!modifyComboBox.ParentControl.CheckLostFocus())
                                return;
                        }
                    }

                    // This else-if chain reports only the first failing header check, in this
                    // order: ma_kh, ma_nx, the posting date, the date range, the first detail row,
                    // ma_qs, then so_ct and the issue-slip fields.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim()))
                    {
                        ExMessageBox.Show(640, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdRcpt.txtMa_kh.IsFocus = true;
                        flag = true;
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim()))
                    {
                        ExMessageBox.Show(645, "Chưa vào tài khoản có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GrdRcpt.txtMa_nx.IsFocus = true;
                        flag = true;
                    }
                    else if (string.IsNullOrEmpty(gbRcpt.txtNgay_ct.Text.ToString()))
                    {
                        ExMessageBox.Show(650, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        gbRcpt.txtNgay_ct.Focus();
                        flag = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU.HasValue && (!gbRcpt.txtNgay_ct.IsValueValid || (gbRcpt.txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU) || (gbRcpt.txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = true;
                        gbRcpt.txtNgay_ct.Focus();
                    }
                    else if ((StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) || (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vt"].ToString())))
                    {
                        ExMessageBox.Show(655, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedIndex = 0;
                        GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                        GrdCt.Focus();
                        flag = true;
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                    {
                        ExMessageBox.Show(6101, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = true;
                        gbRcpt.txtMa_qs.IsFocus = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                        {
                            ExMessageBox.Show(665, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            gbRcpt.txtSo_ct.Focus();
                            gbRcpt.txtSo_ct.Text = gbRcpt.txtSo_ct.Text.Trim();
                            flag = true;
                        }
                        else
                        {
                            // The issue-slip fields ma_kh_px, ma_qs_px and so_ct_px are required
                            // only when IsCopyPx is false. Each failure switches tabctrlMain to
                            // page 1, where those controls are shown.
                            if (!IsCopyPx && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh_px"].ToString().Trim()))
                            {
                                ExMessageBox.Show(1640, "Chưa vào mã khách nhận!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                tabctrlMain.SelectedIndex = 1;
                                Grdpx.txtMa_kh_px.IsFocus = true;
                                flag = true;
                            }
                            else if (!IsCopyPx && (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_px"].ToString())))
                            {
                                ExMessageBox.Show(16101, "Chưa nhập quyển chứng từ phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                flag = true;
                                tabctrlMain.SelectedIndex = 1;
                                gbPx.txtMa_qs_px.IsFocus = true;
                            }
                            else if (!IsCopyPx && (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_px"].ToString().Trim())))
                            {
                                ExMessageBox.Show(1665, "Chưa vào số chứng từ phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                tabctrlMain.SelectedIndex = 1;
                                gbPx.txtSo_ct_px.Focus();
                                gbPx.txtSo_ct_px.Text = gbPx.txtSo_ct_px.Text.Trim();
                                flag = true;
                            }
                        }
                    }
                    // This runs even when an earlier check has already set flag. A t_tt_nt of zero
                    // asks for confirmation, and so does an empty or non-numeric value, because
                    // TryParse then leaves 0. Answering No, which is also the default button,
                    // returns without saving.
                    decimal valuet = 0M;
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out valuet);
                    if (valuet == 0)
                    {
                        if (ExMessageBox.Show(4454, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            flag = true;
                            return;
                        }
                    }

                    if (!flag)
                    {
                        //Update số lượng giá tiền cập nhật
                        UpdateAllGiaSauck();
                        //Sum toàn bộ tiền vào t_xxx
                        Sum_ALL();
                        // Takes this voucher's detail rows, excluding detached and deleted ones,
                        // sorted by stt_rec0 as a string. They are then renumbered 1..n with
                        // Var.M_FORMAT_STT_REC0. Example: rows numbered "003" and "007" become the
                        // formatted 1 and 2.
                        DataRowView[] rows = (from x in new DataView(StartUpTrans.DsTrans.Tables[1]).Cast<DataRowView>()
                                              where x.Row.RowState != DataRowState.Detached && x.Row.RowState != DataRowState.Deleted && x["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()
                                              orderby x["stt_rec0"].ToString()
                                              select x).ToArray();
                        if (rows.Length != 0)
                        {
                            for (int i = 0; i < rows.Length; i++)
                            {
                                // Renumbering happens before the row checks. A row that fails a
                                // check has therefore already been given its new stt_rec0.
                                rows[i]["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, i + 1);
                                if (string.IsNullOrEmpty(rows[i]["ma_vt"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(685, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk);
                                    // The grid record at the same index i is taken as the row
                                    // being checked, and the missing cell is activated in it. Each
                                    // of the four required columns (ma_vt, ma_kho_i, tk_vt,
                                    // tk_nvl) stops the save at the first gap.
                                    GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["ma_vt"]);
                                    GrdCt.Focus();
                                    return;
                                }

                                if (string.IsNullOrEmpty(rows[i]["ma_kho_i"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(690, "Chưa vào mã kho, không lưu được!", MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["ma_kho_i"]);
                                    GrdCt.Focus();
                                    return;
                                }

                                if (string.IsNullOrEmpty(rows[i]["tk_vt"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(695, "Chưa vào tài khoản nợ, không lưu được!", MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["tk_vt"]);
                                    GrdCt.Focus();
                                    return;
                                }

                                if (string.IsNullOrEmpty(rows[i]["tk_nvl"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(700, "Chưa vào tài khoản tài khoản nợ 2, không lưu được!",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = ((GrdCt.Records[i] as DataRecord).Cells["tk_nvl"]);
                                    GrdCt.Focus();
                                    return;
                                }
                            }
                        }

                        //Kiểm tra nếu tài khoản thuế là tk công nợ và chưa vào ncc thì không cho đi tiếp.
                        if (SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        {
                            for (int i = 0; i < SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                            {
                                string tmp = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView[i]["tk_thue_no"].ToString().Trim();
                                string ncc = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_kh"].ToString().Trim();
                                string exists = "0";
                                // Runs CheckValidTk_Cn once for each VAT row, passing tk_thue_no
                                // as a Char(16) parameter. Only when the first cell of the first
                                // result row is "1" must the row's ma_kh be filled. A missing
                                // result table or row leaves exists at "0" and skips the
                                // requirement.
                                SqlCommand cm = new SqlCommand();
                                cm.CommandText = "EXEC [CheckValidTk_Cn] @tk";
                                cm.Parameters.Add("@tk", System.Data.SqlDbType.Char, 16).Value = tmp;
                                DataSet datasetTmp = Sql.ExcuteReader(cm);
                                if (datasetTmp.Tables.Count > 0)
                                {
                                    if (datasetTmp.Tables[0].Rows.Count > 0)
                                        exists = datasetTmp.Tables[0].Rows[0][0].ToString().Trim();
                                    if (exists.Equals("1"))
                                    {
                                        if (string.IsNullOrEmpty(ncc))
                                        {
                                            ExMessageBox.Show(4559, "Tk thuế là tk công nợ nhưng chưa nhập mã ncc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            this.tiThue.Focus();
                                            // Focuses the tax tab and then the ma_kh cell of the
                                            // grid record at the failing row's index before
                                            // returning.
                                            this.GrdCtgt.ActiveCell = ((GrdCtgt.Records[i] as DataRecord).Cells["ma_kh"]);
                                            this.GrdCtgt.Focus();
                                            return;
                                        }
                                    }
                                }
                            }
                        }

                        //Kiểm tra, xóa dòng thuế gtgt nào chưa có mã số thuế
                        if (SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        {
                            // VAT rows with a blank ma_ms are deleted without a message. The
                            // matches are copied into an array first, so deleting does not change
                            // the view while it is enumerated. AcceptChanges then removes them
                            // from the table, so the index-based loop below never sees them.
                            DataRowView[] rows13 = (from x in SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>()
                                                    where (string.IsNullOrEmpty(x["ma_ms"].ToString().Trim()))
                                                    select x).ToArray();
                            if (rows13.Any())
                            {
                                foreach (var drr in rows13)
                                {
                                    drr.Delete();
                                }
                                SmVoucherLib.StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                            }
                        }

                        //Kiểm tra tra thuế gtgt có nhập đầy đủ thông tin hay không.
                        if (SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        {
                            // flag12 and flag132 make the invalid tax-code message and the
                            // duplicate-invoice message show at most once per save. i counts the
                            // rows in step with GrdCtgt.Records so the right grid cell can be
                            // focused.
                            bool flag12 = false, flag13 = false;
                            int i = 0;
                            //check tồn tại hóa đơn nhập
                            bool flag132 = false;
                            string snh = "", syh = "", ngh = "", mgh = "";
                            //Kiem tra ma so thue
                            foreach (DataRowView row34 in SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView)
                            {
                                // M_MST_CHECK "0" turns the tax-code check off, and "2" makes an
                                // invalid code stop the save. Any other value shows a warning once
                                // and continues. Empty codes are never reported, because of the
                                // second condition.
                                if (!SmVoucherLib.StartUpTrans.M_MST_CHECK.Equals("0"))
                                {
                                    if (!LorlaNor.SysFunc.CheckSumMaSoThue(row34.Row["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(row34.Row["ma_so_thue"].ToString().Trim()) && !flag12)
                                    {
                                        ExMessageBox.Show(710, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flag12 = true;
                                        if (SmVoucherLib.StartUpTrans.M_MST_CHECK.Equals("2"))
                                        {
                                            return;
                                        }
                                    }
                                }
                                //Kiem tra hoa don vat vao
                                if (SmVoucherLib.StartUpTrans.M_CHK_HD_VAO != 0)
                                {
                                    snh = row34.Row["so_ct0"].ToString().Trim();
                                    syh = row34.Row["so_seri0"].ToString().Trim();
                                    // The invoice date is parsed with Convert.ToDateTime and
                                    // formatted as a short date, padded or cut to exactly 10
                                    // characters and trimmed. A date string that cannot be parsed
                                    // throws, and the outer catch logs it and abandons the save.
                                    ngh = !string.IsNullOrEmpty(row34.Row["ngay_ct0"].ToString().Trim()) ? Convert.ToDateTime(row34.Row["ngay_ct0"].ToString().Trim()).Date.ToShortDateString().PadRight(10).Substring(0, 10).Trim() : "";
                                    mgh = row34.Row["ma_so_thue"].ToString().Trim();
                                    if (StartUp.CheckExistHDVao(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString(), snh, syh, ngh, mgh) && !flag132)
                                    {
                                        ExMessageBox.Show(715, string.Format("Hoá đơn số [{0}], ký hiệu [{1}], ngày [{2}], MST [{3}] đã tồn tại!", snh, syh, ngh, mgh), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flag132 = true;
                                        if (SmVoucherLib.StartUpTrans.M_CHK_HD_VAO == 2)
                                        {
                                            return;
                                        }
                                    }
                                }

                                // With ChkSuanhieu_hdthue checked, each VAT row is checked for its
                                // invoice number and date. If both are empty, the user is asked
                                // whether to keep entering. Yes sets flag and focuses so_ct0,
                                // which stops the save. No lets the save go on, and such rows are
                                // then deleted further down because so_ct0 and ngay_ct0 are empty.
                                if (ChkSuanhieu_hdthue.IsChecked.Value)
                                {
                                    if (string.IsNullOrEmpty(row34.Row["so_ct0"].ToString().Trim()) && string.IsNullOrEmpty(row34.Row["ngay_ct0"].ToString().Trim()))
                                    {
                                        if (ExMessageBox.Show(3010, "Có nhập tiếp không?", MessageBoxButton.YesNo, MessageBoxImage.Question,
                                            MessageBoxResult.No) == MessageBoxResult.Yes)
                                        {
                                            flag = true;
                                            TabInfo.Focus();
                                            this.GrdCtgt.ActiveCell = ((GrdCtgt.Records[i] as DataRecord).Cells["so_ct0"]);
                                            this.GrdCtgt.Focus();
                                        }
                                    }
                                    else
                                    {
                                        // These two checks are not chained with else. Reaching
                                        // this branch means at least one of the two fields is
                                        // filled, so at most one message appears for the row.
                                        if (string.IsNullOrEmpty(row34.Row["ngay_ct0"].ToString().Trim()))
                                        {
                                            ExMessageBox.Show(3000, "Chưa vào ngày hóa đơn. Không lưu được!", MessageBoxButton.OK,
                                                MessageBoxImage.Asterisk);
                                            flag = true;
                                            TabInfo.Focus();
                                            this.GrdCtgt.ActiveCell = ((GrdCtgt.Records[i] as DataRecord).Cells["ngay_ct0"]);
                                            this.GrdCtgt.Focus();
                                        }

                                        if (string.IsNullOrEmpty(row34.Row["so_ct0"].ToString().Trim()))
                                        {
                                            ExMessageBox.Show(3005, "Chưa vào số hóa đơn. Không lưu được!", MessageBoxButton.OK,
                                                MessageBoxImage.Asterisk);
                                            flag = true;
                                            TabInfo.Focus();
                                            this.GrdCtgt.ActiveCell = ((GrdCtgt.Records[i] as DataRecord).Cells["so_ct0"]);
                                            this.GrdCtgt.Focus();
                                        }
                                    }

                                    // In the same checked mode, ma_thue is also required for each
                                    // VAT row. The check only sets flag and focuses the cell, so
                                    // the loop goes on to report later rows.
                                    if (string.IsNullOrEmpty(row34.Row["ma_thue"].ToString().Trim()))
                                    {
                                        ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flag = true;
                                        TabInfo.Focus();
                                        this.GrdCtgt.ActiveCell = ((GrdCtgt.Records[i] as DataRecord).Cells["ma_thue"]);
                                        this.GrdCtgt.Focus();
                                    }
                                }

                                i++;
                            }

                            //Kiểm tra, xóa dòng thuế gtgt nào chưa có số hóa đơn và ngày hóa đơn đồng thời.
                            if (!flag)
                            {
                                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                                {
                                    // Runs only when no check has failed. VAT rows lacking either
                                    // an invoice number or a date are deleted and committed.
                                    // Sum_ALL is then called again, because the removed rows may
                                    // have counted in the voucher totals. With the checkbox
                                    // unchecked, this is where such rows are removed without any
                                    // prompt.
                                    DataRowView[] rows14 = (from x in SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>()
                                                            where (string.IsNullOrEmpty(x["so_ct0"].ToString().Trim()) || string.IsNullOrEmpty(x["ngay_ct0"].ToString().Trim()))
                                                            select x).ToArray();
                                    if (rows14.Any())
                                    {
                                        foreach (var drr in rows14)
                                        {
                                            drr.Delete();
                                        }
                                        SmVoucherLib.StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                                        Sum_ALL();
                                    }
                                }
                            }
                            //Kiem tra ngay Ctu hop le
                            if (!CheckVoucherOutofDate())
                            {
                                flag = true;
                                return;
                            }
                        }

                        //Kiểm tra số chứng từ thuế đầu vào.
                        if (!ChkSuanhieu_hdthue.IsChecked.Value && !string.IsNullOrEmpty(txtMa_Tc.Text.Trim()))
                        {
                            if (string.IsNullOrEmpty(txtSo_cthd.Text.Trim()) && string.IsNullOrEmpty(txtngay_cthd.Text.Trim()))
                            {
                                if (ExMessageBox.Show(3010, "Có nhập tiếp không?", MessageBoxButton.YesNo,
                                    MessageBoxImage.Question, MessageBoxResult.No) ==
                                    MessageBoxResult.Yes)
                                {
                                    flag = true;
                                    txtSo_cthd.Focus();
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(txtngay_cthd.Text.Trim()))
                                {
                                    ExMessageBox.Show(3000, "Chưa vào ngày hóa đơn. Không lưu được!", MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk);
                                    flag = true;
                                    txtngay_cthd.Focus();
                                }

                                if (string.IsNullOrEmpty(txtSo_cthd.Text.Trim()))
                                {
                                    ExMessageBox.Show(3005, "Chưa vào số hóa đơn. Không lưu được!", MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk);
                                    flag = true;
                                    txtSo_cthd.Focus();
                                }
                            }
                        }

                        // With no VAT rows left and the per-row mode off, all header invoice and
                        // tax fields are blanked and t_thue_nt and t_thue are set to zero. This
                        // keeps values left over from earlier edits out of the save.
                        if (!flag && StartUpTrans.DsTrans.Tables[2].DefaultView.Count == 0 && !ChkSuanhieu_hdthue.IsChecked.Value)
                        {
                            dr0["so_cthd"] = string.Empty;
                            dr0["ma_ms"] = string.Empty;
                            dr0["mau_hd"] = string.Empty;
                            dr0["so_seri_hd"] = string.Empty;
                            dr0["thue_suathd"] = DBNull.Value;
                            dr0["ma_thuehd"] = string.Empty;
                            dr0["tk_thue_nohd"] = string.Empty;
                            dr0["tk_thue_cohd"] = string.Empty;
                            dr0["gc_thue"] = string.Empty;
                            dr0["ma_thckhd"] = string.Empty;
                            dr0["han_tthd"] = DBNull.Value;
                            dr0["ngay_cthd"] = DBNull.Value;
                            dr0["t_thue_nt"] = 0;
                            dr0["t_thue"] = 0;
                        }
                        //Cân đối số tiền với thuế
                        if (GrdCtgt.Records.Count > 0)
                        {
                            // When the voucher currency equals M_ma_nt0, the foreign-currency
                            // totals are rounded with M_ROUND and copied to the base totals.
                            // Otherwise each side is rounded with its own setting, M_ROUND_NT or
                            // M_ROUND. Both compared values get the same rounding.
                            if (gbRcpt.cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                            {
                                t_tien_nt_gt = SysFunc.Round(t_tien_nt_gt, StartUpTrans.M_ROUND);
                                t_tien_gt = t_tien_nt_gt;
                                t_tien_sau_ck_nt = SysFunc.Round(t_tien_sau_ck_nt, StartUpTrans.M_ROUND);
                                t_tien_sau_ck = t_tien_sau_ck_nt;
                            }
                            else
                            {
                                t_tien_nt_gt = SysFunc.Round(t_tien_nt_gt, StartUpTrans.M_ROUND_NT);
                                t_tien_gt = SysFunc.Round(t_tien_gt, StartUpTrans.M_ROUND);
                                t_tien_sau_ck_nt = SysFunc.Round(t_tien_sau_ck_nt, StartUpTrans.M_ROUND_NT);
                                t_tien_sau_ck = SysFunc.Round(t_tien_sau_ck, StartUpTrans.M_ROUND);
                            }
                            // A mismatch between the voucher total and the VAT invoice total only
                            // warns. flag is not set, so the save continues.
                            if (t_tien_sau_ck_nt != t_tien_nt_gt || t_tien_sau_ck != t_tien_gt)
                                ExMessageBox.Show(735, "Tổng tiền/ tiền ngoại tệ khác với tổng tiền/ tiền ngoại tệ trong các hóa đơn giá trị gia tăng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }

                        if (!flag)
                        {
                            // An empty ma_gd on the header takes the default from DmctInfo. The
                            // VAT rows copy this value further down.
                            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString().Trim()))
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
                            // Left-pads so_cthd with spaces to the database width of so_ct0.
                            // Example: with a width of 12, "123" becomes nine spaces followed by
                            // "123". Longer values are not shortened by PadLeft.
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct0"), ' ');

                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                DataRowView dataRowView = StartUpTrans.DsTrans.Tables[1].DefaultView[i];

                                // Every detail row gets the header's ngay_ct and so_ct and the
                                // voucher type code Ma_ct, so the rows agree with the header when
                                // saved.
                                dataRowView["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                dataRowView["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                                dataRowView["ma_ct"] = StartUpTrans.Ma_ct;
                                decimal tien, tien_nt, tien0, tien_nt0;
                                tien0 = 0M;
                                tien = 0M;
                                tien_nt0 = 0M;
                                tien_nt = 0M;
                                tien_nt0 = ParseDecimal(dataRowView["tien_nt0"], 0M);
                                // The line amount is the base amount plus the allocated charge
                                // minus the discount, rounded with the currency's setting.
                                // Example: tien_nt0 1000, cp_nt 50, ck_nt 20 gives tien_nt 1030.
                                // tien is computed the same way with M_ROUND.
                                tien_nt = LorlaNor.SysFunc.Round(tien_nt0 + ParseDecimal(dataRowView["cp_nt"], 0M) - ParseDecimal(dataRowView["ck_nt"], 0M), StartUpTrans.M_ROUND_NT);
                                tien0 = ParseDecimal(dataRowView["tien0"], 0M);
                                tien = LorlaNor.SysFunc.Round(tien0 + ParseDecimal(dataRowView["cp"], 0M) - ParseDecimal(dataRowView["ck"], 0M), StartUpTrans.M_ROUND);
                                dataRowView["tien"] = tien;
                                dataRowView["tien_nt"] = tien_nt;
                                dataRowView["tien0"] = tien0;
                                dataRowView["tien_nt0"] = tien_nt0;
                                decimal gia, gia_nt, so_luong = 0, gia0, gia_nt0, gia_sau_ck, gia_sau_ck_nt, gia_ck, gia_ck_nt, cp, cp_nt;
                                gia0 = 0M;
                                gia = 0M;
                                gia_nt0 = 0M;
                                gia_nt = 0M;
                                gia_ck = 0M;
                                gia_ck_nt = 0M;
                                so_luong = ParseDecimal(dataRowView["so_luong"], 0M);
                                gia_sau_ck_nt = ParseDecimal(dataRowView["gia_sau_ck_nt"], 0M);
                                gia_sau_ck = ParseDecimal(dataRowView["gia_sau_ck"], 0M);
                                cp_nt = ParseDecimal(dataRowView["cp_nt"], 0M);
                                cp = ParseDecimal(dataRowView["cp"], 0M);
                                // The unit price is the after-discount price plus the charge per
                                // unit, each part rounded with the price setting. Example:
                                // gia_sau_ck_nt 20, cp_nt 50, so_luong 10 gives 20 + 5 = 25. A
                                // quantity of zero or less sets the prices to 0 and avoids
                                // dividing by zero.
                                if (so_luong > 0)
                                {
                                    gia_nt = gia_sau_ck_nt + LorlaNor.SysFunc.Round(cp_nt / so_luong, StartUpTrans.M_ROUND_GIA_NT);
                                    gia = gia_sau_ck + LorlaNor.SysFunc.Round(cp / so_luong, StartUpTrans.M_ROUND_GIA);
                                }
                                else
                                {
                                    gia0 = gia_nt0 = gia = gia_nt = 0;
                                }

                                dataRowView["gia"] = gia;
                                dataRowView["gia_nt"] = gia_nt;
                                // For base-currency vouchers, the row's gia and gia0 are
                                // overwritten with its gia_nt and gia_nt0, so both price columns
                                // carry the same value.
                                if (gbRcpt.cbMa_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
                                {
                                    dataRowView["gia"] = dataRowView["gia_nt"];
                                    dataRowView["gia0"] = dataRowView["gia_nt0"];
                                }
                            }

                            // Chi tiet thue gtgt
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                            {
                                // Each VAT row copies the header's currency, both exchange rates,
                                // status and ma_gd before saving.
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_nt"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"];
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ty_gia"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"];
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ty_giaf"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["status"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
                                StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_gd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"];
                            }

                            //Ghi hạn thanh toán, số hóa đơn vào Master
                            if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                            {
                                // Lay_Index_Record_Co_TienThueMax gives an index into the VAT
                                // view, and that row's due date and invoice number, date and
                                // series are copied to the header. A result of -1 leaves the
                                // header fields as they were.
                                int j = Lay_Index_Record_Co_TienThueMax();
                                if (j != -1)
                                {
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tt"] = StartUpTrans.DsTrans.Tables[2].DefaultView[j]["han_tt"];
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[j]["so_ct0"];
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[j]["ngay_ct0"];
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri0"] = StartUpTrans.DsTrans.Tables[2].DefaultView[j]["so_seri0"];
                                }
                            }
                            else
                            {
                                // With no VAT rows, the header invoice number and series are
                                // emptied and its invoice date is set to DBNull.
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct0"] = "";
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct0"] = DBNull.Value;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri0"] = "";
                            }

                            // CanBangTien runs only when sua_tien is not "1" and the exchange rate
                            // read at method start is not zero. PhanBoThueInCT always runs before
                            // the header totals are rebuilt.
                            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1" && ty_gia != 0)
                            {
                                CanBangTien();
                            }
                            PhanBoThueInCT();
                            //Update lai t_xxx ở ngoài
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"], 0M) + ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"], 0M) - ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"], 0M);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"], 0M) + ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"], 0M) - ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"], 0M);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_ct"] = StartUpTrans.DmctInfo["ct_nxt"];

                            // so_ct_pc is padded to the width of so_ct and so_ct_px to its own
                            // column width, both with leading spaces, in the same way as so_cthd
                            // above.
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_px"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_px"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct_px"), ' ');
                            //Get all dataview to table and save
                            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                            DataTable tbl;
                            tbl = StartUpTrans.DsTrans.Tables[0].Clone();
                            tbl.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                            tbl.Rows[0]["status"] = 0;
                            // The header is written to the table named by DmctInfo["m_phdbf"]. On
                            // failure a message is shown and the method returns, so no child table
                            // is written.
                            if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", tbl, "stt_rec;row_id"))
                            {
                                ExMessageBox.Show(740, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            else
                            {
                                DataTable dt13, dt14;
                                dt13 = StartUpTrans.DsTrans.Tables[1].Clone();
                                dt14 = StartUpTrans.DsTrans.Tables[2].Clone();
                                // Each detail and VAT row gets so_ct from txtSo_ct.Text, which is
                                // not trimmed, and is copied into a clone of its table for saving.
                                foreach (DataRowView dataRowView in StartUpTrans.DsTrans.Tables[1].DefaultView)
                                {
                                    dataRowView.Row["so_ct"] = gbRcpt.txtSo_ct.Text;
                                    dt13.Rows.Add(dataRowView.Row.ItemArray);
                                }
                                foreach (DataRowView dataRowView in StartUpTrans.DsTrans.Tables[2].DefaultView)
                                {
                                    dataRowView.Row["so_ct"] = gbRcpt.txtSo_ct.Text;
                                    dt14.Rows.Add(dataRowView.Row.ItemArray);
                                }
                                // Writes happen in order: header, details, the header extension
                                // table, VAT rows, then inventory. Each failure shows a message
                                // and returns. The method itself does not undo the writes that
                                // already succeeded.
                                if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dt13, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                                {
                                    ExMessageBox.Show(740, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                                else
                                {
                                    // The extension table name is the header table name with "Ex"
                                    // appended, for example "X" becomes "XEx". It is written only
                                    // when Schema.IsExist finds that table, and it gets the same
                                    // one-row header clone.
                                    string m_phdbf_ex = StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim() + "Ex";
                                    if (Schema.IsExist(m_phdbf_ex))
                                    {
                                        if (!DataProvider.UpdateCtTable(m_phdbf_ex, tbl, tbl.DefaultView[0]["stt_rec"].ToString()))
                                        {
                                            ExMessageBox.Show(740, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            return;
                                        }
                                    }
                                    if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctgtdbf"].ToString(), dt14, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                                    {
                                        ExMessageBox.Show(745, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        return;
                                    }

                                    //Lưu inv                    
                                    string m_ctinv = "ct77inv";
                                    // Inventory rows are built from the saved detail clone and
                                    // written only when the header's hash_inv is not empty and the
                                    // ct77inv table exists. DmvtInv.Update runs only after that
                                    // write succeeds.
                                    string smahang = tbl.DefaultView[0]["hash_inv"].ToString();
                                    if (smahang != "" && Schema.IsExist(m_ctinv))
                                    {
                                        DataTable dt77inv = TordaZo.DmvtInv.GetInvToSave(dt13);
                                        if (!DataProvider.UpdateCtTable(m_ctinv, dt77inv, tbl.DefaultView[0]["stt_rec"].ToString()))
                                        {
                                            ExMessageBox.Show(745, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            return;
                                        }
                                        else
                                        {
                                            TordaZo.DmvtInv.Update(dt77inv);
                                        }
                                    }
                                }
                            }

                            if (!flag)
                            {
                                // StartUp.CheckData returns rows with a code in the first column
                                // and, for the CT and GT codes, a grid record index in the second.
                                // Checking stops at the first row that sets flag, and each row
                                // that is handled is removed from the result table.
                                dsCheckData = StartUp.CheckData();
                                if (dsCheckData.Tables.Count > 0)
                                {
                                    foreach (DataRowView r in dsCheckData.Tables[0].DefaultView)
                                    {
                                        if (flag)
                                        {
                                            break;
                                        }
                                        string cmd = r[0].ToString();
                                        switch (cmd)
                                        {
                                            case "PH01":
                                                // M_trung_so "1" asks whether to keep a duplicated
                                                // document number and shows the last number used in
                                                // that book. "2" always refuses. Any other value
                                                // lets the duplicate through.
                                                if (StartUpTrans.M_trung_so.Equals("1"))
                                                {
                                                    if (ExMessageBox.Show(750, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, gbRcpt.txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                    {
                                                        gbRcpt.txtSo_ct.SelectAll();
                                                        gbRcpt.txtSo_ct.Focus();
                                                        flag = true;
                                                    }
                                                }
                                                else if (StartUpTrans.M_trung_so.Equals("2"))
                                                {
                                                    ExMessageBox.Show(755, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    gbRcpt.txtSo_ct.SelectAll();
                                                    gbRcpt.txtSo_ct.Focus();
                                                    flag = true;
                                                }
                                                break;
                                            case "PH02":
                                                // PH02 and PH03 both point at ma_nx and stop the
                                                // save. PH03 converts the second column to a number,
                                                // but the message and focus do not depend on it.
                                                ExMessageBox.Show(760, "Tk có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                flag = true;
                                                GrdRcpt.txtMa_nx.IsFocus = true;
                                                break;
                                            case "PH03":
                                                int tmp = Convert.ToInt16(r[1]);
                                                ExMessageBox.Show(1510, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                flag = true;
                                                GrdRcpt.txtMa_nx.IsFocus = true;

                                                break;
                                            case "PH04":
                                                // The duplicate-number rule for the issue slip comes
                                                // from chkso_ct of the selected book's row. The
                                                // lookup is initialized first if it has not been
                                                // loaded yet. If no row is found the value stays
                                                // "0", and the duplicate is accepted silently.
                                                string m_trung_so_phx = "0";
                                                if (gbPx.txtMa_qs_px.RowResult == null)
                                                    gbPx.txtMa_qs_px.SearchInit();
                                                if (gbPx.txtMa_qs_px.RowResult != null)
                                                    m_trung_so_phx = gbPx.txtMa_qs_px.RowResult["chkso_ct"].ToString();
                                                if (m_trung_so_phx.Equals("1"))
                                                {
                                                    if (ExMessageBox.Show(750, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, gbPx.txtMa_qs_px.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                    {
                                                        gbPx.txtSo_ct_px.SelectAll();
                                                        gbPx.txtSo_ct_px.Focus();
                                                        flag = true;
                                                    }
                                                }
                                                else if (m_trung_so_phx.Equals("2"))
                                                {
                                                    ExMessageBox.Show(755, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    gbPx.txtSo_ct_px.SelectAll();
                                                    gbPx.txtSo_ct_px.Focus();
                                                    flag = true;
                                                }

                                                break;
                                            case "CT01":
                                                // For CT01 and CT02, the second column is converted
                                                // with Convert.ToInt16 and used as the GrdCt record
                                                // index whose tk_vt cell is focused. CT01 also
                                                // switches to the tiHT tab first.
                                                int tmp1 = Convert.ToInt16(r[1]);
                                                ExMessageBox.Show(765, "Tk vật tư là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                flag = true;
                                                this.tiHT.Focus();
                                                this.GrdCt.ActiveCell = ((GrdCt.Records[tmp1] as DataRecord).Cells["tk_vt"]);
                                                this.GrdCt.Focus();
                                                break;
                                            case "CT02":
                                                int tmp2 = Convert.ToInt16(r[1]);
                                                ExMessageBox.Show(1512, "Tk vật tư không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                flag = true;
                                                this.GrdCt.ActiveCell = ((GrdCt.Records[tmp2] as DataRecord).Cells["tk_vt"]);
                                                this.GrdCt.Focus();
                                                break;
                                            case "GT01":
                                                // GT01 uses its index the same way in GrdCtgt and
                                                // focuses tk_thue_no after switching to the tax tab.
                                                int tmp3 = Convert.ToInt16(r[1]);
                                                ExMessageBox.Show(770, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                flag = true;
                                                this.tiThue.Focus();
                                                this.GrdCtgt.ActiveCell = ((GrdCtgt.Records[tmp3] as DataRecord).Cells["tk_thue_no"]);
                                                this.GrdCtgt.Focus();
                                                break;
                                        }
                                        dsCheckData.Tables[0].Rows.Remove(r.Row);
                                    }
                                }
                            }

                            if (!flag)
                            {
                                // The stt_rec of the first detail row is captured now, because the
                                // background thread and the reload check afterwards must use this
                                // voucher even if the form moves on.
                                string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                                // Only for Add or Copy, the numbering procedure runs twice with a
                                // book and a number: once for the main document and once for the
                                // issue slip. Its name is Process_Store[2] when the array has more
                                // than two entries, and SetSoct otherwise. Only the procedure name
                                // is formatted into the SQL text; the values go in as parameters.
                                if ((currActionTask == ActionTask.Add || currActionTask == ActionTask.Copy))
                                {
                                    string process_store1 = "EXEC  {0} @ma_qs, @so_ct";
                                    if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2)
                                        process_store1 = string.Format(process_store1, StartUpTrans.Process_Store[2]);
                                    else
                                        process_store1 = string.Format(process_store1, "SetSoct");
                                    SqlCommand cmdSoct = new System.Data.SqlClient.SqlCommand(process_store1);
                                    cmdSoct.Parameters.AddWithValue("@ma_qs", gbRcpt.txtMa_qs.Text.Trim());
                                    cmdSoct.Parameters.AddWithValue("@so_ct", gbRcpt.txtSo_ct.Text.Trim());
                                    Sql.ExcuteNonQuery(cmdSoct);

                                    process_store1 = "EXEC  {0} @ma_qs, @so_ct";
                                    if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2)
                                        process_store1 = string.Format(process_store1, StartUpTrans.Process_Store[2]);
                                    else
                                        process_store1 = string.Format(process_store1, "SetSoct");
                                    SqlCommand cmdSoctPx = new System.Data.SqlClient.SqlCommand(process_store1);
                                    cmdSoctPx.Parameters.AddWithValue("@ma_qs", gbPx.txtMa_qs_px.Text.Trim());
                                    cmdSoctPx.Parameters.AddWithValue("@so_ct", gbPx.txtSo_ct_px.Text.Trim());
                                    Sql.ExcuteNonQuery(cmdSoctPx);
                                }

                                // Post runs on a new thread with postStt_rec set first. Unless
                                // IsSequenceSave is set, the reload and UpdateTonKho("2") are sent
                                // back to the UI thread through Dispatcher.BeginInvoke. They run
                                // only if the form still shows the same stt_rec, since the user
                                // may have opened another voucher in the meantime.
                                ThreadStart th1 = delegate ()
                                {
                                    postStt_rec = _stt_rec1;
                                    Post();
                                    if (!IsSequenceSave)
                                    {
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                            new Action(() =>
                                            {
                                                if (StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString()
                                                    .Equals(_stt_rec1))
                                                {
                                                    this.GrdRcpt.loaddataDu13();
                                                    UpdateTonKho("2");
                                                }
                                            }));
                                    }
                                };
                                // The outer try/catch cannot catch exceptions thrown inside this
                                // thread. WritePhLog runs at once and does not wait for Post.
                                new Thread(th1).Start();
                                WritePhLog(currActionTask, "V_Nhan");
                                if (!IsSequenceSave)
                                {
                                    // Moves the saved header row to position i0 from GetiRow when
                                    // it differs from iRow. A copy is inserted and the original
                                    // removed. Example: iRow 5, i0 2 inserts at 2, and the
                                    // original moves to 6 and is removed. Example: iRow 1, i0 4
                                    // inserts at 5, and removing the original at 1 leaves the copy
                                    // at 4.
                                    int i0 = GetiRow(StartUpTrans.DsTrans.Tables[0],
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                                    if (iRow != i0)
                                    {
                                        DataRow dr1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                        DataRow drNew = StartUpTrans.DsTrans.Tables[0].NewRow();
                                        drNew.ItemArray = dr1.ItemArray;
                                        if (iRow > i0)
                                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drNew, i0);
                                        else
                                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(drNew, i0 + 1);
                                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                        StartUpTrans.DsTrans.Tables[0].Rows.Remove(dr1);
                                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                        iRow = i0;
                                    }

                                    // After a successful save the form returns to view mode and
                                    // leaves edit mode. This happens only when IsSequenceSave is
                                    // false.
                                    currActionTask = ActionTask.View;
                                    IsInEditMode.Value = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown on the UI thread is logged and the method ends without
                // saving further. No message beyond what ErrorLog.CatchMessage shows is given
                // here.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
