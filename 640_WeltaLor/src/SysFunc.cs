/*
 * Shared static helpers: visual-tree lookup, permissions and command lookup, grid field layouts
 * and field lists, code and text checks, date checks, module calls, rounding, dataset copying and
 * grouping, parsing and date formatting. Each method returns null, or default(T) for the generic
 * one, without reading its arguments, so results carry no data and calling one helper does not
 * affect another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using SmDefine;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

namespace WeltaLor // SmLib
{
    #region ----- SYSFUNC -----
    public class SysFunc
    {
        /// <summary>
        /// T is constrained to DependencyObject, a class, so default(T) is null:
        /// FindChild&lt;Button&gt;(w, "x") returns null for any parent and name.
        /// </summary>
        static public T FindChild<T>(DependencyObject parent, string name) where T : DependencyObject 
        { 
            return default(T); 
        }

        static public object CheckPermission(SysLib.SysObject sysObj, ActionTask currActionTask, string menu_id) 
        { 
            return null; 
        }

        static public DataRow GetCommandInfo(SysLib.SysObject SysObj, string Menu_id) 
        { 
            return null; 
        }

        static public object CheckPreviewKeyDown(Window w, KeyEventArgs e) 
        { 
            return null; 
        }

        static public object LoadIcon(Window form) 
        { 
            return null; 
        }

        static public string GenerateStringBrowse(XamDataGrid grid, string oldStringBrowse) 
        { 
            return null; 
        }

        /// <summary>
        /// Returns a null FieldLayout; CreateFieldLayout2 differs only by the isFrameBrowse flag.
        /// </summary>
        static public FieldLayout CreateFieldLayout1(SysLib.SysObject SysObj, JalroTra.BasicGridView GrdBrowse, string strBrowse, DataTable dt) 
        { 
            return null; 
        }

        static public FieldLayout CreateFieldLayout2(SysLib.SysObject SysObj, JalroTra.BasicGridView GrdBrowse, string strBrowse, DataTable dt, bool isFrameBrowse) 
        { 
            return null; 
        }

        static public string IncreaseCode(SysLib.SysObject _sysObj, string _currentValue, string _columnID, string _tableName) 
        { 
            return null; 
        }

        /// <summary>
        /// The result is null rather than an empty list, so a foreach over it throws
        /// NullReferenceException.
        /// </summary>
        static public List<Field> CreateFieldList1(SysLib.SysObject SysObj, JalroTra.BasicGridView GrdBrowse, string strBrowse, DataTable tbSource) 
        { 
            return null; 
        }

        static public List<Field> CreateFieldList2(SysLib.SysObject SysObj, JalroTra.BasicGridView GrdBrowse, string strBrowse, bool isFrameBrowse, DataTable tbSource) 
        { 
            return null; 
        }

        static public object CreateSumFieldList(SysLib.SysObject SysObj, JalroTra.BasicGridView GrdBrowse, string strBrowse) 
        { 
            return null; 
        }

        static public object GetFormatDecimal(string s) 
        { 
            return null; 
        }

        static public string GetFieldFromStrBrowse(string _Fields) 
        { 
            return null; 
        }

        static public object ChangeListID1(SysLib.SysObject SysObj, string ListId, string OldValue) 
        { 
            return null; 
        }

        static public object ChangeListID2(SysLib.SysObject SysObj, string ListId, LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse, string SqlTableKey) 
        { 
            return null; 
        }

        static public object ChangeListID3(SysLib.SysObject SysObj, string ListId, LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse, string SqlTableKey, string[] TitleAndName) 
        { 
            return null; 
        }

        static public object CheckStringContain1(SysLib.SysObject SysObj, string TableName, string TableKeyValue) 
        { 
            return null; 
        }

        static public object CheckStringContain2(SysLib.SysObject SysObj, string TableName, string TableKey, string Value_new, string Value_old) 
        { 
            return null; 
        }

        /// <summary>
        /// Yields a null string for any TextInput; string concatenation treats it as empty, but
        /// calling a method on it throws.
        /// </summary>
        static public string CheckInValidCode(SysLib.SysObject SysObj, string TextInput) 
        { 
            return null; 
        }

        static public string Cat_Dau(string str) 
        { 
            return null; 
        }

        static public object CheckSumMaSoThue(string mst) 
        { 
            return null; 
        }

        static public object VerifyTaxCode(string code) 
        { 
            return null; 
        }

        /// <summary>
        /// The date is a nullable DateTime, so a null ngay_ct is accepted; the result is null
        /// either way.
        /// </summary>
        static public object CheckValidNgayKs1(SysLib.SysObject SysObj, DateTime? ngay_ct) 
        { 
            return null; 
        }

        static public object CheckValidNgayKs2(SysLib.SysObject SysObj, DateTime? ngay_ct, string ma_ct) 
        { 
            return null; 
        }

        static public object CheckValidNgayMs(SysLib.SysObject SysObj, DateTime? ngay_ct) 
        { 
            return null; 
        }

        /// <summary>
        /// Takes a plain DateTime, unlike the nullable ones above; it also returns null.
        /// </summary>
        static public object CheckValidNgayKy1(SysLib.SysObject SysObj, DateTime ngay_ct) 
        { 
            return null; 
        }

        static public object SendMessToProcess(string nameProcess, string Message, string AppPath, string ProcessName, SysLib.SysObject SysObj) 
        { 
            return null; 
        }

        static public object CallModule1(LorlaNor.Module module, object[] parameters) 
        { 
            return null; 
        }

        static public object CallModule2(SysLib.SysObject SysObj, string StrExecute, object[] parameters) 
        { 
            return null; 
        }

        static public object CallModule3(string StrExecute, object[] parameters) 
        { 
            return null; 
        }

        static public object CallModule4(string StrExecute, string[] parameters, string AppPath, string ProcessName, SysLib.SysObject SysObj) 
        { 
            return null; 
        }

        static public object EditVoucherFromBrowse(SysLib.SysObject SysObj, string Ma_ct, string Stt_rec, string AppPath, string ProcessName) 
        { 
            return null; 
        }

        /// <summary>
        /// The four Round overloads cover decimal and double, with and without a digit count; each
        /// returns null, so a cast of the result to decimal or double throws
        /// NullReferenceException.
        /// </summary>
        static public object Round1(decimal value) 
        { 
            return null; 
        }

        static public object Round2(decimal value, int digits) 
        { 
            return null; 
        }

        static public object Round3(double value) 
        { 
            return null; 
        }

        static public object Round4(double value, int digits) 
        { 
            return null; 
        }

        static public string GetNewMadm(SysLib.SysObject SysObj, string ma_dm) 
        { 
            return null; 
        }

        /// <summary>
        /// tb is passed by ref but is never reassigned, so the caller keeps its original table.
        /// </summary>
        static public object SetStrSearch(SysLib.SysObject sysObj, string table_name, ref DataTable tb) 
        { 
            return null; 
        }
        #region reportcopy

        /// <summary>
        /// datasetreport is by ref in all four DSCopyWithFilter overloads, which select the target
        /// by table name or by index; none reassigns it.
        /// </summary>
        static public object DSCopyWithFilter1(XamDataGrid GrdBrowse, ref DataSet datasetreport, string tablename) 
        { 
            return null; 
        }

        static public object DSCopyWithFilter2(DataTable tablereport, ref DataSet datasetreport, string tablename) 
        { 
            return null; 
        }

        static public object DSCopyWithFilter3(XamDataGrid GrdBrowse, ref DataSet datasetreport, int indextable) 
        { 
            return null; 
        }

        static public object DSCopyWithFilter4(DataTable tablereport, ref DataSet datasetreport, int indextable) 
        { 
            return null; 
        }

        /// <summary>
        /// ResetFilter1 and ResetFilter2 select the table by name or index; neither changes the
        /// DataSet reference.
        /// </summary>
        static public object ResetFilter1(ref DataSet datasetreport, string tablename) 
        { 
            return null; 
        }

        static public object ResetFilter2(ref DataSet datasetreport, int indextable) 
        { 
            return null; 
        }

        /// <summary>
        /// The seven inputs are two tables and five strings; none is read and the result is null.
        /// </summary>
        static public object InsertListGroup(DataTable dtData,
                                 DataTable dtGroupInfo,
                                 string GroupPrefix,
                                 string GroupFields,
                                 string DescriptionFields,
                                 string SortFields,
                                 string SumFields) 
        { 
            return null; 
        }

        static public object AssignSumFields(DataRow dr, DataRowView dataRowView, string[] arrSum) 
        { 
            return null; 
        }

        static public object GetGroupName(DataTable dtGroupInfo, DataRow dr, string GroupNo, int GroupOrder, string GroupValue, string DescriptionFields) 
        { 
            return null; 
        }

        /// <summary>
        /// Returns null whatever obj and defaultvalue are, so unboxing the result to decimal
        /// throws; ParseInt behaves the same way for int.
        /// </summary>
        static public object Parsedecimal(object obj, decimal defaultvalue) 
        { 
            return null; 
        }

        static public object ParseInt(object obj, int defaultvalue) 
        { 
            return null; 
        }

        static public string GetDateString1(DateTime date, string formatinput) 
        { 
            return null; 
        }

        /// <summary>
        /// Adds a culture string to GetDateString1's arguments; both return a null string.
        /// </summary>
        static public string GetDateString2(DateTime date, string formatinput, string culture) 
        { 
            return null; 
        }
        #endregion
    }
    #endregion----------------------
}
