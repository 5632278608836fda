/*
 * These partial MainWindow members refresh the status area, resolve labels for configuration rows,
 * switch the active command configuration, and start external programs. UpdateStatusDisplay sets
 * texts that depend on the current language, cuts the current caption to at most eight characters,
 * and gets the customization label from ResolveRowLabel. ResolveRowLabel uses FindParentRow to
 * climb from a CommandInfo row to its root and matches that root in ProjectTable. RunCommandChain
 * reads a caption of the form name(skin), picks a CommandInfo row, stores its caption and calls
 * Refresh. StateApp, OpenDocument and LaunchProcess pass menu settings on or start processes.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Sm.Function;
using Sm.Function.Cre;
using Sm.Function.Str;
using Sm.Function.Sto;
using Sm.Function.Tax;
using JalroTra;
using SysLib.ErrorLib;

namespace App
{
    /// <summary>
    ///     MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        #region 私有方法

        private void UpdateStatusDisplay()
        {
            // The language setting is compared with a reference string, and each branch fills the
            // status text and the message button from its own pair of message entries.
            if (StartupBase.M_LAN == Msgtxt.GetRef(992))
            {
                StatusText.Text = Msgtxt.GetTip(5652);
                ActionRecorder.BtnMsgBox.Content = Msgtxt.GetRef(5669);
            }
            else
            {
                StatusText.Text = Msgtxt.GetTip(5692);
                ActionRecorder.BtnMsgBox.Content = Msgtxt.GetRef(5705);
            }
            // The caption is cut between Open and Apply so the applied value has at most eight
            // characters; a ten-character caption keeps its first eight, and an eight-character
            // one is unchanged.
            ActionRecorder.Current.Open();
            if (ActionRecorder.Current.Caption.Length >= 8)
                ActionRecorder.Current.Caption = ActionRecorder.Current.Caption.Substring(0, 8);
            ActionRecorder.Current.Apply();
            ActionRecorder.Customization.Text = ResolveRowLabel(ActionRecorder.Current.ConfigRow);

            // Clearing first keeps repeated calls from piling up text; only the first DmdvcsInfo
            // row is shown, and the link stays empty when there are no rows.
            HelpLink.Inlines.Clear();
            if (StartupBase.SysObj.DmdvcsInfo.Rows.Count > 0)
                HelpLink.Inlines.Add(
                    StartupBase.SysObj.DmdvcsInfo.Rows[0][Msgtxt.GetRef(4049)].ToString().Trim());
        }

        /// <summary>
        /// A null row returns the current label unchanged; otherwise the row is stored in
        /// Customization.Row before any lookup, so it is stored on the fallback paths too.
        /// </summary>
        public string ResolveRowLabel(DataRow drConfigRow)
        {
            ActionRecorder.IsGetProjectCustomizationI18N = false;
            if (drConfigRow == null)
                return ActionRecorder.Customization.Text;

            ActionRecorder.Customization.Row = drConfigRow;

            // With no ProjectTable, or no ProjectTable entry for the root row, the label is just
            // one column of the given row.
            if (ProjectTable == null)
                return drConfigRow[Msgtxt.GetRef(6986)].ToString();
            var drCust = FindParentRow(drConfigRow);
            var childKey = drCust[Msgtxt.GetRef(6601)].ToString().Trim();

            //查找Config对应用户模组
            var drProjectCust =
                ProjectTable.Rows.Cast<DataRow>().FirstOrDefault(
                    dr => dr["ConfigID"].ToString() == childKey);
            if (drProjectCust == null)
                return drConfigRow[Msgtxt.GetRef(6986)].ToString();

            // The label formats two values: one from the given row and one from the matching
            // ProjectTable entry, each taken from a column chosen by language.
            return StartupBase.M_LAN == Msgtxt.GetRef(992)
                ? string.Format(Msgtxt.GetRef(8083), drConfigRow[Msgtxt.GetRef(6986)],
                    drProjectCust[Msgtxt.GetRef(8102)])
                : string.Format(Msgtxt.GetRef(8083), drConfigRow[Msgtxt.GetRef(6993)],
                    drProjectCust[Msgtxt.GetRef(8125)]);
        }

        /// <summary>
        /// Follows the parent key column from row to row through CommandInfo, matched on ConfigID,
        /// and returns the last row reached; if A points to B and B's key is blank or matches no
        /// row, B is returned, and null input returns null.
        /// </summary>
        private DataRow FindParentRow(DataRow origin)
        {
            if (origin == null) return origin;
            var commandInfos = StartupBase.SysObj.CommandInfo.Rows.Cast<DataRow>();
            var resultRow = origin;
            var drConfig = origin;
            while (drConfig != null)
            {
                resultRow = drConfig;
                if (drConfig[Msgtxt.GetRef(8150)].ToString().Trim() == "")
                {
                    drConfig = null;
                }
                else
                {
                    var current = drConfig;
                    drConfig =
                        commandInfos.FirstOrDefault(
                            dr => dr["ConfigID"].ToString() == current[Msgtxt.GetRef(8150)].ToString().Trim());
                }
            }
            return resultRow;
        }

        public void RunCommandChain(string drPrjInfoNoCustCaption)
        {
            var projectRows = ProjectTable.Rows.Cast<DataRow>();
            var resultPath = "";
            // Splitting on both brackets turns "ABC (X)" into "ABC ", "X" and "". The loop starts
            // at the last part, never treats part 0 as a skin, and stops at the first non-empty
            // part that ProjectTable lists with the base code.
            var arrPrjInfo = drPrjInfoNoCustCaption.Split('(', ')');
            var baseName = arrPrjInfo[0].Trim().ToUpper();
            var skin = "";
            for (var index = arrPrjInfo.Length - 1; index > 0 && skin == ""; --index)
            {
                var targetName = arrPrjInfo[index].Trim().ToUpper();
                if (projectRows.Any(
                    dr => dr["CustomizationCode"].ToString().Trim().ToUpper() == baseName &&
                          dr["Skin"].ToString().Trim().ToUpper() == targetName))
                {
                    skin = targetName;
                    var position = drPrjInfoNoCustCaption.ToUpper()
                        .IndexOf(Msgtxt.GetRef(8167) + skin + Msgtxt.GetRef(6536));
                    if (position > 1)
                        baseName = drPrjInfoNoCustCaption.Substring(0, position - 1).Trim().ToUpper();
                }
            }
            // With no skin match, the whole caption, uppercased, is the base name, so "ABC (X)"
            // stays "ABC (X)".
            if (skin == "")
                baseName = drPrjInfoNoCustCaption.Trim().ToUpper();

            // Rows whose Skin appears in the product row's ';'-separated list are preferred. This
            // comparison is trimmed but case-sensitive; if none match, any row with the base code
            // is used.
            var segments = ActionRecorder.Current.ProductRow[Msgtxt.GetRef(8170)].ToString().Split(';');

            var projects = StartupBase.SysObj.CommandInfo.Rows.Cast<DataRow>();
            var selectedProject =
                projects.Where(
                    dr =>
                        dr["CustomizationCode"].ToString().Trim().ToUpper() == baseName &&
                        segments.Contains(dr["Skin"].ToString().Trim())).ToArray();
            if (selectedProject.Length == 0)
                selectedProject =
                    projects.Where(dr => dr["CustomizationCode"].ToString().Trim().ToUpper() == baseName).ToArray();

            // With no candidate row, the caption and IsSwitching are left as they are.
            if (selectedProject.Length == 0)
                return;
            // For a named skin, the first candidate is taken whose root's ProjectTable entry, in
            // the language-dependent column, equals the skin. If none matches, the first candidate
            // is used below.
            if (skin != "")
            {
                resultPath = "";
                foreach (var drPrjInfo in selectedProject)
                {
                    var drCust = FindParentRow(drPrjInfo);
                    var childKey = drCust[Msgtxt.GetRef(6601)].ToString().Trim().ToUpper();
                    var drConfig =
                        projectRows.FirstOrDefault(
                            dr => dr["ConfigID"].ToString().Trim().ToUpper() == childKey);
                    if (drConfig == null) continue;
                    if (StartupBase.M_LAN == Msgtxt.GetRef(992))
                        resultPath = drConfig[Msgtxt.GetRef(8102)].ToString().Trim().ToUpper();
                    else
                        resultPath = drConfig[Msgtxt.GetRef(8125)].ToString().Trim().ToUpper();
                    if (skin != resultPath) continue;
                    ActionRecorder.Current.Caption = drPrjInfo[Msgtxt.GetRef(4601)].ToString();
                    Refresh();
                    ActionRecorder.Current.IsSwitching = false;
                    return;
                }
            }

            ActionRecorder.Current.Caption = selectedProject[0][Msgtxt.GetRef(4601)].ToString();
            Refresh();
            ActionRecorder.Current.IsSwitching = false;
        }

        private void ResetSession()
        {
            MenuActions.ClearEntries();
        }

        private void ApplySetting(string pageName, int logResult)
        {
            MenuActions.ApplyMenuCommand(pageName, logResult);
        }

        /// <summary>
        /// Reading gives an empty string. Writing "Page=3" calls ApplySetting("Page", 3), and a
        /// non-numeric number gives 0. A value without '=' is ignored, and parts after the second
        /// are dropped. Any exception from parsing or applying is caught and discarded.
        /// </summary>
        public string StateApp
        {
            get { return ""; }
            set
            {
                try
                {
                    if (value.IsNullOrEmpty())
                        return;
                    var str = value.Split('=');
                    if (str.Length < 2) return;
                    var iResult = 0;
                    int.TryParse(str[1], out iResult);
                    ApplySetting(str[0], iResult);
                }
                catch (Exception)
                {
                }
            }
        }

        public void OpenDocument(string custCaption)
        {
            // The system value is set before the product check, so it is set even when the error
            // is shown.
            StartupBase.SysObj.SetValue(Msgtxt.GetRef(5914), Msgtxt.GetRef(8195));

            var prjs = StartupBase.SysObj.ProductInfo;
            // Row 12, column 1 of ProductInfo is uppercased and compared with a reference string.
            // A null table or no match shows error -501 instead of starting the program under the
            // startup path.
            if (prjs != null &&
                prjs.Rows[12][1].ToString().ToUpper().Equals(Msgtxt.GetRef(8224)))
            {
                var cwpPath = Path.Combine(StartupBase.SysObj.M_StartUp_Path, Msgtxt.GetRef(8195));
                var boo = Process.Start(cwpPath, string.Format(Msgtxt.GetRef(8233), custCaption));
            }
            else
            {
                ErrorMsg.Show(-501, Msgtxt.GetRef(8244), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Two specific paths get fixed argument strings; any other path gets empty arguments.
        /// </summary>
        internal static void LaunchProcess(string path)
        {
            var arguments = "";
            if (path == Msgtxt.GetRef(8335))
                arguments = Msgtxt.GetRef(8359);
            else if (path == Msgtxt.GetRef(8346))
                arguments = Msgtxt.GetRef(8370);
            LaunchProcess(path, arguments);
        }

        private static void LaunchProcess(string path, string arguments)
        {
            // Nothing is started while activeFilter equals this reference string; otherwise SysObj
            // starts the process with the current process's main window handle.
            if (activeFilter == Msgtxt.GetRef(2984))
                return;
            StartupBase.SysObj.StartProcess(Process.GetCurrentProcess().MainWindowHandle, path, arguments);
        }
        #endregion
    }
}
