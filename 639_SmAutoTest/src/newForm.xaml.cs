/*
 * Lists the loaded commands in a grid and runs them one by one as test modules. cmdRun takes the
 * filtered records and a start row. A BackgroundWorker then repeats one pass every three seconds.
 * Each pass runs on the UI thread, launches the next command into an idle ZalnoVel process, and
 * moves iRow past modules whose files are absent. The loop ends when the rows run out or cmdStop
 * clears isContinue.
 */
using JalroTra;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace SmAutoTest
{
	public partial class newForm : JalroTra.FormList
	{
		public delegate void DDoWork(object s, DoWorkEventArgs e);

		private EditModeBindingObject FormInEditMode;

		private DataTable newDataTable = new DataTable();

		private DataTable OldRow = null;

		/// <summary>
		/// Checked both inside a pass and before rescheduling; clearing it stops the loop after the
		/// current pass.
		/// </summary>
		public bool isContinue = true;

		/// <summary>
		/// Index into Commands of the next command to launch; set by cmdRun and advanced only by
		/// bw_DoWork.
		/// </summary>
		private int iRow = 0;

		private int RunningProcessId = -1;

		private Infragistics.Windows.DataPresenter.DataRecord[] Commands = null;

		public newForm()
		{
			InitializeComponent();
			base.BindingSysObj = JalroTra.StartupBase.SysObj;
			base.DisplayLanguage = JalroTra.StartupBase.M_LAN;
			LorlaNor.SysFunc.LoadIcon(this);
			FormInEditMode = (JalroTra.EditModeBindingObject)base.FindResource("IsInEditMode");
		}

		private void LoadForm()
		{
			base.Title = StartUp.titleWindow;
			grd.DataSource = StartUp.dtCommand.DefaultView;
			StartUp.dtCommand.DefaultView.Sort = "menu_id";
		}

		private void newForm_Loaded(object sender, RoutedEventArgs e)
		{
			LoadForm();
		}

		private void cmdRun_Click(object sender, RoutedEventArgs e)
		{
			isContinue = true;
			int startIndex = 0;
			// Snapshot of the grid's filtered rows in display order, taken once per run.
			Commands = grd.RecordManager.GetFilteredInDataRecords().ToArray();
			if (txtMenu_id.Text != "")
			{
				// Example: text "X - Abc.dll" matches the row whose menu_id is "X"; an id that is
				// not found starts from row 0.
				startIndex = Array.FindIndex(Commands, (Infragistics.Windows.DataPresenter.DataRecord x) => x.Cells["menu_id"].Value.ToString() == txtMenu_id.Text.Split('-')[0].Trim());
				startIndex = ((startIndex < 0) ? 0 : startIndex);
			}
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += delegate (object s1, DoWorkEventArgs e1)
			{
				// DoWork only forwards to the UI thread through Dispatcher.Invoke, so bw_DoWork
				// can touch controls while the worker thread waits.
				base.Dispatcher.Invoke(new DDoWork(bw_DoWork), s1, e1);
			};
			backgroundWorker.RunWorkerCompleted += bw_RunWorkerCompleted;
			iRow = startIndex;
			backgroundWorker.RunWorkerAsync();
		}

		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (!isContinue)
			{
				return;
			}
			// A new timer waits three seconds, then restarts the same worker and stops itself,
			// giving one pass per tick.
			DispatcherTimer t = new DispatcherTimer();
			t.Interval = new TimeSpan(0, 0, 3);
			t.Tick += delegate
			{
				(sender as BackgroundWorker).RunWorkerAsync();
				t.Stop();
			};
			t.Start();
		}

		/// <summary>
		/// One pass: the module is launched only when the last launched helper has exited or lost
		/// its window title, and then only into a ZalnoVel instance that has a blank title, which
		/// is treated as idle.
		/// </summary>
		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				DataRowView dataRowView = Commands[iRow].DataItem as DataRowView;
				if (isContinue)
				{
					// When RunningProcessId is -1 or that process has exited, nothing matches, so
					// a new launch is allowed.
					Process runningProcess = (ProcessExists(RunningProcessId) ? Process.GetProcessById(RunningProcessId) : null);
					if (runningProcess == null || runningProcess.MainWindowTitle == "")
					{
						Process[] processesByName = Process.GetProcessesByName("ZalnoVel");
						foreach (Process candidate in processesByName)
						{
							if (candidate.MainWindowTitle.Trim() == "")
							{
								RunningProcessId = candidate.Id;
								txtMenu_id.Text = $"{dataRowView["menu_id"]} - {dataRowView["procedure"]}";
								StartUp.CallModule(dataRowView["procedure"].ToString().Trim(), dataRowView["menu_id"].ToString());
								// After a launch, iRow moves on and each following module file is
								// synced; rows whose file is still missing under the startup path
								// are skipped.
								iRow++;
								if (iRow < Commands.Length)
								{
									JalroTra.StartupBase.SysObj.SynchroFile(".", Commands[iRow].Cells["procedure"].Value.ToString().Trim());
								}
								while (iRow < Commands.Length && !File.Exists(string.Format("{0}{1}", JalroTra.StartupBase.SysObj.M_StartUp_Path, Commands[iRow].Cells["procedure"].Value.ToString().Trim())))
								{
									iRow++;
									if (iRow < Commands.Length)
									{
										JalroTra.StartupBase.SysObj.SynchroFile(".", Commands[iRow].Cells["procedure"].Value.ToString().Trim());
									}
								}
								// Clears isContinue once iRow passes the last row, so
								// bw_RunWorkerCompleted schedules no further pass.
								isContinue &= iRow < Commands.Length;
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				SmErrorLib.ErrorLog.CatchMessage(ex);
			}
		}

		private bool ProcessExists(int id)
		{
			return Process.GetProcesses().Any((Process x) => x.Id == id);
		}

		private void cmdStop_Click(object sender, RoutedEventArgs e)
		{
			isContinue = false;
		}

		private void cmdTest_Click(object sender, RoutedEventArgs e)
		{
			MessageBox.Show(StartUp.dtCommand.DefaultView.Count.ToString());
		}
	}
}
