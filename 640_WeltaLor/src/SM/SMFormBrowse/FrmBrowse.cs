/*
 * Static counterparts for a LorlaNor.SM.SMFormBrowse.FrmBrowse window: a constructor hook, load,
 * unload, button, record-update, key and closing handlers, a binding lookup and a refresh. All
 * return null, so callers get nothing back and no state carries from one call to the next.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using System.ComponentModel;

namespace WeltaLor.SM.SMFormBrowse  // SM.FormBrowse
{
	#region ----- FRMBROWSE -----
    public class FrmBrowse
    {
        static public object FrmBrowseConstructor(LorlaNor.SM.SMFormBrowse.FrmBrowse frm) { return null; }

        static public object Window_Loaded(LorlaNor.SM.SMFormBrowse.FrmBrowse frm, object sender, RoutedEventArgs e) { return null; }

        static public object Form_Unloaded(LorlaNor.SM.SMFormBrowse.FrmBrowse frm, object sender, RoutedEventArgs e) { return null; }

        /// <summary>
        /// Returns a null System.Windows.Forms BindingManagerBase for any DataView, so reading
        /// Position or Current from the result throws.
        /// </summary>
        static public BindingManagerBase BindingContext(LorlaNor.SM.SMFormBrowse.FrmBrowse frm, DataView dv) { return null; }

        static public object button1_Click(LorlaNor.SM.SMFormBrowse.FrmBrowse frm, object sender, RoutedEventArgs e) { return null; }

        static public object GrdBrowse_RecordUpdated(LorlaNor.SM.SMFormBrowse.FrmBrowse frm, object sender, RecordUpdatedEventArgs e) { return null; }

        static public object RefreshData(LorlaNor.SM.SMFormBrowse.FrmBrowse frmBrw) { return null; }

        static public object Form_PreviewKeyDown(LorlaNor.SM.SMFormBrowse.FrmBrowse frm, object sender, System.Windows.Input.KeyEventArgs e) { return null; }

        /// <summary>
        /// e.Cancel is never set, so the window closing is not held back by this method.
        /// </summary>
        static public object Form_Closing(LorlaNor.SM.SMFormBrowse.FrmBrowse frm, object sender, CancelEventArgs e) { return null; }

        static public object oFind_Closing(LorlaNor.SM.SMFormBrowse.FrmBrowse frm, object sender, CancelEventArgs e) { return null; }
    }
	#endregion
}
