/*
 * Holds the test runner's shared static state and its module-launch logic. Run reads options from
 * the shared system object and loads every command row that is not hidden and has a procedure into
 * dtCommand. It then shows the list form modally. The form calls CallModule for each command.
 * CallModule syncs the module file, checks by reflection for a matching StartUp type with
 * FastLoader, and passes a command string to a ZalnoVel window through SendMessToProcess, or
 * starts the module as its own process.
 */
using SmDefine;
using SmErrorLib;
using JalroTra;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace SmAutoTest
{
	public class StartUp : JalroTra.StartupBase
	{
		private newForm _frm = new newForm();

		public static string sqlTableName = "dmbp";

		public static string sqlTableView = "v_dmbp";

		public static string SqlTableKey = "ma_bp";

		public static string SqlTableObjectName = "ten_bp";

		public static string TableName = "nhân viên";

		public static string TableName_CatDau = "nhan vien";

		public static string TableName_CatDau2 = "staff";

		public static ActionTask currActionTask = ActionTask.None;

		public static string currSqlTableKey = string.Empty;

		public static string titleWindow = string.Empty;

		public static string titleWindow2 = string.Empty;

		public static bool IsLoadFromLookUp = false;

		public static DataTable LastEditTable = null;

		public static DataRow CommandInfo;

		public static DataTable dtCommand = null;

		public static string M_IP_TIEN;

		public static string M_IP_TIEN_NT;

		/// <summary>
		/// Custom window message id; each message carries one character of the packet in lParam.
		/// </summary>
		private const int RF_PROCESSMESSAGE = 41251;

		/// <summary>
		/// StartString and EndString wrap every packet built in SendMessToProcess, marking where it
		/// starts and ends.
		/// </summary>
		private static string StartString = "<<";

		private static string EndString = "/>";

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

		public override void Run()
		{
			JalroTra.StartupBase.Namespace = "SmAutoTest";
			try
			{
				JalroTra.StartupBase.M_LAN = JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString();
				// Any language code other than V switches TableName to the same value held in
				// TableName_CatDau2.
				if (JalroTra.StartupBase.M_LAN != "V") TableName = "staff";
				M_IP_TIEN = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
				M_IP_TIEN_NT = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
				CommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
				dtCommand = JalroTra.StartupBase.SysObj.ExcuteReader(new SqlCommand(@"
select menu_id, bar, [procedure], ma_ct, rep_file from command 
where hide_yn <> 1 and ltrim(isnull([procedure], '')) <> ''
order by menu_id
")).Tables[0];
				// ShowDialog blocks, so Run returns only after the form closes; any failure above
				// is logged rather than thrown.
				_frm.ShowDialog();
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}

		/// <summary>
		/// Sends the message to the first helper window found, titled M_ProcessName followed by an
		/// index 0, 1, 2 and so on up to the number of running ZalnoVel instances. Returns false
		/// when no such window exists.
		/// </summary>
		public static bool SendMessToProcess(string nameProcess, string Message)
		{
			string packet = StartString + Message + EndString;
			bool result = false;
			Process[] processesByName = Process.GetProcessesByName("ZalnoVel");
			if (processesByName.Length > 0)
			{
				for (int i = 0; i < processesByName.Length; i++)
				{
					string windowTitle = JalroTra.StartupBase.SysObj.M_ProcessName + i.ToString();
					IntPtr hwnd = FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, windowTitle);
					// Stops at the first title that resolves to a window; later instances are not
					// tried.
					if (hwnd.ToInt32() != 0)
					{
						result = true;
						// One SendMessage call per character, so a 10-character message with its
						// four delimiter characters costs 14 calls.
						for (int j = 0; j < packet.Length; j++)
						{
							SendMessage(hwnd, RF_PROCESSMESSAGE, IntPtr.Zero, new IntPtr(packet[j]));
						}
						break;
					}
				}
			}
			return result;
		}

		public static void CallModule(string StrExecute, string parameters)
		{
			try
			{
				JalroTra.StartupBase.SysObj.SynchroFile(".", StrExecute);
				Assembly assembly = Assembly.Load(File.ReadAllBytes(App.AppPath + StrExecute));
				// Example: StrExecute "Abc.dll" loses its last three characters and gives the type
				// name "AbcStartUp"; the assembly is loaded from the file's bytes under AppPath.
				Type type = assembly.GetType(StrExecute.Trim().Substring(0, StrExecute.Trim().Length - 3) + "StartUp");
				if (type != null)
				{
					System.Reflection.MethodInfo method = type.GetMethod("FastLoader");
					if (method != null)
					{
						// For Abc.dll the body reads AppPath + "Abc.dll;AbcStartUp;FastLoader",
						// then the parameters, this process handle and HandleWaiting, each after a
						// pipe.
						string command = App.AppPath + StrExecute;
						command = command + ";" + StrExecute.Trim().Substring(0, StrExecute.Trim().Length - 3) + "StartUp;FastLoader";
						command = command + "|" + parameters;
						command = command + "|" + Process.GetCurrentProcess().Handle;
						command = command + "|" + JalroTra.StartupBase.SysObj.HandleWaiting;
						// When no helper window takes the packet, the module file is started as a
						// separate process with the same parameters.
						if (!SendMessToProcess("ZalnoVel", command))
						{
							Process.Start(App.AppPath + StrExecute.Split(';')[0], parameters.ToString());
						}
						else
						{
							Console.WriteLine(string.Format("Send Success{0}{1}", Environment.NewLine, command));
						}
					}
					else
					{
						// The module still starts as its own process after this warning.
						MessageBox.Show("Tên file hoặc namespace không hợp lệ");
						Process.Start(App.AppPath + StrExecute.Split(';')[0], parameters.ToString());
					}
				}
				else
				{
					MessageBox.Show("Tên file/namespace không đúng hoặc chưa kế thừa StartUp class");
					Process.Start(App.AppPath + StrExecute.Split(';')[0], parameters.ToString());
				}
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
	}
}
