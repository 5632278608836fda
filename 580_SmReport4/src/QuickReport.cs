using System.Data;

namespace SmReport4
{
    /// <summary>
    /// The quick report seen from the v4 report window (written from its callers; no copy of it is
    /// in the tree). The grids register themselves with SmReport.QuickReport (LorlaNor, the v4
    /// modules' SmLib4 browse helper does it), so this class works on that same register and the
    /// same Properties ("Title", "Dkloc", "SubTitle"...).
    /// </summary>
    public class QuickReport
    {
        public static SmReport.Report Properties
        {
            get { return SmReport.QuickReport.Properties; }
        }

        /// <summary>True when a grid registered a quick report.</summary>
        public static bool IsExist()
        {
            return SmReport.QuickReport.IsExist();
        }

        /// <summary>Writes the quick-report layout file when filename is the quick report's.</summary>
        public static void GenReport(string filename)
        {
            SmReport.QuickReport.GenReport(filename);
        }

        /// <summary>
        /// The data of the quick report (tbInfo and the grid's rows) when filename is the quick
        /// report's, else ds. The title of the template row is the one the grid registered
        /// (AddQuickReport writes it into dmbc's rows), so the quick report's own header is used.
        /// </summary>
        public static DataSet SwitchDataSet(string filename, DataSet ds, string title)
        {
            return SmReport.QuickReport.SwitchDataSet(filename, ds);
        }

        /// <summary>Adds the quick report's template rows to the template table when one is registered.</summary>
        public static void AddQuickReport(DataTable dt)
        {
            SmReport.QuickReport.AddQuickReport(dt);
        }
    }
}
