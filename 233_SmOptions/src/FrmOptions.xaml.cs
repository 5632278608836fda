using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using Microsoft.Win32;

namespace SmOptions
{
    /// <summary>
    /// One TabOption per subsystem of OptionManager.SubSystem ("*" shows all), filled from
    /// OptionManager.GetData; Edit changes the active option's value, Default puts its default
    /// value back, Export writes the active grid to an Excel file, Exit closes.
    /// </summary>
    public partial class FrmOptions : Form
    {
        OptionManager OptionMgr = new OptionManager(StartupBase.SysObj);

        public FrmOptions()
        {
            InitializeComponent();
            grpButtons.OnEdit += grpButtons_OnEdit;
            grpButtons.OnDefault += grpButtons_OnDefault;
            grpButtons.OnExport += grpButtons_OnExport;
            grpButtons.OnExit += grpButtons_OnExit;
        }

        private void FrmOptions_Loaded(object sender, RoutedEventArgs e)
        {
            LoadTabs();
        }

        private void LoadTabs()
        {
            List<Option> options = OptionMgr.GetData();
            int index = tabOptions.SelectedIndex;
            tabOptions.Items.Clear();
            foreach (KeyValuePair<string, string> sub in OptionManager.SubSystem)
            {
                string[] codes = sub.Key.Split(',');
                TabOption tab = new TabOption();
                tab.Header = sub.Value;
                tab.SubKey = sub.Key;
                tab.DataGrid.DataSource = sub.Key == "*" ? options : options.Where(o => codes.Contains((o.SubSytem ?? "").Trim())).ToList();
                tabOptions.Items.Add(tab);
            }
            tabOptions.SelectedIndex = index < 0 ? 0 : index;
        }

        private Option ActiveOption
        {
            get
            {
                TabOption tab = tabOptions.SelectedItem as TabOption;
                if (tab == null) return null;
                DataRecord rec = tab.DataGrid.ActiveRecord as DataRecord;
                return rec == null ? null : rec.DataItem as Option;
            }
        }

        private void grpButtons_OnEdit(object sender, RoutedEventArgs e)
        {
            Option option = ActiveOption;
            if (option == null) return;
            FrmEditOption frm = new FrmEditOption(option);
            frm.Title = Title;
            if (frm.ShowDialog() != true) return;
            OptionMgr.Update(option.Name, frm.txtValue.Text.Trim());
            LoadTabs();
        }

        private void grpButtons_OnDefault(object sender, RoutedEventArgs e)
        {
            Option option = ActiveOption;
            if (option == null) return;
            OptionMgr.Update(option.Name, option.Default ?? "");
            LoadTabs();
        }

        /// <summary>
        /// Exports the active tab's grid through GridViewExporter, as 430's FrmFrame.ExportToExcel.
        /// The grid is bound to a list of Option, not to a DataView, so the stream overload (which
        /// writes the records as shown) is used.
        /// </summary>
        private void grpButtons_OnExport(object sender, RoutedEventArgs e)
        {
            TabOption tab = tabOptions.SelectedItem as TabOption;
            if (tab == null) return;
            var dialog = new SaveFileDialog
            {
                FileName = SysFunc.RemoveSpecialCharacter(SysFunc.Cat_Dau(Title ?? "")),
                Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx",
                Title = "Save a file"
            };
            if (dialog.ShowDialog() != true || string.IsNullOrEmpty(dialog.FileName)) return;
            try
            {
                using (FileStream fs = new FileStream(dialog.FileName, FileMode.Create))
                    new GridViewExporter().Export(tab.DataGrid, fs, dialog.FileName);
            }
            finally
            {
                Directory.SetCurrentDirectory(SysFunc.AppPath);
            }
        }

        private void grpButtons_OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
