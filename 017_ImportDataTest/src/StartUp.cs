using System.Data;
using System.Windows;
using DalnoLio;

namespace ImportDataTest
{
    /// <summary>
    /// The import session the C_ImportVoucher pieces read: the user, the M_CHECK_LONG option, the
    /// waiting window, the imported form's structure, the column formats, the import messages and
    /// the notice errors gathered for the error browse.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static string _User_id;
        public static string M_CHECK_LONG = string.Empty;
        public static Window waiting;
        public static DataSet DataImpStruct = new DataSet();
        public static DataTable tbFormatEx = new DataTable();
        public static DataTable dtImexMessage = new DataTable();
        public static DataTable tbNoticErr = NewNoticErr();

        /// <summary>tag, title, col1, col2 and col3 (the first field column), as C_ImportVoucher.9.cs fills it.</summary>
        private static DataTable NewNoticErr()
        {
            DataTable tb = new DataTable("NoticErr");
            tb.Columns.Add("tag", typeof(int));
            tb.Columns.Add("title", typeof(string));
            tb.Columns.Add("col1", typeof(string));
            tb.Columns.Add("col2", typeof(string));
            tb.Columns.Add("col3", typeof(string));
            return tb;
        }
    }
}
