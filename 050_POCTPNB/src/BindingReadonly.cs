/*
 * WPF binding converters that decide whether fields on the voucher form are locked.
 * BindingReadonly takes a converter parameter of the form "GROUP;field", for example "CT;tk_vt",
 * and reads the multi-binding values in the slot order that field expects. It returns true to lock
 * the control and false to let the user edit it. Along the way it reads shared state:
 * FrmPoctpnb.IsInEditMode, FormTrans.VcData.DacoPNC, the first row of StartUpTrans.DsTrans, and
 * the StartUp helper checks. BindingTextStatus turns a boolean into one of two caption strings.
 * TaiKhoanKhuTrung hands a trimmed account string to StartUp.IsTkKt. Every ConvertBack throws, so
 * all three converters only work with one-way bindings.
 */
#region USING
using SmVcLib4;
#endregion USING
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using LorlaNor;
using DalnoLio;
using System.Linq;

namespace POCTPNB
{
    #region "Valid"
    /// <summary>
    /// Gan readonly cho cac control
    /// </summary>
    public class BindingReadonly : IMultiValueConverter
    {
        /// <summary>
        /// Returns a boxed bool where true means read-only. A case that breaks out of its inner
        /// switch, and any group or field not listed, reaches the final return true, so locking is
        /// the default. Each case indexes values by position, so the multi-binding for a field must
        /// supply at least as many values as the highest index that case reads.
        /// </summary>
        public Object Convert(object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // Locks every field when IsInEditMode is null or false, or when values is null. The
            // per-field rules below only run while the form is in edit mode.
            if (!((FrmPoctpnb.IsInEditMode != null) && (FrmPoctpnb.IsInEditMode.Value)) || (values == null)) return true;
            // The parameter must hold at least one ';' because strParam[1] is read on the next
            // line. "CT;tk_vt" gives group "CT" and MaskedName "tk_vt". Only the outer whitespace
            // is trimmed, so both parts must match the case labels exactly.
            string[] strParam = parameter.ToString().Trim().Split(';');
            string MaskedName = strParam[1];

            // The group is upper-cased before matching, so "ct" also reaches "CT". The field names
            // in the inner switches are compared case-sensitively.
            switch ((strParam[0].ToUpper()))
            {
                case "PH":
                    bool bHeaderReadOnly = false;
                    // values[0] is the header flag. Text other than a boolean string fails
                    // TryParse and leaves the flag false, which locks both header fields.
                    bool.TryParse(values[0].ToString(), out bHeaderReadOnly);
                    switch (strParam[1])
                    {
                        case "ong_ba":

                            //gan readonly mac dinh cua control
                            //băt data trigger cua control doituongthukhac_IsChecked
                            bool bIsChecked = false;
                            // ong_ba is editable only when both the header flag values[0] and the
                            // checkbox value values[1] parse as true. Any other combination locks
                            // it.
                            bool.TryParse(values[1].ToString(), out bIsChecked);
                            //bat data trigger mode == edit
                            if ((bHeaderReadOnly) && (bIsChecked))
                                return false;
                            return true;
                        // ngay_lct is editable only when the header flag is true and
                        // StartUpTrans.M_ngay_lct equals "1". Any other PH field breaks to the
                        // default lock.
                        case "ngay_lct":
                            //ngay lct thi kh cho sửa về trưoc
                            if (bHeaderReadOnly && StartUpTrans.M_ngay_lct.Equals("1"))
                                return false;
                            return true;
                    }
                    break;

                case "CT":
                    switch (strParam[1])
                    {
                        #region "tk_vt"
                        case "tk_vt":
                            //kiem tra tk co trong ctmenu hay kho
                            string strTK = values[2].ToString().Trim();
                            // values[2] is the account. When StartUp.IsReadOnlyByType reports it
                            // as read-only for this field, the field stays locked before the other
                            // tests run.
                            if (StartUp.IsReadOnlyByType(MaskedName, strTK)) return true;

                            #region //kiem tra mat hang tra lai = 71
                            decimal iAttack = 0;
                            decimal.TryParse(values[0].ToString(), out iAttack);
                            bool bkt = false;
                            bool.TryParse(values[1].ToString(), out bkt);

                            // Editable only when values[1] parses as true and either values[0]
                            // parses to 1, or the account is "71" and values[3] is empty. For
                            // example {0, True, "71", ""} unlocks, while {0, True, "72", ""} and
                            // {1, False, "71", ""} lock.
                            if (((iAttack == 1) || (strTK == "71" && values[3].ToString().Trim().Equals(""))) && bkt)
                                return false;

                            return true;
                        #endregion
                        #endregion

                        #region "2DVT"
                        // This DacoPNC guard recurs in most fields below: when it is set, the
                        // field is locked before any binding value is read.
                        case "2DVT":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            //bloc2dvt && mavt =1 lock2dvt
                            if ((values[0] != DependencyProperty.UnsetValue) && (!(values[1] == DependencyProperty.UnsetValue)))
                            {
                                bool bm_bloc2dvt = false;
                                bool.TryParse(values[0].ToString(), out bm_bloc2dvt);
                                bool bKtra_2Dvt = false;
                                bool.TryParse(values[1].ToString(), out bKtra_2Dvt);
                                // When the flag in values[0] is false, the field locks without the
                                // account check.
                                if (!bm_bloc2dvt) return true;

                                //kiem tra kho tk
                                string strKey = values[2].ToString().Trim();
                                if (StartUp.IsReadOnlyByType(MaskedName, strKey)) return true;

                                #region //kiem tra NK
                                string strMa_Vt = values[3].ToString().Trim();
                                string sNk = values[4].ToString().Trim();
                                // Once the account check in values[2] passes, the field is
                                // editable only when values[1] is true and values[4] is non-empty
                                // after trimming.
                                if (bKtra_2Dvt && (sNk != ""))
                                    return false;

                                return true;
                                #endregion
                            }
                            break;
                        #endregion

                        #region "gia_nt0"
                        case "gia_nt0":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            //check tai khoan quang cao
                            if (StartUp.IsReadOnlyByType(MaskedName, values[2].ToString().Trim())) return true;
                            decimal phi = 0;
                            decimal.TryParse(values[0].ToString(), out phi);
                            // gia_nt0 unlocks only for a non-zero values[0]. Empty or unparseable
                            // text stays 0 and keeps the field locked.
                            if (phi != 0) return false;
                            return true;
                        #endregion
                        #region "tien_nt0"
                        //theo dung noi dung sd cts thi tien_nt0 sua theo ck_phi
                        case "tien_nt0":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            //kiem tra tk
                            if (StartUp.IsReadOnlyByType(MaskedName, values[4].ToString().Trim())) return true;
                            decimal gia_nt0 = 0, so_luong = 0;
                            bool bBloc2duoc_tien = false;
                            bool.TryParse(values[2].ToString(), out bBloc2duoc_tien);
                            decimal.TryParse(values[0].ToString(), out gia_nt0);
                            decimal.TryParse(values[1].ToString(), out so_luong);
                            // Editable when the price is 0, when price × quantity is 0, or when
                            // the flag in values[2] is true. For example price 10 with quantity 0
                            // gives 0 and unlocks, while price 10, quantity 5 and flag false gives
                            // 50 and locks.
                            if (((gia_nt0 == 0) || (gia_nt0 * so_luong == 0)) || bBloc2duoc_tien)
                                return false; //allow fill
                            return true; //lock

                        #endregion
                        #region "gia0"
                        case "gia0":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            //check tai khoan quang cao
                            if (StartUp.IsReadOnlyByType(MaskedName, values[4].ToString().Trim())) return true;
                            decimal gia0 = 0, so_luong0 = 0, ty_gia = 0;
                            bool bBloc2 = false;
                            bool.TryParse(values[2].ToString(), out bBloc2);
                            decimal.TryParse(values[0].ToString(), out gia0);
                            decimal.TryParse(values[1].ToString(), out so_luong0);
                            // ty_gia comes from the first row of the default view of
                            // DsTrans.Tables[0]. That view must hold at least one row. The gia1,
                            // tien0, tien1, nk and db cases read the same cell.
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                            // Editable only when gia0 is non-zero and either quantity × rate is 0
                            // or the flag in values[2] is set. For example gia0 5, quantity 2 and
                            // rate 0 unlocks, while gia0 0 always locks here.
                            if ((gia0 != 0) && ((so_luong0 * ty_gia == 0) || bBloc2))
                                return false; //allow fill
                            return true;
                        #endregion
                        #region "gia1"
                        case "gia1":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            //check tai khoan quang cao
                            if (StartUp.IsReadOnlyByType(MaskedName, values[4].ToString().Trim())) return true;
                            decimal gia1 = 0, ma_vt1 = 0, ty_gia1 = 0;
                            bool bBloc3 = false;
                            bool.TryParse(values[2].ToString(), out bBloc3);
                            decimal.TryParse(values[0].ToString(), out gia1);
                            decimal.TryParse(values[1].ToString(), out ma_vt1);
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia1);
                            int type1 = 0;
                            // values[5] selects the rule. Only type 1 can unlock, and then only
                            // when gia1 is non-zero or the flag in values[2] is true. Every other
                            // type falls to the lock.
                            int.TryParse(values[5].ToString(), out type1);
                            if (type1 == 1)
                            {
                                    if (gia1 != 0 || bBloc3)
                                    return false; //allow fill
                            }                         
                            return true;
                        #endregion
                        #region "tien0"
                        case "tien0":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            //kiem tra tk
                            if (StartUp.IsReadOnlyByType(MaskedName, values[3].ToString().Trim())) return true;
                            decimal gia_nt2 = 0, so_luong1 = 0;
                            bool bBloc21 = false;
                            decimal.TryParse(values[0].ToString(), out gia_nt2);
                            bool.TryParse(values[1].ToString(), out bBloc21);
                            // so_luong1 receives the ty_gia cell, so the product tested below is
                            // the value in values[0] times the exchange rate.
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out so_luong1);
                            // Editable when the flag in values[1] is true or values[0] × rate is
                            // 0. For example rate 0 unlocks regardless of the amount.
                            if (bBloc21 || (gia_nt2 * so_luong1 == 0))
                                return false; //allow fill
                            return true; //lock
                        #endregion
                        #region "tien1"
                        case "tien1":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            //kiem tra tk
                            if (StartUp.IsReadOnlyByType(MaskedName, values[3].ToString().Trim())) return true;
                            decimal gia_nt3 = 0, so_luong2 = 0;
                            bool bBloc31 = false;
                            decimal.TryParse(values[0].ToString(), out gia_nt3);
                            bool.TryParse(values[1].ToString(), out bBloc31);
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out so_luong2);

                            // An unresolved values[4] unlocks tien1 before the amount test.
                            if (values[4] == DependencyProperty.UnsetValue) return false;

                            // Same rule as tien0: unlock on the flag in values[1] or a zero
                            // product of values[0] and the rate. The account here sits in
                            // values[3].
                            if (bBloc31 || (gia_nt3 * so_luong2 == 0))
                                return false; //allow fill
                            return true; //lock

                        #endregion

                        #region "nk"
                        case "nk":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            
                            decimal tien_nt0 = 0, ty_gia4 = 0;
                            bool bBloc41 = false;
                            decimal.TryParse(values[0].ToString(), out tien_nt0);
                            bool.TryParse(values[1].ToString(), out bBloc41);
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia4);
                            // nk skips the account check. It unlocks on the flag in values[1] or
                            // when values[0] × rate is 0, for example 100 × 0 = 0.
                            if (bBloc41 || (tien_nt0 * ty_gia4 == 0))
                                return false; //allow fill
                            return true; //lock

                        #endregion
                        
                        #region "db"
                        case "db":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            decimal tien_nt06 = 0, ty_gia6 = 0;
                            bool bBloc61 = false;
                            decimal.TryParse(values[0].ToString(), out tien_nt06);
                            bool.TryParse(values[1].ToString(), out bBloc61);

                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia6);

                            // db uses the same unlock rule as nk: the flag in values[1], or a zero
                            // product of values[0] and the exchange rate.
                            if (bBloc61 || (tien_nt06 * ty_gia6 == 0))
                                return false; //allow fill
                            return true; //lock

                        #endregion
                        #region "ma_vt"
                        case "ma_vt":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            //*** Check vật tư 2dvt và theo lô
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                var check2dvt = false;
                                bool.TryParse(values[0].ToString(), out check2dvt);

                                // The result is the negation of values[0], so a true flag makes
                                // ma_vt editable. An unresolved values[0] breaks to the default
                                // lock.
                                return !check2dvt;
                            }

                            break;
                        #endregion

                        #region "ma_kho_i"
                        case "ma_kho_i":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;

                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                var check2dvt = false;
                                bool.TryParse(values[0].ToString(), out check2dvt);
                                // The account check reads values[2]. A false flag in values[0]
                                // passes this check and then breaks to the default lock.
                                if (StartUp.IsReadOnlyByType(MaskedName, values[2].ToString().Trim())) return true;
                                if (check2dvt)
                                {
                                    var ma_dvcs = "";
                                    if (values[1] != DependencyProperty.UnsetValue) ma_dvcs = values[1].ToString().Trim();
                                        // With the flag set, the field is locked only when
                                        // values[1] trims to "1". An unresolved values[1] leaves
                                        // the code empty, which unlocks the field.
                                        return ma_dvcs == "1";
                                }
                            }
                            break;
                        #endregion

                        #region "ten_vt"
                        // ten_vt has no DacoPNC guard. A false or unresolved flag in values[0]
                        // locks it.
                        case "ten_vt":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                var check2dvt = false;
                                bool.TryParse(values[0].ToString(), out check2dvt);

                                if (!check2dvt) return true;

                                var oldMa_vt = values[1].ToString().Trim();
                                var newMa_vt = values[2].ToString().Trim();

                                // With the flag set, the result comes entirely from
                                // StartUp.IsReadOnlyItemName, using the trimmed old and new item
                                // codes in values[1] and values[2].
                                return StartUp.IsReadOnlyItemName(oldMa_vt, newMa_vt);
                            }
                            break;
                        #endregion

                        #region "so_luong"
                        case "so_luong":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                var check2dvt = false;
                                bool.TryParse(values[0].ToString(), out check2dvt);

                                if (!check2dvt) return true;

                                // With the flag set, so_luong is locked exactly when
                                // StartUp.IsReadOnlyByType says so for the account in values[1].
                                return StartUp.IsReadOnlyByType(MaskedName, values[1].ToString().Trim());
                            }
                            break;
                        #endregion
                        #region "sua_gia"
                        case "sua_gia":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                var bsua_gia = false;
                                bool.TryParse(values[0].ToString(), out bsua_gia);

                                // sua_gia is editable exactly when values[0] parses as true. An
                                // unresolved value breaks to the lock.
                                if (!bsua_gia) return true;
                                return false;
                            }
                            break;
                        #endregion

                        #region "tl_ck, ck*"
                        case "tl_ck":
                        case "ck_nt":
                        case "ck":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            // Locks if any resolved value is false. UnsetValue entries are
                            // skipped. Every resolved entry must be a boxed bool, because the cast
                            // throws for any other type. For example {True, UnsetValue} unlocks,
                            // {True, False} locks, and an empty array unlocks.
                            bool isReadOnly = values.Any(x => x != DependencyProperty.UnsetValue && !(bool)x);
                            return isReadOnly ? true : false;


                        #endregion

                        #region "thue_bvmt"
                        case "thue_bvmt":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            //thu bao ve moi truong 
                            return !(values[1].ToString().Trim() == "1");


                        #endregion

                        #region "tk_thue_bvmt"
                        case "tk_thue_bvmt":
                            // Same test as thue_bvmt, but without the DacoPNC guard.
                            return !(values[1].ToString().Trim() == "1");
                        #endregion
                    }
                    break;

                    #region "CP"
                case "CP":
                    switch (strParam[1])
                    {
                        #region "PTHQ"
                        case "pthq":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            decimal CPTG = 0;
                            bool bH2 = false;
                            decimal.TryParse(values[0].ToString(), out CPTG);
                            bool.TryParse(values[1].ToString(), out bH2);
                            // pthq unlocks when the flag in values[1] is true or values[0] parses
                            // to 0. An unparseable values[0] counts as 0 and therefore unlocks.
                            if (bH2 || (CPTG == 0)) return false;
                            return true;

                            #endregion
                    }break;
                    #endregion 

                    #region "GT"
                case "GT":
                    switch (strParam[1])
                    {

                        #region "ma_ms"
                        case "ma_ms":
                            decimal kh = 0;
                            //mskh
                            decimal.TryParse(values[0].ToString(), out kh);
                            // ma_ms locks when values[0] parses to 1 and is editable otherwise.
                            if (kh == 1) return true;
                            return false;
                        #endregion

                        #region "ma_kh"
                        case "ma_kh":
                            decimal ct = 0;
                            //mskh
                            decimal.TryParse(values[0].ToString(), out ct);
                            // ma_kh is the inverse of ma_ms. It unlocks only for 1; any other
                            // value breaks to the default lock.
                            if (ct == 1) return false;
                            break;
                        #endregion

                        #region ten_kh
                        case "ten_kh":
                            // An unresolved values[2] keeps ten_kh editable. A resolved value
                            // locks it only when it is non-empty after trimming.
                            if (values[2] == DependencyProperty.UnsetValue) return false;

                            var tenKh = string.Empty;
                            tenKh = values[2].ToString().Trim();

                            if (string.IsNullOrEmpty(tenKh)) return false;
                            return true;
                        #endregion

                        #region dia_chi
                        case "dia_chi":
                            if (values[2] == DependencyProperty.UnsetValue) return false;

                            var diaChi = string.Empty;
                            var tenKh1 = string.Empty;
                            diaChi = values[2].ToString().Trim();
                            tenKh1 = values[0].ToString().Trim();

                            // Locks only when both the address in values[2] and the name in
                            // values[0] are non-empty after trimming. values[0] is not checked for
                            // UnsetValue here.
                            if (string.IsNullOrEmpty(tenKh1) || string.IsNullOrEmpty(diaChi)) return false;
                            return true;
                        #endregion

                        #region "tax"
                        case "ma_so_thue":
                            var doanh_nghiep = values[0].ToString().Trim();
                            // ma_so_thue locks only when values[0] trims to "1".
                            if (doanh_nghiep != "1") return false;
                            return true;
                        #endregion


                        #region "tr_gia_nt"
                        case "t_tien_nt":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            var lockPhan_thap_phan = values[0].ToString().Trim();
                            // ma_nt is read from the same first row of DsTrans.Tables[0] as
                            // ty_gia.
                            var ma_ntTi = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim(); //ma_nt=0
                            // "1" unlocks the field. "2" or "3" unlock it only when ma_nt equals
                            // Sys.Option.M_MA_NT0. For example "2" with a matching currency is
                            // editable, "2" with another currency is locked, and "0" is locked.
                            if (lockPhan_thap_phan != "1")
                            {
                                //tien_nt2=1 va ma_nt=0
                                if ((lockPhan_thap_phan.Equals("2") || lockPhan_thap_phan.Equals("3")) && (DalnoLio.Sys.Option.M_MA_NT0.Equals(ma_ntTi))) return false;
                                return true;
                            }
                            return false;
                        #endregion

                        #region t_tien
                        case "t_tien":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            // t_tien has no binding test: it is editable unless DacoPNC is set.
                            return false;
                        #endregion

                        #region ma_thue
                        case "ma_thue":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            var lockTheThue = values[0].ToString().Trim();
                            // ma_thue, t_thue_nt and t_thue share one rule: they lock only when
                            // values[0] trims to "1", after the DacoPNC guard.
                            if (lockTheThue != "1") return false;
                            return true;


                        #endregion

                        #region "thue_nt"
                        case "t_thue_nt":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            var lockThue_nt = values[0].ToString().Trim();
                            if (lockThue_nt != "1") return false;
                            return true;
                        #endregion

                        #region "thue"
                        case "t_thue":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            var lockThue = values[0].ToString().Trim();
                            if (lockThue != "1") return false;
                            return true;
                        #endregion

                        #region "tk_thue"
                        case "tk_thue":
                            var locktk_thue = values[0].ToString().Trim();
                            // tk_thue uses the same "1" means locked rule, but without the DacoPNC
                            // guard.
                            if (locktk_thue != "1") return false;
                            return true;
                        #endregion

                        #region "link_tracuu"
                        case "ma_tracuu":
                        case "link_tracuu":
                            bool isUdc = false;
                            bool.TryParse(values[0].ToString().Trim(), out isUdc);
                            // Both lookup fields are editable when values[0] parses as true and
                            // locked otherwise.
                            if (isUdc) return false;
                            return true;
                           #endregion
                    }
                    break;
                    #endregion

                #region "PBCK"
                // PBCK switches on MaskedName, which is strParam[1], so "PBCK;ck" reaches the ck
                // case.
                case "PBCK":
                    //trong node PBCK.tl_ck=>>strparam[1]=tl_ck
                    switch (MaskedName)
                    {
                        #region "tl_ck, ck*"
                        case "tl_ck":
                        case "ck_nt":
                        case "ck":
                            if (SmVcLib4.FormTrans.VcData.DacoPNC) return true;
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                // The account for the discount field is taken from values[1].
                                if (StartUp.IsReadOnlyByType(MaskedName, values[1].ToString().Trim())) return true;

                                var tlck1 = false;
                                bool.TryParse(values[0].ToString(), out tlck1);
                                // When the account check passes, the discount field is editable
                                // only if values[0] parses as true. An unresolved values[0] breaks
                                // to the default lock.
                                if (!tlck1) return true;
                                return false;
                            }
                            break;

                            #endregion
                    }
                    break;
                    #endregion
            }

            // Every path that breaks out of the switch lands here and locks the control.
            return true;

        }

        /// <summary>
        /// Conversion back to the source is not supported, so the multi-binding must be one-way.
        /// </summary>
        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion

    #region "TextStatus"
    /// <summary>
    /// Converts a boolean into a caption: true gives "Xử lý" and false gives "Trạng thái".
    /// </summary>
    public class BindingTextStatus : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value is cast directly to bool, so a null or non-boolean value throws instead of
            // choosing a caption.
            if ((bool)value) return "Xử lý";
            return "Trạng thái";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
    #endregion

    #region "Tài khoản hàng gửi Bán"
    /// <summary>
    /// Returns whatever StartUp.IsTkKt gives for the bound account text. A null value throws at
    /// ToString before the call. ConvertBack throws, so the binding must be one-way.
    /// </summary>
    class TaiKhoanKhuTrung : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return StartUp.IsTkKt(value.ToString().Trim());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    } 
    #endregion
}
