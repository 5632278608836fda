/*
 * Runs the dialog for one menu command and supplies the database load and save it uses. Run reads
 * the command's parameter into Loai, which decides which rows MainTabForm edits, and ends the
 * process once the dialog closes.
 */
using System;
using System.Data;
using JalroTra;
using System.Collections.Generic;
using SmcbnvLib;
using System.Linq;
using LorlaNor;

namespace Reminders
{
    class StartUp : StartupBase
    {
        #region public override void Run()

        internal static DataRow cmdinfo = null;
        internal static string Loai = "CB";

        public override void Run()
        {
            Namespace = "Peldetro";

            cmdinfo = SysFunc.GetCommandInfo(Menu_Id);

            Loai = cmdinfo["parameter"].ToString().Trim();

            MainTabForm f = new MainTabForm();
            f.Title = SysFunc.Cat_Dau(cmdinfo[IsVie ? "bar" : "bar2"].ToString().Trim());

            ContextHelp.SetHelpId(f, "PeldetroFrm" + Loai);

            f.ShowDialog();

            System.Environment.Exit(0);
        }

        #endregion public override void Run()

        #region GetList

        /// <summary>
        /// Returns every integer from start to end inclusive, e.g. GetList(1, 3) gives {1, 2, 3};
        /// when start is greater than end it returns an empty array.
        /// </summary>
        internal static int[] GetList(int start, int end)
        {
            List<int> lst = new List<int>();
            for (int i = start; i <= end; i++) lst.Add(i);
            return lst.ToArray();
        }

        #endregion GetList

        #region Load

        internal static DataSet Load(string loai)
        {
            return Sql.ExcuteReader(String.Format("EXEC Peldetro_Load '{0}'", Quote(loai)));
        }

        #endregion Load

        #region Save

        internal static void Save(string loai, List<ICbnv> list)
        {
            // Builds one UPDATE per item, keyed by loai and name, and sends them joined by
            // newlines as one batch.
            var lst = list.Select(x => $"UPDATE dmcbnv SET content = '{Quote(x.Text)}' WHERE loai = '{Quote(loai)}' AND name = '{Quote(x.Name)}';").ToArray();
            Sql.ExcuteNonQuery(String.Join("\n", lst));
        }

        static string Quote(string value)
        {
            // Doubles each single quote so the value fits inside a quoted SQL literal, e.g. a'b
            // becomes a''b. Null stays null, which the interpolation and String.Format callers
            // render as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion Save
    }
}
