/*
 * A filter dialog that exports the VAT declaration table held in StartUp to an HTKK XML file. On
 * load it builds a default file path from the HTKK version settings, the period and the supplement
 * count, and fills an industry combo box from an in-memory table filtered by year. When version 3
 * or 4 is used for years after 2020, the industry row is shown, and picking an industry rewrites
 * the file name and stores its code and name in StartUp. On OK, the chosen industry is stored
 * again and HTKK.Save writes the table to the path in txtPath, with txtPs deciding one flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using SmReport;
using JalroTra;
using Britevex.Windows;
using System.IO;
using Infragistics.Windows.Editors;
using Microsoft.Win32;


namespace Glthuetk1TT26
{
    public partial class Glthuetk1nAF4 : FormFilter  
    {
        public Glthuetk1nAF4()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The industry is stored in StartUp before saving, so the export sees the current choice
        /// even if the selection-changed handler did not run for this version.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (this.cboxNganhNghe.SelectedItem == null)
            {
                StartUp.ma_nganh = "";
                StartUp.ten_nganh = "";
            }
            else
            {
                System.Data.DataRowView dr = this.cboxNganhNghe.SelectedItem as System.Data.DataRowView;
                StartUp.ma_nganh = dr["ma_nganh"].ToString().Trim();
                StartUp.ten_nganh = dr["ten_nganh"].ToString().Trim();
            }

            // txtPs text "1" becomes the boolean flag; if Save returns false the dialog stays open
            // and no completion message is shown.
            if (!HTKK.Save(this.txtPath.Text, StartUp.dtGlthuetk1tt26, this.txtPs.Text.Trim() == "1"))
                return;
            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {        
            // Starts the dialog in the folder of the current path when that folder exists, and
            // preselects its file name; overwrite prompting is off, so an existing file can be
            // chosen without confirmation.
            SaveFileDialog dlg = new SaveFileDialog();
            string directory = System.IO.Path.GetDirectoryName(this.
                txtPath.Text);
            if (Directory.Exists(directory))
                Directory.SetCurrentDirectory(directory);

            dlg.OverwritePrompt = false;
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = System.IO.Path.GetFileName(this.txtPath.Text);

            if (dlg.ShowDialog() == true)
                this.txtPath.Text = dlg.FileName;
        }

        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults the flag field to "1" and focuses it, so OK without edits passes true to
            // HTKK.Save.
            txtPs.Text = "1";
            txtPs.Focus();
            Glthuetk1nALoc glthuetk1nLoc = new Glthuetk1nALoc();
            int nam = StartUp.Nam;
            string pathHTKK = "";
            // Builds the default file name: base folder K_XML, an optional "bs{n}_" prefix when
            // nLanbosung is not 0, then "01_GTGT_", the period from GetQui, the year and a version
            // suffix. Version "2" alone gives "_212.xml"; sub-version "3" or "4" replaces the
            // whole path with the "_240" or "_250" form.
            if(StartUp.M_VERSION_HTKK.Trim().Equals("2"))
            {
                // When K_XML does not end with a backslash, two backslash characters are appended
                // before the file name.
                pathHTKK = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1,1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\" + "\\";
                pathHTKK += StartUp.nLanbosung.ToString() == "0" ? "" : "bs" + StartUp.nLanbosung + "_";
                pathHTKK += "01_GTGT_" + GetQui() + StartUp.Nam + ("_212.xml");
                if (StartUp.M_VER_HTKK_NEW.Trim().Equals("3"))
                {
                    if (StartUp.Nam > 2020)
                        pathHTKK = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\" + "\\";
                    else
                        pathHTKK = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\" + "\\";
                    pathHTKK += StartUp.nLanbosung.ToString() == "0" ? "" : "bs" + StartUp.nLanbosung + "_";
                    // After 2020 the name carries an "_00_" industry segment, which
                    // cboxNganhNghe_SelectedItemChanged later replaces with the chosen industry
                    // code. For K_XML "C:\Data\", nLanbosung 2, second quarter 2021 and
                    // sub-version 3 this gives "C:\Data\bs2_01_GTGT_00_Q022021_240.xml".
                    if (StartUp.Nam > 2020)
                        pathHTKK += "01_GTGT_00_" + GetQui() + StartUp.Nam + ("_240.xml");
                    else
                        pathHTKK += "01_GTGT_" + GetQui() + StartUp.Nam + ("_240.xml");
                }
                if (StartUp.M_VER_HTKK_NEW.Trim().Equals("4"))
                {
                    if (StartUp.Nam > 2020)
                        pathHTKK = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\" + "\\";
                    else
                        pathHTKK = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\" + "\\";
                    pathHTKK += StartUp.nLanbosung.ToString() == "0" ? "" : "bs" + StartUp.nLanbosung + "_";
                    if (StartUp.Nam > 2020)
                        pathHTKK += "01_GTGT_00_" + GetQui() + StartUp.Nam + ("_250.xml");
                    else
                        pathHTKK += "01_GTGT_" + GetQui() + StartUp.Nam + ("_250.xml");
                }
            }
            else
            {
                // Other HTKK versions use the plain name with no suffix, such as
                // "01_GTGT_Q012020.xml".
                pathHTKK = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\" + "\\";
                pathHTKK += StartUp.nLanbosung.ToString() == "0" ? "" : "bs" + StartUp.nLanbosung + "_";
                pathHTKK += "01_GTGT_" + GetQui() + StartUp.Nam + ".xml";
            }   
            this.txtPath.Text = pathHTKK;  
            #region DATA DEMO
            // Industry codes per year are kept in a local table; only the rows for the year group
            // selected below reach the combo box.
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("nam", typeof(Int16));
            dt.Columns.Add("ma_nganh");
            dt.Columns.Add("ten_nganh");
            //2021
            dt.Rows.Add(2021, "00", "Hoạt động sản xuất kinh doanh thông thường");
            dt.Rows.Add(2021, "01", "Xổ số kiến thiết, xổ số điện toán");
            dt.Rows.Add(2021, "05", "Hoạt động thăm dò, khai thác dầu khí");
            dt.Rows.Add(2021, "02", "Chuyển nhượng DAĐT CS hạ tầng, nhà khác tỉnh với nơi có trụ sở chính");
            dt.Rows.Add(2021, "06", "Nhà máy sản xuất điện khác tỉnh với nơi có trụ sở chính");
            //2020
            dt.Rows.Add(2020, "07", "Ngành hàng sản xuất, kinh doanh thông thường");
            dt.Rows.Add(2020, "08", "Hoạt động thăm dò, phát triển mỏ và khai thác dầu, khí thiên nhiên");
            dt.Rows.Add(2020, "09", "Hoạt động xổ số kiến thiết của các công ty xổ số kiến thiết");

            dt.DefaultView.RowFilter = string.Format("nam = {0}", nam);
            #endregion
            // Years 2021 and later share the 2021 list; anything earlier uses the 2020 list, and
            // this filter replaces the one set just above.
            if (nam >= 2021)
                dt.DefaultView.RowFilter = string.Format("nam = 2021");
            else
                dt.DefaultView.RowFilter = string.Format("nam = 2020");
            this.cboxNganhNghe.ItemsSource = dt.DefaultView;
            this.cboxNganhNghe.DisplayMemberPath = "ten_nganh";
            // Selecting the first row can raise the selection-changed handler, which for
            // sub-version 3 or 4 after 2020 rewrites txtPath with that industry's code.
            this.cboxNganhNghe.SelectedIndex = 0;
            // The industry row appears only for sub-versions 3 and 4 after 2020; otherwise it is
            // collapsed, the grid drops to two rows, and the path dock moves up to row 1.
            if((StartUp.M_VER_HTKK_NEW.Trim().Equals("3") || StartUp.M_VER_HTKK_NEW.Trim().Equals("4")) && StartUp.Nam > 2020)
            {
                this.lblDmNganhNghe.Visibility = System.Windows.Visibility.Visible;
                this.cboxNganhNghe.Visibility = System.Windows.Visibility.Visible;
                this.grdMain.RowCount = 3;
                this.FrmGlthuetk1nAF3.Height = 193;
            }
            else
            {
                this.lblDmNganhNghe.Visibility = System.Windows.Visibility.Collapsed;
                this.cboxNganhNghe.Visibility = System.Windows.Visibility.Collapsed;
                this.grdMain.RowCount = 2;
                this.FrmGlthuetk1nAF3.Height = this.Height - 25;
                Grid.SetRow(this.lblDmNganhNghe, 1);
                Grid.SetRow(this.dockXML, 1);
            }
        }

        /// <summary>
        /// Turns the period Ky1..Ky2 into the file-name code: a single month gives its two-digit
        /// number, e.g. 7 to 7 gives "07". A range is named by its end month: 3, 6 and 9 give "Q01"
        /// to "Q03", and any other end month gives "Q04".
        /// </summary>
        private string GetQui()
        {
            int thang1 = StartUp.Ky1;
            int thang2 = StartUp.Ky2;
            if (thang1 == thang2)
                return string.Format("{0:00}", thang2);
            switch (thang2)
            {
                case 3: return string.Format("Q{0:00}", 1);
                case 6: return string.Format("Q{0:00}", 2);
                case 9: return string.Format("Q{0:00}", 3);
                default: return string.Format("Q{0:00}", 4);
            }
        }        

        /// <summary>
        /// Rebuilds the path with the chosen industry code in place of "00": choosing code "05"
        /// turns "01_GTGT_00_Q022021_240.xml" into "01_GTGT_05_Q022021_240.xml". It also records
        /// the code and name in StartUp.
        /// </summary>
        private void cboxNganhNghe_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(StartUp.M_VER_HTKK_NEW.Trim().Equals("3") && StartUp.Nam > 2020)
            {
                System.Data.DataRowView dr = this.cboxNganhNghe.SelectedItem as System.Data.DataRowView;
                StartUp.ma_nganh = dr["ma_nganh"].ToString().Trim();
                StartUp.ten_nganh = dr["ten_nganh"].ToString().Trim();
                string pathHTKK = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\" + "\\";
                pathHTKK += StartUp.nLanbosung.ToString() == "0" ? "" : "bs" + StartUp.nLanbosung + "_";
                pathHTKK += "01_GTGT_00_" + GetQui() + StartUp.Nam + ("_240.xml");
                pathHTKK = pathHTKK.Replace("01_GTGT_00", string.Format("01_GTGT_{0}", StartUp.ma_nganh));
                this.txtPath.Text = pathHTKK;
            }
            // Same rebuild as above but with the "_250" suffix for sub-version 4.
            if (StartUp.M_VER_HTKK_NEW.Trim().Equals("4") && StartUp.Nam > 2020)
            {
                System.Data.DataRowView dr = this.cboxNganhNghe.SelectedItem as System.Data.DataRowView;
                StartUp.ma_nganh = dr["ma_nganh"].ToString().Trim();
                StartUp.ten_nganh = dr["ten_nganh"].ToString().Trim();
                string pathHTKK = StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\" + "\\";
                pathHTKK += StartUp.nLanbosung.ToString() == "0" ? "" : "bs" + StartUp.nLanbosung + "_";
                pathHTKK += "01_GTGT_00_" + GetQui() + StartUp.Nam + ("_250.xml");
                pathHTKK = pathHTKK.Replace("01_GTGT_00", string.Format("01_GTGT_{0}", StartUp.ma_nganh));
                this.txtPath.Text = pathHTKK;
            }
        }
    }
}
