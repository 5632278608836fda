// SysLib's own helper classes that its code calls but that no part of the tree holds. Each is written
// from how SysObject and SysEnv call it, on SysObject's own options, variables and connection pool.
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace SysLib
{
    /// <summary>
    /// Row, table and parameter helpers used when SysObject loads its tables.
    /// </summary>
    internal static class Sys_ClassObject
    {
        /// <summary>
        /// The result set at index, or null when the query returned fewer sets.
        /// </summary>
        internal static DataTable GetTable(DataSet ds, int index)
        {
            return ds != null && ds.Tables.Count > index ? ds.Tables[index] : null;
        }

        /// <summary>
        /// A table that did not load stops the caller, naming the table.
        /// </summary>
        internal static void CheckTable(DataTable table, string name)
        {
            if (table == null) throw new InvalidOperationException("The " + name + " table was not loaded.");
        }

        internal static SqlParameter ParamScalar(string name, SqlDbType type)
        {
            return new SqlParameter(name, type);
        }

        internal static object GetRow(DataRow row, string column)
        {
            return row[column];
        }

        internal static string GetString(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        /// <summary>
        /// DBNull, null and blank text read as 0.
        /// </summary>
        internal static int GetInt32(object value)
        {
            return IsRowEmpty(value) ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        internal static bool IsRowEmpty(object value)
        {
            return value == null || value == DBNull.Value || value.ToString().Trim() == "";
        }

        internal static DateTime CToD(string value, CultureInfo culture)
        {
            return DateTime.Parse(value.Trim(), culture);
        }

        internal static void SetVariable(SysObject owner, string name, object value)
        {
            owner.SetSysvar(name, value);
        }

        /// <summary>
        /// Unlike SysObject.SetOption, which adds, this replaces a value already stored under the name.
        /// </summary>
        internal static void SetOption(SysObject owner, string name, object value)
        {
            owner.RemoveOption(name.ToLower());
            owner.AddOption(name, value);
        }

        /// <summary>
        /// Sets the main form's property of the same name (any case), at idle priority on its thread,
        /// when the form has a writable one.
        /// </summary>
        internal static void SetMainFormOption(SysObject owner, string name, object value)
        {
            Window form = owner.MainForm;
            if (form == null) return;
            PropertyInfo property = form.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite) return;
            form.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate
            {
                property.SetValue(form, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
            }));
        }

        internal static DataRow GetNewRow(DataTable table)
        {
            return table.NewRow();
        }

        internal static void SetRow(DataRow row, string column, object value)
        {
            row[column] = value;
        }

        internal static void InsertRow(DataTable table, DataRow row)
        {
            table.Rows.Add(row);
        }

        /// <summary>
        /// Gives the tables UpdateInfo2 loaded the sort their lookups find rows by: the documents by
        /// DMDM_SORT and the posting rows by POSTINFO_SORT (as UpdateDmdm and UpdatePostInfo do), the
        /// template options by template and option name (UpdateTemplateInfo).
        /// </summary>
        internal static void UpdateZWindows(SysObject owner)
        {
            owner.DmdmInfo.DefaultView.Sort = "DMDM_SORT";
            owner.DmPostInfo.DefaultView.Sort = "POSTINFO_SORT";
            System_CommonMethods.UpdateTemplateInfo(owner);
        }
    }

    internal static class Sys_ClassFunction
    {
        /// <summary>
        /// The option as text; a missing option reads as "".
        /// </summary>
        internal static string GetString(SysObject owner, string name)
        {
            return Convert.ToString(owner.GetOption(name), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The configuration values LoadSysVars reads and writes are SysObject's system variables.
    /// </summary>
    internal static class CLJ
    {
        internal static object GetConfigValue(SysObject owner, string name)
        {
            return owner.GetSysVar(name);
        }

        internal static void SetConfigValue(SysObject owner, string name, object value)
        {
            owner.SetSysvar(name, value);
        }
    }

    internal static class CDataBase
    {
        internal static DataSet ExecuteReturnDataSet(SysObject owner, SqlCommand command)
        {
            return owner.ExcuteReader(command);
        }

        internal static string GetConnectionString(SysObject owner)
        {
            return owner.M_ConnectString;
        }
    }

    internal static class ComFunction
    {
        /// <summary>
        /// The first of the two query texts that is not empty.
        /// </summary>
        internal static string GetSqlQuerySM(string query, Type owner, string fallback)
        {
            return string.IsNullOrEmpty(query) ? fallback : query;
        }
    }

    internal static class DConvert
    {
        /// <summary>
        /// Text that is not a whole number reads as 0.
        /// </summary>
        internal static int ToInt32(string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }

    internal static class GApp
    {
        internal const string CrLf = "\r\n";

        internal static bool IsNull(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }

    internal static class DetailMessageBox
    {
        internal static MessageBoxResult Show(string text)
        {
            return MessageBox.Show(text);
        }
    }

    internal static class System_CommonMethods
    {
        /// <summary>
        /// Sorts the template options on their first two columns, the template and the option name,
        /// so GetOption(Template, OptionName) finds a template's own value.
        /// </summary>
        internal static void UpdateTemplateInfo(SysObject owner)
        {
            DataTable options = owner.TemplateOptions;
            if (options != null && options.Columns.Count >= 2)
                options.DefaultView.Sort = options.Columns[0].ColumnName + ", " + options.Columns[1].ColumnName;
        }
    }

    /// <summary>
    /// Reports are raised through ReportAdapter: ShowReport posts the arguments to the handler
    /// registered under the id.
    /// </summary>
    internal static class SmReport
    {
        internal static ReportArgs Args()
        {
            return new ReportArgs();
        }

        internal static void ShowReport(string id, ReportArgs args)
        {
            ReportAdapter.Post(id, args);
        }
    }

    internal static class SqlHelper
    {
        /// <summary>
        /// A command that runs the named stored procedure.
        /// </summary>
        internal static SqlCommand CreateSqlCommand(string procedureName)
        {
            SqlCommand command = new SqlCommand(procedureName);
            command.CommandType = CommandType.StoredProcedure;
            return command;
        }
    }

    internal static class Logs
    {
        internal static class User
        {
            /// <summary>
            /// The unit code the session works in, as ChangeDmdvcs last set it.
            /// </summary>
            internal static string Current = "";

            internal static void SetCurrentUser(string unitCode)
            {
                Current = unitCode;
            }
        }
    }

    internal static class ObjectExtensions
    {
        /// <summary>
        /// null and DBNull read as "".
        /// </summary>
        internal static string Str(this object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }
    }

    internal sealed class AsyncCallContext
    {
        public SysObject Owner;
        public IAsyncResult AsyncResult;
        public int Index;
    }

    internal sealed class AsyncWorkItem
    {
        public AsyncCallContext Context;
        public SqlCommand Command;
        public SqlConnection Connection;

        /// <summary>
        /// Waits for the command started by ASyncExcuteNonQuery, then closes the connection and frees
        /// the pool slot.
        /// </summary>
        public void CloseConnectionWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Command.EndExecuteNonQuery(Context.AsyncResult);
            }
            finally
            {
                Connection.Close();
                Context.Owner.QConnectStatus[Context.Index] = 0;
            }
        }
    }

    /// <summary>
    /// Shows the SQL log switch on the main form.
    /// </summary>
    internal sealed class MainFormPropertySetter
    {
        public SysObject Owner;
        public PropertyInfo Property;

        public void ApplyMainForm()
        {
            Property.SetValue(Owner.MainForm, Owner.isEnableSqlLog, null);
        }
    }

    internal sealed class PropertyContext
    {
        public SysObject Owner;
        public string Id;
        public int State;
    }

    /// <summary>
    /// Sets the main form's indexed property: form[Id] = State.
    /// </summary>
    internal sealed class MainFormStringSetter
    {
        public PropertyContext Context;
        public PropertyInfo Property;

        public void ApplyMainFormValue()
        {
            Property.SetValue(Context.Owner.MainForm, Context.State, new object[] { Context.Id });
        }
    }

    internal sealed class StringPropertyContext
    {
        public SysObject Owner;
        public string Id;
        public string Key;
    }

    /// <summary>
    /// Sets the main form's indexed property: form[Id] = Key.
    /// </summary>
    internal sealed class MainFormValueSetter
    {
        public StringPropertyContext Context;
        public PropertyInfo Property;

        public void ApplyMainFormText()
        {
            Property.SetValue(Context.Owner.MainForm, Context.Key, new object[] { Context.Id });
        }
    }

    internal partial class SysEnv
    {
        /// <summary>
        /// The language of the SQL error texts; "" keeps SQL Server's own messages.
        /// </summary>
        internal static string Lan = "";

        internal static void SetEnv(string language)
        {
            Lan = language;
        }

        /// <summary>
        /// SysEnv's own SysObject is the one the middle server serves, reached with the server
        /// settings (MMP_Server.xml) in the given folder.
        /// </summary>
        static void fInit(ref SysObject sysObject, string startUpPath)
        {
            RemotingClient.InitClientRemoteObject(ref sysObject, startUpPath);
        }
    }
}
