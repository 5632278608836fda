/*
 * Decides whether the current user may add, copy, edit or view a given procedure. Administrators
 * always pass. For others, the answer comes from the command table and the user's '/'-separated
 * menu id lists, and is cached per mode and lowercased name. CheckPermission is the entry point,
 * and it calls CheckPermissionByExe only on a cache miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SmDefine;
using System.Data;

namespace DalnoLio
{
    class RightManager
    {
        /// <summary>
        /// Add and Copy share this cache, so the first answer for either mode is reused for both.
        /// </summary>
        private static Dictionary<string, bool> dic_add = new Dictionary<string, bool>();
        private static Dictionary<string, bool> dic_edit = new Dictionary<string, bool>();
        private static Dictionary<string, bool> dic_read = new Dictionary<string, bool>();

        internal static bool CheckPermission(ActionTask mode, string filename)
        {
            // Administrators bypass the lookup, and nothing is cached for them.
            if (Sys.User.Is_admin == 1)
                return true;

            // Names are normalised before use as cache keys, so " Form1 " and "form1" share one
            // entry.
            filename = filename.ToLower().Trim();
            // Modes other than Add, Copy, Edit and View fall through and are denied.
            switch (mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    // A denial is cached too, so a later change to the user's rights is not seen
                    // here once a name has been looked up.
                    if (!dic_add.ContainsKey(filename))
                        dic_add.Add(filename, CheckPermissionByExe(mode, filename));
                    return dic_add[filename];
                case ActionTask.Edit:
                    if (!dic_edit.ContainsKey(filename))
                        dic_edit.Add(filename, CheckPermissionByExe(mode, filename));
                    return dic_edit[filename];
                case ActionTask.View:
                    if (!dic_read.ContainsKey(filename))
                        dic_read.Add(filename, CheckPermissionByExe(mode, filename));
                    return dic_read[filename];
            }
            return false;
        }

        private static string[] r_add = null;
        private static string[] r_edit = null;
        private static string[] r_read = null;
        /// <summary>
        /// Lazily splits the first UserInfo row's r_add column on '/', so "12/34" gives
        /// ["12","34"].
        /// </summary>
        private static string[] R_add
        {
            get
            {
                if (r_add == null)
                    r_add = StartupBase.SysObj.UserInfo.Rows[0]["r_add"].ToString().Split('/');

                return r_add;
            }
        }
        private static string[] R_edit
        {
            get
            {
                if (r_edit == null)
                    r_edit = StartupBase.SysObj.UserInfo.Rows[0]["r_edit"].ToString().Split('/');

                return r_edit;
            }
        }
        private static string[] R_read
        {
            get
            {
                if (r_read == null)
                    r_read = StartupBase.SysObj.UserInfo.Rows[0]["r_read"].ToString().Split('/');

                return r_read;
            }
        }
        private static bool CheckPermissionByMenu(ActionTask currActionTask, string menu_id)
        {
            switch (currActionTask)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    // Contains compares whole strings, so with the list ["12","34"] the menu id
                    // "12" passes but "1" does not.
                    return R_add.Contains(menu_id);
                case ActionTask.Edit:
                    return R_edit.Contains(menu_id);
                case ActionTask.View:
                    return R_read.Contains(menu_id);
                default:return false;
            }
        }

        private static bool CheckPermissionByExe(ActionTask mode, string filename)
        {
            // Several command rows may name the same procedure, and any single one whose menu id
            // is granted for the mode is enough.
            var perm = StartupBase.SysObj.CommandInfo.Rows.Cast<DataRow>().FirstOrDefault(
                x =>
                {
                    var ctrl_name = x["procedure"].ToString();
                    if (!filename.Equals(ctrl_name, StringComparison.OrdinalIgnoreCase))
                        return false;
                    if (!CheckPermissionByMenu(mode, x["menu_id"].ToString()))
                        return false;
                    return true;
                }
            );
            return perm != null;
        }

    }

}
