/*
 * Resolves typed or passed commands against the command table and the lookup table TablePhanHe,
 * and shows and launches the matching commands. Command rows can point to another row through a
 * source column, and FindRootRow follows that chain to the last linked row. GetCommandText and
 * RunCommandLine use that root row's co_Open value to find the TablePhanHe row that supplies the
 * directory or app name. Each lookup key and display format is read through
 * JalroTra.StartupBase.t, and the result of comparing M_LAN with one such value picks which
 * columns are used. The file also closes pages, ends other processes, routes "name=level" settings
 * to pages and starts an external launcher.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SmDefine;
using System.Linq;

namespace Launcher
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary> 
    public partial class MainWindow : System.Windows.Window
    { 
        /// <summary>
        /// Refreshes the status bar and command box, choosing the sync texts and tooltip by the
        /// same M_LAN test that GetCommandText and RunCommandLine use.
        /// </summary>
        private void RefreshStatus()
        {
            if (JalroTra.StartupBase.M_LAN == JalroTra.StartupBase.t("휴대시스템"))
            {
                StatusText.Text = JalroTra.StartupBase.t("com_Sync");
                Context.txtDisplayBox.ToolTip = JalroTra.StartupBase.t("uri");
            }
            else
            {
                StatusText.Text = JalroTra.StartupBase.t("com_Nsync");
                Context.txtDisplayBox.ToolTip = JalroTra.StartupBase.t("uri_123");
            }

            Context.txtCommand.Focus();
            // The command text is cut to its first 8 characters and then selected, so the next
            // keystroke replaces it.
            if (Context.txtCommand.Text.Length >= 8)
                Context.txtCommand.Text = Context.txtCommand.Text.Substring(0, 8);
            Context.txtCommand.SelectAll();
            Context.txtDisplayBox.Text = GetCommandText(Context.txtCommand.RowResult);

            // The version link is cleared first so it never shows a stale value; it stays empty
            // when DmdvcsInfo has no rows.
            dvcsLink.Inlines.Clear();
            if (JalroTra.StartupBase.SysObj.DmdvcsInfo.Rows.Count > 0)
                dvcsLink.Inlines.Add(JalroTra.StartupBase.SysObj.DmdvcsInfo.Rows[0][JalroTra.StartupBase.t("com_DBVer")].ToString().Trim());
        }

        /// <summary>
        /// Builds the display text for a command row, returning the box's current text for a null
        /// row and the row's own title when TablePhanHe or the matching lookup row is missing.
        /// </summary>
        public string GetCommandText(DataRow R)
        { 
            RowMatcher matcher = new RowMatcher();
            // The pending-search flag is cleared on every call, even when R is null.
            Context.IsSearchPending = false;
            if (R == null) return Context.txtDisplayBox.Text;
            Context.txtDisplayBox.DataContext = R;
            if (TablePhanHe == null) return R[JalroTra.StartupBase.t("title")].ToString();
            // The lookup uses the root of R's chain, not R itself, so a derived command shows its
            // root's directory.
            DataRow root = FindRootRow(R);
            matcher.expectedName = root[JalroTra.StartupBase.t("co_Open")].ToString().Trim();
            DataRow tr = TablePhanHe.Rows.Cast<DataRow>().FirstOrDefault(matcher.MatchesRowName);
            if (tr == null) return R[JalroTra.StartupBase.t("title")].ToString();
            if (JalroTra.StartupBase.M_LAN == JalroTra.StartupBase.t("휴대시스템"))
                return string.Format(JalroTra.StartupBase.t("com_LayFilDir"), R[JalroTra.StartupBase.t("title")], tr[JalroTra.StartupBase.t("AppName")]);
            else
                return string.Format(JalroTra.StartupBase.t("com_LayFilDir"), R[JalroTra.StartupBase.t("path")], tr[JalroTra.StartupBase.t("ComDir")]);
        }

        /// <summary>
        /// Follows the source-file link from R: while the current row's source column is non-blank,
        /// the first CommandInfo row accepted by filter.IsSameKey becomes the next row. The result
        /// is the last row reached, so a row with a blank link returns itself and a broken link
        /// returns the last row that was found.
        /// </summary>
        private DataRow FindRootRow(DataRow R)
        {
            IEnumerable<DataRow> CmdInfo = JalroTra.StartupBase.SysObj.CommandInfo.Rows.Cast<DataRow>();
            DataRow tr = R; 
            DataRowFilter filter = new DataRowFilter();
            filter.row = R;
            while (filter.row != null)
            {
                tr = filter.row;
                if (filter.row[JalroTra.StartupBase.t("원본파일")].ToString().Trim() == "")
                    filter.row = null;
                else
                    filter.row = CmdInfo.FirstOrDefault(filter.IsSameKey);
            }
            return tr;
        }

        /// <summary>
        /// Picks a command row from text such as "name(dir)" and loads its AppDir into the command
        /// box.
        /// </summary>
        public void RunCommandLine(string arg)
        {
            ColumnValueFilter argFilter = new ColumnValueFilter();
            IEnumerable<DataRow> CmdInfo = TablePhanHe.Rows.Cast<DataRow>();
            argFilter.columnA = "";
            // Splitting on both parentheses gives, for "calc(abc)", the parts "calc", "abc" and
            // "".
            string[] parts = arg.Split('(', ')');
            argFilter.expectedValue = parts[0].Trim().ToLower();
            string sExArgv = "";

            // Parts after the first are tried from last to first, and the loop stops at the first
            // one that some TablePhanHe row accepts; that part becomes sExArgv.
            for (int iI = parts.Length - 1; iI > 0 && sExArgv == ""; iI--)
            {
                ColumnFilterState state = new ColumnFilterState();
                state.Target = argFilter;
                state.ExpectedValue = parts[iI].Trim().ToLower();
                if (CmdInfo.Any(state.Matches))
                {
                    sExArgv = state.ExpectedValue;
                    int pos = arg.ToLower().IndexOf(JalroTra.StartupBase.t("com_ArgOpen") + sExArgv + JalroTra.StartupBase.t("com_ArgClose"));
                    // Cutting at pos keeps all text before the open marker;
                    // when the marker starts at 0 or 1, parts[0] stays as the command name.
                    if (pos > 1)
                        argFilter.expectedValue = arg.Substring(0, pos).Trim().ToLower();
                }
            }

            // With no accepted part, the whole argument is the command name.
            if (sExArgv == "")
                argFilter.expectedValue = arg.Trim().ToLower();

            // The columns searched come from the currently selected command row, separated by ';'.
            argFilter.columns = Context.txtCommand.RowResult[JalroTra.StartupBase.t("com_Cols")].ToString().Split(';');
            IEnumerable<DataRow> commandRows = JalroTra.StartupBase.SysObj.CommandInfo.Rows.Cast<DataRow>();
            // A match on the listed columns is preferred, and a plain value match is the fallback;
            // with neither, the call does nothing.
            DataRow[] hfData = commandRows.Where(argFilter.HasMatchingColumn).ToArray();
            if (hfData.Length == 0) hfData = commandRows.Where(argFilter.HasMatchingValue).ToArray();
            if (hfData.Length == 0) return;

            if (sExArgv != "")
            {
                // columnA is cleared before the loop and is then overwritten on each candidate's
                // TablePhanHe match.
                argFilter.columnA = "";
                foreach (DataRow rin in hfData)
                {
                    NameRowFilter nameFilter = new NameRowFilter();
                    nameFilter.Target = argFilter;
                    DataRow root = FindRootRow(rin);
                    nameFilter.ExpectedValue = root[JalroTra.StartupBase.t("co_Open")].ToString().Trim().ToLower();
                    DataRow tr = CmdInfo.FirstOrDefault(nameFilter.Matches);
                    if (tr != null)
                    {
                        if (JalroTra.StartupBase.M_LAN == JalroTra.StartupBase.t("휴대시스템"))
                            argFilter.columnA = tr[JalroTra.StartupBase.t("AppName")].ToString().Trim().ToLower();
                        else
                            argFilter.columnA = tr[JalroTra.StartupBase.t("ComDir")].ToString().Trim().ToLower();

                        // A candidate wins only when its root's directory or app name, lowercased,
                        // equals the text from the parentheses.
                        if (sExArgv == argFilter.columnA)
                        {
                            Context.txtCommand.Text = rin[JalroTra.StartupBase.t("AppDir")].ToString();
                            UpdateCommandState();
                            Context.txtCommand.IsShowGrid = false;
                            return;
                        }
                    }
                }
            }

            // With no parenthesised part, or when no candidate's directory matches it, the first
            // matching row is used.
            Context.txtCommand.Text = hfData[0][JalroTra.StartupBase.t("AppDir")].ToString();
            UpdateCommandState();
            Context.txtCommand.IsShowGrid = false;
        }

        private void ResetHelper()
        {
            PageRouter.ClosePages();
        }

        /// <summary>
        /// The process list is copied with ToArray before any kill, and a failed kill is ignored so
        /// the rest are still tried.
        /// </summary>
        private void KillRunningProcesses()
        {
            ProcessChecker checker = new ProcessChecker();
            // The current process's name is excluded so the launcher does not end itself.
            checker.ExcludedNames = new[] { System.Diagnostics.Process.GetCurrentProcess().ProcessName };
            foreach (Process p in System.Diagnostics.Process.GetProcesses().Where(checker.IsAllowed).ToArray())
            {
                try { p.Kill(); }
                catch (Exception) { }
            }
        }

        private void StoreSetting(string pageName, int value)
        {
            PageRouter.Navigate(pageName, value);
        }

        /// <summary>
        /// The getter always returns an empty string, so the property only accepts input.
        /// </summary>
        public string StateApp
        {
            get
            {
                return "";
            }
            set
            {
                try
                {
                    if (string.IsNullOrEmpty(value))
                        return;
                    // For "Settings=3" the page "Settings" gets 3; a non-numeric level gives 0,
                    // text after a second '=' is ignored, and input without '=' does nothing.
                    string[] parts = value.Split('=');
                    if (parts.Length < 2)
                        return;
                    int iLevel = 0;
                    int.TryParse(parts[1], out iLevel);
                    StoreSetting(parts[0], iLevel);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Starts the external launcher for appName when a registry setting allows it, and
        /// otherwise shows a notice.
        /// </summary>
        public void LaunchApp(string appName)
        {
            // The launch is logged (title, program) as every other program start is; 663's copy of
            // this method logs the same pair before the same check.
            JalroTra.StartupBase.SysObj.WriteLog(JalroTra.StartupBase.t("com_Section"), JalroTra.StartupBase.t("com_LaunchExe"));
            DataTable settings = JalroTra.StartupBase.SysObj.GetRegInfo();
            // The flag is read from row 12, column 1 of the settings table and compared in
            // lowercase; a null table falls through to the notice.
            if (settings != null && settings.Rows[12][1].ToString().ToLower() == JalroTra.StartupBase.t("com_Yes"))
            {
                string sPath = JalroTra.StartupBase.SysObj.M_StartUp_Path + JalroTra.StartupBase.t("com_LaunchExe");
                System.Diagnostics.Process.Start(sPath, JalroTra.StartupBase.t("com_Arg") + appName);
            }
            else
            {
                System.Windows.MessageBoxResult result = JalroTra.ExMessageBox.Show(-501, JalroTra.StartupBase.t("com_NotUse"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}
