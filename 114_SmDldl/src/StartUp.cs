/*
 * Looks up the command row for the menu id, titles and shows the main dialog, then ends the
 * process. It returns without a window when no row exists.
 */
using System;
using System.Data;
using JalroTra;
using SysLib;
using LorlaNor;

namespace SmDldl
{
    internal class StartUp : StartupBase
    {
        private static DataRow CommandInfo;

        public override void Run()
        {
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo == null) return;
            FrmMain wnd = new FrmMain();
            // IsVie selects the bar or bar2 column for the title.
            wnd.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());
            wnd.ShowDialog();
            Environment.Exit(0);
        }
    }
}
