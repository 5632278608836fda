/*
 * Turns SQL Server error numbers into display text taken from the sys_errmsg table. Both public
 * GetMessage overloads check the shared static SysEnv.Lan first: when it is empty they return the
 * raw or default text, otherwise the nested Errors class resolves the number. Errors loads every
 * row into a static list of Msg structs on first use and reuses that list on later calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

//
// 專案~\SysLib\SqlErrMsg.cs
//
// Project::產生錯誤訊息（提供來自SQL Server端的錯誤訊息）
//
namespace SysLib
{
    /// <summary>
    /// 由資料庫中取得錯誤號碼之錯誤說明。
    /// </summary>
    public class SqlErrMsg
    {
        public SqlErrMsg()
        {
        }

        /// <summary>
        /// 設定語系
        /// </summary>
        public static void SetLan(string lan)
        {
            // Lan is process-wide static state; an empty value makes both GetMessage overloads
            // skip the table lookup.
            SysEnv.Lan = lan;
        }

        /// <summary>
        /// 檢視是否為MS SQL-Server錯誤訊息。
        /// </summary>
        public static string GetMessage(SqlException ex)
        {
            if (SysEnv.Lan == "") return ex.Message;

            // The default joins number and text, so number 547 with message "X" gives "547 X",
            // which is returned when no table row matches.
            return Errors.ResolveMessage(ex.Number, string.Format("{0} {1}", (object)ex.Number, ex.Message));
        }

        /// <summary>
        /// 依編號取得訊息
        /// </summary>
        public static string GetMessage(int id, string defval)
        {
            if (SysEnv.Lan == "") return defval;

            return Errors.ResolveMessage(id, defval); ;
        }

        class Errors
        {
            static List<Msg> msgs;
            static bool loaded;

            static Errors()
            {
                msgs = new List<Msg>();
                loaded = false;
            }

            static List<Msg> Messages
            {
                get
                {
                    // Rows load only once; a null DataSet leaves loaded false, so the next access
                    // tries the query again.
                    if (loaded) return msgs;

                    msgs.Clear();
                    DataSet ds = SysEnv.ExecuteDataSet("select lcode,说明 from sys_errmsg");
                    if (ds == null) return msgs;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // The cast to decimal requires the lcode column to come back as a decimal
                        // value.
                        int c = Convert.ToInt32((decimal)dr["lcode"]);
                        string text = Convert.ToString(dr["说明"]).Trim();
                        string fallbackText = Convert.ToString(dr["说明"]).Trim();
                        msgs.Add(new Msg(c, text, fallbackText));
                    }
                    loaded = true;
                    return msgs;
                }
            }

            internal static string ResolveMessage(int id, string defval)
            {
                // For numbers 50000 and 8114 the caller's text is returned as is, unless it equals
                // "SysLib", in which case the table is searched.
                if (id == 50000 || id == 8114)
                {
                    // 自訂訊息，應顯示其訊息內容
                    if (!string.Equals(defval, "SysLib"))
                        return defval;
                }

                Msg msg = Messages.FirstOrDefault(c => c.ErrorNumber == id);
                // FirstOrDefault on this struct yields ErrorNumber 0 when nothing matches, so
                // comparing the number detects a miss.
                if (msg.ErrorNumber != id)
                    return defval;

                if (SysEnv.Lan == "") return msg.Text;

                return msg.FallbackText;
            }
        }

        struct Msg
        {
            internal int ErrorNumber;
            internal string Text;
            internal string FallbackText;

            public Msg(int id, string text, string fallbackText)
            {
                this.ErrorNumber = id;
                this.Text = text;
                this.FallbackText = fallbackText;
            }
        }
    }
}
