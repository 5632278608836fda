/*
 * Loads the iLane action settings for a station from the database through the "Sm_API" command and
 * turns each visible result row into a Command. It then filters those commands by the first two
 * characters of the menu code into an indexed CommandCollection for display. QueryTable feeds
 * BuildCommandList, which uses StartupBase.M_LAN as the station; FilterCommands and
 * CopyCommandFields are static and work on any command list. Errors while building or filtering
 * are written to the error log, and whatever was added before the error is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using JalroTra;
using SmDefine;

namespace Launcher
{
    public class CommandDataAccess
    {
        public CommandDataAccess() { }
        #region REST_API 驅動化，iLane傳輸指令設定
        /// <summary>
        /// Sm_API 驅動資料庫所撈的資料
        /// </summary>
        /// <returns>現場iLane要執行的動作的設定 </returns>
        public DataTable QueryTable(String i_sStation)
        {
            SqlCommand olSqlCmd = SmDataConnect.GetSqlCommand("Sm_API");

            // FunctID is sent as the decimal text of the enum's integer value, not as its name.
            olSqlCmd.Parameters.Add("@FunctID", SqlDbType.VarChar).Value = Convert.ToString((int)EnumIEVMfunctID.Sorter_ReadMode);
            olSqlCmd.Parameters.Add("@iLNET_Port_FLAG", SqlDbType.VarChar).Value = i_sStation;

            string m_sTrxType = StartupBase.SysObj.ExcuteNonQueryErr(olSqlCmd);
            DataSet mDsResult = StartupBase.SysObj.ExcuteReader(olSqlCmd);
            // Only the first result table is returned; with no tables the caller gets null.
            if (mDsResult.Tables.Count > 0)
                return mDsResult.Tables[0];
            else
                return null;
        }
        /// <summary>
        /// 設定現場iLane要執行的動作
        /// </summary>
        /// <param name="poCmdList">DB現場設定資料</param>
        /// <returns></returns>
        public List<Command> BuildCommandList(IEnumerable<Command> poCmdList)
        {
            Command oCmdItem;
            List<Command> oCmds = new List<Command>();

            try
            {
                // Rows come from QueryTable for the station in StartupBase.M_LAN. A null table
                // makes mDs.Rows throw, which the catch logs, so the caller gets an empty list.
                DataTable mDs = QueryTable(StartupBase.M_LAN);
                foreach (DataRow dr in mDs.Rows)
                {
                    // Rows rejected by MainWindow.IsCommandVisible produce no Command.
                    if (!MainWindow.IsCommandVisible(dr))
                        continue;
                    oCmdItem = new Command();

                    // Each column is read as trimmed text, so a DBNull value becomes an empty
                    // string.
                    oCmdItem.menu_id = dr["PLCTYPE"].ToString().Trim();
                    oCmdItem.short_bar = dr["ADDRMODE"].ToString().Trim();

                    oCmdItem.short_bar2 = dr["RESULT_TYPE"].ToString().Trim(); //轉換碼(RESULT_TYPE)
                    oCmdItem.picture = dr["COLLOFFSET"].ToString().Trim();//狀態位址
                    oCmdItem.Process_Pic = dr["NORMAL"].ToString().Trim();
                    oCmdItem.Process_Pic2 = dr["ABNORMAL"].ToString().Trim();
                    oCmdItem.Process_Pic3 = dr["DELAY"].ToString().Trim(); //遙控後歷經時間
                    oCmdItem.Process_Pic4 = dr["TIMEOUT"].ToString().Trim();//超時

                    oCmds.Add(oCmdItem);
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
            return oCmds;
        }

        /// <summary>依指令代碼前兩碼篩選出有連結的指令，轉成顯示用清單</summary>
        public static CommandCollection FilterCommands(string pcPrefix, IEnumerable<Command> poCmdList)
        {
            CommandCollection oCmds = new CommandCollection();
            int nIndex = -1;

            try
            {
                // Keeps commands whose menu_id shares its first two characters with pcPrefix and
                // whose Color_Menu is not empty. A menu_id or prefix shorter than two characters
                // makes Substring throw; the catch then ends the loop and returns the records
                // added so far.
                foreach (Command gItem in poCmdList
                    .Where(x => x.menu_id.Substring(0, 2) == pcPrefix.Substring(0, 2)
                        && !string.IsNullOrEmpty(x.Color_Menu)))
                {
                    CommandRecord oRecord = new CommandRecord();
                    // nIndex starts at -1 and is raised before use, so the first match gets 0 and
                    // the next 1. The same value is both the record index and the collection key.
                    nIndex++;
                    oRecord.Index = nIndex;
                    CopyCommandFields(gItem, oRecord.Command);

                    Color oColor = Color.Empty;
                    try
                    {
                        // Color holds a packed ARGB integer as text; for example, "-65536" gives
                        // A=255, R=255, G=0, B=0. If conversion fails, Color.Empty remains, so the
                        // WPF colour is all zero and fully transparent.
                        oColor = Color.FromArgb(Convert.ToInt32(gItem.Color.ToString()));
                    }
                    catch (Exception)
                    {
                        // 顏色格式錯誤時維持空白色
                    }
                    oRecord.Color = System.Windows.Media.Color.FromArgb(oColor.A, oColor.R, oColor.G, oColor.B);
                    // The bar value serves as both the group key and the group name.
                    oRecord.GroupKey = gItem.bar.ToString();
                    oRecord.GroupName = gItem.bar.ToString();

                    oCmds.Add(nIndex, oRecord);
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
            return oCmds;
        }

        /// <summary>複製指令設定</summary>
        public static void CopyCommandFields(Command poSource, Command poTarget)
        {
            // Fields are assigned one by one into the target passed in, so the caller's existing
            // instance is filled in place rather than replaced.
            poTarget.menu_id = poSource.menu_id;
            poTarget.Color = poSource.Color;
            poTarget.bar = poSource.bar;
            poTarget.bar2 = poSource.bar2;
            poTarget.short_bar = poSource.short_bar;
            poTarget.short_bar2 = poSource.short_bar2;
            poTarget.nh_menu = poSource.nh_menu;
            poTarget.left_menu = poSource.left_menu;
            poTarget.procedure = poSource.procedure;
            poTarget.picture = poSource.picture;
            poTarget.Process_Pic = poSource.Process_Pic;
            poTarget.Process_Pic2 = poSource.Process_Pic2;
            poTarget.Process_Pic3 = poSource.Process_Pic3;
            poTarget.Process_Pic4 = poSource.Process_Pic4;
            poTarget.Color_Menu = poSource.Color_Menu;
            poTarget.Color = poSource.Color;
            poTarget.Stt = poSource.Stt;
        }
        #endregion
    }
}
