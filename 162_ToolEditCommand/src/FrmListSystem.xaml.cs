using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace ToolEditCommand
{
    /// <summary>
    /// Lists the message files stored on the server (dmfile rows of the .\Lang\Message folder).
    /// MainView hooks BtnChon to open the active row's file_name in FrmEditMessage.
    /// </summary>
    public partial class FrmListSystem : Window
    {
        string M_Connect_String = string.Empty;

        public FrmListSystem(string M_Connect_String)
        {
            InitializeComponent();
            this.M_Connect_String = M_Connect_String;
            try
            {
                DataTable tb = new DataTable();
                using (SqlConnection cnn = new SqlConnection(M_Connect_String))
                {
                    cnn.Open();
                    SqlCommand cmd = new SqlCommand("SELECT file_name, date_time, host FROM dmfile WHERE path LIKE @path ORDER BY file_name", cnn);
                    cmd.Parameters.Add("@path", SqlDbType.NVarChar).Value = ".\\Lang\\Message";
                    new SqlDataAdapter(cmd).Fill(tb);
                }
                GrdDataSource.DataSource = tb.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void BtnDong_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
