/*
 * Lets the user browse the vouchers, pick one and show it, opens a print dialog, refreshes
 * header-dependent settings when editing ends, and builds new rows for the two detail tables.
 * Picking a voucher in V_Xem filters all three tables of StartUpTrans.DsTrans by its stt_rec.
 * Tables[0] is treated as the header, and the first row of its view supplies the stt_rec that new
 * detail rows are linked to. Old_ma_kho is captured in FormMain_EditModeEnded and is read back by
 * NewRowCt when the first detail table has no visible rows. NewRowCt and NewRowCtGt number their
 * rows from one stt_rec0 sequence shared by Tables[1] and Tables[2].
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using SmErrorLib;
using LorlaNor;
using SmReport4;
using DalnoLio;
using SmVcLib4;
using ZalsaNex;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using SysLib;
using System.Windows.Markup;

namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        #region View, Print
        private void V_Xem()
        {
            // Keeps the previous row position, so that the lblSo_ct_pb label is cleared only when
            // a different voucher ends up selected.
            int iOldRow = iRow;
            currActionTask = SmDefine.ActionTask.View;
            //Neu mr form ctrl+F9 thi gan cac hidden fields
            if (StartUp.M_AP_CK == 0 && !HiddenFieldSetted)//moi 1 lan;
            {
                StartUp.stringBrowse1 = StartUp.EditCkFields(StartUp.stringBrowse1);
                StartUp.stringBrowse2 = StartUp.EditCkFields(StartUp.stringBrowse2);
            }
            // Set regardless of the branch above, so the EditCkFields rewrite of both browse
            // strings happens at most once per form instance.
            HiddenFieldSetted = true;

            DataView dv1 = new DataView(StartUpTrans.DsTrans.Tables[0]);
            // Rows whose stt_rec is empty are left out of the browse list.
            dv1.RowFilter = "stt_rec <> ''";

            FormView m_FormView = new FormView(dv1, StartUpTrans.DsTrans.Tables[1].DefaultView
                                                                                                , StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
            m_FormView.ListFieldSum = "t_tt_nt;t_tt";
            // The caption comes from command info key "bar" when M_LAN is "V", otherwise from
            // "bar2".
            m_FormView.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString());

            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, m_FormView.frmBrw.oBrowseCt, StartupBase.Ma_ct, 1);
            m_FormView.frmBrw.LanguageID = "Inctpng_8";
            m_FormView.ShowDialog();

            // Returning here leaves the table filters and iRow unchanged, so the voucher shown
            // before the browse stays on screen.
            if (m_FormView.DataGrid.ActiveRecord == null)
            {
                return;
            }

            // DataItemIndex is the position in the grid's DataSource view, and that view is
            // indexed with it just below.
            int i_ActiveRow_1 = (m_FormView.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex;

            if (i_ActiveRow_1 < 0)
            {
                return;
            }

            string stt_rec = (m_FormView.DataGrid.DataSource as DataView)[i_ActiveRow_1]["stt_rec"].ToString();

            // iRow is one-based. For example, the third record (index 2) gives iRow = 3.
            iRow = i_ActiveRow_1 + 1;

            //filter Table 0
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            //filter Table 1
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            //filter Table 2
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            // Called only after all three filters are set, so it runs against the chosen voucher's
            // rows.
            UpdateTonKho("2");

            if (iOldRow != iRow)
            {
                lblSo_ct_pb.Text = "";
            }
        }



        private void V_In()
        {
            // Shown modally, so control returns here only after the print dialog closes.
            FrmIn frmIn = new FrmIn();
            frmIn.ShowDialog();
        }

        #endregion

        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            //Để validation ở cuối form vì user có thể thay đổi mã nt nhưng ở ngoài form (như Bảng giá)
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                // Each step reads row 0 of a view, so each is guarded by a Count check to avoid an
                // index error when the view is empty.
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            }
            
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                UpdateMa_nt0();
            }
           

            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                // Remembers the warehouse code of the first visible detail row. NewRowCt falls
                // back to it when the detail view is empty.
                Old_ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString();
            }
            
        }
        #region Function
        /// <summary>
        /// Appends one row to Tables[1] for the current header. Any exception, including an empty
        /// header view, goes to ErrorLog.CatchMessage, and no row is added.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow dr = StartUpTrans.DsTrans.Tables[1].NewRow();
                dr["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

                int iSTT_REC0 = 0;

                //lay max stt_rec0 trong Table1
                int iMaxTable1 = 0;
                int iMaxTable2 = 0;

                // Each table is scanned only when its grid shows records. Deleted rows are skipped
                // because their field values cannot be read.
                if (GrdCt.Records.Count > 0)
                {
                    string iStt_rec01 = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                        .Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                    if (iStt_rec01 != null)
                    {
                        // The maximum is taken over the stt_rec0 strings and then parsed. Text
                        // that fails to parse leaves iMaxTable1 at 0.
                        int.TryParse(iStt_rec01.ToString(), out iMaxTable1);
                    }
                }

                //lay max stt_rec0 trong Table2
                if (GrdCtgt.Records.Count > 0)
                {
                    string iStt_rec02 = StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                        .Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                    if (iStt_rec02 != null)
                    {
                        int.TryParse(iStt_rec02.ToString(), out iMaxTable2);
                    }

                }

                // Numbering continues after the larger maximum of both tables. For example, if
                // Tables[1] peaks at 3 and Tables[2] at 5, the new row gets 6.
                iSTT_REC0 = iMaxTable1 >= iMaxTable2 ? iMaxTable1 : iMaxTable2;

                iSTT_REC0++;
                dr["stt_rec0"] = string.Format(DalnoLio.Sys.Var.M_FORMAT_STT_REC0, iSTT_REC0);
                dr["ma_ct"] = StartupBase.Ma_ct;
                // If the date box is empty, today's date is used.
                dr["ngay_ct"] = gbRcpt.txtNgay_ct.Value == null ? DateTime.Now.Date : gbRcpt.txtNgay_ct.dValue.Date;
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    // The warehouse is copied from the last visible detail row, so each new line
                    // repeats the one above it.
                    dr["ma_kho_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[StartUpTrans.DsTrans.Tables[1].DefaultView.Count-1]["ma_kho_i"];
                }
                else
                {
                    dr["ma_kho_i"] = Old_ma_kho;
                }
                // Runs after ma_kho_i is set, because it is given that column name for the new
                // row.
                LoadDmfixDmkho(dr, "ma_kho_i");
                dr["so_luong"] = 0;
                dr["gia_nt0"] = 0;
                dr["tien_nt0"] = 0;
                dr["tien0"] = 0;

                dr["cp_nt"] = 0;
                dr["cp"] = 0;

                dr["ton13"] = 0;                
                dr["ton13_dvt_hai"] = 0;
                #region Set dl mặc đinh cho các lưới con ----

                // Done before Rows.Add, while the row is still detached, using the current detail
                // view as the source.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, dr, 1);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);

                #endregion Set dl mặc đinh cho các lưới con ----
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);                
            }
        }

        /// <summary>
        /// Builds and appends a Tables[2] row in the same way as NewRowCt. Returns true when the
        /// row is added and false after logging an exception.
        /// </summary>
        private bool NewRowCtGt()
        {
            try
            {
                DataRow dr = StartUpTrans.DsTrans.Tables[2].NewRow();
                dr["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

                int iSTT_REC0 = 0;

                //lay max stt_rec0 trong Table1
                int iMaxTable1 = 0;
                int iMaxTable2 = 0;

                if (GrdCt.Records.Count > 0)
                {

                    string iStt_rec01 = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                        .Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                    if (iStt_rec01 != null)
                    {
                        int.TryParse(iStt_rec01.ToString(), out iMaxTable1);
                    }
                }

                //lay max stt_rec0 trong Table2
                if (GrdCtgt.Records.Count > 0)
                {
                    string iStt_rec02 = StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                        .Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                    if (iStt_rec02 != null)
                    {
                        int.TryParse(iStt_rec02.ToString(), out iMaxTable2);
                    }
                    // set tai khoan ghi co cho phan chi tiet (lay theo dong cuoi cung)
                    dr["tk_du"] = StartUpTrans.DsTrans.Tables[2].DefaultView[StartUpTrans.DsTrans.Tables[2].DefaultView.Count - 1]["tk_du"];
                }
                else
                {
                    // For the first row, the offset account falls back to the header's ma_nx.
                    dr["tk_du"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"];
                }

                iSTT_REC0 = iMaxTable1 >= iMaxTable2 ? iMaxTable1 : iMaxTable2;

                iSTT_REC0++;

                dr["stt_rec0"] = string.Format(DalnoLio.Sys.Var.M_FORMAT_STT_REC0, iSTT_REC0);
                dr["ma_ct"] = StartupBase.Ma_ct;
                dr["ma_ms"] = StartUp.M_MA_MS;
                // Unlike NewRowCt, the date box value is assigned as is, with no fallback to
                // today.
                dr["ngay_ct"] = gbRcpt.txtNgay_ct.Value;
                dr["so_luong"] = 0;
                dr["gia_nt"] = 0;
                dr["gia"] = 0;
                dr["t_tien_nt"] = 0;
                dr["t_tien"] = 0;
                dr["thue_suat"] = 0;
                dr["t_thue_nt"] = 0;
                dr["t_thue"] = 0;

                // Neu khong copy qua thi se chat, khong nhap hang vao kho duoc
                dr["ma_vv"] = StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 ? StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vv_i"].ToString() : "";
                dr["ma_phi"] = StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0 ? StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_phi_i"].ToString() : "";


                //neu grd_ct rong thi set mã thanh toan va ngay thanh toan cua hoa don la mac dinh
                if (GrdCtgt.Records.Count == 0)
                {
                    dr["ma_thck"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thckhd"];
                    dr["han_tt"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tthd"];

                }

                #region Set dl mặc đinh cho các lưới con ----
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[2].DefaultView, dr, 2);
                StartUpTrans.DsTrans.Tables[2].Rows.Add(dr);

                #endregion Set dl mặc đinh cho các lưới con ----

                return true;
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
                return false;
            }
        }
        #endregion Function

        #region Event XamGrid

        #region GrdCt
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // The event arguments are not used, and true is returned even if NewRowCt logged an
            // error.
            NewRowCt();
            return true;
        }                             

        #endregion GrdCt
             

        #region Supplier
        public int ParseInt(object obj, int defaultvalue)
        {
            int value = defaultvalue;
            // A null obj makes it parse the default's own text, which returns the default. Text
            // that does not parse makes TryParse set value to 0, not to the default.
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out value);
            return value;
        }
        #endregion


        #endregion Event XamGrid
    }
}
