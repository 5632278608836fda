/*
 * Runs one of two embedded SQL scripts against the dataset chosen in the combo box, which is
 * filled from FrmMain.List_database on load. The radio button picks dmtk15.sql; otherwise
 * dmtk48.sql is used. The script text is read from the assembly's manifest resources and passed to
 * C_Data.ThucThi.
 */
using System;
using System.Windows;
using System.IO;
using System.Reflection;
using DevExpress.XtraReports.UI;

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
            cbbListData.Items.Clear();
            foreach (C_Data item in FrmMain.List_database)
            {
                cbbListData.Items.Add(item.Ten);
            }
        }

        private void btDmtk_Click(object sender, RoutedEventArgs e)
        {
            string dmtk = "";
            if (radioButton1.IsChecked == true)
                dmtk = GetStringFile("dmtk15.sql");
            else
                dmtk = GetStringFile("dmtk48.sql");
            C_Data.ThucThi(dmtk, true, cbbListData.Text);
        }
        private string GetStringFile(string _QD)
        {
            Assembly assem = this.GetType().Assembly;
            // The resource name is "Database.Resources." plus the trimmed file name; a missing
            // resource yields a null stream, and the StreamReader constructor then throws
            // ArgumentNullException.
            Stream x = assem.GetManifestResourceStream("Database.Resources." + _QD.Trim());
            StreamReader ts = new StreamReader(x);
            return ts.ReadToEnd();
        }
    }
}
