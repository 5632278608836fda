/*
 * Activates the installation from a license file the user picks. On OK the file's MD5 hash goes to
 * a lookup service, whose '|'-separated reply must echo that hash and carry two numbers that are
 * compared. The code then writes an encoded stamp into HT_Profile, built from a server random
 * value, the server time of day and the file hash. Next it empties HT_Profile and stores the raw
 * file bytes there. Finally UpdateLicense decodes the same bytes into the loader's registration
 * table, and one row of that table can make it empty several gateway and metadata tables.
 */
using System;
using System.Windows;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using Microsoft.Win32;
using SysLib;

namespace xStartup
{
    public partial class FrmActive : Form
    {
        /// <summary>
        /// UpdateLicense uses M_Code_Name1 and nMod1 as the key and mode for kDecode; they start
        /// empty and zero.
        /// </summary>
        public string M_Code_Name1 = "";
        public int nMod1 = 0;

        private string sFileFKDelete = "ft6x7xbwcz1tjp33oqf1w";
        /// <summary>
        /// Mode passed to kEncode together with the key from M_STRING_KENCODE4 when the HT_Profile
        /// stamp is built.
        /// </summary>
        private int nMod4 = 5;
        /// <summary>
        /// RegisterName turns the file hash into the '|'-separated reply that ConfirmGridView_OnOk
        /// checks.
        /// </summary>
        xStartup.vn.com.fast.active.UpdateLookup registryCode = new xStartup.vn.com.fast.active.UpdateLookup();

        public FrmActive()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the fixed key string kEncode uses in ConfirmGridView_OnOk; the local arithmetic
        /// does not change it.
        /// </summary>
        private string M_STRING_KENCODE4()
        {
            int a = 11;
            int b = 155;
            a += b - 10;
            a += b - 10;
            a += b - 10;

            return "k0qo1Qohgu";
        }

        private void FDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // The title is Vietnamese when Startup.M_LAN is "V", otherwise English; it needs at
            // least one row in Startup.dtVersion.
            this.Title = String.Format(Startup.M_LAN == "V" ? "Kich hoat [{0}]" : "Active [{0}]", Startup.dtVersion.Rows[0]["Description"].ToString());
            // Default file on the desktop; btnBrowse_Click can replace it.
            txtFile.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\Fix_Brarefen.fix";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string str1 = SmEncrypt.GetMD5HashFromFile(txtFile.Text);
            string str2 = registryCode.RegisterName(str1);
            string[] str3 = str2.Split('|');
            // The reply needs at least three parts and must echo the hash first, e.g. "hash|10|3"
            // passes, while "other|10|3" or "hash|10" is rejected.
            if (str3[0] != str1 || str3.Length < 3)
            {
                MessageBoxResult r = JalroTra.ExMessageBox.Show(Startup.loader, "Invalid license key!!!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Close();
                return;
            }
            int key;
            // A part that fails to parse leaves its value 0.
            Int32.TryParse(str3[1], out key);
            int modCount;
            Boolean result = Int32.TryParse(str3[2], out modCount);

            // Activation fails when the third number exceeds the second, e.g. "hash|10|12" fails
            // and "hash|10|10" passes.
            if (modCount > key)
            {
                MessageBoxResult r = JalroTra.ExMessageBox.Show(Startup.loader, "Dorsarel ty cua quy khach da het thoi han su dung phan mem. De kich hoat cua ban hop le, vui long inh va gui file kich hoat cho dorsarel ty Fast. Neu tiep tuc su dung phan mem, toan su quyen loi cua ban se bi thu hoi", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Close();
                return;
            }
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "select guid()";
            DataTable dt = Startup.loader.ExcuteReader(cmd).Tables[0];
            DateTime sysDate1 = (DateTime)(dt.Rows[0]["sysDate1"]);
            // Seconds since midnight, e.g. 14:05:30 gives 14*3600 + 5*60 + 30 = 50730.
            double t = sysDate1.Hour * 3600 + sysDate1.Minute * 60 + sysDate1.Second;
            cmd.CommandText = "SELECT CAST(CAST(RAND() AS VARBINARY(4)) AS INT) ";
            String rd = Startup.loader.ExcuteScalar(cmd).ToString() ?? "";

            // The file is read once, and the same bytes are hashed, stored and decoded below.
            byte[] buf = SmEncrypt.ReadBinFileToBytes(txtFile.Text);
            String strMd5Sys = SmEncrypt.GetMD5HashFromFile(buf);

            String sDecodeProfile = "";
            String sEndCodeProfile = "";
            // The stamp text is "rd#t#hash", encoded with the fixed key and mode nMod4.
            sDecodeProfile = SmEncrypt.kEncode(rd + '#' + t + '#' + strMd5Sys, M_STRING_KENCODE4(), nMod4);
            sEndCodeProfile = SmEncrypt.kEncode(rd + '#' + t + '#' + strMd5Sys, M_STRING_KENCODE4(), nMod4);

            // The update has no WHERE clause, so it sets InsertInfo on every HT_Profile row.
            SqlCommand cmd1 = new SqlCommand("update HT_Profile set InsertInfo=CAST(@Info as varbinary(MAX))");
            cmd1.Parameters.Add("@Info", SqlDbType.NVarChar).Value = sDecodeProfile;
            cmd1.Parameters.Add("@Information", SqlDbType.NVarChar).Value = "01".Substring(0, 2).ToString();
            int mm1 = Startup.loader.ExcuteNonQuery(cmd1);
            cmd1.Parameters["@Info"].Value = sEndCodeProfile;
            cmd1.Parameters["@Information"].Value = "02".Substring(0, 2).ToString();
            int mm11 = Startup.loader.ExcuteNonQuery(cmd1);
            // HT_Profile is then emptied and left with a single row holding the name Lic.fix and
            // the raw license bytes.
            SqlCommand cmd2 = new SqlCommand("truncate table HT_Profile");
            int mm12 = Startup.loader.ExcuteNonQuery(cmd2);
            cmd2.CommandText = "INSERT INTO HT_Profile(Information,LicenseFile) VALUES (@Information,@LicenseFile)";
            cmd2.Parameters.Add("@Information", SqlDbType.VarChar).Value = "Lic.fix";
            cmd2.Parameters.Add("@LicenseFile", SqlDbType.Image).Value = buf;
            int mm13 = Startup.loader.ExcuteNonQuery(cmd2);
            UpdateLicense(buf);
            MessageBoxResult result1 = JalroTra.ExMessageBox.Show(Startup.loader, "Dorsarel ty cua quy khach da duoc kich hoat va co the su dung phan mem. Rat hoan hao khi duoc ban ung ho.", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // The form closes on every path through this handler.
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The text box changes only when a file name was chosen; a cancelled dialog leaves
        /// FileName empty.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".FLX";
            dlg.Filter = "File (FIX)(*.FIX)|*.FIX|All Files (*.*)|*.*";

            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = dlg.ShowDialog();

            // Get the selected file name and display in a TextBox
            if (!String.IsNullOrEmpty(dlg.FileName))
            {
                txtFile.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Decodes the license bytes with M_Code_Name1 and nMod1 into XML text and loads it as the
        /// loader's RegInfo table.
        /// </summary>
        private void UpdateLicense(byte[] BinFile)
        {
            byte[] xx = null;

            if (Startup.loader.RegInfo == null)
                Startup.loader.RegInfo = new DataTable();
            // Existing rows are cleared before RegInfo is replaced.
            Startup.loader.RegInfo.Clear();
            xx = SmEncrypt.kDecode(BinFile, SmEncrypt.StrToByteArray(M_Code_Name1), nMod1, 1);
            (Startup.loader).RegInfo = SmEncrypt.StringXmlToDataTable(SmEncrypt.ByteArrayToStr(xx));

            DataTable dRC = Startup.loader.GetRegInfo();
            // Only a table with more than 18 rows is checked, and only its 19th row (index 18);
            // FieldStatus "1" there empties the listed tables.
            if (dRC != null && dRC.Rows.Count > 18 && dRC.Rows[18]["FieldStatus"].ToString().Trim() == "1")
            {
                int b1 = 0;
                int b2 = 0;
                int b3 = 0;
                int b4 = 0;

                b1 = Startup.loader.ExcuteNonQuery(new SqlCommand("Truncate Table xGateway_rout"));
                b2 = Startup.loader.ExcuteNonQuery(new SqlCommand("Truncate Table xGateway_cmd_uptable"));
                b3 = Startup.loader.ExcuteNonQuery(new SqlCommand("Truncate Table xGateway_cmd_rec_queue"));
                b4 = Startup.loader.ExcuteNonQuery(new SqlCommand("Truncate Table xGateway_server"));

                int b5 = 0;
                SqlCommand cm1 = new SqlCommand("truncate table xgateway_cmd_rec_queue");
                cm1.Parameters.Add("@cKey", SqlDbType.VarChar).Value = sFileFKDelete;
                b5 = Startup.loader.ExcuteNonQuery(cm1);
                Startup.loader.ExcuteNonQuery(new SqlCommand("truncate table ht_matabase"));
                Startup.loader.ExcuteNonQuery(new SqlCommand("truncate table xtools_matrix"));
                Startup.loader.ExcuteNonQuery(new SqlCommand("truncate table xru_language"));
                Startup.loader.ExcuteNonQuery(new SqlCommand("truncate table xru_language_class"));
                Startup.loader.ExcuteNonQuery(new SqlCommand("truncate table xClsInvFlow_map"));
            }
        }
    }
}
