using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using DalnoLio.ControlLib;
using static DalnoLio.Sys;

namespace SOImexInv
{
    /// <summary>
    /// Interaction logic for FrmKH.xaml (taken from the pasted XamlGeneratedNamespace/SOImexInv.g.cs,
    /// which stays out of the build as generated code).
    /// </summary>
    public partial class FrmKH : Form
    {
        private DalnoLio.CodeValueBindingObject Voucher_Lan0;

        internal FrmKH(DataView data)
        {
          this.InitializeComponent();
          this.Voucher_Lan0 = (DalnoLio.CodeValueBindingObject)this.FindResource((object)"Voucher_Lan0");
          this.Voucher_Lan0.Value = IsVie;
          this.DetectKH(data.Table);
          this.GrdCt.DataSource = (IEnumerable)data;
          DalnoLio.ActionMessage.Registry("Ma_kh_Def_Val", new DalnoLio.ActionMessage.GetIt(this.OnGetKh));
        }
        private void OnOK_Clicked(object sender, RoutedEventArgs e)
        {
          if (!this.CheckValid())
            return;
          this.DialogResult = new bool?(true);
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void DetectKH(DataTable tbl)
        {
          string Source = string.Format("SELECT a.ma_kh, a.ten_kh, a.ten_kh2, a.ma_so_thue FROM dmkh a JOIN dbo.Split('{0}', ',') b ON a.ma_so_thue = b.items", (object) string.Join(",", tbl.Rows.Cast<DataRow>().Select<DataRow, string>((Func<DataRow, string>) (a => a["mst_mua"].ToString().Trim())).Where<string>((Func<string, bool>) (b => b != "")).Distinct<string>().ToArray<string>()).Replace("'", "''"));
          DataSet dataSet = Sql.ExcuteReader(Source);
          if (dataSet.Tables[0].Rows.Count == 0)
            return;
          DataView dataView = new DataView(tbl);
          dataView.Sort = "mst_mua";
          foreach (DataRow dataRow in (InternalDataCollectionBase) dataSet.Tables[0].Rows)
          {
            DataRowView[] dataRowViewArray = dataView.FindRows(dataRow["ma_so_thue"]);
            if (dataRowViewArray.Length != 0)
            {
              foreach (DataRowView dataRowView in dataRowViewArray)
              {
                dataRowView["ma_kh"] = dataRow["ma_kh"];
                dataRowView["ten_kh"] = dataRow["ten_kh"];
                dataRowView["ten_kh2"] = dataRow["ten_kh2"];
              }
            }
          }
        }
        private bool CheckValid()
        {
          IInputElement focusedElement = FocusManager.GetFocusedElement((DependencyObject)this);
          if (focusedElement == null || !(focusedElement is TextBoxAutoComplete))
            return true;
          return ((TextBoxAutoComplete)focusedElement).ParentControl.CheckLostFocus();
        }
        private void GrdCt_PreviewEditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
          try
          {
            if (this.GrdCt.ActiveCell == null)
              return;
            DataRecord record = e.Cell.Record;
            if (!(record.DataItem is DataRowView dataItem) || dataItem.Row.RowState == DataRowState.Deleted || dataItem.Row.RowState == DataRowState.Detached)
              return;
            string name = ((FieldItem)e.Cell.Field).Name;
            if (!(name == "ma_kh"))
              return;
            if (e.Editor.Value == null)
              return;
            DataRow dataRow = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor).RowResult;
            record.Cells["ten_kh"].Value = dataRow == null ? (object) "" : dataRow["ten_kh"];
            record.Cells["ten_kh2"].Value = dataRow == null ? (object) "" : dataRow["ten_kh2"];
          }
          catch (Exception)
          {
          }
        }
        protected override void OnClosed(EventArgs e)
        {
          ActionMessage.UnRegistry("Ma_kh_Def_Val");
          base.OnClosed(e);
        }
        private object OnGetKh(string id, params object[] args)
        {
            try
            {
                DataRecord activeRecord = this.GrdCt.ActiveRecord as DataRecord;
                if (activeRecord == null)
                    return (object)null;
                DataRowView dataItem = activeRecord.DataItem as DataRowView;
                if (dataItem == null)
                    return (object)null;
                return (object)new Dictionary<string, string>()
                {
                    {
                        "ten_kh",
                        dataItem["ten_kh_inv"].ToString()
                    },
                    {
                        "mst",
                        dataItem["mst_mua"].ToString()
                    },
                    {
                        "dia_chi",
                        dataItem["dia_chi_inv"].ToString()
                    }
                };
            }
            catch (Exception)
            {
            }
            return (object)null;
        }
    }
}
