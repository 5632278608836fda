/*
 * Adds report preview, byte-to-table decryption and a per-unit info lookup to SysObject. Preview
 * hands a DataSet plus group, style and group-code values to SmReport under the SysReport name.
 * DecryptToTable runs bytes through SmEncrypt.Transform with a fixed key and a seed-derived index,
 * decodes the result as UTF-8, reads it as table XML and passes it to DecodeTable. GetInfoByUnit
 * runs a stored procedure only when GetLicState returns 1.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.NetworkInformation;
using System.Web.Services.Protocols;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;



using System.Data.Common;
using System.Security.Claims;
using SysLib.Properties;
using SysLib;

namespace SysLib
{
    public partial class SysObject : MarshalByRefObject, IDisposable 
    {
        public void Preview(DataSet ds, string ReportGroupName, int KindStyleReport, string nhom_bc)
        {
            var reportArgs = SmReport.Args();
            reportArgs.DataSource = ds;
            reportArgs.SetValue("ReportGroupName", ReportGroupName);
            // The style number goes in as its decimal text, so 2 becomes "2".
            reportArgs.SetValue("StyleReport", KindStyleReport.ToString());
			reportArgs.SetValue("NhomBC", nhom_bc);
            SmReport.ShowReport("SysReport", reportArgs);
        }
        private static string GetReportKey()
        {
            return "SM.NET ERP";
        }
        private static int GetRotationIndex()
        {
            // For a non-negative seed the result runs 1 to 3; a seed of 7 gives 7 % 3 + 1 = 2.
            return SysObject.rotationSeed % 3 + 1;
        }
        internal static DataTable DecryptToTable(byte[] EncryptUrl)
        {
            byte[] bytes = null;
			var pass =  SmEncrypt.GetUtf8Bytes(GetReportKey());
            bytes = SmEncrypt.Transform(EncryptUrl, pass, GetRotationIndex(), 1);
            // A null from ParseXmlToTable is passed to DecodeTable as it is.
            DataTable _dsMenus = ParseXmlToTable(SmEncrypt.DecodeUtf8(bytes));
            DataTable dataTable = DecodeTable(_dsMenus);
            return dataTable;
        }
        private static DataTable ParseXmlToTable(string sXML)
        {
            StringReader stringReader = new StringReader(sXML);
            DataTable _dtReturn = new DataTable();
            try
            {
                _dtReturn.ReadXml(stringReader);
            }
            catch (Exception)
            {
                // Any read failure, including malformed XML, gives null instead of an exception.
                _dtReturn = null;
            }
            return _dtReturn;
        }
		
		public DataTable GetInfoByUnit(string ma_dvcs)
		{
			return QueryInfoByUnit(ma_dvcs);
		}
		
		private DataTable QueryInfoByUnit(string p_ma_dvcs)
		{
			// Unless the licence is held by unit, null is returned and no query runs.
			if (GetLicState() != 1) return null;
			SqlCommand query = SqlHelper.CreateSqlCommand("Sp_Get_Info_By_UnitCode");
			query.Parameters.Add(new SqlParameter("@ma_dvcs", SqlDbType.VarChar)).Value=p_ma_dvcs;
			var ds = ReadDataSetSilent(query,"GetInfoMenu",true);
			// A missing dataset or one with no tables gives null; beyond that, only the first
			// table is returned.
			if (ds == null || ds.Tables.Count == 0) return null;
			return ds.Tables[0];
		}
    }
	
	
}
