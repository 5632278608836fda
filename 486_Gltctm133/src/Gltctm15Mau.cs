using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using JalroTra;
using SmDefine;

namespace Gltctm133
{
    /// <summary>
    /// The report pages of TT133Gltctm, for F2 on a page of Gltctm15X: View opens the row in the
    /// page's own view program, named in the page's f2 column as "dll;type;method" and called as
    /// method(SysObj, ActionTask.View, row), as the TT200 sibling (314_Gltctm200 Gltctm15Mau and
    /// Gltctm15Edit.Call) does.
    /// </summary>
    public class Gltctm15Mau
    {
        public void View(DataRowView item, string page)
        {
            if (item == null || StartUp.TT133Gltctm == null) return;
            DataRow pageRow = StartUp.TT133Gltctm.AsEnumerable().FirstOrDefault(r => r["page"].ToString().Trim() == page.Trim());
            if (pageRow == null) return;

            string[] items = pageRow["f2"].ToString().Split(';');
            if (items.Length < 3) return;
            string dllName = items[0].Trim();
            string path = StartupBase.SysObj.M_StartUp_Path;
            StartupBase.SysObj.SynchroFile(".", dllName);
            if (!File.Exists(path + dllName))
            {
                ExMessageBox.Show(1001, StartupBase.SysObj, string.Format("Không tìm thấy tập tin [{0}].", path + dllName), "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
            try
            {
                Type type = Assembly.LoadFrom(path + dllName).GetType(items[1].Trim());
                type.GetMethod(items[2].Trim()).Invoke(null, new object[] { StartupBase.SysObj, ActionTask.View, item });
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}
