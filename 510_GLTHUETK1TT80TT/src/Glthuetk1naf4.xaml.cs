/*
 * Provides the window that exports the declaration data to an XML file. On load it proposes a
 * target path, the browse button lets the user change it, and OK hands StartUp.dtGlthuetk1tt80 to
 * HTKK.Save. Save builds the whole document as text lines, fills the amount cells from the rows
 * whose stt is 1 to 5, and writes the result to a file of the same name in the Temp folder. A
 * generated batch file then copies that temp file onto the chosen path; it runs hidden, and
 * elevated when the OS major version is 6 or higher. Save returns false when the user declines to
 * overwrite, when the copy fails or when an exception is caught, and the window then stays open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmErrorLib;
using Microsoft.Win32;
using SmReport;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using LorlaNor;
using System.Globalization;

namespace GLTHUETK1TT80TT
{
    /// <summary>
    /// Interaction logic for Glthuetk1naf4.xaml
    /// </summary>
    public partial class Glthuetk1nAF4 : FormFilter
    {
        
        #region Contructor
        public Glthuetk1nAF4()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Events
        /// <summary>
        /// Closes the window only after Save returns true. A declined overwrite, a failed copy or a
        /// logged exception returns false, which keeps the window open so the user can pick another
        /// path and retry.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!HTKK.Save(txtPath.Text, StartUp.dtGlthuetk1tt80)) return;
            ExMessageBox.Show(3100, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.Close();
        }
        #endregion

        /// <summary>
        /// Lets the user pick the target file, starting from the folder and file name already in
        /// the text box. Cancelling the dialog leaves the path unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            string folder = Path.GetDirectoryName(txtPath.Text);
            // Directory.SetCurrentDirectory changes the working directory of the whole process,
            // not just this dialog, so later relative paths resolve against this folder.
            if (Directory.Exists(folder))
                Directory.SetCurrentDirectory(folder);

            // The dialog does not ask about overwriting because Save asks its own overwrite
            // question before writing.
            dlg.OverwritePrompt = false;
            // With AddExtension and DefaultExt set, a name typed without an extension is saved
            // with ".xml" appended.
            dlg.AddExtension = true;
            dlg.DefaultExt = "xml";
            dlg.Filter = "File HTKK (*.Xml)|*.xml";
            dlg.FileName = Path.GetFileName(txtPath.Text);
            
            if (dlg.ShowDialog() == true)
                txtPath.Text = dlg.FileName;
        }

        /// <summary>
        /// Proposes the default export path: the StartUp.K_XML folder, an optional "bs{n}_" prefix,
        /// then the fixed file stem with the HTKK.CQT.NN setting, the GetQui code and the
        /// four-digit year of the start of period (Nam2, Ky2). For example, with nLanbosung 2 and
        /// GetQui "Q03", the name becomes "bs2_04_GTGT_TT80_CQTQL" + setting + "_Q03" + year +
        /// "_268.xml".
        /// </summary>
        private void FrmGlthuetk1nAF4_Loaded(object sender, RoutedEventArgs e)
        {
            //Export HTKK full
            string cqt = Sys.Setting["HTKK.CQT.NN"];
            string extxml = string.Empty;
            // The version text is trimmed, so padded values such as " 2 " still select the "_268"
            // suffix; any value other than "2" or "3" gives "_274".
            if (StartUp.M_VER_HTKK_NEW.Trim().Equals("2") || StartUp.M_VER_HTKK_NEW.Trim().Equals("3"))
                extxml = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\") + 
                    (StartUp.nLanbosung.ToString() == "0" ? "" : string.Format("bs{0}_", StartUp.nLanbosung)) + string.Format("04_GTGT_TT80_CQTQL{0}_{1}{2:0000}_268.xml", cqt,
                    GetQui(), NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Year);
            else
                extxml = (StartUp.K_XML.Substring(StartUp.K_XML.Length - 1, 1).Equals("\\") ? StartUp.K_XML : StartUp.K_XML + "\\\\") + 
                    (StartUp.nLanbosung.ToString() == "0" ? "" : string.Format("bs{0}_", StartUp.nLanbosung)) + string.Format("04_GTGT_TT80_CQTQL{0}_{1}{2:0000}_274.xml", cqt, 
                    GetQui(), NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Year);
            txtPath.Text = extxml;
            SysFunc.LoadIcon(this);
        }

        /// <summary>
        /// Builds the period part of the file name by comparing the start month of the first period
        /// (Nam1, Ky1) with that of the last period (Nam2, Ky2). Only the months are compared, not
        /// the years.
        /// </summary>
        private string GetQui()
        {
            int i1, i2;
            i1 = NgayTC.StartOfPeriod(StartUp.Nam1, StartUp.Ky1).Month;
            i2 = NgayTC.StartOfPeriod(StartUp.Nam2, StartUp.Ky2).Month;
            // When both periods start in the same month, the result is that month as two digits,
            // so May gives "05".
            if (i1 == i2)
                return string.Format("{0:00}", i2);
            else
            {
                // When the start months differ, the result is taken from the end month: 3 gives
                // "Q01", 6 gives "Q02" and 9 gives "Q03". Any other month, not just 12, falls to
                // "Q04". For example, start months 1 and 3 give "Q01".
                switch (i2)
                {
                    case 3:
                        return string.Format("Q{0:00}", 1);
                    case 6:
                        return string.Format("Q{0:00}", 2);
                    case 9:
                        return string.Format("Q{0:00}", 3);
                    default:
                        return string.Format("Q{0:00}", 4);
                }
            }
        }
    }
    /// <summary>
    /// Writes the declaration file in the sectioned cell layout that the declaration software
    /// imports. Cell IDs, paths and attributes are fixed text; only the amounts and the signing
    /// date vary. Public: 206_ZCGLTHUETK1TT80 writes the same form through it.
    /// </summary>
    public static class HTKK
    {
        #region Don't modify this code
        /// <summary>
        /// Save data
        /// Not modify
        /// </summary>
        public static bool Save(string fileName, DataTable data)
        {
            // The overwrite question defaults to No. Answering No returns false before any file is
            // touched; when the target does not exist, no question is asked.
            if (File.Exists(fileName) && ExMessageBox.Show(3105, StartupBase.SysObj, string.Format("Tập tin [{0}] đã tồn tại, có ghi đè không?", fileName), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return false;
            // The document is first written to a file with the target's name in the Temp folder,
            // and the batch copy then moves it to the real path.
            string tempPath = Environment.GetEnvironmentVariable("Temp");
            System.IO.FileInfo fileInfo1 = new System.IO.FileInfo(fileName);
            string tmpFile = tempPath + @"\" + fileInfo1.Name;

            // This deletion runs before the try block, so an I/O error here reaches the caller
            // instead of being logged.
            if (File.Exists(tmpFile))
                File.Delete(tmpFile);

            // Lines are added in the exact order the file must contain them. Only the amount cells
            // and the signing date are formatted from data; every other line is fixed text.
            var lines = new List<string>();
            lines.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            lines.Add("<Sections Version=\"5.1.6\">");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            lines.Add("<Cell CellID=\"H_17\" CellID2=\"AH_14\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"nullAB36\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"99999999999999\" HelpContextID=\"T4101\" />");
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            lines.Add("<Cell CellID=\"C_21\" CellID2=\"C_22\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct09\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4101\" />");
            lines.Add("<Cell CellID=\"N_23\" CellID2=\"O_24\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct10\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4102\" />");
            lines.Add("<Cell CellID=\"Q_25\" CellID2=\"R_26\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct11\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4103\" />");
            // The three cells with Controltype 5, 6 and 7 are chained through ParentCell and
            // ChildCell. Their SelectedValue points to the code cells AJ_27, AK_27 and AJ_29
            // declared just below.
            lines.Add("<Cell CellID=\"G_27\" CellID2=\"S_30\" Encode=\"0\" Value=\"\" Controltype=\"5\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct11c_ten\" SelectedValue=\"AJ_27\" ChildCell=\"S_27\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4104\" />");
            lines.Add("<Cell CellID=\"S_27\" CellID2=\"G_30\" Encode=\"0\" Value=\"\" Controltype=\"6\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct11b_ten\" SelectedValue=\"AK_27\" ParentCell=\"AJ_27\" ChildCell=\"G_29\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4105\" />");
            lines.Add("<Cell CellID=\"G_29\" CellID2=\"G_28\" Encode=\"0\" Value=\"\" Controltype=\"7\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct11a_ten\" SelectedValue=\"AJ_29\" ParentCell=\"AK_27\" ChildCell=\"G_29\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4106\" />");
            lines.Add("<Cell CellID=\"AJ_27\" CellID2=\"AH_30\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct11c_ma\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4107\" />");
            lines.Add("<Cell CellID=\"AK_27\" CellID2=\"AI_30\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct11b_ma\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4108\" />");
            lines.Add("<Cell CellID=\"AJ_29\" CellID2=\"AH_28\" Encode=\"1\" Value=\"\" Controltype=\"0\" DefaultValue=\"\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct11a_ma\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4109\" />");
            lines.Add("</Cells>");
            lines.Add("</Section>");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");

            // All totals start at zero, so an stt with no matching row is written as "0".
            decimal ds11 = 0;
            decimal ds12 = 0;
            decimal ds21 = 0;
            decimal ds22 = 0;
            decimal thue21 = 0;
            decimal thue22 = 0;
            decimal ds31 = 0;
            decimal ds32 = 0;
            decimal thue31 = 0;
            decimal thue32 = 0;
            decimal ds41 = 0;
            decimal ds42 = 0;
            decimal thue41 = 0;
            decimal thue42 = 0;
            decimal ds51 = 0;
            decimal ds52 = 0;
            decimal thue51 = 0;
            decimal thue52 = 0;

            // Iterating data.DefaultView means any RowFilter or Sort on that view applies:
            // filtered-out rows are skipped. The stt text is trimmed and matched against "1" to
            // "5", and any other value is ignored. If two rows share an stt, the later one in view
            // order overwrites the earlier values.
            foreach (DataRowView dr in data.DefaultView)
            {
                if (dr["stt"].ToString().Trim().Equals("1"))
                {
                    // Convert.ToDecimal throws on DBNull. A matched row therefore needs non-null
                    // amounts, and this conversion runs outside the try block, so the exception
                    // reaches the caller. Row 1 reads only ds and ds_nt.
                    ds11 = Convert.ToDecimal(dr["ds"]);
                    ds12 = Convert.ToDecimal(dr["ds_nt"]);
                }
                else if (dr["stt"].ToString().Trim().Equals("2"))
                {
                    ds21 = Convert.ToDecimal(dr["ds"]);
                    ds22 = Convert.ToDecimal(dr["ds_nt"]);
                    thue21 = Convert.ToDecimal(dr["thue"]);
                    thue22 = Convert.ToDecimal(dr["thue_nt"]);
                }
                else if (dr["stt"].ToString().Trim().Equals("3"))
                {
                    ds31 = Convert.ToDecimal(dr["ds"]);
                    ds32 = Convert.ToDecimal(dr["ds_nt"]);
                    thue31 = Convert.ToDecimal(dr["thue"]);
                    thue32 = Convert.ToDecimal(dr["thue_nt"]);
                }
                else if (dr["stt"].ToString().Trim().Equals("4"))
                {
                    ds41 = Convert.ToDecimal(dr["ds"]);
                    ds42 = Convert.ToDecimal(dr["ds_nt"]);
                    thue41 = Convert.ToDecimal(dr["thue"]);
                    thue42 = Convert.ToDecimal(dr["thue_nt"]);
                }
                else if (dr["stt"].ToString().Trim().Equals("5"))
                {
                    ds51 = Convert.ToDecimal(dr["ds"]);
                    ds52 = Convert.ToDecimal(dr["ds_nt"]);
                    thue51 = Convert.ToDecimal(dr["thue"]);
                    thue52 = Convert.ToDecimal(dr["thue_nt"]);
                }
            }

            // The "0" format rounds each decimal to a whole number with no group separators, so
            // 1234.6 is written as "1235".
            lines.Add(string.Format("<Cell CellID=\"K_47\" CellID2=\"L_43\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/ct21\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4110\" />", ds11.ToString("0")));
            lines.Add(string.Format("<Cell CellID=\"Q_47\" CellID2=\"Q_43\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/PPhoiCCapHHoa/ct22\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4111\" />", ds21.ToString("0")));
            lines.Add(string.Format("<Cell CellID=\"Q_48\" CellID2=\"Q_44\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/DVuXDungKoBaoThauNVL/ct24\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4112\" />", ds31.ToString("0")));
            lines.Add(string.Format("<Cell CellID=\"Q_49\" CellID2=\"Q_45\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/HHoaXDungCoBaoThauNVL/ct26\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4113\" />", ds41.ToString("0")));
            lines.Add(string.Format("<Cell CellID=\"Q_50\" CellID2=\"Q_46\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/HDongKDoanhKhac/ct28\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4114\" />", ds51.ToString("0")));
            // ct30 is the sum of the ds values of rows 2 to 5. For example, 100 + 200 + 0 + 50 =
            // 350.
            lines.Add(string.Format("<Cell CellID=\"Q_51\" CellID2=\"Q_47\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/DoanhThuVaSoThuePNop/ct30\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4115\" />", (ds21 + ds31 + ds41 + ds51).ToString("0")));
            lines.Add(string.Format("<Cell CellID=\"Z_47\" CellID2=\"V_43\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/PPhoiCCapHHoa/ct23\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4116\" />", thue21.ToString("0")));
            lines.Add(string.Format("<Cell CellID=\"Z_48\" CellID2=\"V_44\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/DVuXDungKoBaoThauNVL/ct25\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4117\" />", thue31.ToString("0")));
            lines.Add(string.Format("<Cell CellID=\"Z_49\" CellID2=\"V_45\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/HHoaXDungCoBaoThauNVL/ct27\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4118\" />", thue41.ToString("0")));
            lines.Add(string.Format("<Cell CellID=\"Z_50\" CellID2=\"V_46\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/HDongKDoanhKhac/ct29\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4119\" />", thue51.ToString("0")));
            // ct31 sums the thue values of rows 2 to 5 in the same way as ct30.
            lines.Add(string.Format("<Cell CellID=\"Z_51\" CellID2=\"V_47\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/DoanhThuVaSoThuePNop/ct31\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4120\" />", (thue21 + thue31 + thue41 + thue51).ToString("0")));
            // ct32 also includes row 1's ds. Continuing the ct30 example with ds11 = 40, it is 40
            // + 350 = 390.
            lines.Add(string.Format("<Cell CellID=\"S_54\" CellID2=\"H_49\" Encode=\"1\" Value=\"{0}\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/ct32\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4121\" />", (ds11 + ds21 + ds31 + ds41 + ds51).ToString("0")));
            
            lines.Add("</Cells>");
            lines.Add("</Section>");
            // A dynamic section with one row. Its row cells and the RowData line are fixed text,
            // and none of them come from the data table.
            lines.Add("<Section Dynamic=\"1\" MaxRows=\"1\" TableName=\"04_GTGT\" id=\"1\" TablePath=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiRiengDoiVoiKhoanThuHo/KhoanThuHoCTGTGT\" iColumnSTT=\"2\" iColumnSTTReport=\"2\" TableSTTValue=\"1\">");
            lines.Add("<Location>");
            lines.Add("<TableTemplateRowStart>60</TableTemplateRowStart>");
            lines.Add("<TableReportRowStart>57</TableReportRowStart>");
            lines.Add("<DataLocationTemplateRowStart>61</DataLocationTemplateRowStart>");
            lines.Add("<DataLocationReportRowStart>58</DataLocationReportRowStart>");
            lines.Add("<DataLocationTaiBangKeRowStart>-1</DataLocationTaiBangKeRowStart>");
            lines.Add("</Location>");
            lines.Add("<RowInfo>");
            lines.Add("<Cell CellID=\"C\" CellID2=\"C\" Encode=\"1\" Value=\"\" Controltype=\"DC_98\" DefaultValue=\"\" Path=\"khoanThuHoChiuThueGTGT\" SelectedValue=\"R\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"D4122\" />");
            lines.Add("<Cell CellID=\"L\" CellID2=\"M\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct33\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4123\" />");
            lines.Add("<Cell CellID=\"R\" CellID2=\"R\" Encode=\"0\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct34\" MaxLen=\"\" MinValue=\"0\" MaxValue=\"100\" HelpContextID=\"D4124\" />");
            lines.Add("<Cell CellID=\"X\" CellID2=\"U\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"ct35\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4125\" />");
            lines.Add("</RowInfo>");
            lines.Add("<RowData RowDisplay=\"1\">###0###0###0</RowData>");
            lines.Add("</Section>");
            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            // ct36 and ct37 are always written as "0".
            lines.Add("<Cell CellID=\"L_63\" CellID2=\"M_60\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiRiengDoiVoiKhoanThuHo/DoanhThuVaSoThuePhaiNop/ct36\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4126\" />");
            lines.Add("<Cell CellID=\"X_63\" CellID2=\"U_60\" Encode=\"1\" Value=\"0\" Controltype=\"16\" DefaultValue=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiRiengDoiVoiKhoanThuHo/DoanhThuVaSoThuePhaiNop/ct37\" MaxLen=\"\" MinValue=\"-999999999999999\" MaxValue=\"999999999999999\" HelpContextID=\"D4127\" />");
            lines.Add("</Cells>");
            lines.Add("</Section>");

            lines.Add("<Section Dynamic=\"0\" MaxRows=\"0\">");
            lines.Add("<Cells>");
            lines.Add("<Cell CellID=\"H_77\" CellID2=\"D_78\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            lines.Add("<Cell CellID=\"T_77\" CellID2=\"O_83\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            lines.Add("<Cell CellID=\"H_79\" CellID2=\"G_79\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe\" MaxLen=\"200\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            // The signing date is today's date as day/month/year. It is formatted through a fixed
            // CultureInfo, so the output does not depend on the current thread culture.
            lines.Add(string.Format("<Cell CellID=\"T_79\" CellID2=\"U_68\" Encode=\"1\" Value=\"{0}\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"14\" Path=\"HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />", DateTime.Today.ToString("dd/MM/yyyy", new CultureInfo("es-ES", false))));
            lines.Add("<Cell CellID=\"C_37\" CellID2=\"C_37\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"path_C_37\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            lines.Add("<Cell CellID=\"F_37\" CellID2=\"F_37\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"path_F_37\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            lines.Add("<Cell CellID=\"I_37\" CellID2=\"I_37\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"path_I_37\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            lines.Add("<Cell CellID=\"K_37\" CellID2=\"K_37\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"path_K_37\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            lines.Add("<Cell CellID=\"L_37\" CellID2=\"L_37\" Encode=\"1\" Value=\"\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"0\" Path=\"path_L_37\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            // The khaiRiengThuHo flag is always written as "False".
            lines.Add("<Cell CellID=\"H_7\" CellID2=\"G_5\" Encode=\"1\" Value=\"False\" DefaultValue=\"\" StatusID=\"0001\" Controltype=\"2\" Path=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/khaiRiengThuHo\" MaxLen=\"\" MinValue=\"\" MaxValue=\"\" HelpContextID=\"\" />");
            lines.Add("</Cells>");
            lines.Add("</Section>");

            lines.Add("</Sections>");

            try
            {
                // Encoding.UTF8 writes a byte-order mark before the text, which matches the utf-8
                // encoding named in the first line.
                File.WriteAllLines(tmpFile, lines.ToArray(), System.Text.Encoding.UTF8);

                // copy paste using batch file because of authorize
                string batFile = tempPath + @"\copy.bat";
                var sw = new StreamWriter(batFile);
                // The batch file is UTF-8, so cmd is switched to the UTF-8 code page first.
                sw.WriteLine("@chcp 65001 > nul");
                // Each "%" is doubled because cmd expands "%name%" in batch files. Doubling keeps
                // percent signs in either path literal, so "50%.xml" is written as "50%%.xml".
                sw.WriteLine("copy \"" + tmpFile.Replace("%", "%%") + @""" """ + fileName.Replace("%", "%%") + "\"");
                // Exiting with %errorlevel% passes the result of copy back to the batch file's
                // caller, where it becomes proc.ExitCode.
                sw.WriteLine("Exit %errorlevel%");
                sw.Close();

                Process proc = new Process();
                proc.StartInfo.FileName = batFile;
                // The "runas" verb asks for elevation when the OS major version is 6 or higher. If
                // the user declines the prompt, Process.Start throws, and the catch below logs the
                // error and returns false.
                if (IsWinVistaOrHigher())
                {
                    proc.StartInfo.Verb = "runas";
                }
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                // Save blocks here until the batch file finishes, because ExitCode and the target
                // file are checked next.
                proc.WaitForExit();

                // Success needs a zero batch exit code and a file at the target path.
                if (!File.Exists(fileName) || proc.ExitCode != 0)
                {
                    // The same message is shown for both failures: a non-zero exit code and a
                    // missing target file.
                    ExMessageBox.Show(3110, StartupBase.SysObj, "Đường dẫn file không tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from writing the temp file, writing the batch file or starting the
                // process is logged and turns into false instead of propagating.
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// Treats an OS major version of 6 or higher as Vista or later. Save uses the result to
        /// decide whether to request elevation.
        /// </summary>
        private static bool IsWinVistaOrHigher()
        {
            OperatingSystem OSVersion = Environment.OSVersion;
            return (OSVersion.Version.Major >= 6);
        }

        /// <summary>
        /// Turns a cell value into text, but only when the type flag reads "1" after trimming; any
        /// other flag, null or DBNull gives "". When the flag is "1", a null, DBNull or blank value
        /// gives "0", a decimal is rounded to whole-number text and other values are returned
        /// unchanged. For example, (12.7m, "1") gives "13" and (12.7m, "0") gives "".
        /// </summary>
        private static object GetValue(object value, object type)
        {
            Debug.WriteLine(string.Format("Type: {0}, Value: {1}", type, value));
            if (type is DBNull || type == null || type.ToString().Trim() != "1") return "";
            if (value is DBNull || value == null || value.ToString().Trim() == "") return "0";
            if (value is decimal)
                return ((decimal)value).ToString("0");
            return value;
        }
        #endregion
    }
}
