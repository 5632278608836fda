/*
 * Partial form class that browses, searches and prints documents, calls a stored procedure with
 * values from a one-row table, adds detail rows and moves focus after detail rows are deleted. The
 * header, detail and optional third table of StartUpTrans.DsTrans are shared state: V_Xem filters
 * all of them to the chosen stt_rec and records its position in iRow, and NewRowCt appends to the
 * detail table under the current header's stt_rec. IsFastEinvoice, V_In and NewRowCt depend on
 * txtMa_qs.SearchInit being called before txtMa_qs.RowResult is read.
 */
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using SmVoucherLib;
using SmDefine;
using LorlaNor;
using SmWeb;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;

namespace ARCTHD7
{
    public partial class FrmARCTHD7 : FormTrans
    {

        /// <summary>
        /// Static, so the value is shared by every instance of the form; V_Xem sets it to the
        /// chosen row's position in Tables[0].
        /// </summary>
        public static int iRow = 0;
        #region Liên hóa đơn PT
        /// <summary>
        /// Only the first row of dt is read, and nothing is returned. An empty table fails at
        /// Rows[0], and that error is logged in the catch.
        /// </summary>
        internal void CreatePT1(DataTable dt)
        {
            try
            {
                SqlCommand pCmd = new SqlCommand(
                "exec [dbo].[ARCTHD7-CREATEPT1] @Stt_rec, @Stt_recPT, @ma_qs, @so_ct, @ma_nt, @ty_gia, @ty_giaf, @nguoinop, @lydonop, @ma_gd, @ma_ct");
                pCmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = dt.Rows[0]["stt_rec"];
                pCmd.Parameters.Add("@Stt_recPT", SqlDbType.VarChar).Value = dt.Rows[0]["stt_recPT"];
                pCmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = dt.Rows[0]["ma_qs"];
                pCmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = dt.Rows[0]["so_ct"];
                pCmd.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = dt.Rows[0]["ma_nt"];
                pCmd.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = dt.Rows[0]["ty_gia"];
                pCmd.Parameters.Add("@ty_giaf", SqlDbType.Decimal).Value = dt.Rows[0]["ty_giaf"];
                pCmd.Parameters.Add("@nguoinop", SqlDbType.NVarChar).Value = dt.Rows[0]["nguoinop"];
                pCmd.Parameters.Add("@lydonop", SqlDbType.NVarChar).Value = dt.Rows[0]["lydonop"];
                pCmd.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = dt.Rows[0]["ma_gd"];
                // Unlike the other text parameters, @ma_ct is given a fixed size of 3 characters.
                pCmd.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = dt.Rows[0]["ma_ct"];


                Sql.ExcuteNonQuery(pCmd);
            }
            catch (Exception ex)
            {
                // Errors from building the command or running the procedure are logged and not
                // rethrown, so the caller cannot tell that the call failed.
                SmErrorLib.ErrorLog.CatchMessage(ex);

            }
        }
        #endregion

        #region Main
        private void V_Xem()
        {
            currActionTask = ActionTask.View;
            string Vbrowse2 = "";
            string Ebrowse2 = "";
            string EFieldList;
            // The language decides which key is read: "V" uses Vbrowse2, and any other language
            // uses Ebrowse2. Both keys hold two field lists joined by '|'. If the key is missing,
            // both lists stay empty.
            if (StartUpTrans.M_LAN.Equals("V"))
            {
                if (StartUpTrans.CommandInfo["Vbrowse2"] != null)
                {
                    EFieldList = StartUpTrans.CommandInfo["Vbrowse2"].ToString();
                    Vbrowse2 = EFieldList.Split('|')[0];
                    Ebrowse2 = EFieldList.Split('|')[1];
                }
            }
            else
            {
                if (StartUpTrans.CommandInfo["Ebrowse2"] != null)
                {
                    EFieldList = StartUpTrans.CommandInfo["Ebrowse2"].ToString();
                    Vbrowse2 = EFieldList.Split('|')[0];
                    Ebrowse2 = EFieldList.Split('|')[1];
                }
            }
            // When M_AR_CK is 0, both field lists are first passed through StartUp.EditFields.
            if (StartUp.M_AR_CK == 0)
            {
                Vbrowse2 = StartUp.EditFields(Vbrowse2);
                Ebrowse2 = StartUp.EditFields(Ebrowse2);
            }
            // A copy is used so that removing its first row changes only the data shown in the
            // browse and leaves DsTrans as it is.
            var pdt = StartUpTrans.DsTrans.Tables[0].Copy();
            pdt.Rows.RemoveAt(0);
            FormView frmBrw = new FormView(StartupBase.SysObj, pdt.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView,
               Vbrowse2, Ebrowse2, "stt_rec");

            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmBrw.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);

            frmBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());
            frmBrw.ListFieldSum = "t_tt_nt;t_tt";
            frmBrw.TongDorsarelLabel = "Tổng cộng:";
            frmBrw.frmBrw.LanguageID = "ARCTHD7_6";
            // ShowDialog blocks, so the active record read below is whatever was selected when the
            // browse closed.
            frmBrw.ShowDialog();

            string stt_rec;
            if (frmBrw.DataGrid.ActiveRecord != null)
            {
                var pRec = (frmBrw.DataGrid.ActiveRecord as DataRecord);
                var pIndex = pRec.DataItemIndex;
                // Only a non-negative DataItemIndex is used. Otherwise the filters stay as they
                // were.
                if (pIndex >= 0)
                {
                    stt_rec = (frmBrw.DataGrid.DataSource as DataView)[pIndex]["stt_rec"].ToString();

                    // The grid lists the copy, which has one row fewer at the front, so DataItemIndex
                    // + 1 is the row's position in Tables[0]. For example, DataItemIndex 0 gives iRow
                    // 1.
                    iRow = pIndex + 1;
                    // The header, the detail and a third table, if present, are all narrowed to
                    // the one stt_rec. The value is written into the filter text between single
                    // quotes.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    if (StartUpTrans.DsTrans.Tables.Count > 2)
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                }
            }
        }

        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;


                // The series lookup in the search form is limited to rows whose ma_cts contains
                // HD7 and whose status is 1.
                FrmTim3 frm = new FrmTim3(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView) { txtMa_qs = { Filter = "ma_cts like '%HD7%' and status =1" } };
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            // This runs after the search dialog closes, and it runs even when an exception was
            // caught above.
            SetLabelTyGiaHD();
        }

        private void V_In()
        {
            FrmIn frmrv = new FrmIn(base.IsNd51);
            // SearchInit is called before RowResult is copied, so StartUp.qsResult holds the
            // current series row when the print form opens.
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;
            frmrv.ShowDialog();

        }
        #region fast einvice
        /// <summary>
        /// Returns true only when three things hold: M_SD_HDDT is "1", the lookup for the unit
        /// returns a row whose dich_vu_hddt is "4", and GetSd_hddt_yn of the series' is_hddt is 1.
        /// In every other case it returns false. Only the first returned row is checked.
        /// </summary>
        private Boolean IsFastEinvoice(string ma_dvcs)
        {
            txtMa_qs.SearchInit();
            if (StartUp.M_SD_HDDT.Trim().Equals("1"))
            {
                var pQuery = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
                SqlCommand pCmd = new SqlCommand(pQuery);
                // A null ma_dvcs is sent as DBNull. Under SQL comparison rules that matches no
                // row, so the method returns false.
                pCmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = (object)ma_dvcs ?? DBNull.Value;

                DataTable pdt = Sql.ExcuteReader(pCmd).Tables[0];
                if (pdt.Rows.Count == 0)
                    return false;
                else
                {
                    if (pdt.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
                    {
                        if (GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                            return true;
                        else return false;
                    }
                    else
                        return false;
                }
            }
            else return false;
        }

        
        #endregion
        #endregion


        #region Other
        private void NewRowCt()
        {

            if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
            {
                // The count includes the row about to be added. For example, with a limit of 10
                // and 10 rows already shown, 11 > 10, so the message is shown and no row is added.
                int pCountnRow = StartUpTrans.DsTrans.Tables[1].DefaultView.Count + 1;
                if (pCountnRow > StartUp.M_LIMIT_HDDT_CT)
                {
                    ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            DataRow pRow = StartUpTrans.DsTrans.Tables[1].NewRow();
            pRow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            int pMax = 0;
            int pMaxrec0 = 0;
            if (GrdCt.Records.Count > 0)
            {
                // stt_rec0 is the largest value among the current header's rows, compared as
                // strings. For example, "003" parses to 3, so the new row gets 4, formatted by
                // M_FORMAT_stt_rec0. If the grid is empty or the parse fails, numbering starts at
                // 1.
                var max = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec")
                    == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                if (max != null)
                    int.TryParse(max.ToString(), out pMaxrec0);
            }
            pMax = pMaxrec0;
            pMax++;

            pRow["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), pMax);

            pRow["ma_ct"] = StartUpTrans.Ma_ct;
            // The new row takes the date entered on the form, or today's date when none is
            // entered.
            pRow["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;

            // The amount, price, quantity, discount and tax columns start at zero.
            pRow["tien_nt2"] = 0;
            pRow["tien2"] = 0;
            pRow["gia_nt2"] = 0;
            pRow["gia2"] = 0;
            pRow["so_luong"] = 0;
            pRow["tl_ck"] = 0;
            pRow["ck_nt"] = 0;
            pRow["thue_suati"] = 0;
            pRow["thue_nt"] = 0;
            pRow["ck"] = 0;
            pRow["thue"] = 0;

            // Free code field values are carried into the new row before it joins the detail
            // table.
            FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, pRow, 1);
            StartUpTrans.DsTrans.Tables[1].Rows.Add(pRow);
  
        }
        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
           
            
            // Both actions are queued at Background priority, so they run after the grid has
            // finished handling the deletion. The first chooses the tax code box from loai_thue:
            // "1" uses txtMa_thue, and any other value uses txtMa_thue30.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_thue"].ToString().Equals("1"))
                {
                    txtMa_thue.IsFocus = true;
                }
                else txtMa_thue30.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
            // This action is queued after the first, so when M_MUTI_TAX_HDDT is "1" its focus
            // choice replaces the earlier one. The focus goes to the tax account when
            // Chksua_tk_thue is checked, and to nhom_hh otherwise.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    if(Chksua_tk_thue.IsChecked == true)
                        txtTk_thue_no.IsFocus = true;
                    else txtNhom_hh.Focus();
                }
            }), System.Windows.Threading.DispatcherPriority.Background);



        }
        #endregion
    }

}
