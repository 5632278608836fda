/*
 * Same set of static methods as FrmBrowse, bound instead to LorlaNor.SM.SMFormBrowse1.FrmBrowse1.
 * Each returns null without reading the window or the event data, so they share no state and need
 * no particular order.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using System.ComponentModel;

namespace WeltaLor.SM.SMFormBrowse1  // SM.FormBrowse1
{
	#region ----- FRMBROWSE1 -----
    public class FrmBrowse1
    {
        static public object FrmBrowse1Constructor(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frm) { return null; }

        static public object Window_Loaded(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frm, object sender, RoutedEventArgs e) { return null; }

        static public object Form_Unloaded(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frm, object sender, RoutedEventArgs e) { return null; }

        /// <summary>
        /// The BindingManagerBase result is null for any DataView, so a caller must check it before
        /// use.
        /// </summary>
        static public BindingManagerBase BindingContext(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frm, DataView dv) { return null; }

        static public object button1_Click(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frm, object sender, RoutedEventArgs e) { return null; }

        static public object GrdBrowse_RecordUpdated(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frm, object sender, RecordUpdatedEventArgs e) { return null; }

        static public object RefreshData(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frmBrw) { return null; }

        static public object Form_PreviewKeyDown(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frm, object sender, System.Windows.Input.KeyEventArgs e) { return null; }

        static public object Form_Closing(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frm, object sender, CancelEventArgs e) { return null; }

        static public object oFind_Closing(LorlaNor.SM.SMFormBrowse1.FrmBrowse1 frm, object sender, CancelEventArgs e) { return null; }
    }
	#endregion
}
