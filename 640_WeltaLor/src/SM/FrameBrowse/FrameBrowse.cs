/*
 * Static counterparts for a LorlaNor.SM.FrameBrowse.FrameBrowse: a constructor hook taking a SQL
 * table name, load, F3, F4, key and closing handlers, initialisation and a row check. Each returns
 * null and keeps no state between calls.
 */
using System;

namespace WeltaLor.SM.FrameBrowse  //SM.FrameBrowse
{
    #region ----- FRAMEBROWSE -----
    public class FrameBrowse
    {
        static public object FrameBrowseConstructor(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, SysLib.SysObject SysObj, string SqlTable) 
        { 
            return null; 
        }

        static public object frmBrw_Loaded(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, object sender, System.Windows.RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object FrameBrowse_F3(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, object sender, EventArgs e) 
        { 
            return null; 
        }

        static public object FrameBrowse_F4(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, object sender, EventArgs e) 
        { 
            return null; 
        }

        static public object ShowDialog(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw) 
        { 
            return null; 
        }

        /// <summary>
        /// oForm and SysObj arrive by ref, yet neither is reassigned, so the caller's references
        /// stay as they were.
        /// </summary>
        static public object InitFrameBrowse(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, ref LorlaNor.SM.SMFrameBrowse.FrmFrame oForm, ref SysLib.SysObject SysObj, string strBrowse, System.Data.DataTable dt) 
        { 
            return null; 
        }

        static public object GrdBrowse_PreviewKeyDown(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, object sender, System.Windows.Input.KeyEventArgs e) 
        { 
            return null; 
        }

        static public object GrdBrowse_KeyDown(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, object sender, System.Windows.Input.KeyEventArgs e) 
        { 
            return null; 
        }

        /// <summary>
        /// Returns null for every row; unboxing the result with a cast to bool throws
        /// NullReferenceException.
        /// </summary>
        static public object CheckExistsdm(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, System.Data.DataRow NewRow) 
        { 
            return null; 
        }

        /// <summary>
        /// Leaves e.Cancel untouched, so the closing goes ahead as far as this handler is
        /// concerned.
        /// </summary>
        static public object oForm_Closing(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, object sender, System.ComponentModel.CancelEventArgs e) 
        { 
            return null; 
        }

        static public object GrdBrowse_KeyUp(LorlaNor.SM.FrameBrowse.FrameBrowse frameBrw, object sender, System.Windows.Input.KeyEventArgs e) 
        { 
            return null; 
        }
    }
    #endregion-------------------------------
}
