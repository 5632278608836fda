using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace LorlaNor
{
    /// <summary>
    /// Report start-up hook; both the constructor and GetData hand this instance to
    /// "WeltaLor.StartUpFilter" and do no work of their own.
    /// </summary>
    public class StartUpFilter : JalroTra.StartupBase
    {
        public static System.Data.DataSet DataSourceReport;
        public static System.Data.SqlClient.SqlCommand cmd;

        public StartUpFilter()
        {
            object[] oPara = { this };
            Call.Method("WeltaLor.StartUpFilter", "StartUpFilterConstructor", null, oPara);
        }
        public virtual void GetData()
        {
            // Virtual so a derived report can replace the data load; the instance is passed so the
            // handler can fill DataSourceReport.
            object[] oPara = { this };
            Call.Method("WeltaLor.StartUpFilter", "GetData", null, oPara);
        }
    }
}
