/*
 * Writes the balances held in StartUp.dtGlcd1 to an HTKK XML file under QĐ 48. On load, the path
 * box is filled from StartUp.K_XML and the year of StartUp.Ngay_ct1, and the browse button lets
 * the user change it. OK calls HTKK.Save, which reads the ordered account list from cdps_htkk,
 * looks up each account in dtGlcd1, and emits six cells per account between a fixed header and
 * footer. On success a done message is shown and the dialog closes. Otherwise focus returns to the
 * path box.
 */
using System;
using System.Windows;
using LorlaNor;
using JalroTra;
using SmReport;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using SmErrorLib;
using System.Collections.Generic;
using System.Text;

namespace Glcd1200
{
    public partial class Glcd1F4 : SmReport.FormFilter
    {
        #region Globals
        /// <summary>
        /// Static backing field for Mau, so its value is shared by every Glcd1F4 instance.
        /// </summary>
        static string mau;
        #endregion Globals


        #region Initialization and Loading
        public Glcd1F4()
        {
            InitializeComponent();

        }
        #endregion Initialization and Loading

        #region Loaded, Okeyed, Closing
        /// <summary>
        /// Save returns false when the user declines to overwrite, when cdps_htkk has no rows, or
        /// when writing fails, so the user stays on the path box to retry.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKK.Save(txtPath.Text, StartUp.dtGlcd1))
            {
                txtPath.Focus();
            }
            else
            {
                ExMessageBox.Show(3100, StartupBase.SysObj,
                    "Chương trình đã thực hiện xong!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Close();
            }
        }
        #endregion Loaded, Okeyed, Closing
        #region Control Events
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            //continue to use the last used directory
            string path = Path.GetDirectoryName(txtPath.Text);
            // The directory is set only if it exists. This is a process-wide change, so it also
            // affects later relative paths.
            if (Directory.Exists(path))
                Directory.SetCurrentDirectory(path);

            // Overwrite prompting is left to Save_qd48, which asks its own Yes/No question before
            // writing.
            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = Path.GetFileName(txtPath.Text);
            if (dlg.ShowDialog() == true)
                txtPath.Text = dlg.FileName;
        }
        #endregion 

        #region Global Variables
        public static string Mau
        {
            get { return mau; }
            set { mau = value; }
        }

        #endregion

        private void FrmGlcd1F4_Loaded(object sender, RoutedEventArgs e)
        {
            // A backslash is added only when K_XML lacks a trailing one. The "\\\\" literal adds
            // two backslash characters, so "C:\Data" becomes "C:\Data\\48_05_CDTK_{year}.XML".
            string strPath = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\";
            strPath += String.Format("48_05_CDTK_{0}.XML", StartUp.Ngay_ct1.Year);
            txtPath.Text = strPath;
            SysFunc.LoadIcon(this);
        }
    }

    #region HTKK
    /// <summary>
    /// Builds the HTKK XML as a list of text lines and writes them, without using an XML library.
    /// </summary>
    static class HTKK
    {

        #region Write TT188

        /// <summary>
        /// Save file HTKK theo QĐ 48.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns></returns>
        public static bool Save(string fileName, DataTable dtGlcd1)
        {
            return Save_qd48(fileName, dtGlcd1);
        }
        /// <summary>
        /// The cdps_htkk row order fixes the order of the accounts in the file and the cell id each
        /// one receives. dtGlcd1 only supplies the amounts.
        /// </summary>
        public static bool Save_qd48(string fileName, DataTable dtGlcd1)
        {
            if (System.IO.File.Exists(fileName))
            {
                if (ExMessageBox.Show(3105, StartupBase.SysObj, String.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return false;
            }
            SqlCommand command = new SqlCommand("SELECT stt, tk "
+ "FROM cdps_htkk ORDER BY stt");


            DataSet data = StartupBase.SysObj.ExcuteReader(command);
            // When there are no mapping rows, this returns false without a message, so the dialog
            // just refocuses the path.
            if (data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0) return false;
            string fileTemp = System.Environment.GetEnvironmentVariable("Temp");
            System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
            string file = fileTemp + "\\" + fi.Name;
            if (System.IO.File.Exists(file))
                System.IO.File.Delete(file);


            List<string> content = new List<string>();
            string[] header = new string[]{
                "<!DOCTYPE Sections SYSTEM \"..\\..\\InterfaceTemplates\\Schema.dtd\">",
                "<Sections Version=\"320\">",
                "<Section Dynamic=\"0\" MaxRows=\"0\">",
                "<Cells>"};
            content.AddRange(header);
            int id, id2;
            // Both ids start at 39 and rise by one per mapping row, so the third account's cells
            // are R_41, V_41 and so on. CellID and CellID2 always carry the same number.
            id = id2 = 39;
            DataView data2 = new DataView(dtGlcd1);
            // Sorting on tk lets FindRows look up by account. An account missing from dtGlcd1 gets
            // a null row, which WriteRow writes as zeros. If several rows match, only the first is
            // used.
            data2.Sort = "tk";
            DataRowView data3 = null;
            foreach (DataRow r in data.Tables[0].Rows)
            {
                string tk = r["tk"].ToString();
                DataRowView[] d = data2.FindRows(tk);
                if (d.Length == 0) data3 = null;
                else data3 = d[0];
                content.AddRange(WriteRow(data3, id, id2));
                id++;
                id2++;
            }
            // These two cells use fixed ids 171 and 173 with empty values, independent of how many
            // accounts were written.
            content.Add("<Cell CellID=\"AH_171\" CellID2=\"R_171\" Encode=\"1\" Value=\"\"/>");
            content.Add("<Cell CellID=\"AH_173\" CellID2=\"R_173\" Encode=\"1\" Value=\"\"/>");
            content.Add("</Cells>");
            content.Add("</Section>");
            content.Add("</Sections>");

            try
            {
                // Any exception from the write itself is reported as a path error and returns
                // false. Anything else is logged by the outer catch.
                try
                {
                    System.IO.File.WriteAllLines(fileName, content.ToArray(), Encoding.UTF8);
                }
                catch
                {
                    ExMessageBox.Show(3107, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                // The file is checked after writing, and a missing file is treated as a failure.
                if (!System.IO.File.Exists(fileName))
                {
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        #endregion Write
        /// <summary>
        /// {0} is the column letter, {1} and {2} the ids, and {3} the value. For example, ("R", 39,
        /// 39, "1500") gives &lt;Cell CellID="R_39" CellID2="R_39" Encode="1" Value="1500"/&gt;.
        /// </summary>
        private static string cellFormat = "<Cell CellID=\"{0}_{1}\" CellID2=\"{0}_{2}\" Encode=\"1\" Value=\"{3}\"/>";

        /// <summary>
        /// Emits six cells for one account. The fields no_dk, co_dk, ps_no, ps_co, no_ck and co_ck
        /// map in that order to the letters R, V, Z, AD, AH and AM. A null row leaves all six
        /// values null, so each becomes "0".
        /// </summary>
        private static string[] WriteRow(DataRowView r, int id, int id2)
        {
            object no_dk = null, co_dk = null, ps_no = null, ps_co = null
                , no_ck = null, co_ck = null;
            if (r != null)
            {
                no_dk = r["no_dk"];
                co_dk = r["co_dk"];
                ps_no = r["ps_no"];
                ps_co = r["ps_co"];
                no_ck = r["no_ck"];
                co_ck = r["co_ck"];
            }
            List<string> arr = new List<string>();
            //no_dk
            arr.Add(string.Format(cellFormat, "R", id, id2, NToS(no_dk)));
            //co_dk
            arr.Add(string.Format(cellFormat, "V", id, id2, NToS(co_dk)));
            //ps_no
            arr.Add(string.Format(cellFormat, "Z", id, id2, NToS(ps_no)));
            //ps_co
            arr.Add(string.Format(cellFormat, "AD", id, id2, NToS(ps_co)));
            //no_ck
            arr.Add(string.Format(cellFormat, "AH", id, id2, NToS(no_ck)));
            //co_ck
            arr.Add(string.Format(cellFormat, "AM", id, id2, NToS(co_ck)));
            return arr.ToArray();
        }
        /// <summary>
        /// Write Database Null
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object NToS(object value)
        {
            // Non-null values must be Decimal, or the cast throws. The "0" format rounds to a
            // whole number, so 1234.56m becomes "1235".
            if (value == null || value == DBNull.Value) return "0";
            else return ((Decimal)value).ToString("0");
        }
    }
    #endregion
}
