/*
 * Builds stored-procedure commands that report on one selected row, keyed by ma_kh or ma_vt, as
 * described by a definition row. Create binds that definition row and seeds the unit and warehouse
 * filters from system variables. The UI can then change Ma_dvcs, Ma_kho, Ngay and Limit, and each
 * setter raises PropertyChanged only on a real change. GetCommand picks a builder by the
 * definition's doi_tuong, and the builder picks procedure parameters by bao_cao and appends a
 * filter on the selected row's key. A fingerprint of each returned command is kept in Hash, so an
 * identical command is not handed out twice in a row.
 */
using DalnoLio;
using SmErrorLib;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace SmBcNhanh
{
    public class DataFilter : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fingerprint of the last command GetCommand returned. It is replaced only when a
        /// different command is handed out, so a caller can assign it another value to let the next
        /// identical request through again.
        /// </summary>
        public string Hash = string.Empty;

        /// <summary>
        /// Read for doi_tuong, bao_cao and store. It is assigned only in Create, so an instance
        /// made with new has Info null, and Baocao or GetCommand would throw a
        /// NullReferenceException.
        /// </summary>
        private DataRow Info { get; set; }

        private string _dvcs = "";

        /// <summary>
        /// Unit filter; when it is null or empty, no ma_dvcs term is added to any condition.
        /// </summary>
        public string Ma_dvcs
        {
            get
            {
                return _dvcs;
            }
            set
            {
                if (_dvcs == value) return;
                _dvcs = value;
                Notify("Ma_dvcs");
            }
        }

        private string _kho = "";

        /// <summary>
        /// Warehouse filter; only the DMVT builder reads it, so changing it has no effect on DMKH
        /// or DMNCC commands.
        /// </summary>
        public string Ma_kho
        {
            get
            {
                return _kho;
            }
            set
            {
                if (_kho == value) return;
                _kho = value;
                Notify("Ma_kho");
            }
        }

        /// <summary>
        /// Starts from DataHelper.TimeDef and is passed with bao_cao to DataHelper.GetDkNgay, which
        /// yields the start and end dates every builder uses.
        /// </summary>
        private int _ngay = DataHelper.TimeDef;

        public int Ngay
        {
            get
            {
                return _ngay;
            }
            set
            {
                if (_ngay == value) return;
                _ngay = value;
                Notify("Ngay");
            }
        }

        private int _limit = 0;

        public int Limit
        {
            get
            {
                return _limit;
            }
            set
            {
                if (_limit == value) return;
                _limit = value;
                Notify("Limit");
            }
        }

        /// <summary>
        /// Normalised the same way the builders normalise bao_cao, so it matches their case labels,
        /// e.g. " sohd11 " gives SOHD11.
        /// </summary>
        public string Baocao
        {
            get
            {
                return Info["bao_cao"].ToString().Trim().ToUpper();
            }
        }

        /// <summary>
        /// Setters call this only after their equality check, so bound clients get one event per
        /// real change and none when the same value is assigned again.
        /// </summary>
        private void Notify(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted literal in the condition
        /// strings, e.g. AB'C becomes AB''C.
        /// </summary>
        private static string Esc(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Only path that sets Info. The unit and warehouse filters are read from M_MA_DVCS and
        /// M_MA_KHO through StartupBase.SysObj, so application startup must already have
        /// initialised it. PropertyChanged raised here reaches no one, because nothing can have
        /// subscribed yet.
        /// </summary>
        public static DataFilter Create(DataRow r)
        {
            DataFilter obj = new DataFilter();
            obj.Info = r;
            obj.Ma_dvcs = StartupBase.SysObj.GetSysVar("M_MA_DVCS").ToString();
            obj.Ma_kho = StartupBase.SysObj.GetSysVar("M_MA_KHO").ToString();
            return obj;
        }

        /// <summary>
        /// Returns null in four cases: no selected row, a doi_tuong other than DMKH, DMNCC or DMVT,
        /// a bao_cao the chosen builder does not handle, or a command whose fingerprint equals
        /// Hash. A caller therefore cannot tell "unsupported" from "unchanged" by the result alone.
        /// </summary>
        public SqlCommand GetCommand(DataRowView ph)
        {
            if (ph == null)
                return null;

            // Trimmed and upper-cased, so values that differ only in spacing or case pick the same
            // builder.
            var doiTuong = Info["doi_tuong"].ToString().Trim().ToUpper();

            SqlCommand sqlCmd = null;

            switch (doiTuong)
            {
                case "DMKH":
                    sqlCmd = GetDmkhCmd(ph);
                    break;
                case "DMNCC":
                    sqlCmd = GetDmnccCmd(ph);
                    break;
                case "DMVT":
                    sqlCmd = GetDmvtCmd(ph);
                    break;
                default:
                    return null;
            }

            if (sqlCmd == null) return null;

            // The MD5 is taken over the string SysObj.SqlString produces for the command, not over
            // the SqlCommand object itself.
            var sMd5 = StartupBase.SysObj.SqlString(sqlCmd);
            var hash = Sys.Data.GetMd5Hash(sMd5);

            // Same fingerprint as the last handed-out command: null signals nothing new to run,
            // and Hash stays unchanged.
            if (hash == Hash) return null;

            Hash = hash;

            return sqlCmd;
        }

        /// <summary>
        /// Builds the command for a DMKH definition. The procedure name comes from store, and every
        /// case filters on the selected row's ma_kh and, when set, Ma_dvcs.
        /// </summary>
        private SqlCommand GetDmkhCmd(DataRowView ph)
        {
            var baocao = Info["bao_cao"].ToString().Trim().ToUpper();
            var store = Info["store"].ToString().Trim();

            SqlCommand cmd = new SqlCommand(store);
            var (dkNgay1, dkNgay2) = DataHelper.GetDkNgay(baocao, Ngay);

            var sCondition = "";
            // Key filter appended to each condition; a DBNull key becomes an empty string, because
            // its ToString is empty.
            var sConditionPs = $" AND ma_kh = '{Esc(ph["ma_kh"].ToString().Trim())}'";

            switch (baocao)
            {
                case "ELDELOR1_2":
                    // This condition refers to columns through alias a, so both the key term and
                    // the unit term carry the prefix.
                    sConditionPs = $" AND a.ma_kh = '{Esc(ph["ma_kh"].ToString().Trim())}'";
                    // Dates enter the condition as yyyyMMdd literals, here as an inclusive range
                    // on a.ngay_ct.
                    sCondition = $"a.ngay_ct >= '{dkNgay1:yyyyMMdd}' and a.ngay_ct <= '{dkNgay2:yyyyMMdd}'";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND a.ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = sCondition;
                    break;

                case "SOHD11":
                    // With Ma_dvcs X1 and ma_kh K01, this becomes (han_gh IS NULL OR han_gh <=
                    // 'end') AND ma_dvcs = 'X1' AND ma_kh = 'K01', where end is the second date as
                    // yyyyMMdd.
                    sCondition = $"(han_gh IS NULL OR han_gh <= '{dkNgay2:yyyyMMdd}')";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    // This procedure takes the range as yyyyMMdd strings rather than as date-typed
                    // parameters.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = sCondition;
                    break;

                case "COHDTH43":
                    sCondition = $"(han_gh IS NULL OR han_gh <= '{dkNgay2:yyyyMMdd}')";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The same range fills both the hd and ct date pairs; @filter, @ps_ck and the
                    // two group lists are fixed constants for this report.
                    cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = sCondition;
                    cmd.Parameters.Add("@filter", SqlDbType.VarChar).Value = $" 1=1";
                    cmd.Parameters.Add("@ps_ck", SqlDbType.VarChar).Value = $"1";
                    cmd.Parameters.Add("@InGroup", SqlDbType.VarChar).Value = $"ma_hd,ma_vt";
                    cmd.Parameters.Add("@OutGroup", SqlDbType.VarChar).Value = $"ma_kh,ma_kho,ma_vv";
                    break;

                case "ARTTBK1":
                    // 1=1 gives the AND-joined terms a leading predicate, so the string stays well
                    // formed when Ma_dvcs is empty, e.g. 1=1 AND ma_kh = 'K01'.
                    sCondition = $"1=1";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Here the dates go as SmallDateTime values, and the end date also fills
                    // @Ngay_ct2_ptt.
                    cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = dkNgay1;
                    cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = dkNgay2;
                    cmd.Parameters.Add("@Ngay_ct2_ptt", SqlDbType.SmallDateTime).Value = dkNgay2;
                    cmd.Parameters.Add("@In_tt", SqlDbType.VarChar).Value = $"0";
                    // Sent as is; it stays 0 unless the UI changes it.
                    cmd.Parameters.Add("@Limit", SqlDbType.Int).Value = Limit;
                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = sCondition;
                    break;

                case "ARTTBK2":
                    // Restricted to ma_nt VND, and @Kieu_xem 1 is sent where ARTTBK1 sends @Limit.
                    sCondition = $"ma_nt = 'VND'";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = dkNgay1;
                    cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = dkNgay2;
                    cmd.Parameters.Add("@Ngay_ct2_ptt", SqlDbType.SmallDateTime).Value = dkNgay2;
                    cmd.Parameters.Add("@In_tt", SqlDbType.VarChar).Value = $"0";
                    cmd.Parameters.Add("@Kieu_xem", SqlDbType.Int).Value = 1;
                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = sCondition;
                    break;

                default:
                    // Any bao_cao not listed yields no command, which GetCommand passes on as
                    // null.
                    return null;
            }

            return cmd;
        }

        /// <summary>
        /// Builds commands for DMNCC definitions on the same pattern as GetDmkhCmd. The selected
        /// row is still read and filtered through its ma_kh column, and Ma_kho is not used.
        /// </summary>
        private SqlCommand GetDmnccCmd(DataRowView ph)
        {
            var baocao = Info["bao_cao"].ToString().Trim().ToUpper();
            var store = Info["store"].ToString().Trim();

            SqlCommand cmd = new SqlCommand(store);
            var (dkNgay1, dkNgay2) = DataHelper.GetDkNgay(baocao, Ngay);
            var sCondition = "";
            var sConditionPs = $" AND ma_kh = '{Esc(ph["ma_kh"].ToString().Trim())}'";

            switch (baocao)
            {
                case "POBK1_2":
                    // Unlike most cases, this condition starts with " AND" and has no leading
                    // predicate. With Ma_dvcs empty it is only the key term, e.g. " AND ma_kh =
                    // 'K01'".
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition = " AND a.ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    // DataHelper.POBK1_DSTK is sent unchanged as the @LstMa_nx list.
                    cmd.Parameters.Add("@LstMa_nx", SqlDbType.VarChar).Value = DataHelper.POBK1_DSTK;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = sCondition;
                    break;

                case "POBKHDM":
                    // Adds ma_nt = 'VND' to the han_gh term before the unit and key terms.
                    sCondition = $"(han_gh IS NULL OR han_gh <= '{dkNgay2:yyyyMMdd}') and ma_nt = 'VND'";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = sCondition;
                    break;

                case "COHDMTH43":
                    sCondition = $"(han_gh IS NULL OR han_gh <= '{dkNgay2:yyyyMMdd}')";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = sCondition;
                    cmd.Parameters.Add("@filter", SqlDbType.VarChar).Value = $" 1=1";
                    cmd.Parameters.Add("@ps_ck", SqlDbType.VarChar).Value = $"1";
                    // Unlike COHDTH43, the inner grouping list starts with ma_hdm.
                    cmd.Parameters.Add("@InGroup", SqlDbType.VarChar).Value = $"ma_hdm,ma_vt";
                    cmd.Parameters.Add("@OutGroup", SqlDbType.VarChar).Value = $"ma_kh,ma_kho,ma_vv";
                    break;

                case "APTTBK1":
                    sCondition = $"1=1";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = dkNgay1;
                    cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = dkNgay2;
                    cmd.Parameters.Add("@Ngay_ct2_ptt", SqlDbType.SmallDateTime).Value = dkNgay2;
                    cmd.Parameters.Add("@In_tt", SqlDbType.VarChar).Value = $"0";
                    // As in ARTTBK1, Limit is sent only in this case of the method.
                    cmd.Parameters.Add("@Limit", SqlDbType.Int).Value = Limit;
                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = sCondition;
                    break;

                case "APTTBK2":
                    sCondition = $"ma_nt = 'VND'";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = dkNgay1;
                    cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = dkNgay2;
                    cmd.Parameters.Add("@Ngay_ct2_ptt", SqlDbType.SmallDateTime).Value = dkNgay2;
                    cmd.Parameters.Add("@In_tt", SqlDbType.VarChar).Value = $"0";
                    cmd.Parameters.Add("@Kieu_xem", SqlDbType.Int).Value = 1;
                    cmd.Parameters.Add("@cKey", SqlDbType.NVarChar).Value = sCondition;
                    break;

                default:
                    return null;
            }

            return cmd;
        }

        /// <summary>
        /// Builds commands for DMVT definitions. The key filter is on ma_vt, and, unlike the other
        /// builders, a non-empty Ma_kho adds a Ma_kho term.
        /// </summary>
        private SqlCommand GetDmvtCmd(DataRowView ph)
        {
            var baocao = Info["bao_cao"].ToString().Trim().ToUpper();
            var store = Info["store"].ToString().Trim();

            SqlCommand cmd = new SqlCommand(store);
            var (dkNgay1, dkNgay2) = DataHelper.GetDkNgay(baocao, Ngay);
            var sCondition = "";
            var sConditionInv = "";
            var sConditionPs = $" AND ma_vt = '{Esc(ph["ma_vt"].ToString().Trim())}'";

            switch (baocao)
            {
                case "SOHD11":
                    sCondition = $"(han_gh IS NULL OR han_gh <= '{dkNgay2:yyyyMMdd}')";
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    if (!string.IsNullOrEmpty(Ma_kho)) sCondition += " AND Ma_kho = '" + Esc(Ma_kho.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = sCondition;
                    break;

                case "COHDTH43":
                    sCondition = $"(han_gh IS NULL OR han_gh <= '{dkNgay2:yyyyMMdd}')";
                    sCondition += sConditionPs;
                    // @filter gets its own condition with the ma_vt key and, when set, the
                    // warehouse, but never the unit term. 1 = 1 keeps it well formed, e.g. " 1 = 1
                    // AND ma_vt = 'V01' AND Ma_kho = 'K1'".
                    sConditionInv = $" 1 = 1 " + sConditionPs;
                    // Here the unit term follows the key term, which changes only the order in the
                    // string; the AND-joined terms select the same rows.
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    if (!string.IsNullOrEmpty(Ma_kho))
                    {
                        sCondition += " AND Ma_kho = '" + Esc(Ma_kho.Trim()) + "'";
                        sConditionInv += " AND Ma_kho = '" + Esc(Ma_kho.Trim()) + "'";
                    }

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = sCondition;
                    // Unlike the DMKH case, @filter carries the item and warehouse terms instead
                    // of a constant 1=1.
                    cmd.Parameters.Add("@filter", SqlDbType.VarChar).Value = sConditionInv;
                    cmd.Parameters.Add("@ps_ck", SqlDbType.VarChar).Value = $"1";
                    cmd.Parameters.Add("@InGroup", SqlDbType.VarChar).Value = $"ma_hd,ma_vt";
                    cmd.Parameters.Add("@OutGroup", SqlDbType.VarChar).Value = $"ma_kh,ma_kho,ma_vv";
                    break;

                case "POBKHDM":
                    sCondition = $"(han_gh IS NULL OR han_gh <= '{dkNgay2:yyyyMMdd}') and ma_nt = 'VND'";
                    sCondition += sConditionPs;
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    if (!string.IsNullOrEmpty(Ma_kho)) sCondition += " AND Ma_kho = '" + Esc(Ma_kho.Trim()) + "'";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = sCondition;
                    break;

                case "COHDMTH43":
                    sCondition = $"(han_gh IS NULL OR han_gh <= '{dkNgay2:yyyyMMdd}')";
                    sCondition += sConditionPs;
                    sConditionInv = $" 1 = 1 " + sConditionPs;
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition += " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    if (!string.IsNullOrEmpty(Ma_kho))
                    {
                        sCondition += " AND Ma_kho = '" + Esc(Ma_kho.Trim()) + "'";
                        sConditionInv += " AND Ma_kho = '" + Esc(Ma_kho.Trim()) + "'";
                    }
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@hdDenNg", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = sCondition;
                    cmd.Parameters.Add("@filter", SqlDbType.VarChar).Value = sConditionInv;
                    cmd.Parameters.Add("@ps_ck", SqlDbType.VarChar).Value = $"1";
                    cmd.Parameters.Add("@InGroup", SqlDbType.VarChar).Value = $"ma_hdm,ma_vt";
                    cmd.Parameters.Add("@OutGroup", SqlDbType.VarChar).Value = $"ma_kh,ma_kho,ma_vv";
                    break;

                case "INBK1N_2":
                    // As in POBK1_2, the condition is a fragment beginning with " AND". With both
                    // Ma_dvcs and Ma_kho empty, it is just the ma_vt term.
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition = " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    if (!string.IsNullOrEmpty(Ma_kho)) sCondition += " AND Ma_kho = '" + Esc(Ma_kho.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = sCondition;
                    break;

                // Built the same way as INBK1N_2; only the case label differs, and the procedure
                // name still comes from store.
                case "INBK1X_2":
                    if (!string.IsNullOrEmpty(Ma_dvcs)) sCondition = " AND ma_dvcs = '" + Esc(Ma_dvcs.Trim()) + "'";
                    if (!string.IsNullOrEmpty(Ma_kho)) sCondition += " AND Ma_kho = '" + Esc(Ma_kho.Trim()) + "'";
                    sCondition += sConditionPs;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = $"{dkNgay1:yyyyMMdd}";
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = $"{dkNgay2:yyyyMMdd}";
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = sCondition;
                    break;

                default:
                    return null;
            }

            return cmd;
        }
    }
}
