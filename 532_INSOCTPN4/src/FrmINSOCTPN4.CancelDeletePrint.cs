/*
 * Handles cancelling, deleting, printing, searching and browsing vouchers on the shared dataset
 * StartUpTrans.DsTrans, where table 0 and table 1 rows belong together through a shared stt_rec
 * value. Most actions end by setting both tables' DefaultView.RowFilter to one stt_rec, so the
 * form shows a single voucher, and by updating iRow, the position of that voucher's row in table
 * 0. Cancelling an edit rebuilds the voucher from the DsVitual snapshot. Cancelling an add or copy
 * removes the new voucher through Xoa_vc, which the delete command also uses.
 */
using System;
using System.Data;
using System.Windows;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using Smdmdoc;

namespace INSOCTPN4
{
    public partial class FrmINSOCTPN4 : SmVcLib4.FormTrans
    {
        /// <summary>
        /// Leaves edit mode first, then acts only when a DsVitual snapshot exists and table 0 has
        /// rows; in every case the buttons and related data are reloaded afterwards.
        /// </summary>
        private void V_Huy()
        {
            try
            {
                IsInEditMode.Value = false;
                if (DsVitual != null && SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    switch (currActionTask)
                    {
                        case SmDefine.ActionTask.Edit:
                            currActionTask = ActionTask.View;
                            //Sua lai xoa hay them
                            string stt_rec = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                            SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                            SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                            // Drops every table 1 row of the edited voucher, so that the rows
                            // merged back from the snapshot do not sit beside the edited ones.
                            if (SmVcLib4.StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                            {
                                DataRow[] drs = SmVcLib4.StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                                foreach (DataRow DR in drs)
                                {
                                    SmVcLib4.StartUpTrans.DsTrans.Tables[1].Rows.Remove(DR);
                                }
                            }
                            // The row at iRow is replaced by a new row that copies the snapshot's
                            // first row and is inserted at the same index, so iRow still points at
                            // this voucher. This relies on iRow being the edited voucher's
                            // position.
                            SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                            var newrow = SmVcLib4.StartUpTrans.DsTrans.Tables[0].NewRow();
                            newrow.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                            SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newrow, iRow);

                            // Uses the stt_rec captured before the rows were removed, so the views
                            // again show only the restored voucher.
                            SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                            SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                            // Adds the snapshot's table 1 rows back under the same stt_rec.
                            SmVcLib4.StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                            string doc_ids = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                            // Is passed the doc_ids read from the restored row, not from the
                            // edited one.
                            Dmdoc.Clean(stt_rec, doc_ids);
                            break;
                        case SmDefine.ActionTask.Add:
                        // Add and copy share one path. An empty stt_rec means no voucher is in the
                        // grid, so nothing is deleted. Otherwise Xoa_vc gets 0 as luu_tbl_xoa,
                        // where the delete command passes 1.
                        case SmDefine.ActionTask.Copy:
                            // Neu trong luoi khong co phieu => khong dung Huy
                            if (!string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) Xoa_vc(0);
                            //set lai con tro
                            if (SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                            {
                                // Returns to the row that was current before the add or copy
                                // began.
                                iRow = OldiRow;
                                StartUp.DataFilter(SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                            }
                            break;
                    }
                }
                LoadButtonPhatHanh();
                loaddataDu13();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// A voucher with an empty stt_rec is neither logged nor deleted.
        /// </summary>
        private void V_Xoa()
        {
            // Neu khong co phieu => khong dung Xóa
            if (string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            WritePhLog(SmDefine.ActionTask.Delete, "V_Xoa");
            Xoa_vc(1);
        }

        /// <summary>
        /// Keeps currActionTask at Delete while it runs and resets it to None afterwards, even when
        /// an exception was caught. The stt_rec comes from the filtered view, so it deletes the
        /// voucher that is shown, not the row at iRow.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            currActionTask = ActionTask.Delete;
            try
            {
                string stt_rec = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUp.DeleteVoucher(stt_rec, luu_tbl_xoa);
                SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                DataRow[] drs = SmVcLib4.StartUpTrans.DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                // If no table 0 row matches, indexing drs throws, and the catch below logs it
                // before any table 1 rows are touched.
                SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Remove(drs[0]);

                if (SmVcLib4.StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] drs1 = SmVcLib4.StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow DR in drs1)
                    {
                        SmVcLib4.StartUpTrans.DsTrans.Tables[1].Rows.Remove(DR);
                    }
                }

                if (SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Keeps iRow in range after the removal. For example, with 5 rows and iRow 4,
                    // 4 rows remain and iRow becomes 3. With iRow 2 the index stays 2 and now
                    // names the voucher that followed the deleted one.
                    iRow = iRow > SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }

                UpdateTonKho("2");
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Resolves StartUp.qsResult before the print dialog opens. It takes txtMa_qs.RowResult
        /// after SearchInit, or looks it up from the trimmed text when that result is null.
        /// </summary>
        private void V_In()
        {
            try
            {
                StartUp.GetDmnt();
                FrmIn frmin = new FrmIn();
                txtMa_qs.SearchInit();
                StartUp.qsResult = txtMa_qs.RowResult;
                if (StartUp.qsResult == null) StartUp.qsResult = LandeVia.Func.GetInfo(txtMa_qs.Text.Trim());
                frmin.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The search dialog is modal. Buttons and the "2" update run only after it closes.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;

                FrmTim frm = new FrmTim(SmVcLib4.StartUpTrans.filterId, StartUp.tableList);
                frm.ShowDialog();
                LoadButtonPhatHanh();
                UpdateTonKho("2");

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Opens a browse of all vouchers and, if the user picks one, makes it the current voucher.
        /// </summary>
        private void V_Xem()
        {
            try
            {
                currActionTask = ActionTask.View;
                // HiddenFieldIsSetted is set after both checks, so each browse string is edited at
                // most once, even when neither condition holds the first time.
                if (StartUp.M_AR_CK == 0 && ! StartUp.HiddenFieldIsSetted)
                {
                    StartUp.stringBrowse1 = StartUp.EditCkFields(StartUp.stringBrowse1);
                    StartUp.stringBrowse2 = StartUp.EditCkFields(StartUp.stringBrowse2);
                }
                if (StartUp.M_KM_CK == 0 && !StartUp.HiddenFieldIsSetted)
                {
                    StartUp.stringBrowse1 = StartUp.EditKmFields(StartUp.stringBrowse1);
                    StartUp.stringBrowse2 = StartUp.EditKmFields(StartUp.stringBrowse2);
                }
                StartUp.HiddenFieldIsSetted = true;

                // Lọc bỏ bản ghi rỗng nếu có. Nếu không lọc, khi ấn F10 (Xem)
                // ở một số chứng từ thì lưới dư một dòng, gây ngớ ngẩn
                DataView dvview = new DataView(SmVcLib4.StartUpTrans.DsTrans.Tables[0]);
                // A separate view hides rows with an empty stt_rec without changing the table's
                // DefaultView filter.
                dvview.RowFilter = "stt_rec <> ''";

                SmVcLib4.FormView frm = new SmVcLib4.FormView(dvview, SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
                // Semicolon-separated fields that the browse grid totals.
                frm.ListFieldSum = "t_tt_nt;t_tt";
                // A language code of "V" uses the bar caption; any other code uses bar2.
                frm.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? SmVcLib4.StartUpTrans.CommandInfo["bar"].ToString() : SmVcLib4.StartUpTrans.CommandInfo["bar2"].ToString());
                // Truyền dữ liệu cho lưới Browse
                SmVcLib4.FreeCodeFieldLib.InitFreeCodeField(frm.frmBrw.oBrowseCt, DalnoLio.StartupBase.Ma_ct, 1);
                frm.frmBrw.LanguageID = "INSOCTPN4_7";
                frm.ShowDialog();

                if (frm.DataGrid.ActiveRecord != null)
                {
                    // A negative DataItemIndex means the active record has no data row, so the
                    // current voucher is left as it was.
                    int i3 = (frm.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                    if (i3 >= 0)
                    {
                        string stt_rec = (frm.DataGrid.DataSource as DataView)[i3]["stt_rec"].ToString();
                        // iRow is taken from the table's Rows order, not the grid view's order, so
                        // it matches the index that the other methods use.
                        iRow = SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.IndexOf((frm.DataGrid.DataSource as DataView)[i3].Row);
                        SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        UpdateTonKho("2");
                    }
                }

                LoadButtonPhatHanh();

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}
