/*
 * When the window loads, reads a license file, decodes its bytes with a key, and parses the
 * resulting XML text into a table held by a SysObject.
 */
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace CheckLicense
{
    using SysLib;

    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SysObject sys = new SysObject();

            // A missing or unreadable file makes ReadAllBytes throw here, and this handler has no
            // catch.
            byte[] ex = File.ReadAllBytes(@"C:\Users\JohnDoe\Desktop\sample-customer.lc");

            byte[] dE = SmEncrypt.kDecode(ex, SmEncrypt.StrToByteArray("YOUR_LICENSE_KEY"), 5, 0);
            // The decoded bytes are turned into a string first, because the XML parser takes text.
            sys.RegInfo = SmEncrypt.StringXmlToDataTable(SmEncrypt.ByteArrayToStr(dE));
            DataTable dt = sys.GetRegInfo();
        }
    }
}
