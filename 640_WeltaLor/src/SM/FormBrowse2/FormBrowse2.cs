/*
 * Static counterparts for a LorlaNor.SM.FormBrowse2.FormBrowse2 window whose constructor hook
 * receives two DataViews, two browse strings and a key field name. The remaining methods mirror
 * FormBrowse's handlers and helpers, plus record-activation, selection and filter-change handlers
 * and two active-record setters. All of them return null without reading the window, so nothing
 * they do depends on call order.
 */
using System.Data;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

namespace WeltaLor.SM.FormBrowse2  //SM.FormBrowse2
{
    #region ----- FORMBROWSE2 -----
    public class FormBrowse2
    {
        /// <summary>
        /// dv and dvCt, with strBrowse and strBrowseCt, come in as pairs, but the body uses none of
        /// them.
        /// </summary>
        static public object FormBrowse2Constructor(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, SysLib.SysObject SysObj, DataView dv, DataView dvCt, string strBrowse, string strBrowseCt, string sFieldKey) 
        { 
            return null; 
        }

        static public object GrdBrowse_RecordFilterChanged(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, object sender, RecordFilterChangedEventArgs e) 
        { 
            return null; 
        }

        static public object GrdBrowse_RecordActivated(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, object sender, RecordActivatedEventArgs e) 
        { 
            return null; 
        }

        static public object GrdBrowse_SelectedItemsChanged(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, object sender, SelectedItemsChangedEventArgs e) 
        { 
            return null; 
        }

        static public object frmBrw_Loaded(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object UpdateSumaryFields(LorlaNor.SM.FormBrowse2.FormBrowse2 frm) 
        { 
            return null; 
        }

        static public object GrdBrowse_MouseDoubleClick(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, object sender, System.Windows.Input.MouseButtonEventArgs e) 
        { 
            return null; 
        }

        static public object SetActiveRecord(LorlaNor.SM.FormBrowse2.FormBrowse2 frm) 
        { 
            return null; 
        }

        static public object SetActiveRecordCt(LorlaNor.SM.FormBrowse2.FormBrowse2 frm) 
        { 
            return null; 
        }

        static public object frmBrw_PreviewKeyDown(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, object sender, System.Windows.Input.KeyEventArgs e) 
        { 
            return null; 
        }

        static public object ShowDialog(LorlaNor.SM.FormBrowse2.FormBrowse2 frm) 
        { 
            return null; 
        }

        static public object Show(LorlaNor.SM.FormBrowse2.FormBrowse2 frm) 
        { 
            return null; 
        }

        /// <summary>
        /// The ref parameters let the callee reassign the caller's oForm and SysObj; this body
        /// assigns neither.
        /// </summary>
        static public object InitFormBrowse(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, ref LorlaNor.SM.SMFormBrowse2.FrmBrowse2 oForm, ref SysLib.SysObject SysObj, DataView dt, DataView dtCt, string strBrowse, string strBrowseCt, string sFieldsKey) 
        { 
            return null; 
        }

        static public object UpdateVisibleMaNt0(LorlaNor.SM.FormBrowse2.FormBrowse2 frm) 
        { 
            return null; 
        }

        static public object Form_KeyDown(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, object sender, System.Windows.Input.KeyEventArgs e) 
        { 
            return null; 
        }

        static public object GrdBrowse_KeyUp(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, object sender, System.Windows.Input.KeyEventArgs e) 
        { 
            return null; 
        }

        static public object ExportToExcel1(LorlaNor.SM.FormBrowse2.FormBrowse2 frm) 
        { 
            return null; 
        }

        static public object ExportToExcel2(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, bool isShowAll) 
        { 
            return null; 
        }

        static public object AddTotalSummary1(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, string[] fieldNames, string stringFormat, SummaryCalculator kindSum) 
        { 
            return null; 
        }

        static public object AddTotalSummary2(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, string[] fieldNames, string stringFormat, string[] filter, SummaryCalculator kindSum) 
        { 
            return null; 
        }

        static public object AddValueSummary(LorlaNor.SM.FormBrowse2.FormBrowse2 frm, string[] fieldNames, string[] value) 
        { 
            return null; 
        }
    }
    #endregion------------------------------
}
