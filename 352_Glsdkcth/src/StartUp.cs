using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using LorlaNor;
using SmErrorLib;

namespace Glsdkcth
{
    /// <summary>
    /// Year-end closing (carrying balances to the next year). The filter GlsdkcthLoc takes the
    /// year, the accounts and the steps to run (its ComFunc check boxes); on OK the closing-step
    /// rows (ma_chuc_nang, store_proc) come from the command's store_proc, and each checked step
    /// runs through KetSyvario.Ket_syvario with the filter row.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static DataRow CommandInfo;
        public static DateTime M_NGAY_KS;

        static GlsdkcthLoc _frmLoc;

        public override void Run()
        {
            Namespace = "Glsdkcth";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null) return;

                M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");

                _frmLoc = new GlsdkcthLoc();
                _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());
                if (_frmLoc.ShowDialog())
                    KetChuyen();
                _frmLoc.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The filter row KetSyvario reads: nam (the year closed, a boxed int) and the accounts.
        /// </summary>
        static DataRow GetFilter()
        {
            DataTable filter = new DataTable("filter");
            filter.Columns.Add("nam", typeof(int));
            filter.Columns.Add("tk_lai_nam_truoc", typeof(string));
            filter.Columns.Add("tk_lai_nam_nay", typeof(string));
            filter.Columns.Add("ds_tk_vay", typeof(string));
            filter.Columns.Add("ds_tk_hdb", typeof(string));
            filter.Columns.Add("ds_tk_hdm", typeof(string));
            return filter.Rows.Add((int)_frmLoc.txtYear.nValue, _frmLoc.txttk_lai_nam_truoc.Text.Trim(),
                _frmLoc.txttk_lai_nam_nay.Text.Trim(), _frmLoc.txtDs_Tk_vay.Text.Trim(),
                _frmLoc.txtDs_Tk_hdb.Text.Trim(), _frmLoc.txtDs_Tk_hdm.Text.Trim());
        }

        /// <summary>
        /// Runs the checked steps in the order of the step rows; a step whose check box is
        /// chkSdtk runs the row whose ma_chuc_nang is "sdtk".
        /// </summary>
        static void KetChuyen()
        {
            DataRow filter = GetFilter();
            DataTable steps = Sql.ExcuteReader(new SqlCommand("EXEC " + CommandInfo["store_proc"].ToString().Trim())).Tables[0];

            List<string> failed = new List<string>();
            foreach (DataRow r in steps.Rows)
            {
                string code = r["ma_chuc_nang"].ToString().Trim();
                if (code == "") continue;
                CheckBox chk = _frmLoc.comFunc.FindName("chk" + char.ToUpper(code[0]) + code.Substring(1)) as CheckBox;
                if (chk == null || chk.IsChecked != true) continue;

                if (KetSyvario.Ket_syvario(r, filter) == ActionStates.Fail)
                    failed.Add(chk.Content.ToString());
            }

            if (failed.Count == 0)
                ExMessageBox.Show(3100, "Chương trình đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
                ExMessageBox.Show("Kết chuyển không thành công:\n" + string.Join("\n", failed), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
