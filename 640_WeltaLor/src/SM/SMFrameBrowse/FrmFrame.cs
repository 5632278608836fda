/*
 * Static counterparts for a LorlaNor.SM.SMFrameBrowse.FrmFrame window, whose constructor hook
 * receives a table name, a field list and a column order: three timer ticks, mouse-wheel, key,
 * cell, scroll, selection, size, filter and edit handlers, data reload and refresh, a full-data
 * getter and export. Every method returns null, so the timers and handlers exchange no state
 * through these calls.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;

namespace WeltaLor.SM.SMFrameBrowse  // SM.SMFrameBrowse
{
    #region ----- FRMFRAME -----
    public class FrmFrame
    {
        static public object FrmFrameConstructor(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, SysLib.SysObject curSysObj, string curSqlTable, string curSqlFields, string curSqlColumnOrder) 
        { 
            return null; 
        }

        static public object Window_Loaded(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, System.Windows.RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object Form_Unloaded(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, System.Windows.RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object disTimer_Tick(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, EventArgs e) 
        { 
            return null; 
        }

        static public object timer_Tick(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, EventArgs e) 
        { 
            return null; 
        }

        static public object GrdBrowse_PreviewMouseWheel(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, MouseWheelEventArgs e) 
        { 
            return null; 
        }

        static public object Form_PreviewKeyDown(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, System.Windows.Input.KeyEventArgs e) 
        { 
            return null; 
        }

        static public object GrdBrowse_CellChanged(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, CellChangedEventArgs e) 
        { 
            return null; 
        }

        static public object timerScroll_Tick(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, EventArgs e) 
        { 
            return null; 
        }

        /// <summary>
        /// Receives the old and new double values of a range control, but neither is read.
        /// </summary>
        static public object Scr_ValueChanged(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, RoutedPropertyChangedEventArgs<double> e) 
        { 
            return null; 
        }

        /// <summary>
        /// Yields a null BindingManagerBase for any DataView.
        /// </summary>
        static public BindingManagerBase BindingContext(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, DataView dv) 
        { 
            return null; 
        }

        static public object RefreshData(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame) 
        { 
            return null; 
        }

        static public object ReloadData1(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame) 
        { 
            return null; 
        }

        /// <summary>
        /// Overload of ReloadData1 with a DataRow argument; both return null.
        /// </summary>
        static public object ReloadData2(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, DataRow NewRow) 
        { 
            return null; 
        }

        static public object GrdBrowse_SelectedItemsChanged(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, SelectedItemsChangedEventArgs e) 
        { 
            return null; 
        }

        static public object Form_SizeChanged(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, SizeChangedEventArgs e) 
        { 
            return null; 
        }

        static public object GrdBrowse_RecordFilterChanged(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, RecordFilterChangedEventArgs e) 
        { 
            return null; 
        }

        /// <summary>
        /// Does not set e.Cancel, so editing is not prevented from here.
        /// </summary>
        static public object GrdBrowse_EditModeStarting(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, object sender, EditModeStartingEventArgs e) 
        { 
            return null; 
        }

        /// <summary>
        /// Returns a null DataTable, so Rows cannot be read from the result without a null check.
        /// </summary>
        static public DataTable GetAllData(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame) 
        { 
            return null; 
        }

        static public object ExportToExcel1(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame) 
        { 
            return null; 
        }

        static public object ExportToExcel2(LorlaNor.SM.SMFrameBrowse.FrmFrame frmFrame, bool isShowAll) 
        { 
            return null; 
        }
    }
    #endregion-----------------------
}
