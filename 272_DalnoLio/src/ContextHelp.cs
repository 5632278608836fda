/*
 * Provides a HelpId attached property for WPF elements and looks up a help link for the current
 * screen. The screen id is built from StartupBase's namespace and menu id and passed to the
 * GetHelpLink stored procedure.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows;

namespace DalnoLio
{
    public sealed class ContextHelp : DependencyObject
    {
        public static string GetHelpId(DependencyObject obj)
        {
            return (string)obj.GetValue(HelpIdProperty);
        }

        public static void SetHelpId(DependencyObject obj, string value)
        {
            obj.SetValue(HelpIdProperty, value);
        }

        public static readonly DependencyProperty HelpIdProperty =
            DependencyProperty.RegisterAttached("HelpId", typeof(string), typeof(ContextHelp), new UIPropertyMetadata(""));


        internal static string GetContextHelpId()
        {
            return GetMenuHelpIdBy(StartupBase.Namespace, StartupBase.Menu_Id);
        }
        internal static string GetContextHelpLink()
        {
            string id = GetContextHelpId();
            // With no id there is no lookup and the result is "".
            if (string.IsNullOrEmpty(id)) return "";
            // The id is trimmed and lower-cased, then sent as @Language_id next to the namespace;
            // a null result becomes "".
            id = id.Trim().ToLower();
            SqlCommand cmd = new SqlCommand("GetHelpLink");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@NameSpace", SqlDbType.VarChar).Value = StartupBase.Namespace;
            cmd.Parameters.Add("@Language_id", SqlDbType.VarChar).Value = id;
            object value=Sql.ExcuteScalar(cmd, true);
            if (value == null) return "";
            return value.ToString().Trim();
        }

        internal static string GetMenuHelpIdBy(string name_space, string menu_id)
        {
            // For example, "Sales" and "12" give "Sales-12"; an empty menu id gives the namespace
            // alone.
            if (!string.IsNullOrEmpty(menu_id))
                return string.Format("{0}-{1}", name_space, menu_id);
            else
                return name_space;
        }
    }
}
