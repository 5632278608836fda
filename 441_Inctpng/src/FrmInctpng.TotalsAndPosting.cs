/*
 * Converts foreign-currency amounts on the voucher into local currency when the exchange rate
 * changes, totals the grids into the master row, posts the voucher through stored procedures, and
 * adjusts the grid columns for the chosen currency. TyGiaValueChange recalculates the detail rows,
 * the cost total and the tax-invoice rows from the rate, then calls Sum_ALL. Sum_ALL reads tables
 * 0 to 2 of StartUpTrans.DsTrans and writes every total into the first master row. Post runs the
 * posting procedure for postStt_rec, then a recalculation procedure for any codes found in the
 * detail rows. IsVisibilityFieldsXamDataGrid shows or hides local-amount columns by currency and
 * then sets the cost editor's state from the sua_tien flag.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using SmErrorLib;
using SmVcLib4;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Apttpb;
using DalnoLio;
using System.Windows.Threading;
using Inctpng.Components;

// ReSharper disable once CheckNamespace
namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        #region Event
        public void TyGiaValueChange()
        {
            // For the base currency the rate is forced to 1. This and the next line run before the
            // view and edit-mode guards, so they change the rate even in view mode.
            gbRcpt.txtTy_gia.Value = (gbRcpt.cbMa_nt.Text.Trim() == StartupBase.M_MA_NT0 ? 1 : gbRcpt.txtTy_gia.Value);
            // An empty rate becomes 0, which makes the zero-rate guard below return before
            // anything is recalculated.
            if (string.IsNullOrEmpty(gbRcpt.txtTy_gia.Text.ToString())) gbRcpt.txtTy_gia.Value = 0;

            try
            {
                // Nothing is recalculated in view mode, outside edit mode, or with a null or zero
                // rate.
                if (currActionTask == SmDefine.ActionTask.View) return;
                if (IsInEditMode.Value == false) return;

                if (gbRcpt.txtTy_gia.Value == null || gbRcpt.txtTy_gia.Value == DBNull.Value || gbRcpt.txtTy_gia.nValue == 0) return;
                // For the base currency with ChkSuaTien checked, amounts the user typed are kept
                // as they are.
                if (gbRcpt.cbMa_nt.Text.Trim() == StartupBase.M_MA_NT0 && ChkSuaTien.IsChecked.Value) return;

                decimal nTy_gia = 0; decimal nT_tien = 0; decimal nT_tien_nt = 0; decimal nTien0 = 0; decimal nTien_nt0 = 0;
                decimal nTien = 0; decimal nSo_luong = 0; decimal nThue = 0; decimal nThue_nt = 0; decimal nCk_nt = 0; 
                decimal nCk = 0; decimal nGia_nt0 = 0; decimal nCp_nt = 0;

                nTy_gia = gbRcpt.txtTy_gia.nValue;
                nT_tien = (txtT_Tien_nt.Value == DBNull.Value ? 0 : Convert.ToDecimal(txtT_Tien_nt.Value));
                nCp_nt = (txttong_cp_nt.Value == DBNull.Value ? 0 : Convert.ToDecimal(txttong_cp_nt.Value));

                #region Detail
                // All the work below, including Sum_ALL, runs only when the detail grid has rows
                // and the first row of the view has ma_vt. Otherwise the handler ends without
                // changing any totals.
                if (GrdCt.Records.Count > 0 && (GrdCt.DataSource as DataView).Table!.DefaultView[0]["ma_vt"] != DBNull.Value)
                {
                    for (int i = 0; i < GrdCt.Records.Count; i++)
                    {
                        DataRecord record = GrdCt.Records[i] as DataRecord;
                        // Rows whose tien_nt0 cell is null are skipped, so their local amounts
                        // stay as they were.
                        if (record!.Cells["tien_nt0"].Value == DBNull.Value) continue;
                        DataRowView drCt = record.DataItem as DataRowView;

                        //Tien_nt0/Gia_nt0/So_luong
                        nSo_luong = drCt["so_luong"].ToDec();
                        nGia_nt0 = drCt["gia_nt0"].ToDec();
                        nTien_nt0 = drCt["tien_nt0"].ToDec();
                        nTien0 = drCt["tien0"].ToDec();
                        nCk_nt = drCt["ck_nt"].ToDec();
                        // Each conversion below overwrites its target only when the product is
                        // nonzero, so a zero quantity or price keeps the stored amount. Example
                        // with rate 24000: so_luong 3 and gia_nt0 12.5 give tien_nt0 37.5, gia0
                        // 300000 and tien0 900000; ck_nt 2.5 gives ck 60000, so tien_sau_ck is
                        // 840000.
                        nCk = drCt["ck"].ToDec();

                        // ReSharper disable once CompareOfFloatsByEqualityOperator
                        if (nSo_luong * nGia_nt0 != 0)
                            drCt["tien_nt0"] = nTien_nt0 = (nSo_luong * nGia_nt0)
                                .Round(StartUpTrans.M_ROUND_NT);

                        // ReSharper disable once CompareOfFloatsByEqualityOperator
                        if (nTy_gia * nGia_nt0 != 0)
                            drCt["gia0"] = (nTy_gia * nGia_nt0).Round(StartUpTrans.M_ROUND_GIA);

                        // ReSharper disable once CompareOfFloatsByEqualityOperator
                        if (nTy_gia * nTien_nt0 != 0)
                            drCt["tien0"] = nTien0 = (nTy_gia * nTien_nt0)
                                .Round(StartUpTrans.M_ROUND);

                        // ReSharper disable once CompareOfFloatsByEqualityOperator
                        if (nTy_gia * nCk_nt != 0)
                            drCt["ck"] = nCk = (nTy_gia * nCk_nt).Round(StartUpTrans.M_ROUND);

                        // The after-discount amount uses nTien0 and nCk, which hold either the
                        // newly converted values or the values already on the row.
                        drCt["tien_sau_ck"] = nTien0 - nCk;
                    }

                    // The foreign cost total is read again here after the detail loop.
                    nCp_nt = (txttong_cp_nt.Value == DBNull.Value ? 0 : Convert.ToDecimal((txttong_cp_nt.Value).ToString()));

                    if (GrdCp.Records.Count > 0)
                    {
                        // The master's local cost is set only when the cost grid has rows. PhanBo
                        // runs only if an allocation type is entered.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"] = (nCp_nt * nTy_gia).Round(StartUpTrans.M_ROUND);
                        if (!string.IsNullOrEmpty(txtloai_pb.Text.Trim()))
                            PhanBo();
                    }
                #endregion

                    // Each tax-invoice row converts t_tien_nt and t_thue_nt separately, and only
                    // when the source cell is not null.
                    if (GrdCtgt.Records.Count > 0)
                    {
                        for (int i = 0; i < GrdCtgt.Records.Count; i++)
                        {
                            DataRecord record_gt = GrdCtgt.Records[i] as DataRecord;
                            DataRowView dr = record_gt!.DataItem as DataRowView;
                            if (record_gt.Cells["t_tien_nt"].Value != DBNull.Value)
                            {
                                nT_tien_nt = Convert.ToDecimal(record_gt.Cells["t_tien_nt"].Value);
                                dr!["t_tien"] = (nTy_gia * nT_tien_nt).Round(StartUpTrans.M_ROUND);
                            }
                            if (record_gt.Cells["t_thue_nt"].Value != DBNull.Value)
                            {
                                nThue_nt = Convert.ToDecimal(record_gt.Cells["t_thue_nt"].Value);
                                dr!["t_thue"] = (nTy_gia * nThue_nt).Round(StartUpTrans.M_ROUND);
                            }
                            // t_tt is filled only when both local amounts are present, so a row
                            // with a missing amount keeps its old total.
                            if (record_gt.Cells["t_tien"].Value != DBNull.Value && record_gt.Cells["t_thue"].Value != DBNull.Value)
                            {
                                nTien = Convert.ToDecimal(record_gt.Cells["t_tien"].Value);
                                nThue = Convert.ToDecimal(record_gt.Cells["t_thue"].Value);
                                dr!["t_tt"] = (nTien + nThue).Round(StartUpTrans.M_ROUND);
                            }
                        }
                    }
                    // Sum_ALL recomputes the master totals from the rows that were just converted.
                    Sum_ALL();
                    // ReSharper disable once RedundantJumpStatement
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so any rows already updated before the
                // failure keep their new values.
                ErrorLog.CatchMessage(ex);
                return;
            }
        }

        #endregion

        #region Post voucher
        /// <summary>
        /// ThreadStatic gives each thread its own copy of the field. Post reads the copy on the
        /// calling thread, so the value must be set on that same thread beforehand; on any other
        /// thread it is null.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        private void Post()
        {
            // Posting and Posted bracket the database work. If the procedure call throws, Posted
            // is not reached.
            VoucherAction.Posting();
            var sqlPosting =
                "exec [dbo].{0} @stt_rec";
            // The procedure name comes from the third entry of Post_store when that array has more
            // than two entries; otherwise a default name is used. Only the name is formatted into
            // the text, and stt_rec is passed as a parameter.
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                sqlPosting = string.Format(sqlPosting, StartUpTrans.Post_store[2]);
            else sqlPosting = string.Format(sqlPosting, "[Inctpng-Post]");
            var sqlCommand = new SqlCommand(sqlPosting);
            sqlCommand.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = postStt_rec;
            Sql.ExcuteNonQuery(sqlCommand);
            // Recalculation of the related codes runs only after the posting procedure has
            // finished.
            UpdateStatusHdm();
            VoucherAction.Posted();
        }
        private void UpdateStatusHdm()
        {
            string ma_hdms = Getma_hdm(StartUpTrans.DsTrans);

            // When no detail row carries a code, no recalculation call is made.
            if (ma_hdms == "")
            {
                return;
            }
            var sqlPosting =
                                "exec [dbo].[POHDKB1_AutoRecal] @ma_hdm";
            var sqlCommand = new SqlCommand(sqlPosting);
            // Getma_hdm is evaluated a second time here and builds the same list as above.
            sqlCommand.Parameters.Add("@ma_hdm", SqlDbType.VarChar).Value = Getma_hdm(StartUpTrans.DsTrans);
            Sql.ExcuteNonQuery(sqlCommand);
        }

        private string Getma_hdm(DataSet ds)
        {
            // Reads table 1 through its DefaultView, so the current filter and sort apply. Codes
            // are trimmed, and empty and repeated codes are dropped. For example, "A ", "", "B"
            // and "A" give "A,B".
            var ma_hdms = ds.Tables[1].DefaultView.ToTable().Rows.Cast<DataRow>().Select(x => x["ma_hdm_i"].ToString().Trim()).Where(x => x != "").Distinct();
            if (ma_hdms.Count() == 0)
            {
                return "";
            }
            return string.Join(",", ma_hdms.ToArray());
        }
        #endregion

        #region Global
        /// <summary>
        /// Totals the detail table and the tax-invoice table into the master row. For the base
        /// currency, local totals are made equal to foreign ones.
        /// </summary>
        internal void Sum_ALL()
        {
            #region Khai bao bien
            decimal nT_so_luong = 0; decimal nT_ck = 0; decimal nT_ck_nt = 0; decimal nT_tien0 = 0; decimal nT_tien_nt0 = 0; decimal nT_tien_sau_ck = 0; decimal nT_tien_sau_ck_nt = 0; decimal nTong_Tien_Hang = 0; decimal nTong_Tien_Hang_nt = 0; decimal nT_thue = 0; decimal nT_thue_nt = 0; decimal nCp = 0; decimal nCp_nt = 0;
            // AcceptChanges commits pending edits on all three tables and resets their row states
            // to Unchanged, so change tracking no longer sees earlier edits.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();

            // Only the first row of the master view is read and written.
            DataRowView drMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            string stt_rec = drMaster["stt_rec"].ToString().Trim();

            // Cost totals come from the cost editors, with 0 when they cannot be parsed, rounded
            // to local and foreign precision.
            nCp = ParseDecimal(txttong_cp.nValue.ToString(), 0).Round(StartUpTrans.M_ROUND);
            nCp_nt = ParseDecimal(txttong_cp_nt.nValue.ToString(), 0).Round(StartUpTrans.M_ROUND_NT);
            #endregion

            //dt1
            var abc = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                .Where(b => b.Field<string>("stt_rec") == stt_rec)
                .GroupBy(c => c["stt_rec"].ToString())
                .Select(x => new
                {
                    so_luong = x.Sum(d => d["so_luong"].ToDec()),
                    tien_nt0 = x.Sum(d => d["tien_nt0"].ToDec()),
                    tien0 = x.Sum(d => d["tien0"].ToDec()),
                    ck_nt = x.Sum(d => d["ck_nt"].ToDec()),
                    tien_sau_ck_nt = x.Sum(d => d["tien_sau_ck_nt"].ToDec()),
                    ck = x.Sum(d => d["ck"].ToDec()),
                    tien_sau_ck = x.Sum(d => d["tien_sau_ck"].ToDec()),
                }).ToArray();

            // Filtering on one stt_rec and then grouping by it yields at most one group. When no
            // detail row matches, the goods totals stay 0 and the master's discount fields are not
            // written.
            if (abc.Any())
            {
                nT_so_luong = abc[0].so_luong;
                nT_tien0 = abc[0].tien0.Round(StartUpTrans.M_ROUND);
                nT_tien_nt0 = abc[0].tien_nt0.Round(StartUpTrans.M_ROUND_NT);
                drMaster["t_ck_nt"] = nT_ck_nt = abc[0].ck_nt;
                drMaster["t_tien_sau_ck_nt"] = nT_tien_sau_ck_nt = abc[0].tien_sau_ck_nt;
                drMaster["t_ck"] = nT_ck = abc[0].ck;
                drMaster["t_tien_sau_ck"] = nT_tien_sau_ck = abc[0].tien_sau_ck;
            }

            // Going by the code, nTong_Tien_Hang holds the foreign after-discount goods plus
            // foreign cost, and nTong_Tien_Hang_nt holds the local equivalent.
            nTong_Tien_Hang = (nT_tien_sau_ck_nt + nCp_nt).Round(StartUpTrans.M_ROUND_NT);
            nTong_Tien_Hang_nt = (nT_tien_sau_ck + nCp).Round(StartUpTrans.M_ROUND);


            // Tax comes from one of three sources: the tax-invoice rows when ChkSuanhieu_hdthue is
            // checked, the master's own values when tax is edited by hand, or otherwise a
            // percentage of the goods totals.
            if (ChkSuanhieu_hdthue.IsChecked!.Value)
            {
                //dt2
                var t_hd_thue = StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                    .Where(b => b.Field<string>("stt_rec") == stt_rec)
                    .GroupBy(c => c["stt_rec"].ToString().Trim())
                    .Select(x => new
                    {
                        t_thue_nt = x.Sum(d => d["t_thue_nt"].ToDec()),
                        t_thue = x.Sum(d => d["t_thue"].ToDec()),
                    }).ToArray();

                // If no tax-invoice row matches, tax stays 0.
                if (t_hd_thue.Any())
                {
                    nT_thue = t_hd_thue[0].t_thue.Round(StartUpTrans.M_ROUND);
                    nT_thue_nt = t_hd_thue[0].t_thue_nt.Round(StartUpTrans.M_ROUND_NT);
                }
            }
            else
            {
                if (ChkSuaTienThue.IsChecked!.Value)
                {
                    // Hand-edited tax keeps the master values and only rounds them.
                    nT_thue = drMaster["t_thue"].ToDec().Round(StartUpTrans.M_ROUND);
                    nT_thue_nt = drMaster["t_thue_nt"].ToDec().Round(StartUpTrans.M_ROUND_NT);
                }
                else
                {
                    // The percentage defaults to 0. Example: thue_suathd 10 on a foreign total of
                    // 840 gives foreign tax 84.
                    decimal nThue_suathd = ParseDecimal(drMaster["thue_suathd"], 0);
                    nT_thue_nt = (nThue_suathd * nTong_Tien_Hang / 100).Round(StartUpTrans.M_ROUND_NT);
                    nT_thue = (nThue_suathd * nTong_Tien_Hang_nt / 100).Round(StartUpTrans.M_ROUND);
                }
            }

            // For the base currency, every local total is copied from its foreign counterpart, so
            // the two always match.
            if (gbRcpt.cbMa_nt.Text.Equals(StartupBase.M_MA_NT0))
            {
                nT_tien0 = nT_tien_nt0;
                nCp = nCp_nt;
                nT_thue = nT_thue_nt;
                nTong_Tien_Hang_nt = nTong_Tien_Hang;
            }

            #region Drmaster
            drMaster["t_tien0"] = nT_tien0;//Tổng tiền hàng(Theo tiền quy đổi)
            drMaster["t_tien_nt0"] = nT_tien_nt0;//Tổng tiền hàng(Theo tiền giao dịch)
            drMaster["t_cp"] = nCp;//Tổng Chi phí(Theo tiền quy đổi)
            drMaster["t_cp_nt"] = nCp_nt;//Tổng Chi phí(Theo tiền giao dịch)
            drMaster["t_thue"] = nT_thue;//Tổng Thuế(Theo tiền quy đổi)
            drMaster["t_thue_nt"] = nT_thue_nt;//Tổng Thuế(Theo tiền giao dịch)
            // Payment totals add goods after discount, cost and tax in each currency.
            drMaster["t_tt"] = nT_tien_sau_ck + nCp + nT_thue;//Tổng thanh toán(Theo tiền quy đổi)
            drMaster["t_tt_nt"] = nT_tien_sau_ck_nt + nCp_nt + nT_thue_nt;//Tổng thanh toán(Theo tiền giao dịch)
            drMaster["t_so_luong"] = nT_so_luong;//SỐ lượng
            #endregion
        }
        #endregion

        #region  Visible Fields
        /// <summary>
        /// Shows local-amount columns in the detail, cost and tax grids only for a foreign
        /// currency. In the base currency they are hidden.
        /// </summary>
        internal void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {

            Voucher_Ma_nt0.Text = ma_nt;
            // Voucher_Ma_nt0 holds the code in Text and, in Value, whether it is the base
            // currency.
            Voucher_Ma_nt0.Value = ma_nt == StartupBase.M_MA_NT0;

            #region Detail
            if (ma_nt == StartupBase.M_MA_NT0)
            {
                (GrdCt.FieldLayouts[0].Fields["gia0"]).Visibility = Visibility.Hidden;
                (GrdCt.FieldLayouts[0].Fields["tien0"]).Visibility = Visibility.Hidden;
                (GrdCt.FieldLayouts[0].Fields["ck"]).Visibility = Visibility.Hidden;
                (GrdCt.FieldLayouts[0].Fields["tien_sau_ck"]).Visibility = Visibility.Hidden;
                (GrdCt.FieldLayouts[0].Fields["sua_tk_vt"]).Visibility = Visibility.Hidden;
                // Setting CellMaxWidth to 0 along with Hidden keeps a hidden column from taking up
                // width.
                GrdCt.FieldLayouts[0].Fields["gia0"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["tien0"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["tien_sau_ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;
            }
            else
            {
                (GrdCt.FieldLayouts[0].Fields["gia0"]).Visibility = Visibility.Visible;
                (GrdCt.FieldLayouts[0].Fields["tien0"]).Visibility = Visibility.Visible;
                (GrdCt.FieldLayouts[0].Fields["ck"]).Visibility = Visibility.Visible;
                (GrdCt.FieldLayouts[0].Fields["tien_sau_ck"]).Visibility = Visibility.Visible;
                (GrdCt.FieldLayouts[0].Fields["sua_tk_vt"]).Visibility = Visibility.Hidden;
                // Restoring the columns caps each cell's width at the field's configured width.
                GrdCt.FieldLayouts[0].Fields["gia0"].Settings.CellMaxWidth = (GrdCt.FieldLayouts[0].Fields["gia0"]).Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tien0"].Settings.CellMaxWidth = (GrdCt.FieldLayouts[0].Fields["tien0"]).Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = (GrdCt.FieldLayouts[0].Fields["ck"]).Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tien_sau_ck"].Settings.CellMaxWidth = (GrdCt.FieldLayouts[0].Fields["tien_sau_ck"]).Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["sua_tk_vt"].Settings.CellMaxWidth = 0;
            }
            #endregion

            #region Chi phi
            if (ma_nt == StartupBase.M_MA_NT0)
            {
                (GrdCp.FieldLayouts[0].Fields["tien_sau_ck"]).Visibility = Visibility.Hidden;
                (GrdCp.FieldLayouts[0].Fields["cp"]).Visibility = Visibility.Hidden;
                GrdCp.FieldLayouts[0].Fields["tien_sau_ck"].Settings.CellMaxWidth = 0;
                GrdCp.FieldLayouts[0].Fields["cp"].Settings.CellMaxWidth = 0;
            }
            else
            {                
                (GrdCp.FieldLayouts[0].Fields["tien_sau_ck"]).Visibility = Visibility.Visible;
                (GrdCp.FieldLayouts[0].Fields["cp"]).Visibility = Visibility.Visible;
                GrdCp.FieldLayouts[0].Fields["tien_sau_ck"].Settings.CellMaxWidth = (GrdCp.FieldLayouts[0].Fields["tien_sau_ck"]).Width.Value.Value;
                GrdCp.FieldLayouts[0].Fields["cp"].Settings.CellMaxWidth = (GrdCp.FieldLayouts[0].Fields["cp"]).Width.Value.Value;
            }
            #endregion

            #region Grd Ctgt
            if (ma_nt == StartupBase.M_MA_NT0)
            {
                (GrdCtgt.FieldLayouts[0].Fields["t_tien"]).Visibility = Visibility.Hidden;
                (GrdCtgt.FieldLayouts[0].Fields["t_thue"]).Visibility = Visibility.Hidden;
                GrdCtgt.FieldLayouts[0].Fields["t_tien"].Settings.CellMaxWidth = 0;
                GrdCtgt.FieldLayouts[0].Fields["t_thue"].Settings.CellMaxWidth = 0;
            }
            else
            {
                (GrdCtgt.FieldLayouts[0].Fields["t_tien"]).Visibility = Visibility.Visible;
                (GrdCtgt.FieldLayouts[0].Fields["t_thue"]).Visibility = Visibility.Visible;
                GrdCtgt.FieldLayouts[0].Fields["t_tien"].Settings.CellMaxWidth = (GrdCtgt.FieldLayouts[0].Fields["t_tien"]).Width.Value.Value;
                GrdCtgt.FieldLayouts[0].Fields["t_thue"].Settings.CellMaxWidth = (GrdCtgt.FieldLayouts[0].Fields["t_thue"]).Width.Value.Value;
            }
            #endregion

            #region thue
            // The rate can be edited only for a foreign currency and only in edit mode.
            if (ma_nt == StartupBase.M_MA_NT0)
            {
                gbRcpt.txtTy_gia.IsReadOnly = true;
            }
            else
            {
                if (IsInEditMode.Value)
                {
                    gbRcpt.txtTy_gia.IsReadOnly = false;
                }
                else
                {
                    gbRcpt.txtTy_gia.IsReadOnly = true;
                }
            }
            // The cost editor's state is set last, from the master's sua_tien flag.
            IsVisibilityFieldsXamDataGridBySua_Tien();
            #endregion
            // ChangeLanguage is called after the layout changes.
            base.ChangeLanguage();

        }
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            int sua_tien = 0;
            // A value that cannot be parsed leaves sua_tien at 0 and takes the case 0 path.
            int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString(), out sua_tien);
            switch (sua_tien)
            {
                // When sua_tien is 1, the cost total can be edited only in edit mode.
                case 1:
                    if (IsInEditMode.Value)
                    {
                        txttong_cp.IsReadOnly = false;
                        txttong_cp.IsTabStop = true;
                    }
                    else
                    {
                        txttong_cp.IsReadOnly = true;
                        txttong_cp.IsTabStop = false;
                    }
                    break;
                // When sua_tien is 0, the cost total is editable whenever the master's foreign
                // cost is zero, even outside edit mode. Any value other than 0 or 1 leaves the
                // editor unchanged.
                case 0:
                    decimal t_cp_nt = 0;
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString(), out t_cp_nt);
                    if (t_cp_nt == 0)
                    {
                        txttong_cp.IsReadOnly = false;
                        txttong_cp.IsTabStop = true;
                    }
                    else
                    {
                        txttong_cp.IsReadOnly = true;
                        txttong_cp.IsTabStop = false;
                    }
                    break;
            }
            // Copies the ChkSuaTien state into IsCheckedSua_tien.
            IsCheckedSua_tien.Value = ChkSuaTien.IsChecked.Value;

        }
        #endregion
    }
}
