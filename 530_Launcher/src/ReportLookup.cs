/*
 * Checks that the company code and name passed in at creation match values read from controls of a
 * report loaded at run time, and exposes the outcome through GetValue. Create accepts only arrays
 * of at least two entries, holding the code and then the name. GetCompanyData builds control keys
 * and a report file name by decrypting concatenated resource strings. It loads the report through
 * LoadReport, which hands a blank XtraReport to a method invoked from a separately named assembly,
 * then searches the control tree with FindControl. ValidateLogin compares each non-empty report
 * value with the matching array entry and maps the result to 0, -1 or 1.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Data;

using JalroTra;

using System.IO;

using SmDefine;

using SmErrorLib;

using System.Windows.Threading;

using DevExpress.XtraReports;
using DevExpress.XtraReports.UI;
using Sm;

namespace Launcher
{
    class ReportLookup : IValueProvider, IComparable
    {
        #region Constructor

        /// <summary>
        /// Holds the caller's array; index 0 is compared with the company code and index 1 with the
        /// company name.
        /// </summary>
        private string[] _data = null;

        /// <summary>
        /// Private, so instances come only from Create, which enforces the two-entry minimum.
        /// </summary>
        private ReportLookup()
        {
        }

        /// <summary>
        /// Static resource values shared by the key, file-name and assembly-name construction, read
        /// once when the type initialises.
        /// </summary>
        static readonly string _ControlKey = StringResources.GetString(22425);
        static readonly string _ReportFile = StringResources.GetString(22442);
        static readonly string _AssemblyPrefix = StringResources.GetString(22557);
        static readonly string _AssemblyPart = StringResources.GetString(22564);
        static readonly string _MethodName = StringResources.GetString(22611);
        static readonly string _Language = StringResources.GetString(1268);

        internal static ReportLookup Create(string[] data)
        {
            // Returns null rather than an instance for null or short input, so callers must check
            // the result before calling GetValue.
            if (data == null) return null;
            if (data.Length < 2) return null;

            var d = new ReportLookup();

            d._data = data;

            return d;
        }

        #endregion

        #region Private Method
        /// <summary>
        /// Returns 0 when both values match or there is nothing to compare, -1 on a mismatch or
        /// missing data, and 1 on any exception. An empty report value skips its check, so a
        /// missing report file yields 0. For example, with report code "X1" and data[0] " x1 ", the
        /// trimmed upper-case "X1" matches and the check passes.
        /// </summary>
        private int ValidateLogin()
        {
            try
            {
                if (_data == null) return -1;
                // Same bounds as Create; they keep the reads of _data[0] and _data[1] below in
                // range.
                if (_data.Length < 2) return -1;

                string[] _temp;

                string sCompanyCode, sCompanyName;

                _temp = GetCompanyData();
                sCompanyCode = _temp[0];
                sCompanyName = _temp[1];

                if (!string.IsNullOrEmpty(sCompanyCode) && _data[0].Trim().ToUpper() != sCompanyCode.Replace(StringResources.GetString(22049), "")) return -1;
                if (!string.IsNullOrEmpty(sCompanyName) && _data[1].Trim().ToUpper() != sCompanyName.Replace(StringResources.GetString(22049), "")) return -1;

                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// company data
        /// </summary>
        /// <returns></returns>
        private string[] GetCompanyData()
        {
            string sCompanyCode = "";
            string sCompanyName = "";

            // Any failure in decryption, loading or search is swallowed, and whatever values were
            // set so far, possibly empty strings, are returned.
            try
            {
                string codeKey = DataCipher.Decrypt(string.Concat(StringResources.GetString(22052), _ControlKey, StringResources.GetString(22083), StringResources.GetString(22098)));
                string nameKey = DataCipher.Decrypt(string.Concat(StringResources.GetString(22052), _ControlKey, StringResources.GetString(22113), StringResources.GetString(22128)));
                string reportFile = DataCipher.Decrypt(string.Concat(StringResources.GetString(22143), _ReportFile));
                string reportPath = System.IO.Path.Combine(StartupApplication.ApplicationFolder, reportFile);

                // A missing file yields two empty strings, which ValidateLogin treats as nothing
                // to check.
                if (!System.IO.File.Exists(reportPath))
                    return new string[] { sCompanyCode, sCompanyName };

                DevExpress.XtraReports.UI.XRControl report = LoadReport(reportPath);

                DevExpress.XtraReports.UI.XRControl v =
                       FindControl<DevExpress.XtraReports.UI.XRControl>(report, codeKey);

                DevExpress.XtraReports.UI.XRControl v1 =
                       FindControl<DevExpress.XtraReports.UI.XRControl>(report, nameKey);

                // Report text is trimmed and upper-cased here; ValidateLogin upper-cases the array
                // side, so the comparison ignores case.
                if (v != null)
                    sCompanyCode = v.Text
                                   .Trim().ToUpper();

                if (v1 != null)
                    sCompanyName = v1.Text
                                   .Trim().ToUpper();
            }
            catch (Exception)
            {
            }

            return new string[] { sCompanyCode, sCompanyName };
        }

        private static DevExpress.XtraReports.UI.XRControl LoadReport(string reportFile)
        {
            DevExpress.XtraReports.UI.XtraReport report = new DevExpress.XtraReports.UI.XtraReport();

            try
            {
                // Takes the three characters that end one before the last character of the
                // report-file resource; for "abcdefgh" this is "efg". A value shorter than four
                // characters throws, and the catch below swallows it.
                string suffix = _ReportFile.Substring(_ReportFile.Length - 4, 3);

                string assemblyFile = DataCipher.Decrypt(string.Concat(StringResources.GetString(22254), _AssemblyPrefix, _AssemblyPart, suffix));
                string typeName = DataCipher.Decrypt(string.Concat(StringResources.GetString(22287), _AssemblyPrefix, _AssemblyPart, suffix));
                string methodName = DataCipher.Decrypt(string.Concat(StringResources.GetString(22352), _AssemblyPrefix, _MethodName));

                assemblyFile = System.IO.Path.Combine(StartupApplication.ApplicationFolder, assemblyFile);

                report.Name = reportFile;

                // The blank report is passed as the first argument, and LoadReport returns this
                // same object, so it gains controls only if the invoked method adds them to the
                // passed instance.
                object[] args = new object[] { report, "", StartupBase.SysObj, "", reportFile, null, true, _Language };

                StartupApplication.InvokeAssemblyMethod(assemblyFile, typeName, methodName, args);
            }
            catch (Exception)
            {
            }

            // Returned even after a failure, possibly with no controls, in which case FindControl
            // finds nothing.
            return report;
        }

        /// <summary>
        /// Depth-first search that returns the first control whose trimmed, upper-cased Name or Tag
        /// equals key. Key itself is not upper-cased, so a key containing lower-case letters never
        /// matches.
        /// </summary>
        private T FindControl<T>(T parent, string key) where T : DevExpress.XtraReports.UI.XRControl
        {
            if (parent == null) return default(T);

            foreach (T control in parent.Controls)
            {
                if (control == null) continue;

                if (control.Name.Trim().ToUpper() == key) return control;

                if (control.Tag != null && control.Tag.ToString().Trim().ToUpper() == key) return control;

                T found = FindControl<T>(control, key);
                if (found != null) return found;
            }

            return default(T);
        }

        #endregion



        #region IComparable Members

        /// <summary>
        /// Always 0, so every instance compares as equal to anything.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return 0;
        }

        #endregion


        /// <summary>
        /// Runs the full report load and comparison on every call; nothing is cached between calls.
        /// </summary>
        public int GetValue()
        {
            return ValidateLogin();
        }
    }
}
