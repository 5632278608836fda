/*
 * A 1024 by 768 window that loads an XML file through an XmlDataProvider and shows the nodes
 * selected by XPath in a filterable data grid. A toolbar row above the grid holds a Google or
 * system radio choice, a language list and an Upload button. Setting XmlFileName points the
 * provider at the file. Edits live in the provider's document and are saved back to that same file
 * when the window closes or when Upload is clicked. Upload then stores the file's bytes, MD5 hex
 * hash, machine name and file name in the dmfile table. It updates the matching row under the
 * .\Lang path, or inserts a new row when none is updated.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;
using Infragistics.Windows.DataPresenter;
using JalroTra.ControlLib;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data;
namespace JalroTra
{
    public class XmlEditor : Form
    {
        /// <summary>
        /// Single data source shared by the grid binding, the upload handler and the closing
        /// handler; the dependency properties below drive its Source and XPath.
        /// </summary>
        XmlDataProvider XmlData = new XmlDataProvider();
        Grid grdMain = new Grid();
        BasicGridView grdView = new BasicGridView();
        RadioButton rdGoogle = new RadioButton();
        RadioButton rdSystem = new RadioButton();
        ComboBox cbLanguageCode = new ComboBox();
        Button btn = new Button();

        public XmlEditor()
        {
            // Row 0 is fixed at 25 units for the toolbar, and row 1 takes the remaining height for
            // the grid.
            RowDefinition rd = new RowDefinition();
            rd.Height = new GridLength(25);
            grdMain.RowDefinitions.Add(rd);
            grdMain.RowDefinitions.Add(new RowDefinition());

            grdView.SetValue(Grid.RowProperty, 1);

            StackPanel stk = new StackPanel();
            stk.Orientation = Orientation.Horizontal;

            TextBlock txt = new TextBlock();
            txt.Text = "Dịch tiếng Việt sang tiếng Anh: ";
            txt.Margin = new Thickness(0, 2.5, 0, 2.5);
            stk.Children.Add(txt);

            // Both radio buttons share a GroupName, so checking one unchecks the other; the system
            // option starts checked.
            rdGoogle.Name = "rdGoogle";
            rdGoogle.Content = "Google Translate ";
            rdGoogle.GroupName = "TransVE";
            rdGoogle.Margin = new Thickness(2.5, 2.5, 0, 2.5);
            stk.Children.Add(rdGoogle);

            rdSystem.Name = "rdSystem";
            rdSystem.Content = "Chương trình";
            rdSystem.GroupName = "TransVE";
            rdSystem.Margin = new Thickness(2.5, 2.5, 0, 2.5);
            rdSystem.IsChecked = true;
            stk.Children.Add(rdSystem);

            stk.SetValue(Grid.RowProperty, 0);

            // Each item's Value is two codes joined by "|", and LanguageCode returns it unchanged.
            cbLanguageCode.Items.Add(new ExComboBoxDataItem { DisplayText = "English", Value = "vi|en" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem { DisplayText = "Japanese", Value = "vi|ja" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem { DisplayText = "Chinese (Simplifield)", Value = "vi|zh-CN" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem { DisplayText = "Chinese (Traditional)", Value = "vi|zh-TW" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem { DisplayText = "Korean", Value = "vi|ko" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem { DisplayText = "Thai", Value = "vi|th" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem { DisplayText = "Russian", Value = "vi|ru" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem { DisplayText = "French", Value = "vi|fr" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem { DisplayText = "German", Value = "vi|de" });
            cbLanguageCode.Margin = new Thickness(2.5, 2.5, 0, 2.5);
            cbLanguageCode.Width = 225;
            // Preselects the first item so LanguageCode has a selection from the start.
            cbLanguageCode.SelectedIndex = 0;

            // A binding to the Google radio button's IsChecked enables the combo box only while
            // that button is checked.
            var cbbI = new Binding("IsChecked");
            cbbI.Source = rdGoogle;
            cbLanguageCode.SetBinding(ComboBox.IsEnabledProperty, cbbI);
            stk.Children.Add(cbLanguageCode);
            
            btn.Name = "btnUpload";
            // Pending edits are saved to disk first, so the bytes and hash sent below match the
            // saved document.
            btn.Click += (s, e) => 
            {
                // Does nothing until a source has been assigned, the file exists and the document
                // has loaded.
                if (XmlData.Source == null) return;
                var file = XmlData.Source.LocalPath;
                if (!File.Exists(file) || XmlData.Document == null) return;
                
                XmlData.Document.Save(file);
                try
                {
                    // Tries first to update an existing row matched on the .\Lang path and the
                    // bare file name.
                    SqlCommand cmd = new SqlCommand("UPDATE dmfile SET file_contain = @file_contain, hash_code = @hash_code, [host] = @Host, [date_time] = GETDATE() WHERE path LIKE '.\\Lang' AND file_name LIKE @file_name");
                    cmd.Parameters.Add(new SqlParameter("@file_contain", SqlDbType.Image)).Value = ReadBinFileToBytes(file);
                    cmd.Parameters.Add(new SqlParameter("@hash_code", SqlDbType.NVarChar)).Value = GetMD5HashFromFile(file);
                    cmd.Parameters.Add(new SqlParameter("@Host", SqlDbType.NVarChar)).Value = System.Environment.MachineName;
                    cmd.Parameters.Add(new SqlParameter("@file_name", SqlDbType.NVarChar)).Value = Path.GetFileName(file);
                    // A positive count means a row was updated. Otherwise the same command,
                    // keeping its four parameters, is rerun as an INSERT that fills the other
                    // columns with fixed defaults.
                    if (Sql.ExcuteNonQuery(cmd) > 0)
                    {
                        MessageBox.Show("Success!");
                    }
                    else
                    {
                        cmd.CommandText = "INSERT INTO dmfile ([start_up],[path],[file_name],[file_group],[hash_code],[file_contain],[is_zip],[is_obfuscator],[date_time],[host],[descript]) VALUES(0, '.\\Lang', @file_name, '', @hash_code, @file_contain, 0, 0, GETDATE(), @Host, '')";
                        if (Sql.ExcuteNonQuery(cmd) > 0)
                        {
                            MessageBox.Show("Success!");
                        }
                        else
                        {
                            MessageBox.Show("File not found!");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including database errors, is shown in a message box and not
                    // rethrown.
                    MessageBox.Show(ex.Message);
                }
            };
            btn.Content = "Upload";
            btn.Margin = new Thickness(2.5, 2.5, 0, 2.5);
            
            stk.Children.Add(btn);

            grdMain.Children.Add(stk);

            this.Content = grdMain;
            this.Width = 1024;
            this.Height = 768;

            // The DataContext and the explicit binding below both point at the provider. The
            // grid's DataSource follows the provider's loaded data, so it refreshes when Source or
            // XPath changes.
            grdMain.DataContext = XmlData;

            grdView.FieldLayoutSettings.HighlightAlternateRecords = true;
            grdView.FieldSettings.AllowRecordFiltering = true;
            grdMain.Children.Add(grdView);

            Binding lBind = new Binding();
            lBind.Source = XmlData;
            BindingOperations.SetBinding(grdView, XamDataGrid.DataSourceProperty, lBind);

            // Saving on close keeps edits in the file even when Upload is never clicked.
            this.Closing += new CancelEventHandler(XmlEditor_Closing);
        }

        public bool IsTransGoogle
        {
            get
            {
                return (this.rdGoogle.IsChecked == true);
            }
        }

        public string LanguageCode
        {
            get
            {
                // Returns the selected item's Value, for example "vi|en" when English is selected.
                return (this.cbLanguageCode.SelectedItem as ExComboBoxDataItem).Value.ToString();
            }
        }

        /// <summary>
        /// Hashes the file's bytes with MD5 and writes the 16-byte digest as 32 lowercase hex
        /// characters, two per byte via "x2". Upload stores this string as hash_code.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads the whole file into one array sized from the stream length; on any error it shows
        /// the message and returns null.
        /// </summary>
        public static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            byte[] bytes = null;
            try
            {
                FileStream binReader = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(binReader);

                bytes = reader.ReadBytes((int)binReader.Length);//读到流的结尾

                reader.Close();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return bytes;
        }


        /// <summary>
        /// Uses the same guards as Upload: it skips saving when no source is set, the file is
        /// missing or the document has not loaded.
        /// </summary>
        void XmlEditor_Closing(object sender, CancelEventArgs e)
        {
            if (this.XmlData.Source == null) return;
            var file = XmlData.Source.LocalPath;
            if (!File.Exists(file) || XmlData.Document == null) return;
            XmlData.Document.Save(file);
        }

        #region“Xml”属性
        public static readonly DependencyProperty IsTransGoogleProperty = DependencyProperty.Register("IsTransGoogle", typeof(bool), typeof(XmlEditor), new UIPropertyMetadata(false));
        public static readonly DependencyProperty LanguageCodeProperty = DependencyProperty.Register("LanguageCode", typeof(string), typeof(XmlEditor), new UIPropertyMetadata(null));

        /// <summary>
        /// Changing XmlFileName replaces the provider's Source with a Uri built from the new
        /// string, which reloads the data. The string must form an absolute Uri, such as a full
        /// file path.
        /// </summary>
        public static readonly DependencyProperty XmlFileNameProperty = DependencyProperty.Register("XmlFileName", typeof(string), typeof(XmlEditor), new PropertyMetadata("", OnXmlFileNameChanged));
        public string XmlFileName
        {
            get { return (string)GetValue(XmlFileNameProperty); }
            set { SetValue(XmlFileNameProperty, value); }
        }
        static void OnXmlFileNameChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            XmlEditor _xmlGrid = (XmlEditor)sender;
            _xmlGrid.XmlData.Source = new Uri((string)e.NewValue);
        }

        /// <summary>
        /// The callback copies XPath into the provider on every change, including changes made
        /// through bindings or styles; the setter also copies it directly.
        /// </summary>
        public static readonly DependencyProperty XPathProperty = DependencyProperty.Register("XPath", typeof(string), typeof(XmlEditor), new PropertyMetadata("", OnXPathChanged));
        static void OnXPathChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((XmlEditor)sender).XmlData.XPath = (string)e.NewValue;
        }
        public string XPath
        {
            get { return (string)GetValue(XPathProperty); }
            set
            {
                SetValue(XPathProperty, value);
                this.XmlData.XPath = this.XPath;
            }
        }

        /// <summary>
        /// Gives callers the grid itself, so its fields and layout can be set up from outside.
        /// </summary>
        public BasicGridView DataView
        {
            get
            {
                return this.grdView;
            }
        }
        #endregion
    }
}
