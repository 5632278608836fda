/*
 * Static counterparts for a LorlaNor.frmChangeListId instance: a constructor hook taking a list
 * id, an old value and optional title and name strings, OK, Cancel and Loaded handlers, and a
 * record getter. Each method returns null without reading its arguments, so no state passes
 * between them and they can be called in any order.
 */
using System.Data;
using System.Windows;
using JalroTra;

namespace WeltaLor // SmLib
{
    #region ----- FRMCHANGELISTID -----
    public class frmChangeListId
    {
        static public object frmChangeListIdConstructor(LorlaNor.frmChangeListId frm, 
                                                       SysLib.SysObject SysObj, 
                                                       string ListId, 
                                                       string OldValue, 
                                                       params string[] TitleAndName) 
        { 
            return null; 
        }

        static public object ConfirmGridView_OnOk(LorlaNor.frmChangeListId frm, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object ConfirmGridView_OnCancel(LorlaNor.frmChangeListId frm, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }

        static public object Form_Loaded(LorlaNor.frmChangeListId frm, object sender, RoutedEventArgs e) 
        { 
            return null; 
        }

        /// <summary>
        /// The result is always a null DataRow, so a caller has to test for null before it reads
        /// any column.
        /// </summary>
        static public DataRow GetRecordChangeListId(LorlaNor.frmChangeListId frm) 
        { 
            return null; 
        }
    }
    #endregion-------------------------------
}
