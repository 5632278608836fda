/*
 * Static counterparts for a LorlaNor.SM.FrameBrowse.FrmSearch window that is built with a parent
 * FrmFrame and a first text: a timer tick, key and text-change handlers, a focus-loss handler, a
 * Loaded handler and a filter call. Every method returns null and none reads the window, so there
 * is no ordering between the timer, key handlers and ExecuteFilter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WeltaLor.SM.FrameBrowse  //SM.FrameBrowse
{
    #region ----- FRMSEARCH -----
    public class FrmSearch
    {
        static public object FrmSearchConstructor(LorlaNor.SM.FrameBrowse.FrmSearch frm, LorlaNor.SM.SMFrameBrowse.FrmFrame parentForm, string Firsttext)
        {
            return null;
        }

        static public object KeyTimer_Tick(LorlaNor.SM.FrameBrowse.FrmSearch frm, object sender, EventArgs e)
        {
            return null;
        }

        static public object FrmSearch_PreviewKeyUp(LorlaNor.SM.FrameBrowse.FrmSearch frm, object sender, KeyEventArgs e)
        {
            return null;
        }

        static public object txtValue_KeyUp(LorlaNor.SM.FrameBrowse.FrmSearch frm, object sender, KeyEventArgs e)
        {
            return null;
        }

        static public object ExecuteFilter(LorlaNor.SM.FrameBrowse.FrmSearch frm)
        {
            return null;
        }

        static public object FrmSearch_Loaded(LorlaNor.SM.FrameBrowse.FrmSearch frm, object sender, RoutedEventArgs e)
        {
            return null;
        }

        static public object txtValue_TextChanged(LorlaNor.SM.FrameBrowse.FrmSearch frm, object sender, TextChangedEventArgs e)
        {
            return null;
        }

        /// <summary>
        /// Does not set e.Handled, so the focus change is not blocked here.
        /// </summary>
        static public object txtValue_PreviewLostKeyboardFocus(LorlaNor.SM.FrameBrowse.FrmSearch frm, object sender, KeyboardFocusChangedEventArgs e)
        {
            return null;
        }

        static public object txtValue_KeyDown(LorlaNor.SM.FrameBrowse.FrmSearch frm, object sender, KeyEventArgs e)
        {
            return null;
        }
    }
    #endregion-------------------------------
}
