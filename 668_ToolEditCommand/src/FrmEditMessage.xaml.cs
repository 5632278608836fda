/*
 * Edits a message XML file in a grid and syncs it with the dmfile table. The constructor loads the
 * LanguageDictionary table, then reads the XML into a DataSet whose first table feeds GridData. OK
 * saves the XML and upserts its bytes and MD5 hash into dmfile under a fixed path. Roll back
 * downloads the stored copy, overwrites the local file and reloads the grid. F9 fills a row's
 * ecaption from the dictionary or, failing that, from ControlFunction.TranslateText. The file
 * name, connection string, DataSet and dictionary are shared across these handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.IO;
using JalroTra.ControlLib;

namespace ToolEditCommand
{
    /// <summary>
    /// Interaction logic for FrmEditMessage.xaml
    /// </summary>
    public partial class FrmEditMessage : Window
    {
        /// <summary>
        /// Holds every table read from the XML; only the first is shown, but WriteXml saves them
        /// all.
        /// </summary>
        DataSet ds = new DataSet("Form");
        string file_name = string.Empty;
        string M_Connect_String = string.Empty;
        /// <summary>
        /// Stays a table with no columns when the dictionary query fails, which makes the F9 lookup
        /// throw and fall back to translation.
        /// </summary>
        DataTable tbDictionary = new DataTable();
        public FrmEditMessage(string fileName, string M_Connect_String)
        {
            InitializeComponent();
            try
            {
                this.file_name = fileName;
                this.M_Connect_String = M_Connect_String;
                tbDictionary = LoadLanguageDictionary();

                ds.ReadXml(fileName);
                if (ds.Tables.Count > 0)
                {
                    // Binding the DefaultView means grid edits go straight into the DataTable that
                    // WriteXml later saves.
                    GridData.DataSource = ds.Tables[0].DefaultView;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Shows any database error and returns an empty table rather than throwing, so the form
        /// still opens.
        /// </summary>
        public DataTable LoadLanguageDictionary()
        {
            DataTable tb = new DataTable();
            DataSet dsMsgError = new DataSet();
            try
            {
                using (SqlConnection cnn = new SqlConnection(M_Connect_String))
                {
                    cnn.Open();
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = cnn;
                    cmd.CommandText = "SELECT * FROM LanguageDictionary";
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(dsMsgError);
                    if (dsMsgError.Tables.Count > 0) tb = dsMsgError.Tables[0];
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return tb;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Bạn có muốn lưu lại các thay đổi?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    // Commits the cell still being edited into the DataTable; without it the last
                    // edited value would be missing from the saved XML.
                    GridData.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                    ds.WriteXml(file_name);
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridData.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                // The XML is written before it is hashed and read back, so the database receives
                // the version just saved.
                ds.WriteXml(file_name);
                using (SqlConnection cnn = new SqlConnection(M_Connect_String))
                {
                    cnn.Open();
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = cnn;
                    cmd.CommandText = "UPDATE [dmfile] SET [hash_code] = @hash_code,[file_contain] = @file_contain,[date_time] = @date_time,[host] = @host WHERE path LIKE @path AND file_name LIKE @file_name;";
                    cmd.CommandText += "INSERT INTO [dmfile]([start_up],[path],[file_name],[file_group],[hash_code],[file_contain],[is_zip],[is_obfuscator],[date_time],[host]) ";
                    cmd.CommandText += "SELECT 0,@path,@file_name,'',@hash_code,@file_contain,0,0,@date_time,@host ";
                    cmd.CommandText += "WHERE NOT EXISTS( SELECT 1 FROM [dmfile] WHERE path LIKE @path AND file_name LIKE @file_name);";
                    // The path is a fixed relative folder whatever the local file's location, and
                    // only the file name part is stored; these are the keys SynchroFile and roll
                    // back later look up.
                    cmd.Parameters.Add("@path", SqlDbType.NVarChar).Value = ".\\Lang\\Message";
                    cmd.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = System.IO.Path.GetFileName(file_name);
                    cmd.Parameters.Add("@hash_code", SqlDbType.NVarChar).Value = App.GetMD5HashFromFile(file_name);
                    cmd.Parameters.Add("@file_contain", SqlDbType.Image).Value = App.ReadBinFileToBytes(file_name);
                    // SmallDateTime keeps only minute precision, so the seconds are lost on the
                    // server.
                    cmd.Parameters.Add("@date_time", SqlDbType.SmallDateTime).Value = DateTime.Now;
                    cmd.Parameters.Add("@host", SqlDbType.NVarChar).Value = System.Environment.MachineName;
                    cmd.ExecuteNonQuery();
                }
                MessageBox.Show("Quá trình hoàn tất!");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnRollBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable tb = new DataTable();
                using (SqlConnection cnn = new SqlConnection(M_Connect_String))
                {
                    cnn.Open();
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = cnn;
                    // Uses the same fixed path and file name keys as the upload in btnOK_Click.
                    cmd.CommandText = "SELECT file_contain FROM [dmfile] WHERE file_name LIKE @file_name AND path LIKE @path;";
                    cmd.Parameters.Add("@file_name", SqlDbType.NVarChar).Value = System.IO.Path.GetFileName(file_name);
                    cmd.Parameters.Add("@path", SqlDbType.NVarChar).Value = ".\\Lang\\Message";
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(tb);
                    cnn.Close();
                }

                if (tb.Rows.Count == 0)
                {
                    // With no stored row the local file and grid are left unchanged.
                    MessageBox.Show("Không tìm thấy file trên server");
                    return;
                }

                // FileMode.Create truncates the local file, so any unsaved edits on disk are
                // replaced by the server copy.
                FileStream fStream = new FileStream(file_name, FileMode.Create, FileAccess.ReadWrite);
                byte[] buffer = (byte[])tb.Rows[0]["file_contain"];
                fStream.Write(buffer, 0, buffer.Length);
                fStream.Close();

                // Clearing the rows first keeps ReadXml from adding the reloaded records to the
                // ones already in the tables.
                ds.Clear();
                ds.ReadXml(file_name);
                if (ds.Tables.Count > 0)
                {
                    GridData.DataSource = ds.Tables[0].DefaultView;
                }

                MessageBox.Show("Quá trình hoàn tất!");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void GridData_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F9 translates only the active row; other keys pass through untouched.
            if (e.Key == Key.F9)
            {
                Infragistics.Windows.DataPresenter.DataRecord dr = GridData.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                if (dr == null) return;
                string result = string.Empty;

                string vcaption = dr.Cells["vcaption"].Value.ToString();

                DataRow[] dt = null;

                try
                {
                    // Escaping treats brackets and quotes literally, e.g. "Don't [x]" becomes
                    // "Don''t [[]x]"; any Select error, such as a missing vcaption column, leaves
                    // dt null.
                    dt = tbDictionary.Select("vcaption like '" + vcaption.Replace("[", "[[]").Replace("'", "''") + "'");
                }
                catch
                {
                }
                
                if (dt == null)
                    result = ControlFunction.TranslateText(vcaption, "vi|en", System.Text.Encoding.UTF8);
                else
                {
                    // When several dictionary rows match, the first one's ecaption is used.
                    if (dt.Length > 0)
                        result = dt[0]["ecaption"].ToString();
                    else
                        result = ControlFunction.TranslateText(vcaption, "vi|en", System.Text.Encoding.UTF8);
                }

                (GridData.Records[dr.Index] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ecaption"].Value = result;
            }
        }
    }
}
