/*
 * Builds the about window's text from the XML document that StartUp parses into StartUp._data. The
 * constructor fills three panels in order: the opening description, the staff list and the closing
 * description, each from a named Setting element. It takes the Name and position elements when
 * StartupBase.M_LAN is "V" and Name2 and position2 otherwise, and swaps the {lblten_cty}
 * placeholder for data from SysObj.GetRegInfo. Once loaded, the window sets its height from the
 * two description panels and starts a storyboard that scrolls the staff list, while key and
 * mouse-wheel input are swallowed.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Animation;

using JalroTra;
using LorlaNor;
using SmErrorLib;

namespace SmAbout
{
    /// <summary>
    /// Interaction logic for frmAbout.xaml
    /// </summary>
    public partial class FrmAbout : Form, IComponentConnector
    {
        /// <summary>
        /// All steps share one try block, so an exception in one panel, such as a missing element
        /// or a bad colour value, stops the later panels from being filled and is only logged. The
        /// window still opens with whatever was added. BindingSysObj is set from the shared
        /// StartupBase.SysObj before the panels are built.
        /// </summary>
        public FrmAbout()
        {
            InitializeComponent();
            try
            {
                SysFunc.LoadIcon(this);
                BindingSysObj = StartupBase.SysObj;
                AddStartDescription();
                AddStaff();
                AddEndDescription();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Adds one TextBlock per Value of the opening-description Setting to GrdDescription, in
        /// document order, each styled by its own FontName, FontSize, FontStyle and FontColor
        /// children. Text is chosen by a cascade: company placeholder, product placeholder, first
        /// Value with a registration suffix, then the plain name. First() on a missing Setting or
        /// child throws InvalidOperationException, which the constructor catches.
        /// </summary>
        void AddStartDescription()
        {
            // dt is read once and used only for the product-type lookup; the other branches call
            // GetRegInfo again.
            var dt = StartupBase.SysObj.GetRegInfo();
            var setting = StartUp._data.Descendants("Setting").Where(p => p.Attribute("name").Value == "FastDescription").First();
            var valuelst = setting.Descendants("Value");
            bool IsFirst = true;
            foreach (var value in valuelst)
            {
                var tb = new TextBlock();
                tb.FontFamily = new FontFamily(value.Descendants("FontName").First().Value.ToString());
                tb.FontSize = Convert.ToDouble(value.Descendants("FontSize").First().Value);
                var fontstyle = value.Descendants("FontStyle").First().Value.ToString();
                // The match ignores case through ToUpper. Bold changes only the weight and leaves
                // the style at its default, while any other value, including an empty one, sets
                // Normal.
                if (fontstyle.ToUpper().Equals("ITALIC"))
                {
                    tb.FontStyle = FontStyles.Italic;
                }
                else if (fontstyle.ToUpper().Equals("BOLD"))
                {
                    tb.FontWeight = FontWeights.Bold;
                }
                else
                {
                    tb.FontStyle = FontStyles.Normal;
                }
                // FontColor holds "R,G,B" in decimal, so "0,0,255" gives blue. A part outside
                // 0–255 makes Convert.ToByte throw, and fewer than three parts makes the indexing
                // throw; either one ends the constructor's whole fill sequence.
                var fontcolor = value.Descendants("FontColor").First().Value.ToString().Split(',');
                tb.Foreground = new SolidColorBrush(Color.FromRgb(Convert.ToByte(fontcolor[0]), Convert.ToByte(fontcolor[1]), Convert.ToByte(fontcolor[2])));
                // When M_LAN is "V", texts come from Name elements and the registered name from
                // row 0. Any other value takes displayed texts from Name2 and the registered name
                // from row 2.
                if (StartupBase.M_LAN.Equals("V"))
                {
                    // The lower-cased {lblten_cty} placeholder is replaced by row 0's content only
                    // when the registration table exists and row 12's content reads TRUE, ignoring
                    // case. Otherwise the fixed notice below is shown.
                    if (value.Descendants("Name").First().Value.ToString().ToLower().Equals("{lblten_cty}") &&
                        StartupBase.SysObj.GetRegInfo() != null &&
                        StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                    {
                        tb.Text = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                    }
                    else if (value.Descendants("Name").First().Value.ToString().ToLower().Equals("{lblten_cty}"))
                    {
                        tb.Text = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                    }
                    else if (value.Descendants("Name").First().Value.ToString().ToLower().Equals("{lblproduct}"))
                    {
                        // Product text comes from row 0 of VersionInfo. When the registration
                        // table has at least 21 rows, the code in row 20, column 1 is appended in
                        // parentheses. Codes 1 to 4 become labels, and any other code is kept as
                        // it stands, so code "7" gives "X (7)" and an empty code gives "X ()".
                        string productName = StartupBase.SysObj.VersionInfo.Rows[0]["product"].ToString().Trim();
                        if (dt != null && dt.Rows.Count > 20)
                        {
                            var sSType = dt.Rows[20][1].ToString().Trim();
                            switch (sSType)
                            {
                                case "1":
                                    sSType = "Dịch vụ";
                                    break;
                                case "2":
                                    sSType = "Thương mại";
                                    break;
                                case "3":
                                    sSType = "Xây lắp";
                                    break;
                                case "4":
                                    sSType = "Sản xuất";
                                    break;
                            }
                            productName = string.Format("{0} ({1})", productName, sSType);

                        }
                        tb.Text = productName;
                    }
                    else if (IsFirst && StartupBase.SysObj.GetRegInfo() != null)
                    {
                        System.Data.DataTable dataTable = StartupBase.SysObj.GetRegInfo();
                        tb.Text = value.Descendants("Name").First().Value.ToString()
                            + ((dataTable.Rows.Count <= 16 || dataTable.Rows[16]["content"].ToString().Trim().Equals("")) ? "" : ("(" + dataTable.Rows[16]["content"].ToString().Trim() + ")"));
                    }
                    else
                    {
                        tb.Text = value.Descendants("Name").First().Value.ToString();
                    }
                }
                else
                {
                    // Same cascade as the "V" branch, but the registered company name comes from
                    // row 2 instead of row 0.
                    if (value.Descendants("Name2").First().Value.ToString().ToLower().Equals("{lblten_cty}") &&
                        StartupBase.SysObj.GetRegInfo() != null &&
                        StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                    {
                        tb.Text = StartupBase.SysObj.GetRegInfo().Rows[2]["content"].ToString();
                    }
                    else if (value.Descendants("Name").First().Value.ToString().ToLower().Equals("{lblten_cty}"))
                    {
                        tb.Text = "THIS PRODUCT IS NOT ACTIVED!";
                    }
                    else if (value.Descendants("Name").First().Value.ToString().ToLower().Equals("{lblproduct}"))
                    {
                        // Same row 20 mapping with English labels; code "4" turns product "X" into
                        // "X (Produce)".
                        string productName = StartupBase.SysObj.VersionInfo.Rows[0]["product"].ToString().Trim();
                        if (dt != null && dt.Rows.Count > 20)
                        {
                            var sSType = dt.Rows[20][1].ToString().Trim();
                            switch (sSType)
                            {
                                case "1":
                                    sSType = "Service";
                                    break;
                                case "2":
                                    sSType = "Commerce";
                                    break;
                                case "3":
                                    sSType = "Build";
                                    break;
                                case "4":
                                    sSType = "Produce";
                                    break;
                            }
                            productName = string.Format("{0} ({1})", productName, sSType);
                        }
                        tb.Text = productName;
                    }
                    else if (IsFirst && StartupBase.SysObj.GetRegInfo() != null)
                    {
                        System.Data.DataTable dataTable = StartupBase.SysObj.GetRegInfo();
                        tb.Text = value.Descendants("Name2").First().Value.ToString()
                            + ((dataTable.Rows.Count <= 16 || dataTable.Rows[16]["content"].ToString().Trim().Equals("")) ? "" : ("(" + dataTable.Rows[16]["content"].ToString().Trim() + ")"));
                    }
                    else
                    {
                        tb.Text = value.Descendants("Name2").First().Value.ToString();
                    }
                }
                IsFirst = false;
                GrdDescription.Children.Add(tb);
            }
        }
        /// <summary>
        /// Fills GrdStaff from the Staff Setting, whose FontName, FontSize and FontColor attributes
        /// apply to every line. For each Value it adds a bold position heading, one normal-style
        /// line per name child, then a TextBlock holding only a newline to space the groups apart.
        /// A Value with no name children still gets its heading and spacer.
        /// </summary>
        void AddStaff()
        {
            var setting = StartUp._data.Descendants("Setting").Where(p => p.Attribute("name").Value == "Staff").First();
            string fontname = setting.Attribute("FontName").Value.ToString();
            string[] fontcolor = setting.Attribute("FontColor").Value.ToString().Split(',');
            string fontsize = setting.Attribute("FontSize").Value.ToString();
            var valuelst = setting.Descendants("Value");
            foreach (var value in valuelst)
            {
                TextBlock tb = new TextBlock();
                tb.FontFamily = new FontFamily(fontname);
                tb.FontSize = Convert.ToDouble(fontsize);
                tb.FontWeight = FontWeights.Bold;
                tb.Foreground = new SolidColorBrush(Color.FromRgb(Convert.ToByte(fontcolor[0]), Convert.ToByte(fontcolor[1]), Convert.ToByte(fontcolor[2])));

                if (StartupBase.M_LAN.Equals("V"))
                {
                    tb.Text = value.Attribute("position").Value.ToString();
                }
                else
                {
                    tb.Text = value.Attribute("position2").Value.ToString();
                }
                GrdStaff.Children.Add(tb);
                // Starts as the Name children and is replaced with Name2 when the language is not
                // "V", so only one set of names is shown.
                var nameLst = value.Descendants("Name");
                if (!StartupBase.M_LAN.Equals("V"))
                {
                    nameLst = value.Descendants("Name2");
                }
                foreach (var name in nameLst)
                {
                    tb = new TextBlock();
                    tb.FontFamily = new FontFamily(fontname);
                    tb.FontSize = Convert.ToDouble(fontsize);
                    tb.FontStyle = FontStyles.Normal;
                    tb.Foreground = new SolidColorBrush(Color.FromRgb(Convert.ToByte(fontcolor[0]), Convert.ToByte(fontcolor[1]), Convert.ToByte(fontcolor[2])));
                    // A name entry may also be the {lblten_cty} placeholder, resolved as in
                    // AddStartDescription: row 0, or row 2 for the other language, when row 12
                    // reads TRUE, and the fixed notice otherwise.
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        if (name.Value.ToString().ToLower().Equals("{lblten_cty}") &&
                            StartupBase.SysObj.GetRegInfo() != null &&
                            StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                        {
                            tb.Text = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                        }
                        else if (name.Value.ToString().ToLower().Equals("{lblten_cty}"))
                        {
                            tb.Text = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                        }
                        else
                        {
                            tb.Text = name.Value.ToString();
                        }
                    }
                    else
                    {
                        if (name.Value.ToString().ToLower().Equals("{lblten_cty}") &&
                            StartupBase.SysObj.GetRegInfo() != null &&
                            StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                        {
                            tb.Text = StartupBase.SysObj.GetRegInfo().Rows[2]["content"].ToString();
                        }
                        else if (name.Value.ToString().ToLower().Equals("{lblten_cty}"))
                        {
                            tb.Text = "THIS PRODUCT IS NOT ACTIVED!";
                        }
                        else
                        {
                            tb.Text = name.Value.ToString();
                        }
                    }
                    GrdStaff.Children.Add(tb);
                }
                // Spacer between position groups; one is also added after the last group.
                tb = new TextBlock();
                tb.Text = Environment.NewLine;
                GrdStaff.Children.Add(tb);
            }
        }
        /// <summary>
        /// Fills GrdEndDescription from the closing-description Setting with the same per-Value
        /// styling and {lblten_cty} handling as AddStartDescription, but with no product
        /// placeholder and no first-line registration suffix.
        /// </summary>
        void AddEndDescription()
        {
            var setting = StartUp._data.Descendants("Setting").Where(p => p.Attribute("name").Value == "FastEndDescription").First();
            var valuelst = setting.Descendants("Value");
            foreach (var value in valuelst)
            {
                var tb = new TextBlock();
                tb.FontFamily = new FontFamily(value.Descendants("FontName").First().Value.ToString());
                tb.FontSize = Convert.ToDouble(value.Descendants("FontSize").First().Value);
                var fontstyle = value.Descendants("FontStyle").First().Value.ToString();
                if (fontstyle.ToUpper().Equals("ITALIC"))
                {
                    tb.FontStyle = FontStyles.Italic;
                }
                else if (fontstyle.ToUpper().Equals("BOLD"))
                {
                    tb.FontWeight = FontWeights.Bold;
                }
                else
                {
                    tb.FontStyle = FontStyles.Normal;
                }
                var fontcolor = value.Descendants("FontColor").First().Value.ToString().Split(',');
                tb.Foreground = new SolidColorBrush(Color.FromRgb(Convert.ToByte(fontcolor[0]), Convert.ToByte(fontcolor[1]), Convert.ToByte(fontcolor[2])));
                if (StartupBase.M_LAN.Equals("V"))
                {
                    if (value.Descendants("Name").First().Value.ToString().ToLower().Equals("{lblten_cty}") &&
                        StartupBase.SysObj.GetRegInfo() != null &&
                        StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                    {
                        tb.Text = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                    }
                    else if (value.Descendants("Name").First().Value.ToString().ToLower().Equals("{lblten_cty}"))
                    {
                        tb.Text = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                    }
                    else
                    {
                        tb.Text = value.Descendants("Name").First().Value.ToString();
                    }
                }
                else
                {
                    if (value.Descendants("Name2").First().Value.ToString().ToLower().Equals("{lblten_cty}") &&
                        StartupBase.SysObj.GetRegInfo() != null &&
                        StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                    {
                        tb.Text = StartupBase.SysObj.GetRegInfo().Rows[2]["content"].ToString();
                    }
                    else if (value.Descendants("Name").First().Value.ToString().ToLower().Equals("{lblten_cty}"))
                    {
                        tb.Text = "THIS PRODUCT IS NOT ACTIVED!";
                    }
                    else
                    {
                        tb.Text = value.Descendants("Name2").First().Value.ToString();
                    }
                }
                GrdEndDescription.Children.Add(tb);
            }
        }

        /// <summary>
        /// Runs once the window has loaded, when ScStaff.ScrollableHeight and the description
        /// panels' ActualHeight hold measured values. The first keyframe of the storyboard's first
        /// animation is given the staff list's scroll distance before Begin.
        /// </summary>
        private void frmAbout_Loaded(object sender, RoutedEventArgs e)
        {
            //Because animation can not bind scrollableheight property
            Storyboard storyboard = FindResource("StoryboardAutoScroll") as Storyboard;
            ((storyboard.Children[0] as DoubleAnimationUsingKeyFrames).KeyFrames[0]).Value = ScStaff.ScrollableHeight;
            storyboard.Begin();
            //Auto Resize form height = row0 + row1.autosize + row2
            double totalHeight = GrdDescription.ActualHeight + 24 + 145 + GrdEndDescription.ActualHeight + 50;
            // With description panels of 100 and 60 units, the height is 100 + 24 + 145 + 60 + 50
            // = 379.
            this.Height = totalHeight;
            // Switching rows 0 and 2 to Auto afterwards lets the two description rows size to
            // their content.
            GrdMain.RowDefinitions[0].Height = GridLength.Auto;
            GrdMain.RowDefinitions[2].Height = GridLength.Auto;
        }

        /// <summary>
        /// Marking every key handled in the tunnelling preview stage keeps key events from reaching
        /// the ordinary handlers of the window's controls.
        /// </summary>
        private void frmAbout_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Hands the link's absolute URI to Process.Start instead of navigating inside the window.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handling the wheel here means it scrolls neither the staff list nor any other control,
        /// so the list moves through the storyboard.
        /// </summary>
        private void frmAbout_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
    }
}
