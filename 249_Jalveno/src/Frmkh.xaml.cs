using System;
using System.Data;
using LorlaNor;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;
using System.Linq;

namespace Jalveno
{
	/// <summary>
	/// Interaction logic for Frmkh.xaml
	/// </summary>
	public partial class Frmkh : Form
	{
        /// <summary>
        /// Set only when Escape goes down while this window has focus. A key-up alone, such as the
        /// release of an Escape pressed elsewhere, does not close it.
        /// </summary>
        bool isEsc = false;

		public Frmkh()
		{
			InitializeComponent();
            // Deferred so it runs after the caller assigns DataSource. Language "V" shows ten_kh;
            // any other language shows ten_kh2.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (StartupBase.M_LAN != "V")
                {
                    Field field = this.GrdCt.FieldLayouts[0].Fields["ten_kh"];
                    field.Visibility = Visibility.Collapsed;
                    field.Width = new FieldLength(0);

                    field = this.GrdCt.FieldLayouts[0].Fields["ten_kh2"];
                    field.Visibility = Visibility.Visible;
                    field.Width = new FieldLength(225);
                }
                else
                {
                    Field field = this.GrdCt.FieldLayouts[0].Fields["ten_kh2"];
                    field.Visibility = Visibility.Collapsed;
                    field.Width = new FieldLength(0);

                    field = this.GrdCt.FieldLayouts[0].Fields["ten_kh"];
                    field.Visibility = Visibility.Visible;
                    field.Width = new FieldLength(255);

                }
                if (GrdCt.Records.Count > 0)
                    this.GrdCt.ActiveRecord = this.GrdCt.Records[0];
                this.GrdCt.Focus();
            }), DispatcherPriority.Background);
		}
        /// <summary>
        /// The header checkbox from the tag column template; it stays null until that header loads.
        /// </summary>
        CheckBox allBox = null;
        private void allBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.allBox = sender as CheckBox;
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            var grid = sender as XamDataGrid;
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)      //chon tat ca
                    SelectAll(grid, true);
                if (e.Key == Key.U)      //bo chon tat ca
                    SelectAll(grid, false);  
                 
            }
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Space)
                this.SelectEntry(grid);
        }
            
        /// <summary>
        /// Space toggles the active row. The header box becomes checked when every row is ticked,
        /// unchecked when none are, and indeterminate (null) otherwise.
        /// </summary>
        private void SelectEntry(XamDataGrid grid)
        {
            DataRecord r = grid.ActiveRecord as DataRecord;
            if (r == null || r.RecordType != RecordType.DataRecord)
                return;
            DataRowView v = r.DataItem as DataRowView;
            bool pt = !(bool)v["tag"];
            v["tag"] = pt;
            if (pt) // tiến hành chọn, xem thử tất cả đã được chọn hay chưa
            {
                DataRow[] rows = v.DataView.Table.Select("tag = 0");  
                if (rows.Any()) this.allBox.IsChecked = null;   //ít nhất một dòng chưa được chọn, cho checkbox ở ba trạng thái
                else this.allBox.IsChecked = true;      //tất cả đã được chọn
            }
            else // tiến hành bỏ chọn, xem thử tất cả đã được bỏ chọn hay chưa
            {
                DataRow[] rows = v.DataView.Table.Select("tag = 1");
                if (rows.Any()) this.allBox.IsChecked = null;   //ít nhất một dòng có chọn, cho checkbox ở ba trạng thái
                else this.allBox.IsChecked = false;         //tất cả không chọn
            }
        }
        /// <summary>
        /// Used by Ctrl+A and Ctrl+U. Every record is cast to DataRecord.
        /// </summary>
        private void SelectAll(XamDataGrid grid, bool tag)
        {
            DataRecord r ;
            for (int i = 0; i < grid.Records.Count; i++)
            {
                // gán tình trạng chọn cho object
                r = grid.Records[i] as DataRecord;
                (r.DataItem as DataRowView)["tag"] = tag;
            }
            //gán tình trạng chọn cho checkbox All
            if (this.allBox != null)
                this.allBox.IsChecked = tag;    
        }

        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            DataView rowView = this.GrdCt.DataSource as DataView;
            // A null (indeterminate) state counts as unchecked, so every row is cleared.
            bool pt = chk.IsChecked.GetValueOrDefault() && chk.IsChecked.HasValue;
            foreach(DataRowView table in rowView)
                table["tag"] = pt;
        }
        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            this.IsCancel = false;
            // Only this path returns true; every other close makes the caller discard the ticks.
            this.DialogResult = true;
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(Keyboard.IsKeyDown(Key.Escape)) isEsc = true;
        }

        private void Form_PreviewKeyUp(object sender, KeyEventArgs e)
        {
           if(isEsc) this.Close();
        }
    }
}
