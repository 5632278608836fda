/*
 * Edits one report-template row shown in a grid. The window's DataContext is a grid DataRecord,
 * and the values of its underlying DataRowView row are copied when the form loads and written back
 * on Cancel or Escape. On OK the form's controls are gathered into a TemplateReport. When ReadOnly
 * is false, a new template is inserted, its .repx file is reused or copied from the source
 * template, and the designer opens on it. When ReadOnly is true, the existing template is updated
 * through ModifyTemplateReport. Exceptions raised on OK go to the error log.
 */
#pragma warning disable 1591

namespace SmReport {
    using JalroTra;
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// Interaction logic for FrmDetailTemplateReport.xaml
    /// </summary>
    public partial class FrmDetailTemplateReport : Form {
        
        /// <summary>
        /// Defaults to false, which sends OK down the insert branch; true sends it down the update
        /// branch.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register("ReadOnly", typeof(bool), typeof(FrmDetailTemplateReport), new UIPropertyMetadata(default(bool)));

        public bool ReadOnly
        {
            get { return (bool) GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }
        /// <summary>
        /// Filled in Form_Loaded from DataRow.ItemArray, whose getter returns a new array, so later
        /// edits to the row do not change this copy.
        /// </summary>
        private object[] _lstInfo = null;
        /// <summary>
        /// Kept from the constructor and passed unchanged to every InsertTemplateReport call.
        /// </summary>
        private string is_mau_tu_in;


        public FrmDetailTemplateReport(string mau_tu_in)
        {
            InitializeComponent();
            KeyDown += FrmDetailTemplateReport_KeyDown;
            is_mau_tu_in = mau_tu_in;
        }

        private void FrmDetailTemplateReport_KeyDown(object sender, KeyEventArgs e)
        {
            // Reads the current keyboard state rather than e.Key, so any key event raised while
            // Escape is held also restores the row and closes.
            if (!Keyboard.IsKeyDown(Key.Escape)) return;
            (((DataContext as Infragistics.Windows.DataPresenter.DataRecord).DataItem) as DataRowView).Row.ItemArray = _lstInfo;
            Close();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                var dr = (Infragistics.Windows.DataPresenter.DataRecord) DataContext;
                // Pushes the typed file name into the bound row first, so the trim of the report
                // cell works on the latest text.
                var exp = txtFileName.GetBindingExpression(TextBox.TextProperty);
                exp.UpdateSource();
                dr.Cells["report"].Value = dr.Cells["report"].Value.ToString().Trim();
                var templ=new TemplateReport();
                // Only indexes 0 and 1 set mau; with no selection (-1) it keeps whatever default
                // TemplateReport gives it.
                if (cbKindMoney.SelectedIndex == 0)
                {
                    templ.mau = "VND";
                }
                else if(cbKindMoney.SelectedIndex==1)
                {
                    templ.mau = "Ngoại tệ";
                }
                // Indexes outside 0 to 2 leave lan unset, and that value later reaches
                // ViewDesignReport.
                switch (cbLanguage.SelectedIndex)
                {
                    case 0:
                        templ.lan = "Việt";break;
                    case 1:
                        templ.lan = "Anh";break;
                    case 2:
                        templ.lan = " Việt - Anh"; break;
                }
                if(!ReadOnly)
                {
                    string path;
                    templ.ma_file = ReportManager.SqlTableObjectMa_File;
                    templ.nhom_bc = txtNhBc.Text;
                    templ.caption = txtReportName.Text;
                    templ.caption2 = txtReportSecondName.Text;
                    templ.title = txtReportTittle.Text;
                    templ.report = txtFileName.Text;
                    // The folder depends on both combo indexes; the file name and extension are
                    // appended only after the duplicate check passes.
                    path = ReportManager.Drive.GetPath(cbKindMoney.SelectedIndex, cbLanguage.SelectedIndex);
                    // The status column is one-based: the first combo item is stored as 1.
                    templ.status = cbStatus.SelectedIndex + 1;
                    // An indeterminate (null) check box is stored as 0, the same as unchecked.
                    templ.def = chkDefault.IsChecked != null && (bool) chkDefault.IsChecked ? 1 : 0;
                    templ.nd51 = chkNd51.IsChecked != null && (bool) chkNd51.IsChecked ? 1 : 0;
                    templ.hidden = chkHidden.IsChecked != null && (bool)chkHidden.IsChecked ? 1 : 0;
                    templ.subreport = txtSubReport.Text.Trim();
                    templ.refreport = txtRefReport.Text.Trim();
                    templ.so_lien = txtSoLien.nValue;
                    templ.stt = txtStt.nValue;
                    templ.sl_dong = txtSl_dong.nValue;
                    templ.pre_show = chkPreShow.IsChecked != null && (bool) chkPreShow.IsChecked ? 1 : 0;

                    // Only rows visible through the table's DefaultView filter are compared,
                    // because ToTable copies just those rows.
                    if(ReportManager.CheckExistsReport(templ,ReportManager.dt.DefaultView.ToTable()))
                    {
                        ExMessageBox.Show(-855, StartupBase.SysObj, "Mẫu báo cáo đã tồn tại", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // For example, a folder path followed by "abc" becomes that path plus
                    // "abc.repx".
                    path += txtFileName.Text.Trim() + ".repx";
                    
                    if (System.IO.File.Exists(path))
                    {
                        // Yes is the default button; answering Yes reuses the existing file as it
                        // is, with no copy from the source template.
                        if (ExMessageBox.Show(-860,StartupBase.SysObj,"Mẫu báo cáo đã tồn tại, có sử dụng lại hay không?", "Thông báo",MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes).Equals(MessageBoxResult.Yes))
                        {
                            var id=ReportManager.InsertTemplateReport(templ,is_mau_tu_in);
                            // An id of "0" is treated as a failed insert, so the window stays open
                            // and no designer is shown.
                            if(!id.Equals("0"))
                            {
                                ReportManager.ReportObj.ViewDesignReport(path, id, ReportManager.DataSetReport, false,true,templ.lan);
                                Close();
                            }
                        }
                    }
                    else
                    {
                        var id = ReportManager.InsertTemplateReport(templ,is_mau_tu_in);
                        if(!id.Equals("0"))
                        {
                            // The source template file is resolved from the row being edited, not
                            // from the new template.
                            string templateFile = ReportManager.Drive.GetFile(dr.DataItem as DataRowView);
                            // When the row has an id, GetTemplateBC is called with that id and the
                            // file path before the copy into the new path.
                            if(!string.IsNullOrEmpty(dr.Cells["id"].Value.ToString()))ReportLib.GetTemplateBC(StartupBase.SysObj, dr.Cells["id"].Value.ToString(),templateFile);
                            ReportManager.ReportObj.CopyReport(path, templateFile);
                            ReportManager.ReportObj.ViewDesignReport(path, id, ReportManager.DataSetReport, false,true, templ.lan);
                            Close();
                        }
                    }
                }
                else
                {
                    // Keeps the row's own ma_file rather than the manager's current one; only this
                    // branch sets mau_ttqd.
                    templ.ma_file = dr.Cells["ma_file"].Value.ToString();
                    templ.nhom_bc = txtNhBc.Text;
                    templ.caption = txtReportName.Text;
                    templ.caption2 = txtReportSecondName.Text;
                    templ.title = txtReportTittle.Text;
                    templ.report = txtFileName.Text;
                    templ.status = cbStatus.SelectedIndex + 1;
                    templ.def = chkDefault.IsChecked != null && (bool) chkDefault.IsChecked ? 1 : 0;
                    templ.nd51 = chkNd51.IsChecked != null && (bool) chkNd51.IsChecked ? 1 : 0;
                    templ.hidden = chkHidden.IsChecked != null && (bool) chkHidden.IsChecked ? 1 : 0;
                    templ.subreport = txtSubReport.Text.Trim();
                    templ.refreport = txtRefReport.Text.Trim();
                    templ.so_lien = txtSoLien.nValue;
                    templ.stt = txtStt.nValue;
                    templ.sl_dong = txtSl_dong.nValue;
                    templ.mau_ttqd = txtttqd.Text.Trim();
                    templ.pre_show = chkPreShow.IsChecked != null && (bool) chkPreShow.IsChecked ? 1 : 0;

                    if(ReportManager.ModifyTemplateReport(templ))
                    {
                        // The report name is pushed to the row only after a successful update, so
                        // a failure leaves the bound row unchanged for that field.
                        var exp3 = txtReportName.GetBindingExpression(TextBox.TextProperty);
                        exp3.UpdateSource();
                        Close();
                    }
                    else
                    {
                        ExMessageBox.Show(-865, StartupBase.SysObj, "Cập nhật mẫu báo cáo không thành công!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                  

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            
        }

        private void txtSl_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txtSl = sender as NumericTextBox;
            // An emptied box is set to 0 so that nValue, read on OK, yields 0 instead of a blank.
            if (txtSl.Text.Equals("")) txtSl.Value = 0;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialises the lookup, then refreshes the description label once, passing null
            // event args, which the handler never reads.
            txtttqd.SearchInit();
            txtttqd_PreviewLostFocus(txtttqd,null);
            // Cancel and Escape restore the row from this copy, so they depend on this handler
            // having run.
            _lstInfo = (((DataContext as Infragistics.Windows.DataPresenter.DataRecord).DataItem) as DataRowView).Row.ItemArray;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            (((DataContext as Infragistics.Windows.DataPresenter.DataRecord).DataItem) as DataRowView).Row.ItemArray = _lstInfo;
            Close();
        }

        private void txtttqd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Language "V" shows the mau column of the looked-up row; any other language shows
            // mau2.
            if (txtttqd.RowResult != null)lbltenttqd.Text = StartupBase.M_LAN.Equals("V") ? txtttqd.RowResult["mau"].ToString() : txtttqd.RowResult["mau2"].ToString();
            // Runs after the lookup line, so an empty box always clears the label even when
            // RowResult is still set.
            if (txtttqd.Text == string.Empty) lbltenttqd.Text = string.Empty;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Adds nothing beyond the base close handling.
            base.OnClosed(e);
        }
    }
}
