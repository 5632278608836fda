using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net;
using System.Windows;
using SmErrorLib;
using SysLib;

namespace Sm
{
    /// <summary>The shell's SysObject, through which the helpers below reach the database.</summary>
    public static class CurVar
    {
        public static SysObject SysObj;
    }

    /// <summary>Shows an exception that broke a dialog: it is logged and shown.</summary>
    public static class SmExceptionUtils
    {
        public static void HandleShowDialogException(Exception ex)
        {
            ErrorLog.CatchMessage(ex);
        }
    }

    public static class DBFunc
    {
        /// <summary>A new, empty table for the registration rows.</summary>
        public static DataTable GetSysSetting()
        {
            return new DataTable("RegInfo");
        }
    }

    public static class SqlFunc
    {
        /// <summary>The registration rows the SysObject holds, read through its tamper check (null when they fail it).</summary>
        public static DataTable GetAllData(SysObject sysObj)
        {
            return sysObj.GetRegInfo();
        }
    }

    public static class UFunc
    {
        public static string GetHostName()
        {
            return Dns.GetHostName();
        }
    }

    /// <summary>Commands on the shell's connection (CurVar.SysObj).</summary>
    public static class DataBaseOperator
    {
        /// <summary>A command bound to the shell's connection, opened if it is closed.</summary>
        public static SqlCommand GetSqlCommand(string text = "")
        {
            SqlConnection conn = CurVar.SysObj.SysConn;
            if (conn.State != ConnectionState.Open) conn.Open();
            return new SqlCommand(text, conn);
        }

        /// <summary>
        /// Whether the server-side object the activation reads its time from exists. The source does not
        /// name that object, so it is never found and the time is read with GETDATE().
        /// </summary>
        public static bool IsExistsCommand()
        {
            return false;
        }

        public static DataSet GetDataSet(SqlCommand command)
        {
            return CurVar.SysObj.ExcuteReader(command);
        }

        /// <summary>Writes the table's rows to the debug output.</summary>
        public static void DebugTableData(DataTable table)
        {
            if (table == null) return;
            foreach (DataRow row in table.Rows)
                Debug.WriteLine(string.Join(" | ", row.ItemArray));
        }
    }

    public static class StateTools
    {
        public static SqlCommand CommandSql(string text)
        {
            return new SqlCommand(text);
        }

        /// <summary>The text trimmed, "" for null.</summary>
        public static string mStr(string text)
        {
            return (text ?? "").Trim();
        }

        public static DataSet mDataSet(SqlCommand command)
        {
            return CurVar.SysObj.ExcuteReader(command);
        }
    }

    /// <summary>The system settings read at start-up, by code.</summary>
    public static class MainSys
    {
        public static readonly Dictionary<string, object> Config = new Dictionary<string, object>();

        public static void SetConfig(string code, object value)
        {
            Config[code] = value;
        }
    }

    /// <summary>Message boxes; visibleTime is the number the callers give each message.</summary>
    public static class SmMessageBox
    {
        public static MessageBoxResult Show(int visibleTime, string message, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(visibleTime, message, "", button, icon);
        }

        public static MessageBoxResult Show(int visibleTime, string message, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(message, caption, button, icon);
        }

        public static MessageBoxResult showMessageBox(int visibleTime, string message, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(visibleTime, message, "", button, icon);
        }
    }

    /// <summary>The activation messages.</summary>
    public static class SMMsg
    {
        public const string MSG0030 = "Invalid license key!";
        public const string MSG0040 = "The licence period of your company has expired. To activate it, please send the activation file to the supplier.";
        public const string MSG0050 = "Your company has been activated and can use the software.";
    }
}

namespace Sm.Net
{
    public static class SmClient
    {
        /// <summary>Runs the query on the shell's SysObject.</summary>
        public static DataSet WebGet_SqlExec(SqlCommand command)
        {
            return Sm.CurVar.SysObj.ExcuteReader(command);
        }
    }
}

namespace Sm.Driver
{
    public static class Utility
    {
        /// <summary>The folder of the running program, ending with a separator.</summary>
        public static string GetExecutablePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}

namespace Sm.Error
{
    public static class Logger
    {
        public static void Error(string message)
        {
            ErrorLog.AddMsg(message, "Error");
        }
    }
}

namespace Sm.StartUp
{
    public static class StartupProject
    {
        public static void callErrMsg(Exception ex)
        {
            ErrorLog.CatchMessage(ex);
        }
    }
}
