/*
 * Runs the module by looking up the command row for Menu_Id, showing the login dialog and, only on
 * success, opening newForm titled from the bar or bar2 column according to M_LAN. It also supplies
 * the two password hashes used by the login check. Both hash the UTF-16 bytes with MD5 and return
 * uppercase hex pairs joined by hyphens, and they differ only in when the text is lowercased.
 */
using System;
using System.Windows;
using JalroTra;
using SysLib;
using System.Data;
using LorlaNor;
using SmErrorLib;
using System.Security.Cryptography;
using System.Text;
using System.Data.SqlClient;
namespace SmPassRules
{
	public class StartUp : StartupBase    
	{
		public static  DataRow CommandInfo;

		public override void Run()
		{
			Namespace = "SmPassRules";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);           
                newForm frm = new newForm();
                FrmLogin Login = new FrmLogin();
                // A cancelled or failed login returns without opening newForm, and the caller then
                // shuts down.
                if(Login.ShowDialog() != true) return;
                if (M_LAN == "V")
                {
                    frm.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString().Trim());
                }
                else
                {
                    frm.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString().Trim());
                }
                frm.ShowDialog();
                Application.Current.Shutdown();
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
		}
        internal static string Encrypt(string password)
        {
            password = password.ToLower();
            System.Text.UnicodeEncoding encodeer = new System.Text.UnicodeEncoding();
            byte[] btEncrypt = encodeer.GetBytes(password);
            byte[] btHas = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(btEncrypt);
            return BitConverter.ToString(btHas);
        }
        internal static string Encrypt2(string password)
        {
            // Encrypt always lowercases, but Encrypt2 lowercases only when Level is 0. At higher
            // levels case matters, so "Abc" and "abc" give different hashes.
            if (PaswordSetting.Setting.Level == 0) password = password.ToLower();
            System.Text.UnicodeEncoding encodeer = new System.Text.UnicodeEncoding();
            byte[] btEncrypt = encodeer.GetBytes(password);
            byte[] btHas = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(btEncrypt);
            return BitConverter.ToString(btHas);
        }
	}
}
