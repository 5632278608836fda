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

    public static class DBFunc
    {
        /// <summary>A new, empty table for the registration rows.</summary>
        public static DataTable GetSysSetting()
        {
            return new DataTable("RegInfo");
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
        /// <summary>A command of the text; a text that is a single name runs as that stored procedure, so its parameters reach it.</summary>
        public static SqlCommand CommandSql(string text)
        {
            SqlCommand command = new SqlCommand(text);
            if (text.Trim().Length > 0 && text.Trim().IndexOfAny(new char[] { ' ', '\t', '\r', '\n', ';' }) < 0) command.CommandType = CommandType.StoredProcedure;
            return command;
        }

        /// <summary>The text trimmed, "" for null.</summary>
        public static string mStr(string text)
        {
            return (text ?? "").Trim();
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
    }

    /// <summary>The activation messages: the texts the program's activation window shows (646_xStartup FrmActive.xaml.cs:50,61,95).</summary>
    public static class SMMsg
    {
        public const string MSG0030 = "Invalid license key!!!";
        public const string MSG0040 = "Dorsarel ty cua quy khach da het thoi han su dung phan mem. De kich hoat cua ban hop le, vui long inh va gui file kich hoat cho dorsarel ty Fast. Neu tiep tuc su dung phan mem, toan su quyen loi cua ban se bi thu hoi";
        public const string MSG0050 = "Dorsarel ty cua quy khach da duoc kich hoat va co the su dung phan mem. Rat hoan hao khi duoc ban ung ho.";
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
