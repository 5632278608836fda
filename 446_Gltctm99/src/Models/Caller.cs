/*
 * Resolves a semicolon-separated descriptor of the form [assembly;]class;method and calls that
 * static method with the given arguments. With two parts, the class is looked up in the executing
 * assembly. With three or more parts, the last three are used, and the assembly file is first
 * synchronized and then must exist under the startup path. Errors are reported in a message box,
 * and every path returns null.
 */
using System;
using System.Windows;
using System.Reflection;
using System.IO;
using JalroTra;

namespace Gltctm99.Models
{
    class Caller
    {
        internal static object Invoke(string src, params object[] args)
        {
            try
            {
                string[] items = src.Split(';');
                if (items.Length < 2)
                    return null;
                // Lấy tên assembly chứa bài toán gọi
                string assName = "";
                // Parts are taken from the end, so "a;b;Lib.dll;Ns.Cls;Run" gives method Run,
                // class Ns.Cls and assembly Lib.dll, and the leading parts are ignored.
                string methodName = items[items.Length - 1];
                string className = items[items.Length - 2];
                if (items.Length > 2)
                {
                    assName = items[items.Length - 3];
                    StartupBase.SysObj.SynchroFile(".", assName);
                }

                Assembly ass = null;

                if (string.IsNullOrEmpty(assName))
                    ass = System.Reflection.Assembly.GetExecutingAssembly();
                else
                {
                    // Kiểm tra file có tồn tại hay không?
                    string assFilePath = Path.Combine(StartupBase.SysObj.M_StartUp_Path, assName);
                    // A missing file stops the call with an information message that shows the
                    // full path.
                    if (!File.Exists(assFilePath))
                    {
                        ExMessageBox.Show(1001, string.Format("Không tìm thấy tập tin [{0}].", assFilePath),
                            MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                        return null;
                    }
                    ass = Assembly.LoadFrom(assFilePath);
                }

                Type type = ass.GetType(className);
                MethodInfo m = type.GetMethod(methodName);

                // The null target means the method must be static, and args must match its
                // parameters in number and type.
                m.Invoke(null, args);
            }
            catch (Exception er)
            {
                MessageBox.Show("Caller invoke: " + er.Message);                
            }

            return null;
        }
    }
}
