using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using DalnoLio;
using DevExpress.XtraReports.UI;
using Microsoft.Win32;
using SysReport;

namespace SmReport4
{
    /// <summary>
    /// The report template list of a report group (ReportManager.dt), opened from the report
    /// window: new, edit, delete, design (double click or F2), the English copy of a layout (F9)
    /// and copying a layout file (Ctrl+C, Ctrl+V). The v4 twin of SmReport.FrmListTemplate
    /// (662_SmReport), on the v4 session.
    /// </summary>
    public partial class FrmListTemplate : Form
    {
        public bool IsModify
        {
            get { return (bool)GetValue(IsModifyProperty); }
            set { SetValue(IsModifyProperty, value); }
        }

        public static readonly DependencyProperty IsModifyProperty =
            DependencyProperty.Register("IsModify", typeof(bool), typeof(FrmListTemplate), new UIPropertyMetadata(false));

        public FrmListTemplate()
        {
            InitializeComponent();
        }


        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!StartupBase.IsVie)
            {
                BtnInsert.Content = "New";
                BtnModify.Content = "Edit";
                BtnDelete.Content = "Delete";
                BtnExit.Content = "Exit";
            }
            this.XGTemplateReport.DataSource = ReportManager.dt.DefaultView;
        }

        /// <summary>
        /// event cho phep thuc thi thoong qua ham keyup
        /// </summary>
        void XGTemplateReport_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            { 
                case Key.F2:
                    XGTemplateReport_PreviewMouseDoubleClick(null, null);
                    break;
                case Key.F3:
                    BtnModify_Click(null, null);
                    break;
                case Key.F4:
                    BtnInsert_Click(null, null);
                    break;
                case Key.F8:
                    BtnDelete_Click(null, null);
                    break;
                case Key.F9:
                    // F9 makes an English copy of the selected template. It needs exactly one
                    // active, selected record, and the user picks the target .repx path, which may
                    // be a file that does not exist yet because ValidateNames is off.
                    if (this.XGTemplateReport.ActiveRecord != null && this.XGTemplateReport.SelectedItems.Count() == 1)
                    {
                        string filename = string.Empty;
                        OpenFileDialog op = new OpenFileDialog();
                        op.DefaultExt = ".repx";
                        op.ValidateNames = false;
                        if (op.ShowDialog() != true)
                            return;
                        filename = op.FileName;

                        Infragistics.Windows.DataPresenter.DataRecord _row = (this.XGTemplateReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord);
                        String _NameOfFile = ReportManager.Drive.GetFile(_row.DataItem as DataRowView);
                        // The source template is read from a fixed temp copy, so the stored file
                        // itself is never opened by the designer. Two F9 runs at the same time
                        // would share this one temp path.
                        String localfileName = Environment.GetEnvironmentVariable("Temp") + @"\" + "tmp.repx";
                        // Overwrite is on, so a leftover tmp.repx from an earlier run is replaced
                        // rather than failing. Setting the attributes to Archive clears any
                        // read-only flag that came along with the copy.
                        try
                        {
                            File.Copy(_NameOfFile, localfileName, true);
                            File.SetAttributes(localfileName, FileAttributes.Archive);
                        }
                        catch (System.Exception ex)
                        {
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            return;
                        }

                        // The outer finally always deletes the temp copy. This holds even when the
                        // inner catch has already logged a failure in loading, translating or
                        // saving.
                        try
                        {
                            try
                            {
                                XtraReport _printReport = new XtraReport();
                                _printReport.LoadLayout(localfileName);
                                DataTable _Dictionary = new DataTable();
                                // The whole language dictionary is loaded on every F9 press. It is
                                // passed together with the "vi|en" direction, so the translation
                                // runs from Vietnamese captions to English ones.
                                _Dictionary = Sql.ExcuteReader(new SqlCommand("SELECT * FROM languagedictionary")).Tables[0];
                                // The dataset is named "Form" and holds one "Object" table with
                                // caption, vcaption and ecaption columns. This is the shape that
                                // SetControlsTranslate receives along with the report.
                                DataSet _reportDataSet = new DataSet("Form");
                                _reportDataSet.Tables.Add(new DataTable("Object"));
                                _reportDataSet.Tables[0].Columns.Add("caption", typeof(string));
                                _reportDataSet.Tables[0].Columns.Add("vcaption", typeof(string));
                                _reportDataSet.Tables[0].Columns.Add("ecaption", typeof(string));

                                // Change Translate
                                ReportLib.SetControlsTranslate(_printReport, _reportDataSet, filename, _Dictionary, "vi|en", Encoding.UTF8);

                                // Save report
                                _printReport.SaveLayout(filename);
                                _printReport.ClosePreview();

                                // Save
                                DataRow _newRow;
                                String _id;
                                // The new row is a copy of every column of the selected row, with
                                // only "lan" changed. Key columns such as "id" therefore carry
                                // over as they were, and InsertTemplateReport receives the copied
                                // values.
                                _newRow = (_row.DataItem as DataRowView).Row.Table.NewRow();
                                _newRow.ItemArray = (_row.DataItem as DataRowView).Row.ItemArray;
                                _newRow["lan"] = @"Anh"; // This is Update Languale

                                _id = ReportManager.InsertTemplateReport(_newRow, _newRow["mau_tu_in"].ToString());

                                // A returned id of "0" is treated as a failed insert. In that case
                                // the designer is not opened and the form stays open, but the grid
                                // is still rebound.
                                if (!_id.Equals("0"))
                                {
                                    ((ClsReport)ReportManager.ReportObj).ViewDesignReport(filename, _id, ReportManager.DataSetReport, false, true, _row.Cells["lan"].Value.ToString());
                                    this.Close();
                                }

                                this.XGTemplateReport.DataSource = ReportManager.dt.DefaultView;

                            }
                            catch (System.Exception ex)
                            {
                                SmErrorLib.ErrorLog.CatchMessage(ex);
                            }
                        }
                        finally
                        {
                            if (File.Exists(localfileName))
                            {
                                File.Delete(localfileName);
                            }
                        }
                    }
                    break;
            }
        }

        private void XGTemplateReport_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // When called from the keyboard (F2), e is null and the cell-area check is
                // skipped. A real double click only counts when it lands inside a record's cell
                // area, so clicks on headers or empty space are ignored.
                if (e != null && Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(Infragistics.Windows.DataPresenter.DataRecordCellArea), true) == null)
                    return;

                if (this.XGTemplateReport.ActiveRecord == null)
                    return;
                string _path = ReportManager.GetPathTemplateReport((Infragistics.Windows.DataPresenter.DataRecord)this.XGTemplateReport.ActiveRecord);

                if (string.IsNullOrEmpty(_path))
                    return;

                // The path may hold several files joined by '|'. Each file's name without its
                // extension is compared with the row's "report" value. A match uses the row's own
                // id; otherwise the id is looked up by name through ReportLib.GetID.
                var r = from _r in _path.Split('|')
                        let tp = _r.Split('\\')
                        let name = tp[tp.Length - 1].Substring(0, tp[tp.Length - 1].LastIndexOf('.'))
                        let dv = (this.XGTemplateReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView
                        let _id = (name.Equals(dv["report"].ToString().Trim()) ? dv["id"].ToString() : ReportLib.GetID(dv["id"].ToString(), name))
                        select new { value = _r, id = _id, _l = dv["lan"].ToString() };



                foreach (var _row in r)
                {
                    // The first entry with an empty id ends the whole loop. Any later files in the
                    // path are not opened.
                    if (string.IsNullOrEmpty(_row.id))
                        return;
                    ReportLib.GetTemplateBC(_row.id, _row.value);
                    if (File.Exists(_row.value))
                        ((ClsReport)ReportManager.ReportObj).ViewDesignReport(_row.value, _row.id, ReportManager.DataSetReport, false, true, _row._l);
                    else
                        if (ExMessageBox.Show(-875, StartupBase.SysObj, "Mẫu báo cáo không tồn tại, muốn tạo mới không?", "Thông báo",
                            MessageBoxButton.YesNo, MessageBoxImage.Question)
                            .Equals(MessageBoxResult.Yes))
                            ((ClsReport)ReportManager.ReportObj).ViewDesignReport(_row.value, _row.id, ReportManager.DataSetReport, true, true, _row._l);
                }

            }
            catch
            {
                ExMessageBox.Show(-880, StartupBase.SysObj, "Mẫu report không hợp quy định!"
                    , "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// event thoat khoi form
        /// </summary>
        private void BtnExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// event nhap moi mau report
        /// </summary>
        private void BtnInsert_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            try
            {
                // With exactly one row selected, "new" opens the detail form on that row using the
                // row's own "mau_tu_in" value. Otherwise a blank row is added to the table and
                // edited with "0".
                if (this.XGTemplateReport.ActiveRecord != null && this.XGTemplateReport.SelectedItems.Count() == 1)
                {
                    int _index = this.XGTemplateReport.ActiveRecord.Index;

                    Infragistics.Windows.DataPresenter.DataRecord _row = (this.XGTemplateReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord);
                    // Trailing spaces are trimmed from "report" before editing, so that name
                    // comparisons such as the one on double click match.
                    _row.Cells["report"].Value = _row.Cells["report"].Value.ToString().Trim();

                    FrmDetailTemplateReport frm = new FrmDetailTemplateReport((((this.XGTemplateReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView)["mau_tu_in"].ToString()));
                    frm.Owner = this;
                    frm.ReadOnly = false;
                    frm.DataContext = _row;
                    frm.ShowDialog();
                    this.XGTemplateReport.DataSource = ReportManager.dt.DefaultView;
                    // The list is rebound and the cursor is put back on the same index. If the
                    // list shrank while the dialog was open, that index can fall out of range, and
                    // the catch then logs it.
                    this.XGTemplateReport.ActiveRecord = this.XGTemplateReport.Records[_index];

                }
                else
                {
                    DataRow _row = (this.XGTemplateReport.DataSource as DataView).Table.NewRow();
                    (this.XGTemplateReport.DataSource as DataView).Table.Rows.Add(_row);

                    FrmDetailTemplateReport frm = new FrmDetailTemplateReport("0");
                    frm.Owner = this;
                    frm.ReadOnly = false;
                    // The blank row is expected to show up as Records[0]. This depends on how the
                    // current view sorts the new row.
                    frm.DataContext = this.XGTemplateReport.Records[0];
                    frm.ShowDialog();
                    this.XGTemplateReport.DataSource = ReportManager.dt.DefaultView;
                }
            }
            catch (System.Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// event sua mau report
        /// </summary>
        private void BtnModify_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.XGTemplateReport.ActiveRecord != null && this.XGTemplateReport.SelectedItems.Count() == 1)
                {
                    Infragistics.Windows.DataPresenter.DataRecord _row = (this.XGTemplateReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord);
                    _row.Cells["report"].Value = _row.Cells["report"].Value.ToString().Trim();

                    FrmDetailTemplateReport frm = new FrmDetailTemplateReport((((this.XGTemplateReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView)["mau_tu_in"].ToString()));
                    frm.Owner = this;
                    // The Modify path passes ReadOnly = true, while Insert passes false. The
                    // detail form is the one that interprets this flag.
                    frm.ReadOnly = true;
                    frm.DataContext = _row;
                    frm.ShowDialog();
                    this.XGTemplateReport.DataSource = ReportManager.dt.DefaultView;

                }
                else
                {
                    ExMessageBox.Show(-900, StartupBase.SysObj, "Xin vui lòng chọn một mẫu báo cáo sẽ sửa!"
                        , "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// event xoa mau report
        /// </summary>
        private void BtnDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.XGTemplateReport.ActiveRecord != null && this.XGTemplateReport.SelectedItems.Count() == 1)
                {
                    if (ExMessageBox.Show(-910, StartupBase.SysObj, "Có chắc chắn xóa không?"
                        , "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                        .Equals(MessageBoxResult.Yes))
                    {
                        Infragistics.Windows.DataPresenter.DataRecord _row = (Infragistics.Windows.DataPresenter.DataRecord)(this.XGTemplateReport.ActiveRecord);
                        TemplateReport tReport = new TemplateReport();
                        tReport.ma_file = _row.Cells["ma_file"].Value.ToString();
                        tReport.mau = _row.Cells["mau"].Value.ToString();
                        tReport.lan = _row.Cells["lan"].Value.ToString();
                        tReport.report = _row.Cells["report"].Value.ToString();

                        // After a delete, the cursor moves to the row above the deleted one.
                        // Deleting the first row gives index -1, the indexer throws, and the empty
                        // catch swallows it after the delete has already succeeded.
                        int _index = this.XGTemplateReport.ActiveRecord.Index - 1;
                        if (ReportManager.DeleteTemplateReport(tReport))
                        {
                            this.XGTemplateReport.DataSource = ReportManager.dt.DefaultView;
                            this.XGTemplateReport.ActiveRecord = this.XGTemplateReport.Records[_index];

                        }
                        else
                        {
                            ExMessageBox.Show(-915, StartupBase.SysObj, "Giao tác xóa mẫu báo cáo không thành công!"
                                , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }


                    }
                }
                else
                {
                    ExMessageBox.Show(-920, StartupBase.SysObj, "Xin chọn một mẫu báo cáo sẽ xóa!"
                        , "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch
            { }
        }

        private void XGTemplateReport_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.XGTemplateReport.ActiveRecord != null && this.XGTemplateReport.SelectedItems.Count() == 1)
            {
                // Ctrl+C puts only the first file of a '|'-separated path on the clipboard as a
                // file drop, and only when that file exists. The GetTemplateBC calls before it run
                // for every entry with an id, but their result is not used.
                if (Keyboard.IsKeyDown(Key.C) && Keyboard.Modifiers.Equals(ModifierKeys.Control))
                {
                    string _path = ReportManager.GetPathTemplateReport((Infragistics.Windows.DataPresenter.DataRecord)this.XGTemplateReport.ActiveRecord);

                    if (!string.IsNullOrEmpty(_path))
                    {
                        var r = from _r in _path.Split('|')
                                let tp = _r.Split('\\')
                                let name = tp[tp.Length - 1].Substring(0, tp[tp.Length - 1].LastIndexOf('.'))
                                let dv = (this.XGTemplateReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView
                                let _id = (name.Equals(dv["report"].ToString().Trim()) ? dv["id"].ToString() : ReportLib.GetID(dv["id"].ToString(), name))
                                select new { value = _r, id = _id, _l = dv["lan"].ToString() };

                        foreach (var _row in r)
                        {
                            if (!string.IsNullOrEmpty(_row.id))
                            {
                                ReportLib.GetTemplateBC(_row.id, _row.value);
                            }
                        }

                        if (System.IO.File.Exists(_path.Split('|')[0]))
                        {
                            DataObject _FileList;
                            _FileList = new DataObject();
                            string[] _newFileDrop = { _path.Split('|')[0]};
                            _FileList.SetData(DataFormats.FileDrop, _newFileDrop);
                            // The second argument keeps the clipboard data available after the
                            // application exits.
                            Clipboard.SetDataObject(_FileList, true);
                        }

                        
                    }
                }
                else if (Keyboard.IsKeyDown(Key.V) && Keyboard.Modifiers.Equals(ModifierKeys.Control))
                {
                    // ctrl + V;
                    // Paste mau report
                    if (Clipboard.GetDataObject() == null) return;
                    // neu nguwoi dung khong chap nhan ghi de, thi ket thuc
                    if (ExMessageBox.Show(-925, StartupBase.SysObj, "Có ghi đè mẫu báo cáo này không?"
                        , "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                        != MessageBoxResult.Yes)
                        return;

                    System.Windows.IDataObject iData = Clipboard.GetDataObject();
                    // A paste only goes ahead for exactly one dropped file ending in ".repx". The
                    // check is case-sensitive, so ".REPX" is rejected.
                    if (!iData.GetDataPresent(DataFormats.FileDrop, true)) return;
                    Object oFileDrop = iData.GetData(DataFormats.FileDrop, true);
                    if (((System.Array)oFileDrop).Length != 1) return;
                    string filename = ((System.Array)oFileDrop).GetValue(0).ToString();
                    if (!filename.EndsWith(".repx")) return;
                    String _id = (((this.XGTemplateReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView)["id"].ToString());

                    // Only a CopyReport result of 0 lets the file be copied over the first path of
                    // the active row. Overwrite is on, so the existing template file is replaced.
                    if (ReportManager.CopyReport(_id, filename) == 0)
                    {

                        string _path = ReportManager.GetPathTemplateReport((Infragistics.Windows.DataPresenter.DataRecord)this.XGTemplateReport.ActiveRecord);

                        if (!string.IsNullOrEmpty(_path))
                        { 
                            try
                            {
                                System.IO.File.Copy(filename, _path.Split('|')[0], true);
                            }
                            catch (System.Exception ex)
                            {
                                SmErrorLib.ErrorLog.CatchMessage(ex);
                            }

                        }
                    }


                    
                }
            }
        }
    }
}
