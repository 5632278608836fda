/*
 * A window that lists rows of the shared StartUp.TT200Gltctm table through its default view,
 * sorted by page_order. A double-click opens Gltctm15Edit on the selected row, then reloads the
 * table from the database and rebinds. View looks up the row for a page and hands its f2 value to
 * Gltctm15Edit.Call. Call runs a static method named by a row's procedure field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using JalroTra;
using SmDefine;
using LorlaNor;

namespace Gltctm200
{
    public partial class Gltctm15Mau
    {
        public string mau = "";

        public Gltctm15Mau()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            // If the shared table is not loaded, the window gets no DataContext.
            if (StartUp.TT200Gltctm == null) return;
            StartUp.TT200Gltctm.DefaultView.Sort = "page_order";
            DataContext = StartUp.TT200Gltctm.DefaultView;
        }
        public Gltctm15Mau(string mau)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            if (StartUp.TT200Gltctm == null) return;
            StartUp.TT200Gltctm.DefaultView.Sort = "page_order";
            DataContext = StartUp.TT200Gltctm.DefaultView;
            this.mau = mau;
        }
        private void frmGltctm15Mau_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Gltctm15Mau_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var listBox = sender as ListBox;
            // Acts only on a double-click from a ListBox that has a selected item.
            if ((e.ClickCount >= 2) && (listBox != null) && (listBox.SelectedItem != null))
            {
                var gltctm15Edit = new Gltctm15Edit();                    
                gltctm15Edit.Edit(listBox.SelectedItem as DataRowView);

                string sql = "SELECT rtrim(page_order) + '. ' +title as chi_tieu,rtrim(page_order) + '. ' +title2 as chi_tieu2,"
                           + " page_order, page, dbf_mau, [order], field, field2, title, title2, [procedure], aolddata, aresult,"
                           + " f2, f3, f4, f8, report"
                           + " FROM TT200Gltctm ORDER BY page_order";
                // Replaces the shared static table, so the window must rebind to the new view. Its
                // rows arrive already ordered by the SQL ORDER BY.
                StartUp.TT200Gltctm = StartupBase.SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];
                 DataContext = StartUp.TT200Gltctm.DefaultView;
            }
        }
        private void Call(DataRowView item)
        {
            if (item == null) return;
            // The field holds "assembly path;class;method". Fewer than three parts aborts the
            // call, and extra parts are ignored.
            string[] procedures = item["procedure"].ToString().Split(new[] { ';' });
            if (procedures.Length < 3) return;

            string dlgPath = procedures[0].Trim();
            string classStr = procedures[1].Trim();
            string methodStr = procedures[2].Trim();

            StartupBase.SysObj.SynchroFile(".", dlgPath);
            try
            {
                Assembly assemblyObject = Assembly.LoadFrom(dlgPath);
                Type type = assemblyObject.GetType(classStr);
                MethodInfo methodInfo = type.GetMethod(methodStr);
                // Invoked as a static method with three arguments. Any failure in loading or
                // calling it is swallowed.
                methodInfo.Invoke(null, new object[] { StartupBase.SysObj, ActionTask.Edit, item });
            }
            catch (Exception)
            {
            }
        }

        public void View(DataRowView item,string page)
        {
            if (StartUp.TT200Gltctm == null) return;
            // FindRows searches on the sort key, so the sort switches to page for the lookup and
            // then back to page_order so bound lists keep their order. Only the first match is
            // used.
            StartUp.TT200Gltctm.DefaultView.Sort = "page";
            DataRowView[] drTT200Gltctm = StartUp.TT200Gltctm.DefaultView.FindRows(page);
            StartUp.TT200Gltctm.DefaultView.Sort = "page_order";
            if (drTT200Gltctm.Any())
            {
                string dbfFileName = drTT200Gltctm[0]["f2"].ToString();
                Gltctm15Edit.Call(ActionTask.View, item, dbfFileName);
            }
        }
    }
}
