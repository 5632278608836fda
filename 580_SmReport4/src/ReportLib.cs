using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using DalnoLio;
using Sql = DalnoLio.Sql;
using DevExpress.XtraReports.UI;
using SysLib;

namespace SmReport4
{
    /// <summary>
    /// Report helpers of the v4 report window (written from its callers; the members are the v4
    /// twins of those of SmReport.ReportLib, 662_SmReport, on DalnoLio.Sql): the id of a
    /// subreport's template, the template layout kept in dmbc (rpt_data) and the translation of a
    /// layout's captions for its English copy.
    /// </summary>
    public static class ReportLib
    {
        /// <summary>
        /// The dmbc id of the template named report in the same currency (mau) and language (lan)
        /// as the template parentID; "" when there is none. report is matched with LIKE.
        /// </summary>
        public static string GetID(string parentID, string report)
        {
            SqlCommand SQLCommand = new SqlCommand("SELECT a.id FROM dmbc a JOIN dmbc b ON a.mau=b.mau AND a.lan=b.lan WHERE b.id = @id AND a.report LIKE @report");
            SQLCommand.Parameters.Add("@id", SqlDbType.Int).Value = (object)parentID;
            SQLCommand.Parameters.Add("@report", SqlDbType.Char).Value = (object)report;
            object obj = Sql.ExcuteScalar(SQLCommand);
            return obj != null ? obj.ToString() : string.Empty;
        }

        public static string GetID(SysObject sysObj, string parentID, string report)
        {
            return GetID(parentID, report);
        }

        public static void GetTemplateBC(SysObject sysObj, string id, string pathFile)
        {
            GetTemplateBC(id, pathFile);
        }

        /// <summary>MD5 of a file as 32 lowercase hex digits, the form dmbc.hash_code holds.</summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            byte[] hash;
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (MD5 md5 = MD5.Create())
                hash = md5.ComputeHash(fileStream);
            StringBuilder stringBuilder = new StringBuilder();
            for (int index = 0; index < hash.Length; ++index)
                stringBuilder.Append(hash[index].ToString("x2"));
            return stringBuilder.ToString();
        }

        /// <summary>Creates a folder and its missing parents.</summary>
        public static void CreateDirectory(DirectoryInfo dirInfo)
        {
            if (dirInfo.Parent != null)
                CreateDirectory(dirInfo.Parent);
            if (!dirInfo.Exists)
                dirInfo.Create();
        }

        /// <summary>
        /// Writes the layout kept in dmbc (rpt_data) for template id to pathFile, unless the file
        /// there already has the kept hash. Nothing is done unless exactly one kept layout exists.
        /// </summary>
        public static void GetTemplateBC(string id, string pathFile)
        {
            try
            {
                SqlCommand SQLCommand = new SqlCommand("select hash_code from dmbc where id like @id AND rpt_data IS NOT NULL");
                SQLCommand.Parameters.Add("@id", SqlDbType.Int).Value = (object)id;
                DataTable table1 = Sql.ExcuteReader(SQLCommand).Tables[0];
                if (table1.Rows.Count != 1)
                    return;
                DataRow dataRow = table1.Rows[0];
                if (!File.Exists(pathFile))
                    CreateDirectory(new DirectoryInfo(Path.GetDirectoryName(pathFile)));
                if (File.Exists(pathFile))
                {
                    File.SetAttributes(pathFile, FileAttributes.Normal);
                    if (dataRow["hash_code"].ToString().Equals(GetMD5HashFromFile(pathFile)))
                        return;
                }
                SQLCommand = new SqlCommand("select rpt_data from dmbc where id like @id");
                SQLCommand.Parameters.Add("@id", SqlDbType.Int).Value = (object)id;
                byte[] buffer = (byte[])Sql.ExcuteReader(SQLCommand).Tables[0].Rows[0]["rpt_data"];
                File.WriteAllBytes(pathFile, buffer);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Turns a layout into its bilingual form. It translates quoted literals in calculated
        /// fields and control captions through the caption table, logs untranslated captions to the
        /// first export table, and switches name bindings to their "2" columns.
        /// </summary>
        public static void SetControlsTranslate(
          object parent_control,
          DataSet dsExport,
          string filename,
          DataTable dsLANG,
          string languagePair,
          Encoding encoding)
        {
            // Only a plain XtraReport, matched by its full type name, has its calculated fields
            // translated.
            if (parent_control.GetType().FullName.Equals("DevExpress.XtraReports.UI.XtraReport"))
            {
                XtraReport xrReport = parent_control as XtraReport;
                foreach (CalculatedField calculatedField in xrReport.CalculatedFields)
                {
                    string strExpress = calculatedField.Expression;
                    if (strExpress.Contains("'"))
                    {
                        string[] arrExpressTrans = strExpress.Split('\'');
                        // Splitting on the quote character alternates segments outside and inside
                        // quotes. The quoted literals sit at the odd indexes, also when the
                        // expression starts with a quote, so only they are looked up.
                        for (int i = 1; i < arrExpressTrans.Length; i += 2)
                        {
                            string strImportKey = string.Empty;
                            string exportKey = string.Empty;
                            // Here the comparison is case-insensitive on both sides. This differs
                            // from the control-text lookup below, which only upper-cases the
                            // control text.
                            EnumerableRowCollection<DataRow> source1 = (EnumerableRowCollection<DataRow>)dsLANG.AsEnumerable().Where<DataRow>((Func<DataRow, bool>)(c => c.Field<string>("caption").ToLower().Trim() == arrExpressTrans[i].ToLower().Trim()));
                            if (source1.Count<DataRow>() > 0)
                                exportKey = !(arrExpressTrans[i] == arrExpressTrans[i].ToUpper()) ? source1.First<DataRow>()["ecaption"].ToString() : source1.First<DataRow>()["ecaption"].ToString().ToUpper();
                            else
                                dsExport.Tables[0].Rows.Add((object[])new string[3]
                                {
                  arrExpressTrans[i],
                  arrExpressTrans[i],
                  arrExpressTrans[i]
                                });
                            // strImportKey is never assigned in this method. A lookup miss
                            // therefore always leaves the original text in place.
                            arrExpressTrans[i] = !string.IsNullOrEmpty(exportKey) ? exportKey : (!string.IsNullOrEmpty(strImportKey) ? strImportKey : arrExpressTrans[i]);
                        }
                        calculatedField.Expression = string.Join("'", arrExpressTrans);
                    }
                }
            }
            foreach (XRControl control1 in ((XRControl)parent_control).Controls)
            {
                if (control1.Controls.Count > 0)
                    ReportLib.SetControlsTranslate((object)control1, dsExport, filename, dsLANG, languagePair, encoding);
                if (control1.GetType().Equals(typeof(XRLabel)) || control1.GetType().Equals(typeof(XRTableCell)) || control1.GetType().Equals(typeof(XRCheckBox)))
                {
                    // Renaming to the "2" variants makes the later font/company pass fill these
                    // controls with the second company name, second address and English page
                    // numbering. Renamed controls skip translation and binding changes.
                    if (control1.Name == "lblten_cty")
                        control1.Name = "lblten_cty2";
                    else if (control1.Name == "lbldia_chi")
                        control1.Name = "lbldia_chi2";
                    else if (control1.Name == "lblpageinfo")
                        control1.Name = "lblpageinfo2";
                    else
                    {
                        // Empty texts and designer default texts containing "label" or "tablecell"
                        // are not translated and are not logged.
                        if (!string.IsNullOrEmpty(control1.Text.Trim()) && !control1.Text.ToLower().Contains("label") && !control1.Text.ToLower().Contains("tablecell"))
                        {
                            string strImportKey = string.Empty;
                            string exportKey = string.Empty;
                            // The stored caption is compared, after trimming, with the control
                            // text upper-cased. A caption only matches if it is stored in
                            // capitals.
                            EnumerableRowCollection<DataRow> source1 = (EnumerableRowCollection<DataRow>)dsLANG.AsEnumerable().Where<DataRow>((Func<DataRow, bool>)(c => c.Field<string>("caption").Trim() == control1.Text.ToUpper().Trim()));
                            if (source1.Count<DataRow>() > 0)
                                exportKey = !(control1.Text == control1.Text.ToUpper()) ? source1.First<DataRow>()["ecaption"].ToString() : source1.First<DataRow>()["ecaption"].ToString().ToUpper();
                            else
                                dsExport.Tables[0].Rows.Add((object[])new string[3]
                                {
                  control1.Text.Trim(),
                  control1.Text.Trim(),
                  strImportKey
                                });
                            control1.Text = !string.IsNullOrEmpty(exportKey) ? exportKey : (!string.IsNullOrEmpty(strImportKey) ? strImportKey : control1.Text.Trim());
                        }
                        XRBinding[] xrBindingArray = new XRBinding[control1.DataBindings.Count];
                        for (int index = 0; index < control1.DataBindings.Count; ++index)
                        {
                            XRBinding dataBinding = control1.DataBindings[index];
                            string str4 = dataBinding.DataMember;
                            if (dataBinding.PropertyName.Equals("Text"))
                            {
                                // Fields whose last part starts with "TEN" are rebound to the same
                                // member with "2" appended. For example "ct.ten_vt" becomes
                                // "ct.ten_vt2", so the data source must supply that column.
                                string str5 = dataBinding.DataMember.Split('.')[dataBinding.DataMember.Split('.').Length - 1];
                                if (str5.ToUpper().StartsWith("TEN"))
                                    str4 = dataBinding.DataMember.Trim() + "2";
                            }
                            // A new binding is built with the same property, data source and
                            // format, because only the data member changes.
                            XRBinding xrBinding = new XRBinding(dataBinding.PropertyName, dataBinding.DataSource, str4, dataBinding.FormatString);
                            xrBindingArray[index] = xrBinding;
                        }
                        // All bindings are cleared and re-added from the copies in their original
                        // order. Non-Text bindings come through unchanged.
                        control1.DataBindings.Clear();
                        control1.DataBindings.AddRange(xrBindingArray);
                    }
                }
            }
        }
    }
}
