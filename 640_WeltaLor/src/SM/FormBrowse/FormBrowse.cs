/*
 * Static counterparts for a LorlaNor.SM.FormBrowse.FormBrowse window: three constructor hooks,
 * load and unload handlers, key and mouse handlers, row colouring, showing, initialising,
 * summaries and export. Numbered suffixes separate overloads that differ only in parameters, such
 * as an added Color or filter array. Every method returns null and reads none of its arguments, so
 * no state is shared through them and their order does not matter.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Media;

namespace WeltaLor.SM.FormBrowse  //SM.FormBrowse
{
    #region ----- FORMBROWSE -----
    public class FormBrowse
    {
        static public object FormBrowseConstructor1(LorlaNor.SM.FormBrowse.FormBrowse frm) 
        { 
            return null; 
        }

        /// <summary>
        /// Unlike FormBrowseConstructor3, this overload also receives a DataView; both return null.
        /// </summary>
        static public object FormBrowseConstructor2(LorlaNor.SM.FormBrowse.FormBrowse frm, SysLib.SysObject SysObj, DataView dv, string strBrowse) 
        { 
            return null; 
        }

        static public object FormBrowseConstructor3(LorlaNor.SM.FormBrowse.FormBrowse frm, SysLib.SysObject SysObj, string strBrowse) 
        { 
            return null; 
        }

        static public object frmBrw_Loaded(LorlaNor.SM.FormBrowse.FormBrowse frm, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object frmBrw_Unloaded(LorlaNor.SM.FormBrowse.FormBrowse frm, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object UpdateVisibleMaNt0(LorlaNor.SM.FormBrowse.FormBrowse frm) 
        { 
            return null; 
        }

        static public object GrdBrowse_MouseDoubleClick(LorlaNor.SM.FormBrowse.FormBrowse frm, object sender, MouseButtonEventArgs e) 
        { 
            return null; 
        }

        static public object SetRowColorByTag_1(LorlaNor.SM.FormBrowse.FormBrowse frm, string ColumnTag, string ArrValue) 
        { 
            return null; 
        }

        /// <summary>
        /// Same as SetRowColorByTag_1 except for the extra Color argument; the result is null
        /// either way.
        /// </summary>
        static public object SetRowColorByTag_2(LorlaNor.SM.FormBrowse.FormBrowse frm, string ColumnTag, string ArrValue, Color color) 
        { 
            return null; 
        }

        static public object SetRowColorByTag2_1(LorlaNor.SM.FormBrowse.FormBrowse frm, string ColumnTag, string ArrValue) 
        { 
            return null; 
        }

        static public object SetRowColorByTag2_2(LorlaNor.SM.FormBrowse.FormBrowse frm, string ColumnTag, string ArrValue, Color color) 
        { 
            return null; 
        }

        static public object RemoveSetRowColor(LorlaNor.SM.FormBrowse.FormBrowse frm) 
        { 
            return null; 
        }

        static public object frmBrw_PreviewKeyDown(LorlaNor.SM.FormBrowse.FormBrowse frm, object sender, KeyEventArgs e) 
        { 
            return null; 
        }

        static public object ShowDialog(LorlaNor.SM.FormBrowse.FormBrowse frm) 
        { 
            return null; 
        }

        static public object Show(LorlaNor.SM.FormBrowse.FormBrowse frm) 
        { 
            return null; 
        }

        static public object InitFormBrowse1(LorlaNor.SM.FormBrowse.FormBrowse frm) 
        { 
            return null; 
        }

        /// <summary>
        /// oForm and SysObj are passed by ref, so the method could replace the caller's variables,
        /// but this body assigns neither, so both are unchanged after the call.
        /// </summary>
        static public object InitFormBrowse2(LorlaNor.SM.FormBrowse.FormBrowse frm, ref LorlaNor.SM.SMFormBrowse.FrmBrowse oForm, ref SysLib.SysObject SysObj, string strBrowse, DataTable dt) 
        { 
            return null; 
        }

        static public object UpdateSumaryFields(LorlaNor.SM.FormBrowse.FormBrowse frm) 
        { 
            return null; 
        }

        static public object Form_KeyDown(LorlaNor.SM.FormBrowse.FormBrowse frm, object sender, KeyEventArgs e) 
        { 
            return null; 
        }

        static public object GrdBrowse_KeyUp(LorlaNor.SM.FormBrowse.FormBrowse frm, object sender, KeyEventArgs e) 
        { 
            return null; 
        }

        static public object ExportToExcel1(LorlaNor.SM.FormBrowse.FormBrowse frm) 
        { 
            return null; 
        }

        static public object ExportToExcel2(LorlaNor.SM.FormBrowse.FormBrowse frm, bool isShowAll) 
        { 
            return null; 
        }

        static public object AddTotalSummary1(LorlaNor.SM.FormBrowse.FormBrowse frm, string[] fieldNames, string stringFormat, Infragistics.Windows.DataPresenter.SummaryCalculator kindSum) 
        { 
            return null; 
        }

        /// <summary>
        /// Differs from AddTotalSummary1 only by the filter array; both return null.
        /// </summary>
        static public object AddTotalSummary2(LorlaNor.SM.FormBrowse.FormBrowse frm, string[] fieldNames, string stringFormat, string[] filter, Infragistics.Windows.DataPresenter.SummaryCalculator kindSum) 
        { 
            return null; 
        }

        static public object AddValueSummary(LorlaNor.SM.FormBrowse.FormBrowse frm, string[] fieldNames, string[] value) 
        { 
            return null; 
        }
    }
    #endregion--------------------------
}
