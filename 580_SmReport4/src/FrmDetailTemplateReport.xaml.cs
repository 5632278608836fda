/*
 * Lets the user add or edit one report template, bound to a grid record whose item is a
 * DataRowView. On load the window snapshots the row's values; Escape or Cancel write that snapshot
 * back and close, which undoes edits made through bindings. OK gathers the form fields into a
 * TemplateReport. When ReadOnly is false it inserts a new template, checks for duplicates and an
 * existing .repx design file, and opens the designer. When ReadOnly is true it modifies the
 * existing template. Exceptions raised during OK are passed to ErrorLog.CatchMessage.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SysReport;
using SmErrorLib;
using System.IO;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;

namespace SmReport4
{
    public partial class FrmDetailTemplateReport : Form
    {
        /// <summary>
        /// Passed unchanged to ReportManager.InsertTemplateReport on both insert paths and not read
        /// in edit mode.
        /// </summary>
        private string is_mau_tu_in;
        public FrmDetailTemplateReport(string mau_tu_in)
        {
            InitializeComponent();
            KeyDown += FrmDetailTemplateReport_KeyDown;
            is_mau_tu_in = mau_tu_in;
        }

        /// <summary>
        /// Defaults to false, which selects the insert path in the OK handler; true selects the
        /// modify path.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register("ReadOnly", typeof(bool), typeof(FrmDetailTemplateReport), new UIPropertyMetadata(false));

        public bool ReadOnly
        {
            get
            {
                return (bool)GetValue(ReadOnlyProperty);
            }
            set
            {
                SetValue(ReadOnlyProperty, value);
            }
        }
        /// <summary>
        /// Filled in Form_Loaded, so both restore paths depend on the window having loaded first.
        /// DataRow.ItemArray returns a new array, so later edits to the row do not change this
        /// snapshot.
        /// </summary>
        private object[] _lstInfo = null;
        private void FrmDetailTemplateReport_KeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live keyboard state rather than e.Key, so any key-down while Escape is
            // held restores the row and closes without saving.
            if (!Keyboard.IsKeyDown(Key.Escape)) return;
            ((DataContext as DataRecord).DataItem as DataRowView).Row.ItemArray = _lstInfo;
            Close();
        }


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {

                var dr = (DataRecord)DataContext;
                DataRowView drv = dr.DataItem as DataRowView;

                // Worked out from the row before any binding is pushed back. On the insert path
                // without an existing file it is the source design copied to the new file.
                String tenFileDesign = ReportManager.Drive.GetFile(dr.DataItem as DataRowView);

                #region Kiem tra du lieu nhap hop le
                // Pushes the file-name textbox into the bound row first, so the trim on the next
                // line acts on the value just typed.
                var binding = txtFileName.GetBindingExpression(TextBox.TextProperty);
                binding.UpdateSource();
                dr.Cells["report"].Value = dr.Cells["report"].Value.ToString().Trim();
                TemplateReport tr = new TemplateReport();

                #region Ngon ngu

                // Indexes 0, 1 and 2 map to the three language labels; any other index leaves
                // tr.lan unset.
                switch (cbLanguage.SelectedIndex)
                {
                    case 0:
                        tr.lan = "Việt";
                        break;
                    case 1:
                        tr.lan = "Anh";
                        break;
                    case 2:
                        tr.lan = " Việt - Anh";
                        break;
                }
                tr.inlt = DalnoLio.Sys.Data.ToInt(drv["is_rptlt"]);
                tr.is_gopvt = DalnoLio.Sys.Data.ToBool(drv["is_gopvt"]);
                #endregion Ngon ngu
                #region Tien te
                // Index 0 maps to "VND" and index 1 to the foreign-currency label; any other index
                // leaves tr.mau unset.
                if (cbKindMoney.SelectedIndex == 0)
                {
                    tr.mau = "VND";
                }
                else if (cbKindMoney.SelectedIndex == 1)
                {
                    tr.mau = "Ngoại tệ";
                }
                #endregion Tien te
                string file_name;
                if (!ReadOnly)//Neu khong phai la chinh sua
                {
                    #region khong s峄璦

                    tr.ma_file = ReportManager.SqlTableObjectMa_File;
                    tr.nhom_bc = txtNhBc.Text;
                    tr.caption = txtReportName.Text;
                    tr.caption2 = txtReportSecondName.Text;
                    tr.title = txtReportTittle.Text;
                    tr.report = txtFileName.Text;
                    // Only the directory of this path is kept. With a directory of D and a typed
                    // name " bc01 ", the name is rebuilt as D\bc01.repx.
                    file_name = ReportManager.Drive.GetPath(tr.mau, tr.lan);
                    // Stored one-based, so the first combo item becomes status 1.
                    tr.status = cbStatus.SelectedIndex + 1;
                    tr.def = (chkDefault.IsChecked == true) ? 1 : 0;
                    tr.nd51 = (chkNd51.IsChecked == true) ? 1 : 0;
                    tr.hidden = (chkHidden.IsChecked == true) ? 1 : 0;
                    tr.subreport = txtSubReport.Text.Trim();
                    tr.refreport = txtRefReport.Text.Trim();
                    tr.so_lien = txtSoLien.nValue;
                    tr.stt = txtStt.nValue;
                    tr.sl_dong = txtSl_dong.nValue;
                    tr.pre_show = (chkPreShow.IsChecked == true) ? 1 : 0;
                    tr.is_signature = (chkIsSignature.IsChecked == true) ? 1 : 0;
                    // Compares against DefaultView.ToTable(), which holds only the rows that the
                    // view's current filter lets through.
                    if (ReportManager.CheckExistsReport(tr, ReportManager.dt.DefaultView.ToTable()))
                        ExMessageBox.Show(-855, "Mẫu báo cáo đã tồn tại", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                    {
                        file_name = Path.Combine(Path.GetDirectoryName(file_name), txtFileName.Text.Trim()  + ".repx");
                        // When a design file with that name already exists, the user chooses
                        // whether to reuse it. Answering No leaves the window open and inserts
                        // nothing.
                        if (File.Exists(file_name))
                        {
                            if (ExMessageBox.Show(-860, "Mẫu báo cáo đã tồn tại, có sử dụng lại hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question,MessageBoxResult.Yes).Equals(MessageBoxResult.Yes))
                            {
                                string so = ReportManager.InsertTemplateReport(tr, is_mau_tu_in);
                                // A returned "0" is treated as failure: the designer is not opened
                                // and the window stays open.
                                if (!so.Equals("0"))
                                {
                                    ReportManager.ReportObj.ViewDesignReport(file_name, so, ReportManager.DataSetReport, false, true, tr.lan);
                                    Close();
                                }
                            }
                        }
                        else
                        {
                            string so = ReportManager.InsertTemplateReport(tr, is_mau_tu_in);
                            if (!so.Equals("0"))
                            {
                                // When the record has a non-empty id, GetTemplateBC is called with
                                // that id and tenFileDesign before the design is copied to the new
                                // file name.
                                if (!String.IsNullOrEmpty(dr.Cells["id"].Value.ToString()))
                                    ReportLib.GetTemplateBC(dr.Cells["id"].Value.ToString(), tenFileDesign);
                                ReportManager.ReportObj.CopyReport(file_name, tenFileDesign);
                                ReportManager.ReportObj.ViewDesignReport(file_name, so, ReportManager.DataSetReport, false, true,tr.lan);
                                Close();
                            }
                        }
                    }
                    #endregion khong s峄璦
                }
                else
                {
                    #region S峄璦
                    // Edit mode keeps the record's existing ma_file instead of
                    // ReportManager.SqlTableObjectMa_File. Only this path sets mau_ttqd.
                    tr.ma_file = dr.Cells["ma_file"].Value.ToString();
                    tr.nhom_bc = txtNhBc.Text;
                    tr.caption = txtReportName.Text;
                    tr.caption2 = txtReportSecondName.Text;
                    tr.title = txtReportTittle.Text;
                    tr.report = txtFileName.Text;
                    tr.status = cbStatus.SelectedIndex + 1;
                    tr.def = (chkDefault.IsChecked == true) ? 1 : 0;
                    tr.nd51 = (chkNd51.IsChecked == true) ? 1 : 0;
                    tr.hidden = (chkHidden.IsChecked == true) ? 1 : 0;
                    tr.subreport = txtSubReport.Text.Trim();
                    tr.refreport = txtRefReport.Text.Trim();
                    tr.so_lien = txtSoLien.nValue;
                    tr.stt = txtStt.nValue;
                    tr.sl_dong = txtSl_dong.nValue;
                    tr.mau_ttqd = txtttqd.Text.Trim();
                    tr.pre_show = (chkPreShow.IsChecked == true) ? 1 : 0;
                    tr.is_signature = (chkIsSignature.IsChecked == true) ? 1 : 0;
                    if (ReportManager.ModifyTemplateReport(tr))
                    {
                        // After a successful update, pushes the report-name binding back to the
                        // row before the window closes.
                        var binding1 = txtReportName.GetBindingExpression(TextBox.TextProperty);
                        binding1.UpdateSource();
                        Close();
                    }
                    else 
                        ExMessageBox.Show(-865, "Cập nhật mẫu báo cáo không thành công!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    #endregion S峄璦
                }
                #endregion Kiem tra du lieu nhap hop le
            }
            catch (Exception ex)
            {
                // After any exception the window stays open with the row as currently edited.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        #region Fun
        /// <summary>
        /// Fix loi khi dua so 0 vao textbox
        /// </summary>
        private void txtSl_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When a numeric box loses focus with empty text, its value becomes 0, so nValue holds
            // a number when OK reads it.
            NumericTextBox twTxt = sender as NumericTextBox;
            if (twTxt.Text.Equals(""))
                twTxt.Value = 0;
        }
        #endregion

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // SearchInit runs before the label is filled. The focus handler is called with a null
            // event argument, which it never reads.
            txtttqd.SearchInit();
            txtttqd_PreviewLostFocus(txtttqd, null);
            // Taken after initialisation, so Cancel and Escape restore the values the window
            // opened with.
            _lstInfo = ((DataContext as DataRecord).DataItem as DataRowView).Row.ItemArray;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            ((DataContext as DataRecord).DataItem as DataRowView).Row.ItemArray = _lstInfo;
            Close();
        }

        private void txtttqd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows the "mau" column when StartupBase.M_LAN is "V", and "mau2" otherwise.
            if (txtttqd.RowResult != null) lbltenttqd.Text = StartupBase.M_LAN.Equals("V") ? txtttqd.RowResult["mau"].ToString() : txtttqd.RowResult["mau2"].ToString();
            // Runs after the lookup, so an empty text clears the label even while RowResult is
            // still set.
            if (txtttqd.Text == String.Empty) lbltenttqd.Text = string.Empty;
        }
        /// <summary>
        /// Adds nothing beyond the base close handling.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }
    }
}
