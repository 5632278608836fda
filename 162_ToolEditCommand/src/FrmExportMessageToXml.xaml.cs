using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;

namespace ToolEditCommand
{
    /// <summary>
    /// Picks a menu (a command row with a program) and writes that program's message file,
    /// as stored in dmfile, to .\Lang\Message\PROGRAM.XML. Ok and FileName (the program name
    /// without ".EXE") tell MainView which file to open.
    /// </summary>
    public partial class FrmExportMessageToXml : Window
    {
        string M_Connect_String = string.Empty;
        public bool Ok = false;
        public string FileName = string.Empty;

        public FrmExportMessageToXml(string M_Connect_String)
        {
            InitializeComponent();
            this.M_Connect_String = M_Connect_String;
            try
            {
                DataTable tb = new DataTable();
                using (SqlConnection cnn = new SqlConnection(M_Connect_String))
                {
                    cnn.Open();
                    SqlCommand cmd = new SqlCommand("SELECT menu_id, bar, [procedure] FROM command WHERE ISNULL([procedure], '') <> '' ORDER BY menu_id", cnn);
                    new SqlDataAdapter(cmd).Fill(tb);
                }
                GrdMenu.DataSource = tb.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DataRecord record = GrdMenu.ActiveRecord as DataRecord;
            if (record == null) return;

            FileName = System.IO.Path.GetFileNameWithoutExtension(record.Cells["procedure"].Value.ToString().Trim());
            Ok = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
