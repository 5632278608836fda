/*
 * Loads report layouts, then prints them, saves them as PDF to the database, or opens them in a
 * designer for editing, with each public entry point running its work on ownerWindow's dispatcher
 * thread. PrintReport and ExportPdf both pass a loaded clsXtraReport to SavePdfToDatabase, which
 * exports to a fixed temporary file, stores the bytes and a hash through SystemHost, and then
 * rebuilds the report with the hash in a barcode. ViewDesignReport opens the designer form and
 * hooks its Load event, which configures the designer's property grid once through FindDesignPanel
 * and ConfigurePropertyGrid. After an OK close it saves the layout and may copy it with CopyReport
 * and register it with stored procedures. Because the class derives from MarshalByRefObject and
 * returns no lease, a remoting proxy to it stays valid for the life of the host.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.XtraReports.UserDesigner.Native;
using System.Data;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Native.Data;
using SysLib;
using System.Windows;
using System.Windows.Threading;
using DevExpress.XtraPrinting;
using SmErrorLib;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraEditors.Repository;

namespace SysReport
{
    public partial class ClsReport : MarshalByRefObject
    {
        public void PrintReport(string filePath, DataSet dataSource, string titleReport, short numberCopy, int mau_tu_in, bool isHDMau, DataTable dtReport, bool save, string lang, string printerName, string pre_show, string subReports, string tableForSubreports, string bandtypeforadd)
        {
            try
            {
                // Dispatcher.Invoke is synchronous and rethrows exceptions raised inside the
                // delegate, so failures in loading or printing reach the catch below and are shown
                // as a message box.
                ownerWindow.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
                {
                    clsXtraReport rpt = new clsXtraReport();
                    rpt.ID_Report = filePath;
                    rpt.LoadReport(filePath, dataSource, mau_tu_in, isHDMau, null);
                    if (titleReport != null)
                    {
                        rpt.Title = titleReport;
                        rpt.TitleReport1 = titleReport;
                    }

                    rpt.PrinterName = printerName;

                    // Each copy repeats the whole branch, so with numberCopy 2 and save true the
                    // PDF is exported and inserted twice, and the preview may open twice. With
                    // numberCopy 0 the report is loaded but nothing is printed or saved.
                    for (int i = 0; i < numberCopy; i++)
                    {
                        // When mau_tu_in is 2, the branch always shows the print dialog, and save,
                        // lang and pre_show are not consulted.
                        if (mau_tu_in == 2)
                        {
                            rpt.PrintDialog();
                        }
                        else
                        {
                            // A TexPreview control anywhere in the report overrides the caller's
                            // pre_show with the report's own setting. Without one, the caller's
                            // value is used, and a null value makes the Trim below throw into the
                            // catch.
                            if (rpt.Controls.Find("TexPreview", true).Length > 0)
                                pre_show = rpt.GetPreShow();

                            if (save)
                            {
                                SavePdfToDatabase(SystemHost, rpt, dtReport, save);
                            }
                            else
                            {
                                // "VN" lets the user pick printer options, while any other value
                                // prints straight to rpt.PrinterName without a dialog.
                                if (lang == "VN")
                                    rpt.PrintDialog();
                                else
                                    rpt.Print();
                            }

                            if (pre_show.Trim() == "1")
                                rpt.ShowPreview();
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                MessageBoxResult errr = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when system variable 180 is blank. Otherwise the variable is split on ';'
        /// and the first three characters of a printer's driver name are compared with each entry,
        /// so "ABC;XYZ" accepts a driver named "ABC Laser".
        /// </summary>
        bool IsMachineAllowed(string printer)
        {
            string xx = SystemHost.GetSysVar("180").ToString();
            if (string.IsNullOrEmpty(xx.Trim())) return true;
            string[] mash=xx.Split(';');
            ManagementScope oMs = new ManagementScope("\\\\localhost\\root\\cimv2");
            oMs.Connect();

            // The WMI query lists every installed printer. Only printers whose "Default" property,
            // taken as a string, equals the printer argument have their driver names checked.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
            string desc = null;
            foreach (ManagementObject disk in searcher.Get())
            {
                if(printer.Equals(disk["Default"].ToString()))
                {
                    desc = (String)disk["DriverName"];
                    foreach(string s in mash)
                    {   
                        if(desc.Substring(0,3).Equals(s))
                        {
                            return true;
                        }
                    
                    }
                    
                }
            }
            // No entry matched for any printer that was checked, or no printer was checked at all.
            return false;
        }

        void SavePdfToDatabase(SysObject s, XtraReport report, DataTable dtReport, bool save)
        {

            try
            {
                // The same file name under TEMP is used on every call, and it is deleted at the
                // end of this method.
                string file_parth = Environment.GetEnvironmentVariable("TEMP") + @"\temp.pdf";
                // The watermark text is replaced only for the export and restored after the file
                // is stored, so the stored PDF carries the temporary text and later printing shows
                // the original text.
                string oldNotes = report.Watermark.Text;
                report.Watermark.Text = "";

                report.Watermark.Text += "Generated by: ";
                report.Watermark.Font = new System.Drawing.Font(report.Watermark.Font.FontFamily, 26f);

                report.Watermark.TextTransparency = 150;

                // The document has to be rebuilt so the new watermark is part of the pages that
                // ExportToPdf writes.
                report.CreateDocument();
                DevExpress.XtraPrinting.PdfExportOptions pdfOptions = report.ExportOptions.Pdf;
                pdfOptions.Compressed = true;
                // These settings deny printing, editing and copying to readers of the exported
                // PDF.
                pdfOptions.PasswordSecurityOptions.PermissionsOptions.PrintingPermissions = PrintingPermissions.None;
                pdfOptions.PasswordSecurityOptions.PermissionsOptions.ChangingPermissions = ChangingPermissions.None;
                pdfOptions.PasswordSecurityOptions.PermissionsOptions.EnableCopying = false;
                pdfOptions.DocumentOptions.Application = "Andrology";
                // The author is taken from the first row of UserInfo, so an empty UserInfo table
                // throws and is caught below.
                pdfOptions.DocumentOptions.Author = s.UserInfo.Rows[0]["staff.FullName"].ToString();
                report.PrintingSystem.ExportToPdf(file_parth, pdfOptions);

                byte[] pdf = ReadFileBytes(file_parth);
                // The hash string is computed from the exported file before it is deleted. It goes
                // both into the database row and onto the barcode.
                string s1 =  GetMD5HashFromFile(file_parth);

                if (save)
                {
                    // Every key value comes from the first row of dtReport, so that table must
                    // have at least one row with columns PatientID, AdmisstionID, OrderNo,
                    // ServiceCode and OrderDate. Char parameters are fixed-width and take at most
                    // the given lengths (11, 3, 12 and 16).
                    SqlCommand cmd = new SqlCommand("[ads_sp_REPORT_INSERT]");
                    cmd.Parameters.Add("@Patientid", SqlDbType.Char, 11).Value = dtReport.Rows[0]["PatientID"];
                    cmd.Parameters.Add("@admissionid", SqlDbType.Char, 3).Value = dtReport.Rows[0]["AdmisstionID"];
                    cmd.Parameters.Add("@orderno", SqlDbType.Char, 12).Value = dtReport.Rows[0]["OrderNo"];
                    cmd.Parameters.Add("@serviceCode", SqlDbType.Char, 16).Value = dtReport.Rows[0]["ServiceCode"];
                    cmd.Parameters.Add("@OrderDate", SqlDbType.SmallDateTime).Value = dtReport.Rows[0]["OrderDate"];
                    cmd.Parameters.Add("@FileHash", SqlDbType.VarChar, 128).Value = s1;
                    // The whole PDF is sent as one Image (binary) value, read into memory from the
                    // temporary file.
                    cmd.Parameters.Add("@Report", SqlDbType.Image).Value = pdf;

                    int r = s.ExcuteNonQuery(cmd);
                }
                File.Delete(file_parth);
                

                report.Watermark.Text = oldNotes;
                // The font is set to size 26 again here, not to the font that was in place before
                // the export.
                report.Watermark.Font = new System.Drawing.Font(report.Watermark.Font.FontFamily, 26f);

                // The barcode is filled only after the export, so the stored PDF does not show the
                // hash, but the document rebuilt below and any print or preview after it do.
                XRControl barcodeControl = report.FindControl("Xrbcodefake1", true);
                if (barcodeControl != null)
                {
                    XRBarCode bCode = barcodeControl as XRBarCode;
                    bCode.Text = s1;
                    bCode.Visible = true;
                }

                // The report is rebuilt so its pages show the restored watermark and the barcode.
                // An exception earlier in the method skips this step and the watermark restore,
                // leaving the export watermark in place.
                report.CreateDocument();
            }
            catch (Exception ex)
            {
                MessageBoxResult errr = MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Reads the whole file into memory. If the file cannot be opened or read, the error is
        /// shown and null is returned, so callers must handle a null array.
        /// </summary>
        byte[] ReadFileBytes(string filePath)
        {
            byte[] buffer = null;
            try
            {
                FileStream fs = new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read);
                BinaryReader brs = new BinaryReader(fs);
                buffer = brs.ReadBytes((Int32)fs.Length);
                // Closing the BinaryReader also closes the FileStream underneath it.
                brs.Close();
            }
            catch (Exception err)
            {
                MessageBoxResult errr = MessageBox.Show(err.Message);
                return null;
            }

            return buffer;
        }

        public void ViewDesignReport(string filePath, string id, DataSet dataSource, bool isNew, bool isSaveBC, string lang)
        {
            try
            {
                ownerWindow.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(delegate
                    {
                        clsXtraReport rpt = new clsXtraReport();
                        rpt.ID_Report = id;
                        // A mau_tu_in value of -1 and the report id are passed here, unlike the
                        // print and export paths, which pass the caller's print-mode value and
                        // null.
                        rpt.LoadReport(filePath, dataSource, -1, isSaveBC, id);

                        clsXrDesignerForm form = new clsXrDesignerForm();
                        form.ClosingLoseChangeSilent = true;
                        form.SaveNew = isNew;
                        form.Viewtype = lang;
                        form.IDReport = id;

                        form.ExportZip = false;
                        form.IsSecondVal = false;
                        form.IsChart = false;
                        form.BdLegends1 = false;
                        form.BdLegends2 = false;
                        form.IsImages = false;

                        // The designer exposes legend settings for at most two charts: the first
                        // sets BdLegends1 and the second sets BdLegends2. Any further charts are
                        // ignored.
                        if (rpt.GRchart.Count > 0)
                        {
                            form.IsChart = true;
                            if (rpt.GRchart.Count >= 1)
                                form.BdLegends1 = rpt.GRchart[0].ShowLegend;
                            if (rpt.GRchart.Count >= 2)
                                form.BdLegends2 = rpt.GRchart[1].ShowLegend;
                        }


                        // DrawingControlsImage returns a code: any value above 0 turns on
                        // IsSecondVal, and exactly 2 also turns on IsImages.
                        int ck = rpt.DrawingControlsImage();
                        if (ck > 0)
                        {
                            form.IsSecondVal = true;
                            if (ck == 2)
                            {
                                form.IsImages = true;
                            }
                        }


                        form.IsCellAlign = false;
                        // Only direct children of the detail band are checked, so a cell named
                        // like "THTYPx" counts only when it sits directly in the band. A name must
                        // be longer than five characters before its prefix is compared.
                        foreach (XRControl ctr2 in rpt.bandDetail.Controls)
                        {
                            if (ctr2.GetType() == typeof(XRTableCell))
                            {
                                if (ctr2.Name.Trim().Length > 5 && ctr2.Name.Substring(0, 5) == "THTYP")
                                {
                                    form.IsCellAlign = true;
                                    break;
                                }
                            }
                        }


                        // The Load handler removes itself after the first call, so the property
                        // grid is configured once per form.
                        form.Load += new EventHandler(OnDesignFormLoad);
                        rpt.Font = new System.Drawing.Font(rpt.Font.Name, 9);
                        form.AddReport(rpt);

                        // New reports take a separate path that saves on OK and then returns.
                        // Save-as handling and test-result registration apply only to existing
                        // reports.
                        if (true == isNew)
                        {
                            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                rpt.SaveLayoutToXml(filePath);
                                if(form.SynType>0)
                                {
                                    string ext = rpt.GetExetendRpt();
                                    if(ext.Length>0)
                                    {
                                        // When SynType is positive, the saved layout is also
                                        // copied into the Reports folder under the application's
                                        // startup path, named by the designer's report id plus the
                                        // extension from GetExetendRpt. Any older file there is
                                        // replaced.
                                        string filereport = System.Windows.Forms.Application.StartupPath + "\\Reports\\" + form.IDReport + ext;
                                        if (File.Exists(filereport))
                                            File.Delete(filereport);
                                        File.Copy(filePath, filereport);
                                        Consts.Show("Report:" + form.IDReport +" được cập nhật cho tất cả các máy...!");
                                    }
                                   
                                }
                                // The cached data for the id is cleared only for ids shorter than
                                // 15 characters that do not contain "axMultilevel".
                                if (form.IDReport.Length < 15 && (!form.IDReport.Contains("axMultilevel")))
                                {
                                    SystemHost.DelDataCache(form.IDReport);
                                }
                            }
                            return;
                        }

                        form.ShowDialog();


                        if (form.DialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            rpt.SaveLayoutToXml(filePath);

                            bool saveAs = false;

                            // A save-as happens when the user asked for one, or when the designer
                            // locked the id because the reference id was already taken. In the
                            // second case the lock is cleared after the user is told.
                            if (form.SaveAsStatus == true)
                            {
                                saveAs = true;
                            }
                            else
                            {
                                if (form.LockIDReport == true)
                                {
                                    MessageBox.Show("Report id '" + form.RefReport + "' was used !");
                                    form.LockIDReport = false;
                                    saveAs = true;
                                }
                            }
                            if (saveAs == true)
                            {
                                if (MessageBox.Show("Do you want to save as '" + form.IDReport +"'",
                                "Design Report", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                                {
                                    // The copy sits next to the original with the new id appended,
                                    // so "C:\r\a.repx" with id "R01" becomes "C:\r\a.repx.R01".
                                    CopyReport(filePath + "." + form.IDReport, filePath);

                                    if (form.SynType > 0)
                                    {
                                        string ext = rpt.GetExetendRpt();
                                        if (ext.Length > 0)
                                        {
                                            string filereport = System.Windows.Forms.Application.StartupPath + "\\Reports\\" + form.IDReport + ext;
                                            if (File.Exists(filereport))
                                                File.Delete(filereport);
                                            File.Copy(filePath, filereport);
                                        }

                                    }
                                }
                            }

                            try
                            {
                                // Registration runs only when a test-result item is chosen and the
                                // form has no service codes. A failure in the stored procedure is
                                // shown as a popup and does not undo the saved layout.
                                if (form.TestResultItemComboBox.EditValue != null && form.TestResultItemComboBox.EditValue.ToString().Trim() != "")
                                {
                                    if (form.ServiceCodes == null || form.ServiceCodes.Trim().Length == 0)
                                    {
                                        if (form.SaveAs2Button.Checked == true && form.IDReport.Trim() != form.RefReport.Trim())
                                        {
                                            this.CopyReport(filePath + "." + form.IDReport, filePath);
                                        }


                                        try
                                        {
                                            SystemHost.ExcuteNonQueryTimeOut(new SqlCommand("ads_sp_TESRESULT_ADDREPORT"), 300,
                                               new SqlParameter("@Value", form.TestResultItemComboBox.EditValue.ToString().Trim()),
                                               new SqlParameter("@localID", SystemHost.LocalComputerName()),
                                               new SqlParameter("@refreport", form.RefReport.Trim()),
                                               new SqlParameter("@idreport", form.IDReport.Trim()),
                                               new SqlParameter("@namexml", System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(filePath)))),
                                               new SqlParameter("@extxml", ".repx")
                                               );
                                        }
                                        catch (Exception ex)
                                        {
                                            Consts.ShowMessagePopup(ex, null, true);
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                this.ShowError(ex);
                            }
                        } 
                    })
                );
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Walks up to the root first, then creates each missing directory on the way back down, so
        /// parents always exist before their children.
        /// </summary>
        static void EnsureDirectoryExists(DirectoryInfo directory)
        {
            if (directory.Parent != null)
                EnsureDirectoryExists(directory.Parent);
            if (!directory.Exists)
                directory.Create();
        }

        public void CopyReport(string fileNewPath, string fileOldPath)
        {
            ownerWindow.Dispatcher.Invoke(DispatcherPriority.Background,
                (Action)delegate()
                {
                    // The new path is a file path, so its Parent is the folder that must exist.
                    // The copy overwrites any file already at the target.
                    DirectoryInfo di = new DirectoryInfo(fileNewPath);
                    EnsureDirectoryExists(di.Parent);
                    File.Copy(fileOldPath, fileNewPath, true);
                }
            );
        }


        private void OnDesignFormLoad(object sender, EventArgs e)
        {
            XRDesignFormEx  frm= sender as XRDesignFormEx;
            // The handler is removed so a later Load on the same form does not add the grid
            // editors a second time.
            frm.Load -= new EventHandler(OnDesignFormLoad);
            ConfigurePropertyGrid(frm);
        }

        /// <summary>
        /// Returning null gives the remoting object an unlimited lease, so it is not disconnected
        /// after a period of inactivity.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Works like the non-dialog print path with save always true: the report is exported to
        /// PDF and stored, then previewed if pre_show or the report's TexPreview setting is "1".
        /// The report id comes from refReport, not from the file path.
        /// </summary>
        public void ExportPdf(string filePath, DataSet dataSource, string titleReport, int mau_tu_in, bool isHDMau, string refReport, DataTable dtReport, string lang, string filePdf, bool isActiveStartup, string pre_show)
        {
            object obj = ownerWindow.Dispatcher.Invoke(DispatcherPriority.Normal,
          new Action(delegate
          {
              clsXtraReport _report = new clsXtraReport();
              _report.ID_Report = refReport;
              _report.LoadReport(filePath, dataSource, mau_tu_in, isHDMau, null);

              if (titleReport != null)
              {
                  _report.Title = titleReport;
                  _report.TitleReport1 = titleReport;
              }

              if (_report.Controls.Find("TexPreview", true).Length > 0)
                  pre_show = _report.GetPreShow();

              SavePdfToDatabase(SystemHost, _report, dtReport, true);

              if (pre_show.Trim() == "1")
                  _report.ShowPreview();
          }));
        }



        void ConfigurePropertyGrid(XRDesignFormEx form)
        {
            // The design panel is looked up through the control tree of the form. A form without
            // one leaves desingPanel null, and the GetService call then throws.
            object obj = FindDesignPanel(form);
            XRDesignPanel desingPanel = obj as XRDesignPanel;
            PropertyGridService propertyGridService = desingPanel.GetService(typeof(PropertyGridService))
               as PropertyGridService;
            DevExpress.XtraVerticalGrid.PropertyGridControl propertyGrid = propertyGridService.PropertyGrid;

            RepositoryItemLookUpEdit edit = new RepositoryItemLookUpEdit();

            // The drop-down lists 16 border choices: None, All, the four single sides, the six
            // two-side pairs and the four three-side sets. This replaces free flag editing for
            // every BorderSide property in the grid.
            System.ComponentModel.BindingList<DevExpress.XtraPrinting.BorderSide> bindingList
                 = new System.ComponentModel.BindingList<DevExpress.XtraPrinting.BorderSide>();
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.None);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.All);

            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Left);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Top);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Right);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Bottom);

            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Left
                                | DevExpress.XtraPrinting.BorderSide.Top);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Left
                                | DevExpress.XtraPrinting.BorderSide.Right);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Bottom);

            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);

            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);

            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
            bindingList.Add(DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);


            edit.DataSource = bindingList;
            propertyGrid.DefaultEditors.Add(typeof(DevExpress.XtraPrinting.BorderSide), edit);

            DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox imgCombo = new RepositoryItemImageComboBox();
            // Alignment properties get a combo box filled from every TextAlignment enum value.
            imgCombo.Items.AddEnum(typeof(DevExpress.XtraPrinting.TextAlignment));

            propertyGrid.DefaultEditors.Add(typeof(DevExpress.XtraPrinting.TextAlignment), imgCombo);
            propertyGrid.CustomRecordCellEdit += new DevExpress.XtraVerticalGrid.Events.GetCustomRowCellEditEventHandler(OnCustomRowCellEdit);
        }
        void OnCustomRowCellEdit(object sender, DevExpress.XtraVerticalGrid.Events.GetCustomRowCellEditEventArgs e)
        {

            // Rows whose field name equals an entry of blockedPrefixes, or starts with "Angle",
            // get a plain text editor in place of their default one. A new editor is created on
            // each request.
            if (ShouldUseTextEdit(e.Row.Properties.FieldName))
                e.RepositoryItem = new RepositoryItemTextEdit();
        }
        /// <summary>
        /// Depth-first search that returns the first XRDesignPanel among a control's direct
        /// children. A child that has children of its own is searched recursively, so a panel can
        /// be found at any depth. Null input or no match returns null.
        /// </summary>
        object FindDesignPanel(System.Windows.Forms.Control winForm)
        {
            if (winForm == null) return null;
            foreach (System.Windows.Forms.Control ctr in winForm.Controls)
            {
                if (ctr is XRDesignPanel) return ctr;
                // The recursion on ctr runs once per child of ctr but returns on the first
                // non-null result, so a control without children is never searched inside.
                foreach (System.Windows.Forms.Control ctr2 in (ctr as System.Windows.Forms.Control).Controls)
                {
                    object obj = FindDesignPanel(ctr as System.Windows.Forms.Control);
                    if (obj != null) return obj;
                }
            }
            return null;
        }
        bool ShouldUseTextEdit(string displayName)
        {
            if (blockedPrefixes.Any(m => m == displayName)) return true;
            if (displayName.StartsWith("Angle")) return true;
            return false;
        }

        /// <summary>
        /// Reads PROCESSOR_ARCHITECTURE from the machine environment key in the registry and
        /// returns true only when the value starts with "AMD64". A missing key or value throws.
        /// </summary>
        static bool HasRegistryLicense()
        {
            Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey key = hklm.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment");
            string architecture = (string)key.GetValue("PROCESSOR_ARCHITECTURE");
            return architecture.StartsWith("AMD64");
        }
    }
}
