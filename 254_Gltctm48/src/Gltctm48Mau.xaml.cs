using System;
using System.Reflection;
using System.Windows.Controls;
using SmDefine;
using JalroTra;
using LorlaNor;
using System.Linq;
using System.Windows.Input;
using SmReport;

namespace Gltctm48 {
	/// <summary>
	/// Interaction logic for Gltctm48Mau.xaml
	/// </summary>
	public partial class Gltctm48Mau : FormFilter
    {
        private System.Data.DataSet ds = null;

        public Gltctm48Mau()
        {
            this.InitializeComponent();
            SysFunc.LoadIcon(this);

            string sql = "SELECT page, dbf_mau, [order], field, field2, title, title2, [procedure], aolddata, aresult, f2, f3, f4, f8, report FROM QD48Gltctm";
            ds = StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand(sql));
            if (ds == null || ds.Tables.Count == 0) return;
            // FindRows in View searches by the view's sort key, so this sort on page is required
            // for View to work.
            ds.Tables[0].DefaultView.Sort = "page";
            this.DataContext = ds.Tables[0].DefaultView;
        }

        private void frmGltctm48Mau_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void Gltctm48Mau_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var listBox = sender as ListBox;
            // Only the second press of a double click opens the editor, for the row already
            // selected.
            if (e.ClickCount < 2 || listBox == null || listBox.SelectedItem == null) return;
            Gltctm48Edit frm = new Gltctm48Edit();
            frm.Edit(listBox.SelectedItem as System.Data.DataRowView);
        }

        private void Call(System.Data.DataRowView item)
        {
            if (item == null) return;
            // The procedure holds dll;class;method. Parts past the third are ignored.
            string[] parts = item["procedure"].ToString().Split(';');
            if (parts.Length < 3) return;
            string dllName = parts[0].Trim();
            string className = parts[1].Trim();
            string methodName = parts[2].Trim();

            StartupBase.SysObj.SynchroFile(".", dllName);
            try
            {
                Assembly dll = Assembly.LoadFrom(dllName);
                Type type = dll.GetType(className);
                MethodInfo method = type.GetMethod(methodName);
                // The method must be static and take these three arguments.
                method.Invoke(null, new object[] { StartupBase.SysObj, ActionTask.Edit, item });
            }
            catch (Exception)
            {
            }
        }

        public void View(System.Data.DataRowView item, string page)
        {
            if (ds == null || ds.Tables.Count == 0) return;
            // Returns an empty array when no row has this page; only the first match's f2 is used.
            var rows = ds.Tables[0].DefaultView.FindRows(page);
            if (rows.Any())
            {
                string dbfName = rows[0]["f2"].ToString();
                Gltctm48Edit.Call(ActionTask.View, item, dbfName);
            }
        }
    }
}
