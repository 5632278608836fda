/*
 * Progress window that executes a list of calculation steps on a background thread. Each step
 * gives assemblies, classes, methods and parameter sets as parallel semicolon-separated lists, and
 * every entry is resolved, loaded by reflection and invoked with a dictionary of the step's own
 * property values. Progress and completion are pushed to the UI through the dispatcher. A
 * completed step is also recorded through a stored procedure and shown in the matching row of
 * StartUp.oBrowse's grid. The thread field doubles as a running flag: while it is set, closing
 * asks for confirmation and aborts the worker.
 */
using DalnoLio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SmReport4;

namespace COSXLSX.TGTTH
{
    /// <summary>
    /// Interaction logic for FrmProcess.xaml
    /// </summary>
    public partial class FrmProcess : Form
    {
        private List<ExecuteInfo> list = null;
        /// <summary>
        /// Non-null only while the worker runs; Start clears it before closing so a normal finish
        /// skips the stop prompt.
        /// </summary>
        private Thread thread;

        public FrmProcess()
        {
            InitializeComponent();
        }

        public FrmProcess(List<ExecuteInfo> _list)
        {
            InitializeComponent();
            list = _list;
            txtTienDo.Text = StartupBase.M_LAN.Equals("V") ? "Hoàn thành" : "Completed";
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // A null list means there was nothing to build. An empty list still starts the worker,
            // which finds no steps and reports completion.
            if (list == null)
            {
                DialogResult = false;
                Close();
                return;
            }

            thread = new Thread(Start);
            thread.IsBackground = true;
            thread.Start();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (thread != null)
            {
                if (ExMessageBox.Show(270101, "Có chắc chắn ngừng tính giá không?",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    // Answering anything but Yes keeps the window open and the worker running.
                    e.Cancel = true;
                    return;
                }

                try
                {
                    thread.Abort();
                }
                catch
                {
                }

                thread = null;
            }

            base.OnClosing(e);
        }

        public delegate void UpdateStatusDelegate(ExecuteInfo info, int action, int end);

        private void UpdateStatus(ExecuteInfo info, int action, int end)
        {
            txtStatus.Text = StartupBase.M_LAN.Equals("V") ? "Đang thực hiện" : "Processing";
            // action is the zero-based index: for the third of five steps this shows "3. name" and
            // step 2/5, and UpdateFinal later shows 3/5.
            txtFunction.Text = (action + 1) + ". " + (StartupBase.M_LAN.Equals("V") ? info.ten_tinh_gia : info.ten_tinh_gia2);
            txtStep.Text = action + "/" + end;
        }

        private delegate void UpdateFinalDelegate(ExecuteInfo info, int action, int end);

        private void UpdateFinal(ExecuteInfo info, int action, int end)
        {
            txtStatus.Text = StartupBase.M_LAN.Equals("V") ? "Đã thực hiện" : "Success";
            txtStep.Text = action + "/" + end;
            // Finds the grid row whose stt_rec and stt_rec0 match the step after trimming; without
            // such a row nothing is recorded.
            var row = StartUp.oBrowse.DataGrid.Records.Select(x => (x as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView).Where(x =>
                x["stt_rec"].ToString().Trim().Equals(info.stt_rec.Trim()) &&
                x["stt_rec0"].ToString().Trim().Equals(info.stt_rec0.Trim())).FirstOrDefault();
            if (row != null)
            {
                var cmd = new SqlCommand("[COSXLSX.TGTTH_SetTT]");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = info.stt_rec.Trim();
                cmd.Parameters.Add("@stt_rec0", SqlDbType.VarChar).Value = info.stt_rec0.Trim();
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = StartUp.M_User_Id;
                var dt = Sql.ExcuteReader(cmd).Tables[0];
                // The row is marked done in both languages, stamped with the procedure's date_cal
                // and time_cal and the current user name, and its tag is cleared.
                if (dt != null && dt.Rows.Count > 0)
                {
                    row["trang_thai"] = "Đã thực hiện";
                    row["trang_thai2"] = "Success";
                    row["date_cal"] = dt.Rows[0]["date_cal"].ToString();
                    row["time_cal"] = dt.Rows[0]["time_cal"].ToString();
                    row["user_name_cal"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                    row["tag"] = false;
                }
            }
        }

        private void Start()
        {
            var IsSuccess = true;
            var action = 0;
            var end = list.Count;
            foreach (var info in list)
            {
                action++;
                var stepFailed = false;
                // Controls belong to the UI thread, so this worker thread only queues updates
                // through the dispatcher.
                txtFunction.Dispatcher.BeginInvoke(new UpdateStatusDelegate(UpdateStatus), DispatcherPriority.Background, info, action - 1, end);
                var asemblies = info.file_name.Split(';');
                for (var i = 0; i < asemblies.Length; i++)
                {
                    try
                    {
                    // Entry i of file_name pairs with entry i of class_name, method and parameter;
                    // a missing counterpart throws and is reported like any other error.
                    var asembly = GetStringValue(asemblies[i]);
                    // An entry that resolves to empty, such as an Option whose condition fails, is
                    // skipped rather than treated as a failure.
                    if (string.IsNullOrEmpty(asembly)) continue;
                    var startUpPath = StartupBase.SysObj.M_StartUp_Path;
                    // Appends a trailing backslash if the startup path lacks one.
                    startUpPath += startUpPath.Substring(startUpPath.Length - 1, 1) == "\\" ? "" : "\\";
                    StartupBase.SysObj.SynchroFile(".", asembly);
                    var assembly = System.Reflection.Assembly.LoadFile(startUpPath + asembly);
                    var className = GetStringValue(string.IsNullOrEmpty(info.class_name) ? string.Empty : info.class_name.Split(';')[i]);
                    if (string.IsNullOrEmpty(className)) continue;
                    var type = assembly.GetType(className);
                    var methodName = GetStringValue(info.method.Split(';')[i]);
                    if (string.IsNullOrEmpty(methodName)) continue;
                    var methodInfo = type.GetMethod(methodName);
                    var instance = Activator.CreateInstance(type);
                    object result = null;
                    result = methodInfo.Invoke(instance, GetParameter(info, info.parameter.Split(';')[i]));
                    // An invoked method signals failure by returning a non-empty string. That text
                    // is shown and the step's remaining entries are skipped, but the next step
                    // still runs.
                    if (!string.IsNullOrEmpty(result.ToString()))
                    {
                        IsSuccess = false;
                        stepFailed = true;
                        ExMessageBox.Show(260101, StartupBase.SysObj, result.ToString(), "", MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        break;
                    }
                    }
                    catch (ThreadAbortException)
                    {
                        // Rethrown so an abort from OnClosing stops the worker instead of being
                        // reported as a step error.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        IsSuccess = false;
                        stepFailed = true;
                        ExMessageBox.Show(260101, StartupBase.SysObj, ex.InnerException != null ? ex.InnerException.Message : ex.Message, "", MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        break;
                    }
                }
                // The step is marked done only when none of its entries reported an error.
                if (!stepFailed)
                    txtStatus.Dispatcher.BeginInvoke(new UpdateFinalDelegate(UpdateFinal), DispatcherPriority.Background, info, action, end);
            }

            // The completion message appears only when every step succeeded; otherwise the window
            // just closes after the errors already shown.
            if (IsSuccess)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                { 
                    ExMessageBox.Show(260102, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    thread = null;
                    Close();
                }));
            }
            else
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    thread = null;
                    Close();
                }));
        }

        private string GetStringValue(string v)
        {
            // Conditional entries take the form Option|key=value:result, and result is returned
            // when the trimmed option value for key equals value. For example, Option|K=1:A.dll
            // gives A.dll when option K is 1 and empty otherwise. Plain text is returned
            // unchanged, and any other prefix yields empty.
            if (v.Contains("|"))
            {
                var strs = v.Split('|');
                switch (strs[0])
                {
                    case "Option":
                        var str = strs[1].Split(':');
                        var z = str[0].Split('=');
                        if (StartUp.GetOptionValue(z[0]).Trim().Equals(z[1]))
                            return str[1];
                        break;
                    case "Sysvar":

                        break;
                    default:
                        break;
                }
            }
            else
                return v;
            return string.Empty;
        }

        private object[] GetParameter(object instance, string paramName)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // Each comma-separated name must be a public property of the passed object. For an
            // ExecuteInfo in period 3, "ky,ma_kho" gives a dictionary holding ky 3 and that
            // ma_kho, wrapped as the single argument the invoked method receives. Empty names are
            // skipped and a repeated name throws.
            foreach (var p in paramName.Split(','))
            {
                if (!string.IsNullOrEmpty(p))
                    dic.Add(p, instance.GetType().GetProperty(p).GetValue(instance,null));
            }
            return new object[] { dic};
        }
    }
}
