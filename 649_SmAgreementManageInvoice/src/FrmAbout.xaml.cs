/*
 * Builds an about window whose description panel comes from the "FastDescription" setting in
 * StartUp._data, so StartUp must parse that XML before constructing the form. Each Value element
 * becomes a styled TextBlock added to GrdDescription. Its text comes from Name or Name2, depending
 * on StartupBase.M_LAN. Placeholders in that text are filled from GetRegInfo registration rows or
 * the VersionInfo product name. On load, an embedded HTML page with {lblproduct} filled in is
 * shown in txtDes, and the print button sends that page's body HTML to ReportManager for preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using SmErrorLib;
using System.Windows.Controls;
using System.Xml.Linq;
using mshtml;
using Microsoft.Win32;
using JalroTra;
using SmReport;

namespace SmAgreementManageInvoice
{
    public partial class FrmAbout : Form
    {
        #region Construction
        /// <summary>
        /// Any exception while building the description is logged through ErrorLog.CatchMessage
        /// instead of propagating. The window still opens, showing whatever TextBlocks were added
        /// before the failure.
        /// </summary>
        public FrmAbout()
        {
            InitializeComponent();
            try
            {                
                AddStartDescription();
            }
            catch (Exception Exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(Exc);
            }
        }

        #endregion

        #region Methods

        void AddStartDescription()
        {           
            // First() throws if no Setting named FastDescription exists, which ends up in the
            // constructor's catch.
            XElement description = (from p in StartUp._data.Descendants("Setting") where (p.Attribute("name").Value == "FastDescription") select p).First();
            IEnumerable<XElement> settingValue = description.Descendants("Value");
            // Marks the first Value element, the only one that can receive the registration suffix
            // from row 16.
            var isFirst = true;
            foreach (XElement att in settingValue)
            {                
                TextBlock txt = new TextBlock();
                txt.FontFamily = new FontFamily((from p in att.Descendants("FontName") select p).First().Value.ToString());
                txt.FontSize = Convert.ToDouble((from p in att.Descendants("FontSize") select p).First().Value);
                string fontstyle = (from p in att.Descendants("FontStyle") select p).First().Value.ToString();
                // Matching ignores case. "BOLD" sets FontWeight rather than FontStyle, and any
                // other value falls back to normal style.
                if (fontstyle.ToUpper().Equals("ITALIC"))
                {
                    txt.FontStyle = FontStyles.Italic;
                }
                else if (fontstyle.ToUpper().Equals("BOLD"))
                {
                    txt.FontWeight = FontWeights.Bold;
                }
                else
                {
                    txt.FontStyle = FontStyles.Normal;
                }
                // FontColor is read as "r,g,b" decimals, e.g. "255,0,0" yields red. Each part must
                // fit 0–255, or Convert.ToByte throws.
                string[] ArrColors = (from p in att.Descendants("FontColor") select p).First().Value.ToString().Split(',');
                txt.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(Convert.ToByte(ArrColors[0]), Convert.ToByte(ArrColors[1]), Convert.ToByte(ArrColors[2])));
                if (StartupBase.M_LAN.Equals("V"))
                {
                    // A {lblten_cty} entry shows row 0 content only when row 12 content equals
                    // TRUE, ignoring case. Otherwise the next branch shows the fixed notice.
                    if ((from p in att.Descendants("Name") select p).First().Value.ToString().ToLower().Equals("{lblten_cty}") && StartupBase.SysObj.GetRegInfo() != null && StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                    {
                        txt.Text = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                    }
                    else if ((from p in att.Descendants("Name") select p).First().Value.ToString().ToLower().Equals("{lblten_cty}"))
                    {

                        txt.Text = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                    }
                    else if ((from p in att.Descendants("Name") select p).First().Value.ToString().ToLower().Contains("{lblproduct}"))
                    {
                        DataTable dtVersion = StartupBase.SysObj.VersionInfo;
                        // Only the placeholder is replaced, so surrounding text stays. For
                        // example, "Ver {lblproduct}" with product "X" becomes "Ver X".
                        txt.Text = (from p in att.Descendants("Name") select p).First().Value.ToString().Replace("{lblproduct}", StartupBase.SysObj.VersionInfo.Rows[0]["product"].ToString());
                    }
                    else if (isFirst && StartupBase.SysObj.GetRegInfo() != null)
                    {
                        DataTable dt = StartupBase.SysObj.GetRegInfo();
                        // Appends row 16 content in parentheses when the table has more than 16
                        // rows and that content is not blank. For example, "Licensed to" with
                        // "ABC" gives "Licensed to(ABC)".
                        txt.Text = (from p in att.Descendants("Name") select p).First().Value.ToString()
                            + ((dt.Rows.Count > 16 && !(dt.Rows[16]["content"].ToString().Trim().Equals(""))) ? "(" + dt.Rows[16]["content"].ToString().Trim() + ")" : "");

                    }
                    else
                    {
                        txt.Text = (from p in att.Descendants("Name") select p).First().Value.ToString();
                    }
                }
                else
                {
                    // Displays Name2 text and takes the company text from row 2 instead of row 0.
                    if ((from p in att.Descendants("Name2") select p).First().Value.ToString().ToLower().Equals("{lblten_cty}") && StartupBase.SysObj.GetRegInfo() != null && StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                    {
                        txt.Text = StartupBase.SysObj.GetRegInfo().Rows[2]["content"].ToString();
                    }
                    else if ((from p in att.Descendants("Name") select p).First().Value.ToString().ToLower().Equals("{lblten_cty}"))
                    {

                        txt.Text = "This product is not actived!";
                    }
                    else if ((from p in att.Descendants("Name") select p).First().Value.ToString().ToLower().Equals("{lblproduct}"))
                    {
                        // Replaces the whole text only when Name is exactly {lblproduct}, unlike
                        // the Contains check in the M_LAN "V" branch.
                        txt.Text = StartupBase.SysObj.VersionInfo.Rows[0]["product"].ToString();
                    }
                    else if (isFirst && StartupBase.SysObj.GetRegInfo() != null)
                    {
                        DataTable dt = StartupBase.SysObj.GetRegInfo();
                        txt.Text = (from p in att.Descendants("Name2") select p).First().Value.ToString()
                            + ((dt.Rows.Count > 16 && !(dt.Rows[16]["content"].ToString().Trim().Equals(""))) ? "(" + dt.Rows[16]["content"].ToString().Trim() + ")" : "");
                    }
                    else
                    {
                        txt.Text = (from p in att.Descendants("Name2") select p).First().Value.ToString();
                    }
                }
                // Cleared after every element, so the suffix branch can match only the first one.
                isFirst = false;
                GrdDescription.Children.Add(txt);
            }
        }
        #endregion

        #region Events


        private void frmAbout_Loaded(object sender, RoutedEventArgs e)
        {
            // The Type overload resolves "HTMLPage1.htm" within FrmAbout's namespace among the
            // assembly's embedded resources.
            StreamReader site_streamreadar = new StreamReader(typeof(FrmAbout).Assembly.GetManifestResourceStream(typeof(FrmAbout), "HTMLPage1.htm"));
            string urlText = site_streamreadar.ReadToEnd().Replace("{lblproduct}", JalroTra.StartupBase.SysObj.VersionInfo.Rows[0]["product"].ToString());
            txtDes.NavigateToString(urlText);
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to Process.Start so it opens outside this window.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));

        }
        #endregion

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            var ds = new DataSet();

            var dt = new DataTable();
            dt.Columns.Add("desc", typeof(string));

            // Reads the body HTML currently loaded in txtDes, so it includes the product name
            // substituted in frmAbout_Loaded.
            var text = ((HTMLDocumentClass)txtDes.Document).body.innerHTML;
            dt.Rows.Add(text);

            ds.Tables.Add(dt);
            // The HTML travels as the single "desc" row of the one table in the DataSet.
            var reportManager = new ReportManager(BindingSysObj, "SmAgreementManageInvoice");
            reportManager.Preview(ds);
        }

    }
}
