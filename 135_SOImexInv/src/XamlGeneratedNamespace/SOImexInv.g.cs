#pragma warning disable 1591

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

namespace XamlGeneratedNamespace {
    
    
    /// <summary>
    /// GeneratedInternalTypeHelper
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class GeneratedInternalTypeHelper : global::System.Windows.Markup.InternalTypeHelper {
        
        protected override object CreateInstance(global::System.Type type, global::System.Globalization.CultureInfo culture) {
            return global::System.Activator.CreateInstance(type, ((global::System.Reflection.BindingFlags)((((global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public) 
                            | global::System.Reflection.BindingFlags.NonPublic) 
                            | global::System.Reflection.BindingFlags.CreateInstance))), null, null, culture);
        }
        
        protected override object GetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, global::System.Globalization.CultureInfo culture) {
            return propertyInfo.GetValue(target, global::System.Reflection.BindingFlags.Default, null, null, culture);
        }
        
        protected override void SetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, object value, global::System.Globalization.CultureInfo culture) {
            propertyInfo.SetValue(target, value, global::System.Reflection.BindingFlags.Default, null, null, culture);
        }
        
        protected override global::System.Delegate CreateDelegate(global::System.Type delegateType, object target, string handler) {
            return ((global::System.Delegate)(target.GetType().InvokeMember("_CreateDelegate", ((global::System.Reflection.BindingFlags)(((global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic) 
                            | global::System.Reflection.BindingFlags.InvokeMethod))), null, target, new object[] {
                        delegateType,
                        handler}, null)));
        }
        
        protected override void AddEventHandler(global::System.Reflection.EventInfo eventInfo, object target, global::System.Delegate handler) {
            eventInfo.AddEventHandler(target, handler);
        }
    }
}


namespace SOImexInv {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        
        private bool _contentLoaded;
        
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
          SysLib.RemotingClient.InitClientRemoteObject(ref DalnoLio.StartupBase.SysObj);
          StartUp startUp = new StartUp();
          DalnoLio.StartupBase.Menu_Id = e.Args.Count<string>() > 0 ? e.Args[0].ToString() : "04.30.35";
          startUp.Run();
          Environment.Exit(0);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            System.Uri resourceLocater = new System.Uri("/SOImexInv;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.STAThreadAttribute()]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

namespace SOImexInv {
    
    
    /// <summary>
    /// FrmVT
    /// </summary>
    public class FrmVT : DalnoLio.Form, System.Windows.Markup.IComponentConnector {
        
        private DalnoLio.CodeValueBindingObject Voucher_Lan0;
        
        
        #line 30 "..\..\FrmVT.xaml"
        internal DalnoLio.ConfirmGridView conGrid;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\FrmVT.xaml"
        internal DalnoLio.DataGridView GrdCt;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        internal FrmVT(System.Data.DataView data)
        {
          this.InitializeComponent();
          this.Voucher_Lan0 = (DalnoLio.CodeValueBindingObject)this.FindResource((object)"Voucher_Lan0");
          this.Voucher_Lan0.Value = (object)this.IsVie;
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

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SOImexInv;component/frmvt.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\FrmVT.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 18 "..\..\FrmVT.xaml"
            ((SOImexInv.FrmVT)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Form_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.conGrid = ((DalnoLio.ConfirmGridView)(target));
            
            #line 30 "..\..\FrmVT.xaml"
            this.conGrid.OnOk += new DalnoLio.ConfirmGridView.OkHandler(this.OnOK_Clicked);
            
            #line default
            #line hidden
            return;
            case 3:
            this.GrdCt = ((DalnoLio.DataGridView)(target));
            
            #line 32 "..\..\FrmVT.xaml"
            this.GrdCt.PreviewEditModeEnded += new DalnoLio.DataGridView.PreEditModeEnded(this.GrdCt_PreviewEditModeEnded);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

namespace SOImexInv {
    
    
    /// <summary>
    /// FrmKH
    /// </summary>
    public class FrmKH : DalnoLio.Form, System.Windows.Markup.IComponentConnector {
        
        private DalnoLio.CodeValueBindingObject Voucher_Lan0;
        
        
        #line 30 "..\..\FrmKH.xaml"
        internal DalnoLio.ConfirmGridView conGrid;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\FrmKH.xaml"
        internal DalnoLio.DataGridView GrdCt;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        internal FrmKH(DataView data)
        {
          this.InitializeComponent();
          this.Voucher_Lan0 = (DalnoLio.CodeValueBindingObject)this.FindResource((object)"Voucher_Lan0");
          this.Voucher_Lan0.Value = (object)this.IsVie;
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

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SOImexInv;component/frmkh.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\FrmKH.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 18 "..\..\FrmKH.xaml"
            ((SOImexInv.FrmKH)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Form_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.conGrid = ((DalnoLio.ConfirmGridView)(target));
            
            #line 30 "..\..\FrmKH.xaml"
            this.conGrid.OnOk += new DalnoLio.ConfirmGridView.OkHandler(this.OnOK_Clicked);
            
            #line default
            #line hidden
            return;
            case 3:
            this.GrdCt = ((DalnoLio.DataGridView)(target));
            
            #line 32 "..\..\FrmKH.xaml"
            this.GrdCt.PreviewEditModeEnded += new DalnoLio.DataGridView.PreEditModeEnded(this.GrdCt_PreviewEditModeEnded);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

namespace SOImexInv {
    
    
    /// <summary>
    /// FrmLoc
    /// </summary>
    public class FrmLoc : SmReport4.FormFilter, System.Windows.Markup.IComponentConnector {
        
        
        #line 30 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.GroupBox grpLocCT;
        
        #line default
        #line hidden
        
        
        #line 34 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblngay_ct1;
        
        #line default
        #line hidden
        
        
        #line 35 "..\..\FrmLoc.xaml"
        internal DalnoLio.DateTextBox txtNgay_ct1;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblngay_ct2;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\FrmLoc.xaml"
        internal DalnoLio.DateTextBox txtNgay_ct2;
        
        #line default
        #line hidden
        
        
        #line 38 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblso_ct1;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBox txtSo_ct1;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblso_ct2;
        
        #line default
        #line hidden
        
        
        #line 41 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBox txtSo_ct2;
        
        #line default
        #line hidden
        
        
        #line 42 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblKh_mau_hd;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBox txtKh_mau_hd;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblSo_seri;
        
        #line default
        #line hidden
        
        
        #line 45 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBox txtSo_seri;
        
        #line default
        #line hidden
        
        
        #line 46 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblMst_mua;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBox txtMst_mua;
        
        #line default
        #line hidden
        
        
        #line 48 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tbMa_kh;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\FrmLoc.xaml"
        internal DalnoLio.AutoCompleteTextBox txtMa_kh;
        
        #line default
        #line hidden
        
        
        #line 50 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock txtTen_kh;
        
        #line default
        #line hidden
        
        
        #line 51 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock tblTrang_thai_hd;
        
        #line default
        #line hidden
        
        
        #line 52 "..\..\FrmLoc.xaml"
        internal Infragistics.Windows.Editors.XamComboEditor cbTrang_thai_hd;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblMa_dvcs;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\FrmLoc.xaml"
        internal DalnoLio.AutoCompleteTextBox txtMa_dvcs;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\FrmLoc.xaml"
        internal System.Windows.Controls.TextBlock lblTen_dvcs;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public FrmLoc()
        {
          this.InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
          this.txtSo_ct1.Text = StartUp.So_ct1;
          this.txtSo_ct2.Text = StartUp.So_ct2;
          this.txtMa_dvcs.Text = StartUp.Ma_dvcs;
          this.cbTrang_thai_hd.Value = (object) StartUp.Trang_thai_hd;
          this.txtMa_dvcs.SearchInit();
          this.txtMa_dvcs_LostFocus((object) null, (RoutedEventArgs) null);
          this.Dispatcher.BeginInvoke(new Action(() => this.txtNgay_ct1.Focus()), DispatcherPriority.Background);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
          if (!this.txtNgay_ct1.IsValueValid)
          {
            ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.txtNgay_ct1.Focus();
          }
          else if (!this.txtNgay_ct2.IsValueValid)
          {
            ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.txtNgay_ct2.Focus();
          }
          else if (this.txtNgay_ct1.dValue > this.txtNgay_ct2.dValue)
          {
            ExMessageBox.Show(835, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.txtNgay_ct2.Focus();
            this.txtNgay_ct2.SelectAll();
          }
          else
            this.DialogResult = new bool?(true);
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
          if (this.txtMa_dvcs.RowResult != null)
            this.lblTen_dvcs.Text = StartupBase.M_LAN.Equals("V") ? this.txtMa_dvcs.RowResult["ten_dvcs"].ToString() : this.txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
          else
            this.lblTen_dvcs.Text = "";
        }

        public void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataRow rowResult = this.txtMa_kh.RowResult;
            if (rowResult == (DataRow)null || string.IsNullOrEmpty(this.txtMa_kh.Text.Trim()))
                return;
            this.txtTen_kh.Text = rowResult[this.IsVie ? "ten_kh" : "ten_kh2"].ToString();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SOImexInv;component/frmloc.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\FrmLoc.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 13 "..\..\FrmLoc.xaml"
            ((SOImexInv.FrmLoc)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Form_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 20 "..\..\FrmLoc.xaml"
            ((DalnoLio.ConfirmGridView)(target)).OnOk += new DalnoLio.ConfirmGridView.OkHandler(this.ConfirmGridView_OnOk);
            
            #line default
            #line hidden
            return;
            case 3:
            this.grpLocCT = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 4:
            this.tblngay_ct1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.txtNgay_ct1 = ((DalnoLio.DateTextBox)(target));
            return;
            case 6:
            this.tblngay_ct2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 7:
            this.txtNgay_ct2 = ((DalnoLio.DateTextBox)(target));
            return;
            case 8:
            this.tblso_ct1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 9:
            this.txtSo_ct1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 10:
            this.tblso_ct2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 11:
            this.txtSo_ct2 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 12:
            this.tblKh_mau_hd = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 13:
            this.txtKh_mau_hd = ((System.Windows.Controls.TextBox)(target));
            return;
            case 14:
            this.tblSo_seri = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 15:
            this.txtSo_seri = ((System.Windows.Controls.TextBox)(target));
            return;
            case 16:
            this.tblMst_mua = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 17:
            this.txtMst_mua = ((System.Windows.Controls.TextBox)(target));
            return;
            case 18:
            this.tbMa_kh = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 19:
            this.txtMa_kh = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 49 "..\..\FrmLoc.xaml"
            this.txtMa_kh.PreviewLostFocus += new DalnoLio.AutoCompleteTextBox.Lost_Focus(this.txtMa_kh_PreviewLostFocus);
            
            #line default
            #line hidden
            return;
            case 20:
            this.txtTen_kh = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 21:
            this.tblTrang_thai_hd = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 22:
            this.cbTrang_thai_hd = ((Infragistics.Windows.Editors.XamComboEditor)(target));
            return;
            case 23:
            this.lblMa_dvcs = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 24:
            this.txtMa_dvcs = ((DalnoLio.AutoCompleteTextBox)(target));
            
            #line 54 "..\..\FrmLoc.xaml"
            this.txtMa_dvcs.LostFocus += new System.Windows.RoutedEventHandler(this.txtMa_dvcs_LostFocus);
            
            #line default
            #line hidden
            return;
            case 25:
            this.lblTen_dvcs = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

namespace SOImexInv {
    
    
    /// <summary>
    /// Config
    /// </summary>
    internal class Config
    {
        /// <summary>
        /// Hệ thống Option M_HDDV_CHK_ADRR
        /// </summary>
        private static string M_HDDV_CHK_ADRR;

        private static readonly Dictionary<string, string> diclang;

        static Config()
        {
          Config.M_HDDV_CHK_ADRR = Sys.Option["M_HDDV_CHK_ADRR"].ToString().Trim();
          Config.diclang = new Dictionary<string, string>();
          Config.LoadLan();
        }

        /// <summary>
        /// M_HDDV_CHK_ADRR
        /// </summary>
        internal static bool IsChkAdrr
        {
            get
            {
                return Config.M_HDDV_CHK_ADRR != "0";
            }
        }

        private static void LoadLan()
        {
            if (StartupBase.IsVie)
                return;
            Config.diclang.Add("mnuLogin", "Login system");
            Config.diclang.Add("mnuLayDL", "Get data");
            Config.diclang.Add("mnuUpload", "Get from xml");
            Config.diclang.Add("mnuUpdateVC", "Update voucher infomation");
            Config.diclang.Add("mnuUpdateCust", "Update customer information");
            Config.diclang.Add("mnuupdateItem", "Update item information");
            Config.diclang.Add("mnuHDA", "Create sales invoice");
            Config.diclang.Add("mnuHD1", "Create service invoice");
            Config.diclang.Add("mnuHDAn", "Create sales invoices in bulk");
            Config.diclang.Add("mnuHD1n", "Create service invoices in bulk");
            Config.diclang.Add("mnuHD3", "Create sales invoices adjustment to reduction");
            Config.diclang.Add("mnuHD8", "Create sales invoices adjustment to increase");
            Config.diclang.Add("mnuHD4", "Create service invoices adjustment to reduction");
            Config.diclang.Add("mnuHDR", "Create service invoices adjustment to increase");
            Config.diclang.Add("mnuPN4", "Create sales return (seller issues invoice)");
            Config.diclang.Add("mnuHD5", "Create service return (seller issues invoice)");
        }

        internal static string GetLan(string name, string vie)
        {
            if (string.IsNullOrEmpty(name))
                return vie;
            string str = "";
            if (!Config.diclang.TryGetValue(name, out str))
                return vie;
            return str;
        }
    }
}
