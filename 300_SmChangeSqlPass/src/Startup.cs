using System;
using System.Data;
using System.Windows;

using JalroTra;
using LorlaNor;
using SmErrorLib;

namespace SmChangeSqlPass
{
    /// <summary>
    /// Entry flow run by App. Admins get the change dialog, titled from the menu's command row, and
    /// after a successful change a message window holding the connection details. Everyone else
    /// gets a permission notice. Each branch ends with Shutdown, and exceptions are passed to
    /// ErrorLog.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command row for Menu_Id. Its "bar" column is used for the title when M_LAN is "V", and
        /// "bar2" otherwise.
        /// </summary>
        public static DataRow CommandInfo;

        public override void Run()
        {
            Namespace = "SmChangeSqlPass";

            try
            {
                if ((Sys.User.Is_admin ==1)) //  quyền admin 
                    {
                        
                       CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                        var ofrm = new FrmChange();
                        if (StartupBase.M_LAN =="V") { ofrm.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString().Trim()); } else { ofrm.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString().Trim()); }
                        

                        if (ofrm.ShowDialog() == true)
                        {
                            
                            // The argument only shifts where the key slice starts and how long it
                            // is. For example, a 12-character password at second 15 gives 27.
                            var none = SysSql.GetNone(ofrm.txtPassNew.Password.Length + DateTime.Now.Second);
                           
                            // The same marker opens and closes the block. It frames server, user
                            // and new password in plain text until FrmMsg encodes them on save.
                            var msg = string.Format("{0}   \n{1}\n{2}\n{3}\n...\n   {0}",
                                none,
                                ofrm.txtDataSource.Text,
                                ofrm.txtUserName.Text,
                                ofrm.txtPassNew.Password);
                            var frmmsg =new  FrmMsg();

                            frmmsg.SetPassContent(msg);

                            frmmsg.ShowDialog();
                            Application.Current.Shutdown();

                        }
                        else
                            Application.Current.Shutdown();
                    }
                else // khong phai quyen admin
                    {
                        var frmmsg = new FrmMsg();
                        if (StartupBase.M_LAN == "V")
                        {
                            frmmsg.txtMsgVie.Text = "Bạn không có quyền thực hiện chức năng này.";
                            frmmsg.Width = 300; frmmsg.Height = 120;
                        }
                        else
                        {
                            frmmsg.txtMsgEng.Text = "You do not have permission to perform this function.";
                            frmmsg.Width = 350; frmmsg.Height = 120;
                        }

                        frmmsg.ShowDialog();
                        Application.Current.Shutdown();
                    }


            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so control returns to App, which then shuts
                // down.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
