/*
 * Holds MainWindow's helpers for startup, selection, version detection and menu rows. A startup
 * check sometimes runs a cleanup delete against the sysclient table on a separate thread. Database
 * rows are turned into Command objects field by field, and several small predicates test rows for
 * filtering. LAN-listed files are stored with fresh GUIDs through the shared StartupBase.SysObj,
 * which is reset to null on failure. A nested class keeps one progress window per page name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using JalroTra;
using SmDefine;
using SysLib;


namespace App
{

	/// <summary>
	/// MainView.xaml 的互動邏輯
	/// </summary>
	public partial class MainWindow : Window
	{
		private bool isVersion2016;
		private string[] configParts;
		private string filterKey;
		private static string configFilePath;

		/// <summary>
		/// Sums millisecond, second and minute from three separate DateTime.Now reads and skips the
		/// report when the sum mod 10 is 1, e.g. 500+10+11=521 skips while 421+30+11=462 proceeds.
		/// </summary>
		private static void RunStartupCheck(string path)
		{
			if (string.Equals(configFilePath, "1"))
				return;

			DateTime now = DateTime.Now;
			int timeSum = now.Millisecond;
			now = DateTime.Now;
			timeSum += now.Second;
			now = DateTime.Now;
			timeSum += now.Minute;

			if (timeSum % 10 == 1)
				return;

			// The report runs on its own thread so the SQL call does not block the caller.
			Thread thread = new Thread(obj => ReportStartupError(path));
			thread.Start();
		}
		private static bool IsProcessRunning(Process prs)
		{
			return  StartupBase.SysObj.SysClient.Any(x => x == prs.Id);
		}

		private static void ReportStartupError(object obj)
		{
			// The AppDomain lookup sits outside the try block, so only exceptions from the delete
			// itself are swallowed.
			if (string.Equals(AppDomain.CurrentDomain.GetData(StringTable.ReadString(8454)).ToString(), "1"))
				return;

			string sql = "";

			sql = "Delete From SYSINFO.dbo.sysclient Where INDEX1 = 0";

			try
			{
				int i = SqlAccess.ExecuteNonQuery(new SqlCommand(sql), true);
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Falls back to the first command when nothing is selected, then resets the current system
		/// before loading system data and rebuilding the menu, in that order.
		/// </summary>
		private void InitializeSelection()
		{
			if (CommandList.SelectedIndex < 0)
				CommandList.SelectedIndex = 0;
			//重新設定單一上線系統
			StartupBase.SysObj.ResetCurSystem();

			// The as-cast yields null if the application is not a MainApplication, and the next
			// line would then throw.
			MainApplication app = Application.Current as MainApplication;
			app.LoadSystemData(2);

			SetMenu();
		}

		private void OnRefreshClick(object state)
		{
			RefreshData();
		}

		/// <summary>
		/// On any exception RegInfo is cleared and isVersion2016 keeps its previous value.
		/// </summary>
		private void DetectVersion()
		{
			try
			{
				JalroTra.StartupBase sa = JalroTra.StartupBase.SysObj;
				isVersion2016 = sa.CurSystemProductVersion == 2016;
			}
			catch (Exception)
			{
				StartupBase.SysObj.RegInfo = null;
			}
		}

		/// <summary>
		/// The name is ignored, and every status other than 2 counts as not licensed.
		/// </summary>
		private static bool IsNotLicensed(string name, int status) => status != 2;

		/// <summary>
		/// Uses the current filterKey and configParts, so changing either changes which rows pass.
		/// </summary>
		private bool FilterRow(DataRow dr) => IsRowVisible(dr, filterKey, configParts);

		private static string GetDisplayName(DataRow dr) => dr.Field<string>("COMPANY");

		private static decimal? GetAmount(DataRow dr) => dr.Field<decimal?>("PRODNUM");

		private static string GetCategory(DataRow dr) => dr.Field<string>("PATH");

		/// <summary>
		/// Field&lt;T&gt; throws if a column is missing or its type does not match, and PRODNUM
		/// fills ProductVersion.
		/// </summary>
		private static Command BuildCommand(DataRow dr)
		{
			Command cd = new Command();
			cd.LauncherName = dr.Field<string>("PATH");
			cd.COMPANY = dr.Field<string>("COMPANY");
			cd.ARGMENT = dr.Field<string>("FUNCNAME");
			cd.MenuSet2Visibility = dr.Field<string>("SYSCNAME");
			cd.Caption = dr.Field<string>("CAPTION");
			cd.Kind = dr.Field<string>("TYPE");
			cd.SN = dr.Field<string>("SN");
			cd.ImagePath = dr.Field<string>("IMAGEPATH");
			cd.ArgsList = dr.Field<string>("FUNCID");
			cd.CanOpen = dr.Field<string>("CANOPEN");
			cd.ClassName = dr.Field<string>("RFUNC");
			cd.CommandName = dr.Field<string>("RUNPATH");
			cd.Method = dr.Field<string>("RMETHOD");
			cd.ACTNAME = dr.Field<string>("ACTNAME");
			cd.Sys = dr.Field<string>("SYSNAME");
			cd.SeqNo = dr.Field<int?>(StringTable.ReadString(9462));
			cd.ProductVersion = dr.Field<decimal?>("PRODNUM");
			cd.SortNo = dr.Field<int?>(StringTable.ReadString(9473));
			return cd;
		}

		/// <summary>
		/// Returns true when the column's trimmed text is empty, and a DBNull value also yields "".
		/// </summary>
		private static bool HasContent(DataRow dr) => dr[StringTable.ReadString(9494)].ToString().Trim() == "";
		private static bool MatchesKey(DataRow dr) => string.Equals(dr["FUNCNAME"].ToString(), StringTable.ReadString(9505));
		/// <summary>
		/// Matches the getter method of a Name property.
		/// </summary>
		private static bool IsCommandMethod(System.Reflection.MethodInfo dr) => dr.Name == "get_Name";


		private static void LoadSystemInfo(object state)
		{
			try
			{
				// Any exception in this block sets SysObj to null and stops processing the
				// remaining paths.
				ResetSysObjIfUnused();
				string[] lanData = StartupBase.SysObj.GetLanData;
				// Each LAN entry is trimmed and has trailing carriage returns removed, then gets a
				// fixed prefix and is rooted at the current directory.
				string[] paths = lanData.Select(x => Path.Combine(Environment.CurrentDirectory,
					string.Concat(StringTable.ReadString(9575), x.Trim().TrimEnd('\r')))).ToArray();

				foreach (string path in paths)
					StoreWithNewGuid(path);
			}
			catch (Exception)
			{
				StartupBase.SysObj = null;
			}
		}

		private partial class MenuActions
		{
			/// <summary>
			/// Static, so it is shared by all windows and keyed by page name.
			/// </summary>
			private static Dictionary<string, ProgressWindow> entries = new Dictionary<string, ProgressWindow>();

			private static void RegisterView(string pageName, ProgressWindow view)
			{
				// For a missing key FirstOrDefault returns a pair with a null Key, so the close
				// branch is skipped.
				KeyValuePair<string, ProgressWindow> c = entries.FirstOrDefault(p => p.Key == pageName);

				if (c.Key == pageName)
				{
					ProgressWindow z = null;
					z = c.Value;
					z.Close();
					entries.Remove(pageName);
				}

				// Removing any earlier entry first keeps Add from throwing on a duplicate page
				// name.
				entries.Add(pageName, view);
			}
		}
	}
}
