/*
 * Window for editing an XML file in a grid and storing the file in the database. Setting
 * XmlFileName points an XmlDataProvider at the file, and XPath selects the rows the grid shows.
 * The Upload button saves the document to the file, then writes the file's bytes, MD5 hash and
 * machine name into the dmfile table. It updates the matching row, or inserts one when none
 * matched. Closing the window also saves the file. IsTransGoogle and LanguageCode expose the
 * translation choices made in the top bar.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using JalroTra.ControlLib;

namespace JalroTra
{
    public class XmlEditor : Form
    {
        /// <summary>
        /// Serves as the grid's data source, so edits in the grid change its Document, which is
        /// later saved.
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
            //Grid
            var rd = new RowDefinition();
            // Row 0 is the 25-pixel bar of controls; row 1 takes the rest for the grid.
            rd.Height = new GridLength(25);
            grdMain.RowDefinitions.Add(rd);
            grdMain.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(grdView, 1);

            var panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            var lbl = new TextBlock();
            lbl.Text = "Dịch tiếng Việt sang tiếng Anh: ";
            lbl.Margin = new Thickness(0, 2.5, 0, 2.5);
            panel.Children.Add(lbl);


            rdGoogle.Name = "rdGoogle";
            rdGoogle.Content = "Google Translate ";
            // Both radio buttons share this group, so checking one unchecks the other. rdSystem
            // starts checked.
            rdGoogle.GroupName = "TransVE";
            rdGoogle.Margin = new Thickness(2.5, 2.5, 0, 2.5);
            panel.Children.Add(rdGoogle);

            rdSystem.Name = "rdSystem";
            rdSystem.Content = "Chương trình";
            rdSystem.GroupName = "TransVE";
            rdSystem.Margin = new Thickness(2.5, 2.5, 0, 2.5);
            rdSystem.IsChecked = true;
            panel.Children.Add(rdSystem);

            Grid.SetRow(panel, 0);

            cbLanguageCode.Items.Add(new ExComboBoxDataItem() { DisplayText = "English", Value = "vi|en" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem() { DisplayText = "Japanese", Value = "vi|ja" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem() { DisplayText = "Chinese (Simplifield)", Value = "vi|zh-CN" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem() { DisplayText = "Chinese (Traditional)", Value = "vi|zh-TW" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem() { DisplayText = "Korean", Value = "vi|ko" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem() { DisplayText = "Thai", Value = "vi|th" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem() { DisplayText = "Russian", Value = "vi|ru" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem() { DisplayText = "French", Value = "vi|fr" });
            cbLanguageCode.Items.Add(new ExComboBoxDataItem() { DisplayText = "German", Value = "vi|de" });



            cbLanguageCode.Margin = new Thickness(2.5, 2.5, 0, 2.5);
            cbLanguageCode.Width = 225;
            cbLanguageCode.SelectedIndex = 0;
            // The language list is enabled only while rdGoogle is checked.
            Binding binding = new Binding("IsChecked");
            binding.Source = rdGoogle;
            cbLanguageCode.SetBinding(IsEnabledProperty, binding);

            panel.Children.Add(cbLanguageCode);


            btn.Name = "btnUpload";
            btn.Click += (s, e) =>
            {
                string path = XmlData.Source.LocalPath;

                // Upload does nothing when the file no longer exists or the provider has not
                // loaded a document.
                if (!File.Exists(path) || XmlData.Document == null) return;

                // Saving first makes the bytes and hash read below match the current edits.
                XmlData.Document.Save(path);

                try
                {

                    // Rows are matched on the fixed path '.\Lang' plus the file's name without its
                    // folder.
                    SqlCommand cmd = new SqlCommand("UPDATE dmfile SET file_contain = @file_contain, hash_code = @hash_code, [host] = @Host, [date_time] = GETDATE() WHERE path = '.\\Lang' AND file_name = @file_name");

                    cmd.Parameters.Add(new SqlParameter("@file_contain", System.Data.SqlDbType.Image)).Value = ReadBinFileToBytes(path);
                    cmd.Parameters.Add(new SqlParameter("@hash_code", System.Data.SqlDbType.NVarChar)).Value = GetMD5HashFromFile(path);
                    cmd.Parameters.Add(new SqlParameter("@Host", System.Data.SqlDbType.NVarChar)).Value = System.Environment.MachineName;
                    cmd.Parameters.Add(new SqlParameter("@file_name", System.Data.SqlDbType.NVarChar)).Value = Path.GetFileName(path);

                    // A positive affected-row count means success. Zero means no row matched, so
                    // the same command, with its parameters, is reused as an INSERT.
                    if (Sql.ExcuteNonQuery(cmd) > 0) MessageBox.Show("Success!");
                    else
                    {
                        cmd.CommandText = "INSERT INTO dmfile ([start_up],[path],[file_name],[file_group],[hash_code],[file_contain],[is_zip],[is_obfuscator],[date_time],[host],[descript]) " +
                                     "VALUES(0, '.\\Lang', @file_name, '', @hash_code, @file_contain, 0, 0, GETDATE(), @Host, '')";
                        if (Sql.ExcuteNonQuery(cmd) > 0) MessageBox.Show("Success!");
                        else MessageBox.Show("File not found!");
                    }

                }
                catch (Exception ex)
                {
                    // Any database or file error is shown in a message box instead of leaving the
                    // click handler.
                    MessageBox.Show(ex.Message);
                }
            };

            btn.Content = "Upload";
            btn.Margin = new Thickness(2.5, 2.5, 0, 2.5);
            panel.Children.Add(btn);

            grdMain.Children.Add(panel);
            this.Content = grdMain;

            this.Width = 1024;
            this.Height = 768;
            // Sets the DataContext for the grid; the binding below makes the provider itself the
            // grid's data source.
            grdMain.DataContext = XmlData;
            grdView.FieldLayoutSettings.HighlightAlternateRecords = true;
            grdView.FieldSettings.AllowRecordFiltering = true;
            grdMain.Children.Add(grdView);



            Binding b = new Binding();
            b.Source = XmlData;
            BindingOperations.SetBinding(grdView, DataPresenterBase.DataSourceProperty, b);

            this.Closing += new CancelEventHandler(XmlEditor_Closing);

        }

        public static string GetMD5HashFromFile(string fileName)
        {
            // The whole file goes through MD5. Each of the 16 hash bytes becomes two lowercase hex
            // digits via "x2", so the result is 32 characters long.
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        public static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            // Stays null when opening or reading fails. The error is shown in a message box and
            // null is returned.
            byte[] Ret = null;

            try
            {
                FileStream stream = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(stream);

                // The stream length is cast to int, so a single read covers files only up to
                // int.MaxValue bytes.
                Ret = reader.ReadBytes((int)stream.Length);

                reader.Close();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }

            return Ret;
        }


        void XmlEditor_Closing(object sender, CancelEventArgs e)
        {
            // Saves the same way Upload does, but never touches the database and never cancels the
            // close.
            if (XmlData.Source == null) return;
            string path = XmlData.Source.LocalPath;

            if (!File.Exists(path) || XmlData.Document == null) return;

            XmlData.Document.Save(path);
        }

        public static readonly DependencyProperty IsTransGoogleProperty
            = DependencyProperty.Register("IsTransGoogle", typeof(bool), typeof(XmlEditor), new UIPropertyMetadata(false));

        public bool IsTransGoogle
        {
            get
            {
                // Reads the radio button directly, and a null IsChecked counts as false. The
                // registered dependency property is not used.
                var hasTrans = rdGoogle.IsChecked;
                return hasTrans.GetValueOrDefault() && hasTrans.HasValue;
            }
        }


        public static readonly DependencyProperty LanguageCodeProperty
            = DependencyProperty.Register("LanguageCode", typeof(string), typeof(XmlEditor), new UIPropertyMetadata(null));

        public string LanguageCode
        {
            get
            {
                // Returns the Value of the selected item, for example "vi|ja" when Japanese is
                // chosen. With no selection this throws; index 0 is selected in the constructor.
                return (cbLanguageCode.SelectedItem as ExComboBoxDataItem).Value.ToString();
            }
        }


        public static readonly DependencyProperty XmlFileNameProperty
    = DependencyProperty.Register(
      "XmlFileName", typeof(string),
      typeof(XmlEditor),
      new PropertyMetadata("", OnXmlFileNameChanged));

        public string XmlFileName
        {
            get { return (string)GetValue(XmlFileNameProperty); }
            set { SetValue(XmlFileNameProperty, value); }
        }

        private static void OnXmlFileNameChanged(
          DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var xmlEditor = (XmlEditor)sender;
            // The new value must be an absolute URI or file path, since new Uri rejects relative
            // strings. Upload and Closing use its LocalPath as the file to save.
            xmlEditor.XmlData.Source = new Uri((string)e.NewValue);
        }

        #region XPath

        public static readonly DependencyProperty XPathProperty
            = DependencyProperty.Register("XPath", typeof(string), typeof(XmlEditor), new PropertyMetadata(""));

        public string XPath
        {
            get
            {
                return (string)GetValue(XPathProperty);
            }
            set
            {
                SetValue(XPathProperty, value);
                // Only assignments through this property reach XmlData.XPath. A value set by a
                // binding or by SetValue goes straight to the dependency property and is not
                // passed on.
                XmlData.XPath = XPath;
            }
        }

        #endregion

        /// <summary>
        /// Exposes the inner grid to callers.
        /// </summary>
        public BasicGridView DataView { get { return grdView; } }
    }
}
