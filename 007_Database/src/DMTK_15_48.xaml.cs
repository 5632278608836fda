/*
 * Runs one of two embedded SQL scripts, dmtk15.sql when radioButton1 is checked and dmtk48.sql
 * otherwise, against the database chosen in cbbListData. The script text is read from the
 * assembly's manifest resources and passed to C_Data.ThucThi.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Database
{
    /// <summary>
    /// Interaction logic for DMTK_15_48.xaml
    /// </summary>
    public partial class DMTK_15_48 : Window
    {
        public DMTK_15_48()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.cbbListData.Items.Clear();
            foreach (C_Data c_Data in FrmMain.List_database)
            {
                this.cbbListData.Items.Add(c_Data.Ten);
            }
        }

        private void btDmtk_Click(object sender, RoutedEventArgs e)
        {
            string _sQSQL = "";
            if (radioButton1.IsChecked == true)
                _sQSQL = GetStringFile("dmtk15.sql");
            else
                _sQSQL = GetStringFile("dmtk48.sql");
            C_Data.ThucThi(_sQSQL, true, cbbListData.Text);
        }
        /// <summary>
        /// The resource name is "Database.Resources." plus the trimmed file name, e.g.
        /// "Database.Resources.dmtk15.sql". If no such resource exists, the stream is null and the
        /// StreamReader constructor throws ArgumentNullException.
        /// </summary>
        private string GetStringFile(string _QD)
        {
            Assembly _assembly = GetType().Assembly;
            Stream _stream = _assembly.GetManifestResourceStream("Database.Resources." + _QD.Trim());
            StreamReader _textStreamReader = new StreamReader(_stream);
            return _textStreamReader.ReadToEnd();
        }
    }
}
