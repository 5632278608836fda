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
    /// Interaction logic for FrmVT.xaml (taken from the pasted XamlGeneratedNamespace/SOImexInv.g.cs,
    /// which stays out of the build as generated code).
    /// </summary>
    public partial class FrmVT : Form
    {
        private DalnoLio.CodeValueBindingObject Voucher_Lan0;

        internal FrmVT(System.Data.DataView data)
        {
          this.InitializeComponent();
          this.Voucher_Lan0 = (DalnoLio.CodeValueBindingObject)this.FindResource((object)"Voucher_Lan0");
          this.Voucher_Lan0.Value = IsVie;
          this.DetectVT(data.Table);
          this.GrdCt.DataSource = (IEnumerable)data;
          DalnoLio.ActionMessage.Registry("Ma_vt_Def_Val", new DalnoLio.ActionMessage.GetIt(this.OnGetVt));
        }
        private void OnOK_Clicked(object sender, RoutedEventArgs e)
        {
          if (!this.CheckValid() || !this.Save())
            return;
          this.DialogResult = new bool?(true);
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void DetectVT(DataTable tbl)
        {
          foreach (DataRow dataRow in tbl.Rows)
          {
            if (!(dataRow["ma_vt"].ToString().Trim() != ""))
              dataRow["ma_vt"] = (object) dataRow["ma_vt_inv"].ToString().Trim();
          }
          string[] array = tbl.Rows.Cast<DataRow>().Where<DataRow>((Func<DataRow, bool>) (a => a["ma_vt"].ToString().Trim() != "" && a["ten_vt"].ToString().Trim() == "")).Select<DataRow, string>((Func<DataRow, string>) (b => b["ma_vt"].ToString())).Distinct<string>().ToArray<string>();
          string Source = string.Format("SELECT a.ma_vt, a.ten_vt, a.ten_vt2 FROM dmvt a JOIN dbo.Split('{0}', ',') b ON a.ma_vt = b.items", (object) string.Join(",", array).Replace("'", "''"));
          DataSet dataSet = Sql.ExcuteReader(Source);
          if (dataSet.Tables[0].Rows.Count == 0)
            return;
          DataView dataView = new DataView(tbl);
          dataView.Sort = "ma_vt";
          foreach (DataRow dataRow in (InternalDataCollectionBase) dataSet.Tables[0].Rows)
          {
            DataRowView[] dataRowViewArray = dataView.FindRows(dataRow["ma_vt"]);
            if (dataRowViewArray.Length != 0)
            {
              foreach (DataRowView dataRowView in dataRowViewArray)
              {
                dataRowView["ma_vt"] = dataRow["ma_vt"];
                dataRowView["ten_vt"] = dataRow["ten_vt"];
                dataRowView["ten_vt2"] = dataRow["ten_vt2"];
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
        private bool Save()
        {
          return true;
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
            if (!(name == "ma_vt"))
              return;
            if (e.Editor.Value == null)
              return;
            DataRow dataRow = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor).RowResult;
            if (dataRow == null)
            {
              record.Cells["ten_vt"].Value = (object) "";
              record.Cells["ten_vt2"].Value = (object) "";
              dataItem["dvt"] = (object) "";
              dataItem["dmvt_dvt"] = (object) "";
              dataItem["dmvt_dvt_hai"] = (object) "";
              dataItem["ma_kho_i"] = (object) "";
            }
            else
            {
              record.Cells["ten_vt"].Value = dataRow["ten_vt"];
              record.Cells["ten_vt2"].Value = dataRow["ten_vt2"];
              dataItem["dvt"] = dataRow["dvt"];
              dataItem["dmvt_dvt"] = dataRow["dvt"];
              dataItem["dmvt_dvt_hai"] = dataRow["dvt_hai"];
              if (dataRow["ma_kho_def"].ToString().Trim() != "")
                dataItem["ma_kho_i"] = dataRow["ma_kho_def"];
            }
          }
          catch (Exception)
          {
          }
        }
        protected override void OnClosed(EventArgs e)
        {
          ActionMessage.UnRegistry("Ma_vt_Def_Val");
          base.OnClosed(e);
        }
        private object OnGetVt(string id, params object[] args)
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
                        "ten_vt",
                        dataItem["ten_vt_inv"].ToString()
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
