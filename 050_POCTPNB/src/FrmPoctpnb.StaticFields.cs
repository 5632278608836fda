/*
 * Holds static state shared by every FrmPoctpnb instance: two row positions starting at zero, a
 * flag starting false, and three fixed names.
 */
namespace POCTPNB
{
    using System.Windows;
    using SmVcLib4;
    using Infragistics.Windows.Editors;
    using DalnoLio;
    using SmcbnvLib;
    using System.Windows.Controls;

    public partial class FrmPoctpnb : FormTrans
    {
        public static int iRow = 0, OldiRow = 0;
        public static bool HiddenFieldSetted = false;
        /// <summary>
        /// Length is fixed at three, so only indices 0 to 2 are valid.
        /// </summary>
        public static string[] FieldTtdb = new string[3] { "ts_db", "db_nt", "db" };
    }
}
