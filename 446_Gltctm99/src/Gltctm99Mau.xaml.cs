/*
 * Window that lists the template pages of StartUp.TT99Gltctm, sorted by page_order, and lets the
 * user open one for editing. A double click hands the selected row to Gltctm99Edit, then reloads
 * the whole table from the database and rebinds the window to it. View finds the first row of a
 * given page and passes that row's f2 entry, together with the caller's item, to Gltctm99Edit.Call
 * in view mode. Call reads an assembly;class;method triple from a row's procedure column and
 * invokes that static method by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using LorlaNor;
using JalroTra;
using System.Data;
using System.Data.SqlClient;


namespace Gltctm99
{
    public partial class Gltctm15Mau : Form
    {
        /// <summary>
        /// Holds the value passed to the second constructor; it stays empty when the parameterless
        /// constructor is used.
        /// </summary>
        public string mau = "";
        /// <summary>
        /// Khởi tạo
        /// </summary>
        public Gltctm15Mau()
        {
            InitializeComponent();
            // If the shared table has not been loaded yet, the window opens with no data context.
            if (StartUp.TT99Gltctm == null) return;
            ((DataView)StartUp.TT99Gltctm.DefaultView).Sort = "page_order";// Cách sắp xếp kiểu dataview
            this.DataContext = StartUp.TT99Gltctm.DefaultView;
        }
        /// <summary>
        /// Khởi tạo
        /// </summary>
        public Gltctm15Mau(string mau)
        {
            InitializeComponent();
            if (StartUp.TT99Gltctm == null) return;
            ((DataView)StartUp.TT99Gltctm.DefaultView).Sort = "page_order";// Cách sắp xếp kiểu dataview
            this.DataContext = StartUp.TT99Gltctm.DefaultView;
            this.mau = mau;
              
        }
        /// <summary>
        /// Loaded
        /// </summary>
        private void frmGltctm15Mau_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// Nhấp đúp: sửa trang mẫu đang chọn rồi nạp lại danh sách
        /// </summary>
        private void Gltctm15Mau_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBox item = sender as ListBox;
            // Single clicks, and double clicks with nothing selected, are ignored.
            if (e.ClickCount < 2 || item == null || item.SelectedItem == null)
                return;

            Gltctm99Edit frm = new Gltctm99Edit();
            frm.Edit(item.SelectedItem as DataRowView);

            string cmdText = "SELECT rtrim(page_order) + '. ' +title as chi_tieu,rtrim(page_order) + '. ' +title2 as chi_tieu2, page_order, page, dbf_mau, [order], field, field2, title, title2, [procedure], aolddata, aresult, f2, f3, f4, f8, report FROM TT99Gltctm ORDER BY page_order";
            // The reload replaces the shared StartUp.TT99Gltctm reference, so later readers see
            // the fresh rows; the window is rebound because the old view belonged to the replaced
            // table.
            StartUp.TT99Gltctm = Sql.ExcuteReader(new SqlCommand(cmdText)).Tables[0];
            this.DataContext = StartUp.TT99Gltctm.DefaultView;// đẩy lại thành phần dataview ra lưới giao diện
        }

        /// <summary>
        /// Gọi form nhập
        /// </summary>
        private void Call(DataRowView item)
        {
            if (item == null) return;
            string[] gltctmMau = item["procedure"].ToString().Split(';');
            // procedure must hold at least an assembly, a class and a method separated by
            // semicolons; any further parts are ignored.
            if (gltctmMau.Length < 3)
                return;

            // Lấy tên assembly chứa bài toán gọi
            string assName = gltctmMau[0].Trim();
            string className = gltctmMau[1].Trim();
            string methodName = gltctmMau[2].Trim();
            // Symchronize file
            StartupBase.SysObj.SynchroFile(".", assName);

            try
            {
                Assembly ass = Assembly.LoadFrom(assName);

                Type type = ass.GetType(className);
                MethodInfo m = type.GetMethod(methodName);

                // The target must be a public static method that takes the system object, an
                // action task and the row. Errors from loading, lookup or the call itself are
                // caught and ignored.
                m.Invoke(null, new object[] { StartupBase.SysObj, SmDefine.ActionTask.Edit, item });
            }
            catch (Exception) { }
        }

        public void View(DataRowView item,string page)
        {
            if (StartUp.TT99Gltctm == null) return;
            ((DataView)StartUp.TT99Gltctm.DefaultView).Sort = "page";// Cách sắp xếp kiểu dataview
            DataRowView[] datas = StartUp.TT99Gltctm.DefaultView.FindRows(page);   
          
            ((DataView)StartUp.TT99Gltctm.DefaultView).Sort = "page_order";// Cách sắp xếp kiểu dataview
            // Only the first matching row's f2 value is used; if the page has no rows, nothing is
            // shown.
            if (datas.Any())
            {
                string f2 = datas[0]["f2"].ToString();
                Gltctm99Edit.Call(SmDefine.ActionTask.View, item, f2);
            }
        }
                     
    }

}
