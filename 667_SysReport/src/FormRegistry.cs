using System.Windows.Forms;

namespace App.Windows
{
    /// <summary>
    /// The registry of open preview forms that 667's ClsReport pieces import from App.Windows.
    /// The forms are kept by 033's Act, which ClsReport.Action also uses.
    /// </summary>
    internal static class FormRegistry
    {
        /// <summary>Keeps the form under id; a form registered earlier under the same id is replaced.</summary>
        internal static void Register(string id, Form form)
        {
            SysReport.Act.Register(id, form);
        }

        /// <summary>Activates every registered form that can still be activated.</summary>
        internal static void ActivateAll()
        {
            SysReport.Act.Activate();
        }
    }
}
