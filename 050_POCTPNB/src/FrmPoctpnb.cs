/*
 * Recalculates one line of a voucher grid after the user finishes editing one of its cells, and
 * fills related cells from lookups and header data. GrdCtgt_EditModeEnded picks a branch by the
 * edited field's name. Each branch reads the line's amounts, the tax rate and the loai_hd value,
 * then writes the derived amount, tax, total and tien_cn cells. Shared data lives in
 * StartUpTrans.DsTrans: row 0 of Tables[0]'s default view is the header, Tables[1] supplies item
 * defaults, and Tables[2] holds the grid lines. Form controls cbMa_nt, txtTy_gia, ChkSuaTien and
 * txtDia_chi also steer the results. Most branches end by calling Sum_ALL, after
 * UpdateTien_hang_tinh_thue when both run, so totals are rebuilt from values already updated on
 * the line.
 */
using System.Linq;
using System.Windows;
using System;
using System.Data;
using System.Windows.Markup;
using Microsoft.Win32;
using ZalsaNex;
using SmVcLib4;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using static DalnoLio.Sys;
using ArapLib;
using System.ComponentModel;
using Infragistics.Windows.Controls;
using System.Windows.Controls;

namespace POCTPNB
{
    public partial class FrmPoctpnb : SmVcLib4.FormTrans
    {
        /// <summary>
        /// Runs after any cell editor in GrdCtgt closes. The e argument is cast to
        /// EditModeEventArgs throughout to reach the edited Cell, its Record and the Editor. Writes
        /// go to sibling cells of the same record, so one edit can change several columns of the
        /// line, plus header row 0 in a few branches.
        /// </summary>
        void GrdCtgt_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            // Any exception in a branch goes to ErrorLog.CatchMessage and is not rethrown. Cells
            // assigned before the failing statement keep their new values, and the later steps of
            // that branch, including Sum_ALL, are skipped.
            try
            {
                // Leaves the handler unless the form is in edit mode, a cell is active and the
                // active record's index lies inside Tables[2]'s default view. For example, with 3
                // view rows an active index of 3 returns at once. This guards the later direct
                // writes into Tables[2] by record index.
                if (!((IsEditMode) && (GrdCtgt.ActiveCell != null) && (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > GrdCtgt.ActiveRecord.Index)))
                    return;
                // Dispatches on the edited field's name. Fields without a case below end the edit
                // with no recalculation and no call to Sum_ALL.
                switch (((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Field)).Name)
                {
                    // A change of loai_hd resets the cells that do not apply to the new value,
                    // then recomputes the line and the totals.
                    case "loai_hd":
                        {
                            // A null editor value returns before any reset or recalculation.
                            // DBNull is not null, so it passes and becomes an empty string below.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value == null) return;
                            string _Value;
                            _Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)e).Editor.Value.ToString().Trim();
                            // For any value other than "1", ma_ms is set to StartUp.M_MA_MS, but
                            // only when ma_kh is DBNull or blank. A line that already has a
                            // customer code keeps its ma_ms.
                            if (_Value != "1")
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"].Value == DBNull.Value || ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"].Value != null && string.IsNullOrEmpty(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"].Value.ToString().Trim()))))
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_ms"].Value = StartUp.M_MA_MS;
                            // "1" clears the tax code and sets thue_suat to 0. "2" zeroes
                            // t_tien_nt and t_thue_nt. "3", and any other value, leaves the
                            // amounts as they are.
                            switch (_Value)
                            {
                                case "1":
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thue"].Value = "";
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suat"].Value = 0;
                                    break;
                                case "2":
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value = 0;
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = 0;
                                    break;
                                case "3":
                                    break;
                            }
                            // The line's own recalculation runs before Sum_ALL, so the totals read
                            // the values just reset above.
                            UpdateTien_hang_tinh_thue(((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record)));
                            Sum_ALL();
                            break;
                        }
                    // Editing so_ct0 fills in a default customer and account for the line, copies
                    // customer and item details into it, then recomputes the line and the totals.
                    case "so_ct0": // Change
                        {
                            // Runs only when the cell's value actually changed, so tabbing through
                            // so_ct0 without typing does nothing.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                            {
                                // The loai_hd text read here chooses where the default customer
                                // and tk_du come from.
                                var loai_hd = ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["loai_hd"].Value)).ToString().Trim();
                                // Defaults are filled only when ma_kh is DBNull or blank. A
                                // customer already on the line is kept, but the line is still
                                // recalculated further down.
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"].Value == DBNull.Value || ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"].Value != null && string.IsNullOrEmpty(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"].Value.ToString().Trim()))))
                                {
                                    // The branches assign different cells. "1" sets only ma_kh,
                                    // "2" sets only tk_du, and "3" sets both.
                                    switch (loai_hd)
                                    {
                                        // Takes ma_kh from header row 0.
                                        case "1":
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"].Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"];
                                            break;
                                        // Sets tk_du from the M_TK_THUE_GTGTNK system option and
                                        // leaves ma_kh blank.
                                        case "2":
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_du"].Value = DalnoLio.StartupBase.SysObj.GetOption("M_TK_THUE_GTGTNK");
                                            break;
                                        // Fills from the header. ma_kh comes from ma_kh_i when
                                        // that is non-blank, otherwise from ma_kh. tk_du comes
                                        // from tk_i.
                                        case "3":
                                            if (!string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh_i"].ToString().Trim()))
                                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"].Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh_i"];
                                            else
                                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"].Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"];
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_du"].Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_i"];
                                            // If tk_i gave an empty string, tk_du falls back to
                                            // the header's ma_nx.
                                            if (string.IsNullOrEmpty(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_du"].Value.ToString()))
                                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_du"].Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"];
                                            // Any other loai_hd value fills nothing here, but the
                                            // customer lookup below still runs on whatever ma_kh
                                            // now holds.
                                            break;

                                    }
                                    // Reaches the autocomplete control that hosts the ma_kh cell's
                                    // editor through its CellValuePresenter. The code was assigned
                                    // directly, so the control may not yet hold a lookup result
                                    // for it.
                                    DalnoLio.AutoCompleteTextBox M_MA_KH = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl((((Infragistics.Windows.Editors.ValuePresenter)(CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_kh"]))).Editor) as DalnoLio.ControlHostEditor);
                                    // Calls SearchInit when RowResult is still null, so the code
                                    // written above can be resolved into a lookup row.
                                    if (M_MA_KH.RowResult == null)
                                    {
                                        M_MA_KH.SearchInit();
                                    }

                                    // Only a found lookup row is copied. Address, tax number and
                                    // name go into both the plain and the _dmkh cells, and ten_kh
                                    // is used regardless of M_LAN, unlike the ma_kh branch.
                                    if (M_MA_KH.RowResult != null)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["dia_chi_dmkh"].Value = M_MA_KH.RowResult["dia_chi"];
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_so_thue_dmkh"].Value = M_MA_KH.RowResult["ma_so_thue"];
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ten_kh"].Value = M_MA_KH.RowResult["ten_kh"];
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_so_thue"].Value = M_MA_KH.RowResult["ma_so_thue"];
                                        // ma_thck is taken from the customer only when the line
                                        // has none yet. The payment-term lookup is then started so
                                        // that han_tt can follow from it.
                                        if ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thck"].Value == DBNull.Value || string.IsNullOrEmpty(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thck"].Value.ToString().Trim())))
                                        {
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thck"].Value = M_MA_KH.RowResult["ma_thck"];
                                            // The ma_thck control is null-checked before use here,
                                            // unlike the ma_kh control above.
                                            DalnoLio.AutoCompleteTextBox M_MA_THCK = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl((((Infragistics.Windows.Editors.ValuePresenter)(CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thck"]))).Editor) as DalnoLio.ControlHostEditor);
                                            if (M_MA_THCK != null)
                                            {
                                                // SearchInit is called unconditionally on the
                                                // ma_thck control, and han_tt is filled only when
                                                // that yields a row.
                                                M_MA_THCK.SearchInit();
                                                if (M_MA_THCK.RowResult != null)
                                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["han_tt"].Value = M_MA_THCK.RowResult["han_tt"];
                                            }

                                        }


                                    }
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["dia_chi"].Value = string.IsNullOrEmpty(txtDia_chi.Text.Trim()) ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi"] : txtDia_chi.Text;

                                    // With at least one row in Tables[1], its first row supplies
                                    // ten_vt, ma_vv and ma_phi. ma_vv and ma_phi are written into
                                    // the Tables[2] default-view row at the record's index rather
                                    // than through the grid cells, as strings taken from ma_vv_i
                                    // and ma_phi_i.
                                    if (SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ten_vt"].Value = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ten_vt"].ToString();
                                        (SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView[((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Index]["ma_vv"]) = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_vv_i"].ToString();
                                        (SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView[((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Index]["ma_phi"]) = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_phi_i"].ToString();
                                    }
                                }
                                // Runs for every changed so_ct0, whether or not defaults were
                                // filled above.
                                UpdateTien_hang_tinh_thue(((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record)));
                                Sum_ALL();
                            }
                            break;
                        }
                    // A new ma_kh copies the customer's name, address, tax number and payment term
                    // from its lookup row into the line, then recomputes.
                    case "ma_kh":
                        {
                            // A null editor value returns with no recalculation. A DBNull value
                            // continues.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value == null) return;
                            // The autocomplete control comes straight from the editor that just
                            // closed, so its RowResult reflects what the user picked.
                            DalnoLio.AutoCompleteTextBox M_MA_KH = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor as DalnoLio.ControlHostEditor);
                            // Nothing is copied unless the lookup found a row and the typed code
                            // is non-blank. The recalculation at the end of this branch still runs
                            // either way.
                            if (M_MA_KH.RowResult != null)
                            {
                                if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value.ToString().Trim() != "")
                                {
                                    // M_LAN equal to "V" selects ten_kh. Any other value selects
                                    // ten_kh2.
                                    if (M_LAN == "V")

                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ten_kh"].Value = M_MA_KH.RowResult["ten_kh"];
                                    else
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ten_kh"].Value = M_MA_KH.RowResult["ten_kh2"];
                                    // The line's address is replaced only when the customer's
                                    // address is non-empty, so a manually entered address survives
                                    // a customer with none on file.
                                    if (!string.IsNullOrEmpty(M_MA_KH.RowResult["dia_chi"].ToString()))
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["dia_chi"].Value = M_MA_KH.RowResult["dia_chi"];
                                    // As in so_ct0, ma_thck is filled only when blank, and its own
                                    // lookup then supplies han_tt.
                                    if ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thck"].Value == DBNull.Value || string.IsNullOrEmpty(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thck"].Value.ToString().Trim())))
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thck"].Value = M_MA_KH.RowResult["ma_thck"];
                                        // Gets the ma_thck control from the cell's presenter,
                                        // because that cell is not the one being edited.
                                        DalnoLio.AutoCompleteTextBox M_MA_THCK = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl((((Infragistics.Windows.Editors.ValuePresenter)(CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_thck"]))).Editor) as DalnoLio.ControlHostEditor);
                                        if (M_MA_THCK != null)
                                        {
                                            // SearchInit is called without first checking
                                            // RowResult, then han_tt is filled only if a row is
                                            // found.
                                            M_MA_THCK.SearchInit();


                                            if (M_MA_THCK.RowResult != null) ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["han_tt"].Value = M_MA_THCK.RowResult["han_tt"];
                                        }

                                    }
                                    // ma_so_thue is overwritten only by a non-empty tax number.
                                    // The two _dmkh cells below always take the lookup's raw
                                    // values, even blank ones.
                                    if (!string.IsNullOrEmpty(M_MA_KH.RowResult["ma_so_thue"].ToString()))
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_so_thue"].Value = M_MA_KH.RowResult["ma_so_thue"];
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["dia_chi_dmkh"].Value = M_MA_KH.RowResult["dia_chi"];
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["ma_so_thue_dmkh"].Value = M_MA_KH.RowResult["ma_so_thue"];
                                }

                            }





                            // Runs even when no lookup row was found or the code was blank.
                            UpdateTien_hang_tinh_thue(((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record)));
                            Sum_ALL();
                            break;
                        }// Ma_kh
                    // Editing t_tien_nt derives tax, totals and the base-currency columns for the
                    // line, then sets tien_cn as loai_hd allows.
                    case "t_tien_nt":
                        {
                            // A cleared amount is stored as 0, so the sums below never read DBNull
                            // from this cell.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value == DBNull.Value)
                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value = 0;
                            // Recalculates only on a real change. Replacing DBNull with 0 above
                            // does not by itself force it.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                            {
                                decimal M_TIEN_NT, M_THUE_SUAT;
                                M_TIEN_NT = 0;
                                M_THUE_SUAT = 0;
                                M_TIEN_NT = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value);
                                M_THUE_SUAT = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suat"].Value);

                                // Read before the currency split, and used only in the tien_cn
                                // switch below.
                                string M_LOAI_HD = ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["loai_hd"].Value)).ToString().Trim();

                                //Tinh luon thue tai day


                                if (cbMa_nt.Text == DalnoLio.Sys.Option.M_MA_NT0)
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = LorlaNor.SysFunc.Round(M_TIEN_NT * M_THUE_SUAT / 100, SmVcLib4.StartUpTrans.M_ROUND);
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value);

                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value;
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value = M_TIEN_NT;
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value;

                                }
                                else
                                {
                                    // Foreign currency. The rate comes from the txtTy_gia control
                                    // on the form, not from the header row as in the t_tien
                                    // branch. Worked case: t_tien_nt 100, rate 23,000, thue_suat
                                    // 10 gives t_thue_nt 10, t_thue 230,000, t_tien 2,300,000,
                                    // t_tt_nt 110 and t_tt 2,530,000, before rounding.
                                    decimal M_TY_GIA;
                                    M_TY_GIA = txtTy_gia.nValue;
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = LorlaNor.SysFunc.Round(M_TIEN_NT * M_THUE_SUAT / 100, SmVcLib4.StartUpTrans.M_ROUND_NT);

                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value = LorlaNor.SysFunc.Round(M_TIEN_NT * M_TY_GIA * M_THUE_SUAT / 100, SmVcLib4.StartUpTrans.M_ROUND);

                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value = M_TIEN_NT * M_TY_GIA;
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value);
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt"].Value = decimal.Parse(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value.ToString()) * M_TY_GIA;
                                }
                                // tien_cn_nt and tien_cn become amount plus tax in each currency.
                                // In the base-currency branch above, t_tien_nt 1,000,000 at 10
                                // percent gives t_thue_nt 100,000 and t_tt_nt 1,100,000, mirrored
                                // into the base columns, so both tien_cn values become 1,100,000.
                                switch (M_LOAI_HD)
                                {

                                    // For "1" the values are kept as entered when ChkSuaTien is
                                    // checked.
                                    case "1":
                                        // Compares with false, so a null IsChecked also leaves
                                        // tien_cn alone.
                                        if (ChkSuaTien.IsChecked == false)
                                        {
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn_nt"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value);
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value);
                                        }
                                        break;
                                    // "2" and "3" always overwrite tien_cn and tien_cn_nt. Other
                                    // values leave them unchanged.
                                    case "2":
                                    case "3":
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn_nt"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value);
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value);
                                        break;

                                }

                                // Only Sum_ALL runs here. UpdateTien_hang_tinh_thue is not called
                                // after an amount edit.
                                Sum_ALL();
                            }
                            break;
                        }
                    // Editing t_tien recomputes only the base-currency tax and total. The _nt
                    // columns are not touched.
                    case "t_tien": // thay doi t_thue, t_tt, tien_cn
                        {
                            // A cleared base amount is first stored as 0, which the zero check
                            // below then treats as a request to rebuild it.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value == DBNull.Value)
                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value = 0;

                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                            {
                                decimal M_TIEN, M_THUE_SUAT;
                                M_TIEN = 0;
                                M_THUE_SUAT = 0;
                                M_TIEN = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value, 0);
                                M_THUE_SUAT = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suat"].Value, 0);
                                decimal _ty_gia = 0;
                                // The rate is the header row's ty_gia. Text that does not parse as
                                // a decimal leaves _ty_gia at 0.
                                decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out _ty_gia);
                                // A zero t_tien is rebuilt from t_tien_nt times the header rate.
                                // For example, 100 at 23,000 gives 2,300,000, and M_TIEN is
                                // re-read so that the tax uses the rebuilt amount.
                                if (DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value, 0) == 0)
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value = LorlaNor.SysFunc.Round(DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value, 0) * _ty_gia, SmVcLib4.StartUpTrans.M_ROUND);
                                    // Without this re-read, the tax below would be computed on 0.
                                    M_TIEN = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value, 0);
                                }
                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value = LorlaNor.SysFunc.Round(M_TIEN * M_THUE_SUAT / 100, SmVcLib4.StartUpTrans.M_ROUND);

                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value.ToString(), 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value.ToString(), 0);

                                // This switch decides whether tien_cn follows the new base total.
                                string M_LOAI_HD = ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["loai_hd"].Value)).ToString().Trim();
                                switch (M_LOAI_HD)
                                {

                                    // As in the t_tien_nt branch, "1" updates tien_cn only when
                                    // ChkSuaTien is unchecked. Here tien_cn_nt is left as it was.
                                    case "1":
                                        if (ChkSuaTien.IsChecked == false)
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value.ToString(), 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value.ToString(), 0);
                                        break;
                                    // "2" and "3" always set tien_cn to t_tien plus t_thue.
                                    case "2":
                                    case "3":
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value.ToString(), 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value.ToString(), 0);
                                        break;

                                }

                                // Totals are rebuilt after the line's base columns change.
                                Sum_ALL();

                            }
                            break;
                        }
                    // Choosing a tax code copies its rate and tax account into the line and
                    // recomputes the tax in both currencies.
                    case "ma_thue": // thay doi thue_suat, t_thue, t_thue_nt, t_tt_nt, t_tt
                        {

                            // This branch reads the editor's autocomplete control directly and
                            // checks no editor value for null or DBNull first.
                            DalnoLio.AutoCompleteTextBox M_Ma_Thue = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor as DalnoLio.ControlHostEditor);

                            decimal M_TIEN_NT;
                            decimal _Value;
                            decimal M_TIEN;
                            M_TIEN_NT = 0;
                            M_TIEN = 0;
                            _Value = 0;
                            // Acts only when the control's trimmed text differs from its OldValue.
                            // Re-selecting the same code changes nothing.
                            if (M_Ma_Thue.OldValue.Trim() != M_Ma_Thue.Text.Trim())
                            {
                                // Without a lookup row, thue_suat and the amounts keep their old
                                // values and Sum_ALL is not called.
                                if (M_Ma_Thue.RowResult != null)
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suat"].Value = M_Ma_Thue.RowResult["thue_suat"];
                                    // Both amounts are read after thue_suat is assigned, and the
                                    // rate is read back from the cell so that the same value is
                                    // used in both currencies.
                                    M_TIEN_NT = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value, 0);
                                    M_TIEN = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value, 0);
                                    _Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suat"].Value, 0);
                                    // In base currency, the tax and total are computed once in _nt
                                    // form and mirrored to the base columns. In a foreign currency
                                    // each side is taxed from its own amount, with no exchange
                                    // rate involved.
                                    if (cbMa_nt.Text == DalnoLio.Sys.Option.M_MA_NT0)
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = LorlaNor.SysFunc.Round((M_TIEN_NT) * _Value / 100, SmVcLib4.StartUpTrans.M_ROUND_NT);
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value = LorlaNor.SysFunc.Round((M_TIEN_NT + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0)), SmVcLib4.StartUpTrans.M_ROUND_NT);

                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value;

                                    }
                                    else
                                    {
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = LorlaNor.SysFunc.Round((M_TIEN_NT * _Value) / 100, SmVcLib4.StartUpTrans.M_ROUND_NT);
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value = LorlaNor.SysFunc.Round((M_TIEN * _Value) / 100, SmVcLib4.StartUpTrans.M_ROUND);
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value = LorlaNor.SysFunc.Round((M_TIEN_NT + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0)), SmVcLib4.StartUpTrans.M_ROUND_NT);
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt"].Value = LorlaNor.SysFunc.Round((M_TIEN + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value, 0)), SmVcLib4.StartUpTrans.M_ROUND);



                                    }
                                    // For "1" the tien_cn values stay as they were. "2" and "3"
                                    // set them to amount plus tax.
                                    string M_LOAI_HD = ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["loai_hd"].Value)).ToString().Trim();
                                    switch (M_LOAI_HD)
                                    {

                                        // Leaves tien_cn and tien_cn_nt untouched for this
                                        // loai_hd.
                                        case "1":
                                            break;
                                        // Rebuilds both tien_cn values from the newly taxed
                                        // amounts.
                                        case "2":
                                        case "3":
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn_nt"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value.ToString(), 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value.ToString(), 0);
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value.ToString(), 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value.ToString(), 0);
                                            break;
                                    }


                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_thue_no"].Value = M_Ma_Thue.RowResult["tk_thue_no"];
                                    if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Index == 0)
                                        SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no"] = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_thue_no"].Value.ToString();
                                    // The tk_thue_no cell was assigned in code, so its
                                    // autocomplete control is reached through the cell presenter.
                                    var rr = CellValuePresenter.FromCell(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_thue_no"]);
                                    DalnoLio.AutoCompleteTextBox M_TK = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(((Infragistics.Windows.Editors.ValuePresenter)rr).Editor as DalnoLio.ControlHostEditor);

                                    // A lookup is run if none exists yet, and tk_cn is filled from
                                    // it only if that gives a row.
                                    if (M_TK.RowResult == null) M_TK.SearchInit();
                                    if (M_TK.RowResult != null)
                                    {

                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_cn"].Value = M_TK.RowResult["tk_cn"];
                                    }
                                    // Runs only when the tax code changed and was found.
                                    Sum_ALL();
                                }
                            }


                            break;
                        } // thay doi thue
                    // Editing t_thue_nt fills a zero from the rate, then derives the base tax and
                    // both totals.
                    case "t_thue_nt": // thay doi t_thue, t_tt_nt, t_tt

                        {
                            // A cleared foreign tax becomes 0, which the fallback below then
                            // replaces with a computed value.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value == DBNull.Value) ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = 0;

                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                            {
                                decimal _Value;
                                // The form's txtTy_gia value is the rate used to convert the
                                // foreign tax.
                                _Value = txtTy_gia.nValue;
                                // Base currency. A zero tax is rebuilt from t_tien_nt times
                                // thue_suat over 100, and the base columns copy the _nt ones.
                                // tien_cn is not updated on this path, because the loai_hd switch
                                // sits only in the foreign branch.
                                if (cbMa_nt.Text == DalnoLio.Sys.Option.M_MA_NT0)
                                {
                                    if (DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0) == 0) ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = LorlaNor.SysFunc.Round((DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value, 0) * DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suat"].Value, 0) / 100), SmVcLib4.StartUpTrans.M_ROUND_NT);
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value;
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value = LorlaNor.SysFunc.Round((DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value, 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0)), SmVcLib4.StartUpTrans.M_ROUND_NT);
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt"].Value = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value;
                                }
                                else
                                {

                                    // The same zero fallback as above, rounded with M_ROUND_NT.
                                    if (DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0) == 0) ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = LorlaNor.SysFunc.Round((DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value, 0) * DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suat"].Value, 0) / 100), SmVcLib4.StartUpTrans.M_ROUND_NT);
                                    // t_thue is replaced only when the converted value is
                                    // non-zero, so a zero rate keeps the old base tax. For
                                    // example, t_thue_nt 10 at 23,000 gives 230,000.
                                    if (DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0) * _Value != 0) ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value = LorlaNor.SysFunc.Round(DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0) * _Value, SmVcLib4.StartUpTrans.M_ROUND);
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value = LorlaNor.SysFunc.Round((DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value, 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0)), SmVcLib4.StartUpTrans.M_ROUND_NT);
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt"].Value = LorlaNor.SysFunc.Round((DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value, 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value, 0)), SmVcLib4.StartUpTrans.M_ROUND);

                                    // Only in foreign currency, "2" and "3" rebuild tien_cn and
                                    // tien_cn_nt.
                                    string M_LOAI_HD = ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["loai_hd"].Value)).ToString().Trim();
                                    switch (M_LOAI_HD)
                                    {

                                        // No tien_cn update for this value.
                                        case "1":
                                            break;
                                        // Both tien_cn values become amount plus tax in their own
                                        // currency.
                                        case "2":
                                        case "3":
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn_nt"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value.ToString(), 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value.ToString(), 0);
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value.ToString(), 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value.ToString(), 0);
                                            break;
                                    }

                                }

                                // Totals are refreshed on a real change in either currency.
                                Sum_ALL();

                            }
                            break;
                        } // thay doi thue
                    // Editing t_thue, the base tax, fills a zero from the rate, then sets the
                    // foreign tax according to loai_hd and the currency.
                    case "t_thue":
                        {
                            // A cleared tax is stored as 0 and then rebuilt by the zero check
                            // below.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value == DBNull.Value)
                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value = 0;
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.IsDataChanged)
                            {
                                decimal _Value;
                                // _Value holds the base tax that may be copied into t_thue_nt
                                // below.
                                _Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value, 0);
                                // A zero tax is rebuilt from t_tien times thue_suat over 100,
                                // rounded with M_ROUND, and _Value is refreshed to match.
                                if (DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value, 0) == 0)
                                {
                                    ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value = LorlaNor.SysFunc.Round((DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value, 0) * DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["thue_suat"].Value, 0) / 100), SmVcLib4.StartUpTrans.M_ROUND);
                                    // Keeps _Value equal to the rebuilt tax. Otherwise t_thue_nt
                                    // would receive 0.
                                    _Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value, 0);
                                }

                                // loai_hd decides how the base tax is reflected on the _nt side.
                                string M_LOAI_HD = ((((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["loai_hd"].Value)).ToString().Trim();
                                switch (M_LOAI_HD)
                                {

                                    // For "1" the base tax is copied into t_thue_nt without
                                    // conversion, whatever the currency, and t_tt_nt is recomputed
                                    // from it.
                                    case "1":
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = _Value;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value = LorlaNor.SysFunc.Round((DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value, 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0)), SmVcLib4.StartUpTrans.M_ROUND_NT);
                                        break;
                                    // "2" and "3" zero the _nt tax and total. They are refilled
                                    // from the base tax only when the currency, after trimming, is
                                    // the base currency.
                                    case "2":
                                    case "3":
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = 0;
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value = 0;
                                        // The currency text is trimmed here, unlike the
                                        // comparisons in the other branches.
                                        if (cbMa_nt.Text.Trim() == DalnoLio.Sys.Option.M_MA_NT0)
                                        {
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value = _Value;
                                            ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt_nt"].Value = LorlaNor.SysFunc.Round((DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value, 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value, 0)), SmVcLib4.StartUpTrans.M_ROUND_NT);
                                        }
                                        break;

                                }



                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tt"].Value = LorlaNor.SysFunc.Round((DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value, 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value, 0)), SmVcLib4.StartUpTrans.M_ROUND);
                                // The second pass over loai_hd runs after t_tt is set, so tien_cn
                                // uses the final values.
                                switch (M_LOAI_HD)
                                {

                                    // tien_cn is kept as it was for this value.
                                    case "1":
                                        break;
                                    // Both tien_cn values become amount plus tax.
                                    case "2":
                                    case "3":
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn_nt"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien_nt"].Value.ToString(), 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue_nt"].Value.ToString(), 0);
                                        ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tien_cn"].Value = DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_tien"].Value.ToString(), 0) + DalnoLio.Sys.Data.ToDec(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["t_thue"].Value.ToString(), 0);
                                        break;

                                }

                                // Totals follow the changed tax.
                                Sum_ALL();

                            }
                            break;
                        } // thay doi thue 
                    // Changing the tax account fills tk_cn from its lookup and keeps the header in
                    // step with the first line.
                    case "tk_thue_no":
                        {
                            // A null value returns before tk_cn or the header is touched.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value == null) return;
                            DalnoLio.AutoCompleteTextBox M_MA_TK = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor as DalnoLio.ControlHostEditor);
                            // No SearchInit is called here. tk_cn changes only when the editor
                            // already has a lookup row.
                            if (M_MA_TK.RowResult != null)
                            {
                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_cn"].Value = M_MA_TK.RowResult["tk_cn"];
                            }
                            // Only record 0 copies its account into header row 0, the same rule
                            // the ma_thue branch applies.
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Index == 0)
                                SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no"] = ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["tk_thue_no"].Value.ToString();
                            break;
                        }// Tk_thue_no
                    // A null ma_kh2 returns early. Any other value only ends the branch.
                    case "ma_kh2":
                        {
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value == null) return;
                            break;
                        }// MA_KH2
                    // Changing the payment term sets han_tt from its lookup.
                    case "ma_thck":
                        {
                            if (((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor.Value == null) return;
                            // The control is taken from the closing editor, so RowResult is the
                            // user's pick.
                            DalnoLio.AutoCompleteTextBox M_MA_THCK = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Editor as DalnoLio.ControlHostEditor);
                            // An unknown or cleared term sets han_tt to 0 instead of keeping the
                            // previous value.
                            if (M_MA_THCK.RowResult != null)
                            {
                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["han_tt"].Value = M_MA_THCK.RowResult["han_tt"];
                            }
                            else
                            {
                                ((Infragistics.Windows.DataPresenter.Events.EditModeEventArgs)(e)).Cell.Record.Cells["han_tt"].Value = 0;
                            }
                            // Neither the line recalculation nor Sum_ALL runs for this field.
                            break;
                        }// MA_THCK
                }
			}
			catch (System.Exception exc) { SmErrorLib.ErrorLog.CatchMessage(exc); } // TRY_CATCH	
		}
    }
}
