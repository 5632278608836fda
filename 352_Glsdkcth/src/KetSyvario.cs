/*
 * Runs one carry-forward step per call. Ket_syvario reads ma_chuc_nang from a task row and picks
 * the matching routine, which executes the stored procedure named in that row's store_proc column.
 * Every routine reads the year from the filter row's nam and adds one, so nam 2023 makes the
 * procedures run for 2024. Any exception thrown by a routine becomes ActionStates.Fail. A code
 * that matches no case runs nothing and still yields Success.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using LorlaNor;

using DalnoLio;

namespace Glsdkcth
{
    class KetSyvario
    {
        /// <summary>
        /// The code is trimmed before matching, so padded values still hit a case; matching is
        /// case-sensitive.
        /// </summary>
        public static ActionStates Ket_syvario(DataRow r, DataRow filter)
        {
            try
            {
                switch (r["ma_chuc_nang"].ToString().Trim())
                {
                    case "sdtk":
                        Kc_sdtk(r, filter);
                        break;

                    case "sdku":
                        Kc_sdku(r, filter);
                        break;

                    case "sdhb":
                        Kc_sdhb(r, filter);
                        break;

                    case "sdhm":
                        Kc_sdhm(r, filter);
                        break;

                    case "sdtkho":
                        Kc_sdtkho(r, filter);
                        break;

                    case "sdvv":
                        Kc_sdvv(r, filter);
                        break;

                    case "lkvv":
                        Kc_lkvv(r, filter);
                        break;

                    case "sdgdvv":
                        Kc_sdgdvv(r, filter);
                        break;

                    case "sdtd1":
                        Kc_sdtd1(r, filter);
                        break;

                    case "sdtd2":
                        Kc_sdtd2(r, filter);
                        break;

                    case "sdtd3":
                        Kc_sdtd3(r, filter);
                        break;

                }
            }
            catch (Exception ex)
            {
                // The exception detail is dropped; callers see only the Fail state.
                return ActionStates.Fail;
            }
            return ActionStates.Success;
        }

        #region "Kết chuyển số dư tài khoản"

        /// <summary>
        /// Sends one batch that calls the same procedure twice, first with 'KH' and then with 'TK'.
        /// Both calls share the next year and the previous-year and current-year profit accounts.
        /// </summary>
        private static void Kc_sdtk(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string tk_lai_nam_truoc = filter["tk_lai_nam_truoc"].ToString();
            string tk_lai_nam_nay = filter["tk_lai_nam_nay"].ToString();

            // Only the procedure name is formatted into the text; the year and the accounts go in
            // as parameters.
            string cmdText = string.Format("EXEC {0} @Year, 'KH', @Tk1, @Tk2;" +
                                           "EXEC {0} @Year, 'TK', @TK1, @Tk2;", r["store_proc"]);
            // The command carries no connection here and is handed as-is to Sql.ExcuteNonQuery,
            // which runs the whole batch in one call.
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@Tk1", SqlDbType.VarChar).Value = tk_lai_nam_truoc;
            cmd.Parameters.Add("@Tk2", SqlDbType.VarChar).Value = tk_lai_nam_nay;
            Sql.ExcuteNonQuery(cmd);
        }

        #endregion

        #region "Kết chuyển số dữ tài khoản tiền vay"

        /// <summary>
        /// Besides the year and the loan account list, passes the unit code M_ma_dvcs from the
        /// shared StartupBase.SysObj.
        /// </summary>
        private static void Kc_sdku(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string ds_tk_vay = filter["ds_tk_vay"].ToString();
            string cmdText = string.Format("EXEC {0} @Year,@Tk,@Ma_dvcs;", r["store_proc"]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = ds_tk_vay;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = DalnoLio.StartupBase.SysObj.M_ma_dvcs;
            Sql.ExcuteNonQuery(cmd);
        }
        #endregion

        #region "Kết chuyển số dữ tài khoản phải trả"

        /// <summary>
        /// ds_tk_hdb is passed whole as a single varchar parameter; no splitting of the list
        /// happens here.
        /// </summary>
        private static void Kc_sdhb(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string ds_tk_hdb = filter["ds_tk_hdb"].ToString();
            string cmdText = string.Format("EXEC {0} @Year,@Tk;", r["store_proc"]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = ds_tk_hdb;
            Sql.ExcuteNonQuery(cmd);
        }
        #endregion

        #region "Kết chuyển số dữ tài khoản phải thu"

        /// <summary>
        /// Same shape as Kc_sdhb, using the ds_tk_hdm list.
        /// </summary>
        private static void Kc_sdhm(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string ds_tk_hdm = filter["ds_tk_hdm"].ToString();
            string cmdText = string.Format("EXEC {0} @Year,@Tk;", r["store_proc"]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = ds_tk_hdm;
            Sql.ExcuteNonQuery(cmd);
        }
        #endregion

        #region "Kết chuyển số dữ tồn kho"

        /// <summary>
        /// Calls the procedure twice in one batch with literal condition strings, first for gia_ton
        /// &lt;&gt; 3 and then for gia_ton = 3.
        /// </summary>
        private static void Kc_sdtkho(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string cmdText = string.Format("EXEC {0} @Year,'gia_ton <> 3';" +
                                           "EXEC {0} @Year,'gia_ton = 3';", r["store_proc"]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            Sql.ExcuteNonQuery(cmd);
        }
        #endregion

        #region "Kết chuyển số dư vay vốn"

        /// <summary>
        /// Passes the next year plus a literal second argument embedded in the command text.
        /// </summary>
        private static void Kc_sdvv(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string cmdText = string.Format("EXEC {0} @Year, '';", r["store_proc"]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            Sql.ExcuteNonQuery(cmd);
        }

        private static void Kc_lkvv(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            // store_proc must hold two procedure names separated by ';'. With fewer parts col[1]
            // throws, and Ket_syvario reports Fail.
            string[] col = r["store_proc"].ToString().Split(';');
            // With filter nam 2023, the first procedure gets @Year 2024 and the second gets
            // @ngay_ky1 set to 1 January 2024, both in the same batch.
            string cmdText = string.Format("EXEC {0} @Year;" +
                                           "EXEC {1} '','', @ngay_ky1;", col[0], col[1]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@ngay_ky1", SqlDbType.SmallDateTime).Value = new DateTime(nam,1,1);
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Single-parameter call carrying only the next year.
        /// </summary>
        private static void Kc_sdgdvv(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string cmdText = string.Format("EXEC {0} @Year;", r["store_proc"]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            Sql.ExcuteNonQuery(cmd);
        }

        #endregion
        #region "Kết chuyển TSCĐ"

        /// <summary>
        /// The three fixed-asset routines differ only in the literal second argument, 1, 2 or 3.
        /// Each also passes the current user id from Sys.User.M_User_Id.
        /// </summary>
        private static void Kc_sdtd1(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string cmdText = string.Format("EXEC {0} @Year,1,@User_id;", r["store_proc"]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            Sql.ExcuteNonQuery(cmd);
        }
        private static void Kc_sdtd2(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string cmdText = string.Format("EXEC {0} @Year,2,@User_id;", r["store_proc"]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            Sql.ExcuteNonQuery(cmd);
        }
        private static void Kc_sdtd3(DataRow r, DataRow filter)
        {
            int nam = (int)filter["nam"] + 1;
            string cmdText = string.Format("EXEC {0} @Year,3,@User_id;", r["store_proc"]);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            Sql.ExcuteNonQuery(cmd);
        }
        #endregion
    }
}
