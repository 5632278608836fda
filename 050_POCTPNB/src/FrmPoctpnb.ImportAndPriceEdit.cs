/*
 * Imports an invoice into a new voucher and recomputes tax, duty and price cells on the form's
 * grids. OnImportInv and btnChonInv_Click both start a new voucher with V_Moi and read its
 * stt_rec. They ask SeldaVia.Imex for a DataSet and cancel with V_Huy when nothing comes back;
 * otherwise LoadImportFromXML fills the header, replaces detail tables 1 and 2, and refreshes
 * currency and rate before Sum_ALL. CalGrdCtgt and CalGrdCtNK recompute a record after values are
 * pasted into it. SetAllSua_gia writes sua_gia on every detail row and uses OnSua_Gia to reprice
 * the rows left at 0, guarded by IsInternalSetSua_gia.
 */
#region using
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SmVcLib4;
using LorlaNor;
using DalnoLio;
using System.Data;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using SmWeb;
using SmReport4;
using System.Windows.Ink;
using Infragistics.Windows.Editors.Events;
using SmErrorLib;
using Infragistics.Documents.Excel;
using Infragistics.Windows.Controls.Events;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using Infragistics.Windows.Charts;
using Infragistics.Windows;
using System.Security.Policy;
using System.CodeDom;
using System.Windows.Forms;
using Infragistics.Collections;
using Infragistics.Windows.Input;
#endregion
namespace POCTPNB
{
    /// <summary>
    /// Interaction logic for FrmPoctpnb.xaml
    /// </summary>
    public partial class FrmPoctpnb : FormTrans
    {
        #region Ctor
        #endregion

        #region Hàm xử lý chung
        /// <summary>
        /// Recomputes tax, totals and tien_cn cells of one pasted tax-detail record. Each block
        /// runs only when its trigger field was pasted and neither t_thue_nt nor t_thue was, so
        /// pasted tax figures are kept as given. When both t_tien_nt and ma_thue are pasted, both
        /// blocks run and the second repeats the tax and total figures.
        /// </summary>
        void CalGrdCtgt(PasteLineArgs e, DataRecord rec)
        {
            // Read once and trimmed; it selects how tien_cn_nt and tien_cn are filled in the
            // switch statements below.
            String str_lhd = rec.Cells["loai_hd"].Value.ToString().Trim();
            Decimal t_tien_nt = 0, t_tien = 0;
            Decimal thue_suat = 0, t_thue_nt = 0, t_thue = 0;
            Decimal t_tt_nt = 0, t_tt = 0;
            Decimal ty_gia = 0;
            // The negated Any uses one predicate with both names, so pasting either t_thue_nt or
            // t_thue suppresses the recalculation.
            if (e.Values.Any(x => ((FieldItem)x.Field).Name == "t_tien_nt") && !e.Values.Any(x => ((FieldItem)x.Field).Name == "t_thue_nt" || ((FieldItem)x.Field).Name == "t_thue"))
            {
                // Check nếu thay đổi thành tiền NT thì tính lại thành tiền
                t_tien_nt = Sys.Data.ToDec(rec.Cells["t_tien_nt"].Value);
                t_tien = Sys.Data.ToDec(rec.Cells["t_tien"].Value);
                thue_suat = Sys.Data.ToDec(rec.Cells["thue_suat"].Value);
                t_thue_nt = Sys.Data.ToDec(rec.Cells["t_thue_nt"].Value);
                t_thue = Sys.Data.ToDec(rec.Cells["t_thue"].Value);
                t_tt_nt = Sys.Data.ToDec(rec.Cells["t_tt_nt"].Value);
                t_tt = Sys.Data.ToDec(rec.Cells["t_tt"].Value);
                // The rate comes from the header control, not from the record.
                ty_gia = txtTy_gia.nValue;

                // Base currency: foreign and base amounts are equal and rounded with M_ROUND.
                // Example: t_tien_nt 1000 at thue_suat 10 gives t_thue 100, t_tt 1100 and t_tien
                // 1000.
                if (cbMa_nt.Text == Sys.Option.M_MA_NT0)
                {
                    rec.Cells["t_thue_nt"].Value =
                       t_thue_nt =
                        SysFunc.Round(t_tien_nt * thue_suat / 100,
                        StartUpTrans.M_ROUND);
                    rec.Cells["t_tt_nt"].Value =
                    rec.Cells["t_tt"].Value =
                        t_tt =
                        t_tt_nt =
                        t_tien_nt + t_thue_nt;
                    rec.Cells["t_thue"].Value = t_thue = t_thue_nt;
                    rec.Cells["t_tien"].Value = t_tien = t_tien_nt;


                }
                else
                {
                    //Tính ngoại tệ
                    rec.Cells["t_thue_nt"].Value =
                        t_thue_nt =
                        SysFunc.Round(t_tien_nt * thue_suat / 100,
                                  StartUpTrans.M_ROUND_NT);
                    // Base tax is computed from t_tien_nt * ty_gia and rounded on its own, not
                    // converted from the rounded t_thue_nt. Example: 100 at rate 23000 and 10%
                    // gives t_thue_nt 10, t_thue 230000, t_tien 2300000, t_tt_nt 110 and t_tt
                    // 2530000.
                    rec.Cells["t_thue"].Value =
                        t_thue =
                        SysFunc.Round(t_tien_nt * ty_gia * thue_suat / 100,
                                  StartUpTrans.M_ROUND);
                    // t_tien is stored without rounding, unlike the other base amounts.
                    rec.Cells["t_tien"].Value =
                        t_tien =
                        t_tien_nt * ty_gia;

                    rec.Cells["t_tt_nt"].Value =
                        t_tt_nt = t_tien_nt + t_thue_nt;
                    rec.Cells["t_tt"].Value =
                        t_tt =
                        SysFunc.Round(t_tt_nt * ty_gia, StartUpTrans.M_ROUND);


                }
                // Type "1" fills tien_cn only when ChkSuaTien.IsChecked is exactly false, so a
                // null state also leaves it untouched. Types "2" and "3" always fill it, and any
                // other type leaves tien_cn unchanged.
                switch (str_lhd)
                {
                    case "1":
                        if (ChkSuaTien.IsChecked == false)
                        {
                            rec.Cells["tien_cn_nt"].Value = t_tien_nt + t_thue_nt;
                            rec.Cells["tien_cn"].Value = t_tien + t_thue;
                        }
                        break;
                    case "2":
                    case "3":
                        rec.Cells["tien_cn_nt"].Value = t_tien_nt + t_thue_nt;
                        rec.Cells["tien_cn"].Value = t_tien + t_thue;
                        break;
                }
            }

            // This is the same recalculation for a pasted ma_thue, using thue_suat as it currently
            // stands in the record. Here t_tien_nt and t_tien are not rewritten, so tien_cn uses
            // the t_tien that was read from the record.
            if (e.Values.Any(x => ((FieldItem)x.Field).Name == "ma_thue") && !e.Values.Any(x => ((FieldItem)x.Field).Name == "t_thue_nt" || ((FieldItem)x.Field).Name == "t_thue"))
            {
                t_tien_nt = Sys.Data.ToDec(rec.Cells["t_tien_nt"].Value);
                t_tien = Sys.Data.ToDec(rec.Cells["t_tien"].Value);
                thue_suat = Sys.Data.ToDec(rec.Cells["thue_suat"].Value);
                t_thue_nt = Sys.Data.ToDec(rec.Cells["t_thue_nt"].Value);
                t_thue = Sys.Data.ToDec(rec.Cells["t_thue"].Value);
                t_tt_nt = Sys.Data.ToDec(rec.Cells["t_tt_nt"].Value);
                t_tt = Sys.Data.ToDec(rec.Cells["t_tt"].Value);
                ty_gia = txtTy_gia.nValue;
                if (cbMa_nt.Text == Sys.Option.M_MA_NT0)
                {
                    rec.Cells["t_thue_nt"].Value = t_thue_nt = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND);
                    rec.Cells["t_tt_nt"].Value = rec.Cells["t_tt"].Value = t_tt = t_tt_nt = t_tien_nt + t_thue_nt;
                    rec.Cells["t_thue"].Value = t_thue = t_thue_nt;

                }
                else
                {
                    rec.Cells["t_thue_nt"].Value = t_thue_nt = SysFunc.Round(t_tien_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_thue"].Value = t_thue = SysFunc.Round(t_tien_nt * ty_gia * thue_suat / 100, StartUpTrans.M_ROUND);
                    rec.Cells["t_tt_nt"].Value = t_tt_nt = t_tien_nt + t_thue_nt;
                    rec.Cells["t_tt"].Value = t_tt = SysFunc.Round(t_tt_nt * ty_gia, StartUpTrans.M_ROUND);
                }
                switch (str_lhd)
                {
                    case "1":
                        if (ChkSuaTien.IsChecked == false)
                        {
                            rec.Cells["tien_cn_nt"].Value = t_tien_nt + t_thue_nt;
                            rec.Cells["tien_cn"].Value = t_tien + t_thue;
                        }
                        break;
                    case "2":
                    case "3":
                        rec.Cells["tien_cn_nt"].Value = t_tien_nt + t_thue_nt;
                        rec.Cells["tien_cn"].Value = t_tien + t_thue;
                        break;
                }

            }
        }

        /// <summary>
        /// Delegates to CellNkChangedCalculator, the import-duty rate handler first and the excise
        /// rate handler second. Both run when both fields are pasted.
        /// </summary>
        void CalGrdCtNK(PasteLineArgs e, DataRecord rec)
        {
            if (e.Values.Any(x => ((FieldItem)x.Field).Name == "ts_nk"))
                CellNkChangedCalculator.Ts_nk_Changed(rec.Cells);

            if (e.Values.Any(x => ((FieldItem)x.Field).Name == "ts_db"))
                CellNkChangedCalculator.Ts_db_Changed(rec.Cells);
        }
        #endregion

        /// <summary>
        /// Copies StartUp.M_AP_CK into the importer before either menu path runs. "mnuXml" reuses
        /// the button handler with null arguments, and any other name does nothing.
        /// </summary>
        protected override void OnImportInv(string name)
        {
            SeldaVia.Imex.M_AP_CK = StartUp.M_AP_CK;
            switch (name)
            {
                case "mnuHddv":
                    V_Moi();
                    // V_Moi must run first; the code then reads the first header row and its
                    // stt_rec as the key for the import.
                    DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    string STT_rec = row["stt_rec"].ToString();

                    DataSet HaSet = SeldaVia.Imex.ImportHddv(STT_rec, StartupBase.Ma_ct, StartUpTrans.DsTrans);
                    // A null result or an empty first table discards the new voucher through
                    // V_Huy.
                    if ((HaSet == null) || (HaSet.Tables[0].Rows.Count == 0)) { V_Huy(); return; }
                    LoadImportFromXML(HaSet);
                    break;
                case "mnuXml": // Tu XMl
                    btnChonInv_Click(null, null);
                    break;


            }
        }

        #region Import data using INV
        /// <summary>
        /// Starts a new voucher and imports through ImportInv, with the same cancel rule as the
        /// "mnuHddv" path.
        /// </summary>
        private void btnChonInv_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();

            DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string STT_rec = row["stt_rec"].ToString();

            DataSet ds = SeldaVia.Imex.ImportInv(STT_rec, StartupBase.Ma_ct, StartUpTrans.DsTrans);
            if ((ds == null) || (ds.Tables[0].Rows.Count == 0)) { V_Huy(); return; }

            LoadImportFromXML(ds);
        }

        /// <summary>
        /// Expects ds to hold at least three tables, with at least one row in table 0; the callers
        /// check that row count. Header fields are copied from the first row of table 0.
        /// </summary>
        private void LoadImportFromXML(DataSet ds)
        {
            comNhacviec.OnNew();
            DataRowView row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string STT_rec = row["stt_rec"].ToString();

            DataRow dr = ds.Tables[0].Rows[0];

            row["ma_kh"] = dr["ma_kh"];
            row["ten_kh"] = dr["ten_kh"];
            row["ten_kh2"] = dr["ten_kh2"];
            row["ma_so_thue"] = dr["ma_so_thue"];
            row["dia_chi"] = dr["dia_chi"];
            row["ngay_ct"] = dr["ngay_ct"];
            row["ngay_lct"] = dr["ngay_lct"];
            row["so_ct"] = dr["so_ct"];
            row["sua_tien"] = dr["sua_tien"];
            row["co_ck"] = dr["co_ck"];
            row["doc_ids"] = dr["doc_ids"];
            row["doc_files"] = dr["doc_files"];

            // An empty currency code falls back to the base currency.
            string ma_nt = dr["ma_nt"].ToString();
            if (ma_nt == "") ma_nt = DalnoLio.StartupBase.M_MA_NT0;
            // The rows are copied to an array before deleting, because deleting rows removes them
            // from the DefaultView being iterated.
            DataRowView[] rows = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
            foreach (DataRowView r in rows) r.Delete();
            rows = StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>().ToArray();
            foreach (DataRowView r in rows) r.Delete();

            // Merges with preserveChanges true, and imported columns missing from the voucher
            // table are ignored.
            StartUpTrans.DsTrans.Tables[1].Merge(ds.Tables[1], true, MissingSchemaAction.Ignore);
            txtMa_qs.SearchInit();
            txtMa_kh.SearchInit();
            // The lost-focus handlers are called with null arguments so their lookups run as if
            // the user had left each field.
            txtMa_qs_PreviewLostFocus(null, null);
            txtMa_kh_PreviewLostFocus(null, null);

            txtMa_nx.SearchInit();
            txtMa_nx_PreviewLostFocus(null, null);

            // The currency is set after the lookups and before SetRound and
            // IsVisibilityFieldsXamDataGrid, which both use it.
            row["ma_nt"] = ma_nt;
            cbMa_nt.Text = ma_nt;

            cbMa_nt.SearchInit();
            Voucher_Ma_nt0.Text = ma_nt;
            Voucher_Ma_nt0.Value = ma_nt.Equals(StartupBase.M_MA_NT0);

            SetRound();

            IsVisibilityFieldsXamDataGrid(ma_nt);

            // The rate is set only when the currency lookup returned a row. The base currency
            // forces 1 on both the control and the header; otherwise the imported ty_gia goes to
            // the control only.
            if (cbMa_nt.RowResult != null)
            {
                row["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
                if (ma_nt.Equals(StartupBase.M_MA_NT0.Trim()))
                {
                    txtTy_gia.Value = 1;
                    row["ty_gia"] = 1;
                }
                else
                    txtTy_gia.Value = dr["ty_gia"];
            }
            // The rate-change handling runs before table 2 is merged. Sum_ALL then totals the
            // voucher.
            TyGiaValueChange();
            StartUpTrans.DsTrans.Tables[2].Merge(ds.Tables[2], true, MissingSchemaAction.Ignore);
            Sum_ALL();
        }




        #endregion

        /// <summary>
        /// Tăng tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grd_CellStopMoved(object sender, EventArgs e)
        {
            // The pending edit is committed before switching tabs, so a typed value is not left in
            // edit mode.
            XamDataGrid senderGrid = sender as XamDataGrid;
            senderGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            MoveNextTab();
        }

        /// <summary>
        /// On the last tab the selection stays where it is; it does not wrap to the first tab.
        /// </summary>
        private void MoveNextTab()
        {
            int index = TabInfo.SelectedIndex;
            if (index == TabInfo.Items.Count - 1) return;
            TabInfo.SelectedIndex = index + 1;
        }

        /// <summary>
        /// When isDetail is set, one change event is consumed and the flag is cleared without
        /// touching any row.
        /// </summary>
        private void sua_gia_ChkSelectAll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (isDetail)
            {
                isDetail = false;
                return;
            }
            XamCheckEditor senderCombo = sender as XamCheckEditor;

            foreach (Record rec in GrdCtNK.Records)
            {
                // Only data records are changed. A record whose sua_gia cell has no
                // CellValuePresenter is skipped.
                if (rec.RecordType != RecordType.DataRecord) continue;
                CellValuePresenter cvp = CellValuePresenter.FromCell((rec as DataRecord).Cells["sua_gia"]);
                if (cvp == null)
                {

                    continue;
                }

                // The value is written through the editor's edit mode and accepted by
                // EndEditMode(true, false). A null IsChecked is treated as unchecked and writes 0.
                if (cvp.Editor.StartEditMode())
                {
                    if (senderCombo.IsChecked ?? false)
                        (rec as DataRecord).Cells["sua_gia"].Value = 1;
                    else (rec as DataRecord).Cells["sua_gia"].Value = 0;
                    cvp.Editor.EndEditMode(true, false);
                }
            }
        }

        #region Function FindChild

        /// <summary>
        /// Depth-first search of the visual tree that returns the first element of type T. A null
        /// or empty name matches any T. Descendants of a T whose name does not match are not
        /// searched, and a null parent returns null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName)
           where T : FrameworkElement
        {
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                T childType = child as T;
                if (childType != null)
                {
                    if (!string.IsNullOrEmpty(childName))
                    {
                        if (((T)childType).Name == childName)
                        {
                            foundChild = (T)childType;
                            break;
                        }
                    }
                    else
                    {
                        foundChild = (T)childType;
                        break;
                    }

                }
                else
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
            }
            return foundChild;
        }

        /// <summary>
        /// Lazily yields every descendant of type T in pre-order, including T elements nested
        /// inside other T elements. The parent itself is never yielded.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Set các CT chưa sửa giá
        /// </summary>
        /// <param name="tag"></param>
        private void SetAllSua_gia(int tag)
        {
            // Re-entrancy guard: setting sua_gia on a row may raise handlers that call back here.
            // The flag is cleared at the end.
            if (IsInternalSetSua_gia) return;
            IsInternalSetSua_gia = true;
            foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                row["sua_gia"] = tag;
                // OnSua_Gia returns at once for tag 1, so only rows set to 0 or another value are
                // repriced.
                OnSua_Gia(row);
            }
            // Redraws the active record's sua_gia cell, since the row values were changed directly
            // in the DataView.
            if (GrdCtNK.ActiveRecord is DataRecord) ((DataRecord)GrdCtNK.ActiveRecord).RefreshCellValue(GrdCtNK.ActiveRecord.FieldLayout.Fields["sua_gia"]);
            Sum_ALL();
            IsInternalSetSua_gia = false;
        }

        /// <summary>
        /// Xử lý tính toán lại giá khi sửa giá
        /// </summary>
        /// <param name="row"></param>
        private void OnSua_Gia(DataRowView row)
        {
            // Rows flagged 1 keep their prices; every other row is repriced.
            bool Sua_gia = (Sys.Data.ToInt(row["sua_gia"]) == 1);
            if (Sua_gia) return;

            DataRowView Master = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            decimal ty_gia, so_luong, tien_sau_ck, nk_nt, nk, db_nt, db, ts_nk, ts_db, gia1, gia_nt1, cp, ck, ck_nt, tien1, gia_gom_pthq_nt, pthq_nt, pthq, tien_nt0, thue_bvmt,
                gia_gom_pthq, gia0, gia_nt0;
            int co_ck;
            bool sua_tien;
            sua_tien = Sys.Data.ToBool(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"]);

            // Uses the customs rate from txtTy_gia_hq, not the voucher rate in txtTy_gia.
            ty_gia = txtTy_gia_hq.nValue;
            so_luong = Sys.Data.ToDec(row["so_luong"]);
            tien_sau_ck = Sys.Data.ToDec(row["tien_sau_ck"]);
            nk_nt = Sys.Data.ToDec(row["nk_nt"]);
            nk = Sys.Data.ToDec(row["nk"]);
            db_nt = Sys.Data.ToDec(row["db_nt"]);
            db = Sys.Data.ToDec(row["db"]);
            ts_nk = Sys.Data.ToDec(row["ts_nk"]);
            ts_db = Sys.Data.ToDec(row["ts_db"]);
            gia1 = Sys.Data.ToDec(row["gia1"]);
            gia_nt1 = Sys.Data.ToDec(row["gia_nt1"]);
            cp = Sys.Data.ToDec(row["cp"]);
            ck = Sys.Data.ToDec(row["ck"]);
            ck_nt = Sys.Data.ToDec(row["ck_nt"]);
            tien1 = Sys.Data.ToDec(row["tien1"]);
            gia_gom_pthq_nt = Sys.Data.ToDec(row["gia_gom_pthq_nt"]);
            pthq_nt = Sys.Data.ToDec(row["pthq_nt"]);
            pthq = Sys.Data.ToDec(row["pthq"]);
            tien_nt0 = Sys.Data.ToDec(row["tien_nt0"]);
            thue_bvmt = Sys.Data.ToDec(row["thue_bvmt"]);
            gia_gom_pthq = Sys.Data.ToDec(row["gia_gom_pthq"]);

            gia0 = Sys.Data.ToDec(row["gia0"]);
            gia_nt0 = Sys.Data.ToDec(row["gia_nt0"]);
            co_ck = Sys.Data.ToInt(Master["co_ck"]);

            // Default base price and amount. Example: tien_nt0 100, pthq_nt 5, ck_nt 10 at rate
            // 23000 gives tien1 2185000.
            row["gia1"] = gia1 = SysFunc.Round(gia_gom_pthq_nt * ty_gia, StartUpTrans.M_ROUND_GIA);
            row["tien1"] = tien1 = SysFunc.Round((tien_nt0 + pthq_nt - ck_nt) * ty_gia, StartUpTrans.M_ROUND);
            // When sua_tien is set, the currency is foreign and pthq_nt is 0, the values are
            // recomputed from the plain foreign price. co_ck 1 switches to the discounted figures.
            // A positive base pthq with a non-zero quantity is added, spread per unit. Example:
            // gia_nt0 10, rate 23000, quantity 10 and pthq 50000 gives gia1 235000.
            if (sua_tien && !Master["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0))
            {
                decimal gia1nt = 0, tien1nt = 0;
                if (pthq_nt == 0)
                {
                    gia1nt = SysFunc.Round(gia_nt0 * ty_gia, StartUpTrans.M_ROUND_GIA);
                    tien1nt = SysFunc.Round(tien_nt0 * ty_gia, StartUpTrans.M_ROUND);
                    if (co_ck == 1)
                    {
                        gia1nt = SysFunc.Round(gia_gom_pthq_nt * ty_gia, StartUpTrans.M_ROUND_GIA);
                        tien1nt = SysFunc.Round((tien_nt0 - ck_nt) * ty_gia, StartUpTrans.M_ROUND);
                    }
                    if (pthq > 0 && so_luong != 0)
                    {
                        gia1nt = gia1nt + pthq / so_luong;
                        tien1nt = tien1nt + pthq;
                    }

                    row["gia1"] = gia1 = gia1nt;
                    row["tien1"] = tien1 = tien1nt;
                }

            }

            // Import duty is charged on tien1, and excise on tien1 plus duty. Example: tien1
            // 1000000, ts_nk 10 and ts_db 5 give nk 100000 and db 55000.
            row["nk"] = nk = SysFunc.Round(tien1 * ts_nk / 100, StartUpTrans.M_ROUND);
            row["db"] = db = SysFunc.Round((tien1 + nk) * ts_db / 100, StartUpTrans.M_ROUND);
            // A zero quantity avoids the division by zero, and both prices fall back to
            // gia_gom_pthq.
            if (so_luong == 0) row["gia2"] = row["gia"] = gia_gom_pthq; else
            {
                row["gia2"] = gia_gom_pthq + SysFunc.Round((nk + db + thue_bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);
                // gia includes cp and is based on tien_sau_ck, while gia2 excludes cp. The tien2
                // amount on the next line also excludes cp and is not rounded.
                row["gia"] = SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);
            }
            row["tien2"] = tien_sau_ck + pthq + db + nk + thue_bvmt;
            // The foreign-currency duty fields and tien_nt1 are always reset to 0 after repricing.
            row["tien_nt1"] = 0; row["nk_nt"] = 0; row["db_nt"] = 0;

        }
    }
}
