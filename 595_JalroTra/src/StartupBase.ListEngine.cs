using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SmDefine;
using SmErrorLib;

namespace JalroTra
{
    /// <summary>
    /// The list state a list module's StartUp and its edit window (newForm) share through the
    /// base: the list's table, view and key columns, the task and key being edited, the row last
    /// saved, and the row reader GetRow. Written for 518_TNCNTN, whose StartUp declares none of
    /// these; the built list modules (034_Inkho, 436_GLPPTGGS ...) keep the same members on their
    /// own StartUp.
    /// </summary>
    public partial class StartupBase
    {
        /// <summary>The module is a catalogue (dmdm list) whose rows are edited in a FormList.</summary>
        public bool setformListType;

        /// <summary>Run opens the list's browse at once.</summary>
        public bool isAutoloadformList;

        /// <summary>The border of the list's browse window.</summary>
        public FormBorderStyle MainFormBorderStyle = FormBorderStyle.Sizable;

        /// <summary>The list's table (also its dmdm code), the view the edit window reads, its key
        /// column(s) (';'-separated) and its name column.</summary>
        public static string sqlTableName = string.Empty;
        public static string sqlTableView = string.Empty;
        public static string SqlTableKey = string.Empty;
        public static string SqlTableObjectName = string.Empty;

        /// <summary>The list's name in messages ("Chưa vào mã [...]").</summary>
        public static string TableName = string.Empty;
        public static string titleWindow = string.Empty;
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>The key value(s) of the row being edited, in SqlTableKey's order.</summary>
        public static string currSqlTableKey = string.Empty;
        /// <summary>The row the edit window last saved; null when nothing was saved.</summary>
        public static DataTable LastEditTable = null;

        /// <summary>The number formats of amounts and foreign-currency amounts (options M_IP_TIEN,
        /// M_IP_TIEN_NT).</summary>
        public static string M_IP_TIEN = string.Empty;
        public static string M_IP_TIEN_NT = string.Empty;

        /// <summary>
        /// The row of currSqlTableKey in the given table or view; for Add, the table's columns
        /// with no rows. Null if the query fails.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable resTable = null;
            SqlCommand sqlcomm = new SqlCommand();
            try
            {
                string sql = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                    sql += "1=0";
                else
                {
                    DataTable fieldList = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] values = currSqlTableKey.Split(';');
                    string[] fields = SqlTableKey.Split(';');
                    for (int i = 0; i < fields.Count(); i++)
                    {
                        if (i > 0) sql += " and";
                        DataRow[] dtrs = fieldList.Select("name='" + fields[i] + "'");
                        sql += " " + fields[i] + "=@" + fields[i];
                        sqlcomm.Parameters.Add("@" + fields[i], LordeVik.ListFunc.GetSqlDBType(dtrs[0]["datatype"].ToString())).Value = values[i];
                    }
                }
                sqlcomm.CommandText = sql;
                resTable = SysObj.ExcuteReader(sqlcomm).Tables[0];
            }
            catch (SqlException sqlError)
            {
                ErrorLog.CatchMessage(sqlError);
            }
            return resTable;
        }
    }
}
