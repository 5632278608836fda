/*
 * Sets hide_yn on the top-level rows of the command table in a chosen database. Which ma_phan_he
 * codes stay visible depends on one of four fixed code lists, picked by radio button. The combo
 * box is filled from FrmMain.List_database on load, and its text names the database that gets the
 * update.
 */
using Database;
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Database
{
    /// <summary>
    /// Interaction logic for AnHienMenu.xaml
    /// </summary>
    public partial class AnHienMenu : Window
    {
        public AnHienMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first keeps a repeated Loaded event from listing the databases twice.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbbListData.Items.Clear();
            foreach (C_Data Cdata in FrmMain.List_database)
            {
                cbbListData.Items.Add(Cdata.Ten);
            }
            
        }

        private void btAnHienMenu_Click(object sender, RoutedEventArgs e)
        {
            string[] arr;
            // Each list after the first drops some codes of the list before it.
            arr = new string[4] { "CA;CO1;CO2;CO3;COSXLSX;COSXLT;FA;FX;GL;IN;PO;QL;SM;SO;TN;TX;CUST01;CUST02",
                                    "CA;CO1;CO2;CO3;FA;FX;GL;IN;PO;QL;SM;SO;TN;TX;CUST01;CUST02",
                                    "CA;CO1;CO3;FA;FX;GL;IN;PO;QL;SM;SO;TN;TX;CUST01;CUST02",
                                    "CA;CO1;CO3;FA;FX;GL;PO;QL;SM;SO;TN;TX;CUST01;CUST02"
            };

            // If no radio button is checked, vt keeps 0 and the first list is used.
            int vt = 0;
            if (radioButton1.IsChecked== true)
                vt = 0;
            else
                if (radioButton2.IsChecked == true)
                vt = 1;
            else
                if (radioButton3.IsChecked == true)
                vt = 2;
            else
                if (radioButton4.IsChecked == true)
                vt = 3;
            // Spaces are stripped and the list becomes a SQL IN list, e.g. "CA;CO1" becomes
            // "('CA', 'CO1')".
            string str = arr[vt].Trim().Replace(" ", "");
            str = "('" + str.Replace(";", "', '") + "')";

            // Listed codes get hide_yn 0 and all other codes get 1. Only rows whose menu_id0 is
            // null or empty are touched.
            string query = " update command set hide_yn = case when ma_phan_he in " + str + " then 0 else 1 end where isnull(menu_id0, '') = '' ";
            C_Data.ThucThi(query, true, cbbListData.Text.Trim());
        }
    }
}
