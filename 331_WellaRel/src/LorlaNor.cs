/*
 * Launches the copy module and lets the user choose unit codes for it. Run calls Show, which loads
 * the menu's command row and stores the language, start date and copy folder in static fields.
 * Show then opens the WellaRelLoc dialog with saved dates and a default archive path, and opens
 * MainWin modally only if that dialog returns true. GetWs_id must run before WellaRelLoc is built,
 * because its constructor reads Ws_Id and the two name fields. DvcsHelper shows every unit row in
 * a browse grid with a tag column and returns the tagged codes as a comma-separated list.
 */
using Infragistics.Windows.Editors;
using JalroTra;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace WellaRel
{
    public class StartUp : StartupBase
    {
        #region --- common data ---
        public static string Language = "V";
        public static string M_Copy = "D:\\Copy";

        #endregion
        
        #region --- local data. ---

        /// <summary>
        /// Command row for the menu id. Its store_proc, bar/bar2 and vbrowse1/ebrowse1 columns are
        /// read here and in DvcsHelper.
        /// </summary>
        public static DataRow drCommandInfo;
        public static DateTime M_ngay_ct0;
        public static string Procedure;
        #endregion

        public static MainWin MainWindow = null;

        public override void Run()        {
            Namespace = "WellaRel";
            Show(Menu_Id);
        }

        public static string Ws_Id { get; set; }
        public static string TEN_WS_ID_COPY { get; set; }
        public static string TEN_WS_ID_COPY2 { get; set; }

        public static CopyInfo Info {get;set;}
        private void Show(string id)
        {
            SysObj.SynchroFile(".", "rar.exe");
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);

            var laguage = SysObj.GetOption("M_LAN");
            Language = laguage.ToString();
            // A direct cast, so the system variable must hold a DateTime or this line throws.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_Copy = (String)SysObj.GetOption("M_Copy");
            // Without a command row the module stops. A standalone run shuts the application down,
            // while inside ZalnoVel only this call returns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown();
                }
                return;
            }
            // Only reached when a command row exists. Procedure keeps its stored-procedure name.
            Procedure = drCommandInfo["store_proc"].ToString();

            var mainWin = new MainWin();
            MainWindow = mainWin;

            // Has to come before the dialog is constructed at the next step, because WellaRelLoc's
            // constructor builds its label from Ws_Id and TEN_WS_ID_COPY/TEN_WS_ID_COPY2.
            Ws_Id = GetWs_id();

            #region --- WellaRel ---


            var frmWellaRelLoc = new WellaRelLoc();
            var ma_dvcs = SysObj.GetSysVar("M_MA_DVCS").ToString().Trim();
            DateTime date_ct1;
            // A saved date that does not parse leaves the editor empty instead of failing.
            if (DateTime.TryParse(SysObj.GetSysVar("M_ngay_ct1").ToString(), out date_ct1))
                frmWellaRelLoc.txtNgay_ct1.Value = date_ct1;
            DateTime date_ct2;
            if (DateTime.TryParse(SysObj.GetSysVar("M_ngay_ct2").ToString(), out date_ct2))
                frmWellaRelLoc.txtNgay_ct2.Value = date_ct2;

            // Both the dialog and the main window get the same title. It comes from the bar column
            // when M_LAN is "V" and from bar2 otherwise.
            frmWellaRelLoc.Title = mainWin.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());

            // Builds product_code + "11" + unit code + year + zero-padded month + zero-padded day
            // + ".rar" under M_Copy. For product P, unit U and day 5 of month 3, the name is
            // "P11U", then the year, then "0305.rar".
            frmWellaRelLoc.SelectedPath = M_Copy + "\\" + string.Format("{4}{3}{0}{1}{2}.rar",
                  DateTime.Today.Year,
                  DateTime.Today.Month.ToString().PadLeft(2, '0'),
                  DateTime.Today.Day.ToString().PadLeft(2, '0'),
                    ma_dvcs,
                    JalroTra.StartupBase.SysObj.VersionInfo.Rows[0]["product_code"] + "11");

            // Closing or cancelling the dialog ends the module the same way as a missing command
            // row, so MainWin never opens.
            if (frmWellaRelLoc.ShowDialog() != true)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown();
                }
                return;
            }
            #endregion
            mainWin.ShowDialog();
        }

        /// <summary>
        /// Reads the M_WS_ID_COPY options row, with value aliased to ws_id. If no row comes back it
        /// returns "A" and leaves both name properties as they were.
        /// </summary>
        public static string GetWs_id()
        {
            var cmd = new SqlCommand("SELECT value as ws_id, * FROM options WHERE name = 'M_WS_ID_COPY'");
            var data = Sql.ExcuteReader(cmd);
            if (data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
                return "A";

            TEN_WS_ID_COPY = data.Tables[0].Rows[0]["descript"].ToString().Trim();
            TEN_WS_ID_COPY2 = data.Tables[0].Rows[0]["descript2"].ToString().Trim();
            return data.Tables[0].Rows[0]["ws_id"].ToString().Trim();
        }
    }

    /// <summary>
    /// Holds the browse across GetDvcs and its key handlers, so one instance serves one selection
    /// at a time.
    /// </summary>
    class DvcsHelper
    {
        #region --- common data ---
        /// <summary>
        /// Set on key-down inside the browse. A key-up whose key-down went to another window is
        /// then ignored, for example the key that opened the browse.
        /// </summary>
        private bool isKeyDown = false;
        private LorlaNor.SM.FormBrowse.FormBrowse browse;
        #endregion

        public string GetDvcs(string ma_dvcs)
        {
            #region --- lap chuoi ma cua the hien vao tbl, khi lay thong tin hien thi ra luoi them 1 cot tag cua tbl = true/false ---

            // Every unit starts with tag false. The BIT cast makes the column boolean, so the grid
            // and the (bool) casts below can use it.
            var sqlD = new SqlCommand("SELECT CAST(0 AS BIT) as tag, ma_dvcs, ten_dvcs, ten_dvcs2 FROM dmdvcs ORDER BY ma_dvcs");
            var dsD = JalroTra.Sql.ExcuteReader(sqlD);
            // If the query fails, the input codes come back unchanged and no browse is shown.
            if (dsD == null || dsD.Tables.Count == 0)
                return ma_dvcs;

            var cmdId = StartUp.drCommandInfo["vbrowse1"].ToString();
            if (JalroTra.StartupBase.M_LAN != "V")
                cmdId = StartUp.drCommandInfo["ebrowse1"].ToString();

            // Matching is exact against the split parts and only the database side is trimmed, so
            // "A, B" tags A but not " B". An empty input tags nothing unless a code is blank.
            var str = ma_dvcs.Split(new char[] { ',' });
            foreach (DataRow row in dsD.Tables[0].Rows)
                row["tag"] = str.Contains(row["ma_dvcs"].ToString().Trim());

            #endregion

            browse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, dsD.Tables[0].DefaultView, cmdId);
            browse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
            browse.frmBrw.PreviewKeyUp += frmBrw_PreviewKeyUp;
            browse.frmBrw.Title = "Chon ma don vi co so";
            if (JalroTra.StartupBase.M_LAN != "V")
                browse.frmBrw.Title = "Select unit code";
            browse.frmBrw.LanguageID = "WellaRel_1";
            browse.ShowDialog();

            // The list is rebuilt from the tags however the browse closed. Escape therefore keeps
            // the Space toggles. Codes come out in ma_dvcs order, so tags on A and C give ",A,C"
            // and then "A,C". No tags give "".
            ma_dvcs = "";
            foreach (DataRow row in dsD.Tables[0].Rows)
                if ((bool)row["tag"])
                    ma_dvcs = ma_dvcs + "," + row["ma_dvcs"].ToString().Trim();
            if (ma_dvcs != "")
                ma_dvcs = ma_dvcs.Substring(1);
            return ma_dvcs;
        }

        #region *** Events ***
        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            isKeyDown = true;
        }

        void frmBrw_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!isKeyDown)
                return;
            isKeyDown = false;

            // Plain keys are handled here and Ctrl combinations below. Other modifier combinations
            // do nothing.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // Enter flips the active row's tag and then closes the browse. Escape only
                    // closes it, and Space only flips it.
                    case Key.Escape:
                        browse.frmBrw.Close();
                        break;

                    case Key.Return:
                        if (browse.ActiveRecord == null)
                            return;
                        var row = browse.ActiveRecord;
                        if (row == null)
                            return;
                        row.Cells["tag"].Value = !(bool)row.Cells["tag"].Value;

                        browse.frmBrw.Close();

                        break;   

                    case Key.Space:
                        if (browse.ActiveRecord == null)
                            return;
                        var row1 = browse.ActiveRecord;
                        if (row1 == null)
                            return;
                        row1.Cells["tag"].Value = !(bool)row1.Cells["tag"].Value;

                        break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        // Ctrl+A tags every grid record and Ctrl+U clears every tag.
                        SelectAll(true);
                        break;
                    case Key.U:
                        SelectAll(false);
                        break;
                }
            }
        }
        #endregion

        #region *** Methods ***
        private void SelectAll(bool value)
        {
            foreach (var item in browse.DataGrid.Records)
            {
                var record =(Infragistics.Windows.DataPresenter.DataRecord)item;
                record.Cells["tag"].Value = value;
            }
        }
        #endregion
    }
}
