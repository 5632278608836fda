/*
 * Attaches the transaction form's handlers in one pass. Toolbar commands raised on FormMain go to
 * the matching V_ handlers, and header fields, the detail grid GrdCt, buttons, check boxes and the
 * passed-in link get their focus, key, click and toggle handlers. Each call adds every handler
 * again, so running it twice on one form would make each handler fire twice.
 */
#region

using System.Windows;
using System.Windows.Controls;
using SmVoucherLib;

#endregion

namespace ARCTHD5
{
    public partial class FrmArcthd5 : FormTrans
    {
        #region Gan su kien giao dien

        /// <summary>
        /// mstUpdateLink comes in as a parameter rather than a field, and gets both a
        /// tooltip-opening handler and a left-click handler.
        /// </summary>
        private void ConnectLayoutEvents(TextBlock mstUpdateLink)
        {
            // FormMain has to be assigned before the Cm_ subscriptions below, because they are
            // attached through it. Here it refers to this same form.
            FormMain = this;
            FormMain.Cm_Sua += V_Sua;
            FormMain.Cm_Huy += V_Huy;
            FormMain.Cm_HuyHD += V_HuyHD;
            FormMain.Cm_Xoa += V_Xoa;
            FormMain.Cm_Moi += V_Moi;
            FormMain.Cm_Nhan += V_Nhan;
            FormMain.Cm_Xem += V_Xem;
            FormMain.Cm_Cuoi += V_Cuoi;
            FormMain.Cm_Dau += V_Dau;
            FormMain.Cm_Truoc += V_Truoc;
            FormMain.Cm_Sau += V_Sau;
            FormMain.Cm_Copy += V_Copy;
            FormMain.Cm_Tim += V_Tim;
            FormMain.Cm_In += V_In;
            FormMain.Loaded += FrmSocthda_Loaded;
            FormMain.EditModeEnded += FormMain_EditModeEnded;

            txtMa_kh.PreviewLostFocus += txtMa_kh_PreviewLostFocus;

            mstUpdateLink.ToolTipOpening += btn_mst_update_ToolTipOpening;
            mstUpdateLink.MouseLeftButtonDown += TextBlock_MouseLeftButtonDown;

            txtMa_nx.PreviewLostFocus += txtMa_nx_PreviewLostFocus;
            txtma_bp.PreviewLostFocus += txtma_bp_PreviewLostFocus;

            ((UIElement)txtNgay_ct).LostFocus += txtNgay_ct_LostFocus;
            ((UIElement)txtNgay_lhd).LostFocus += txtNgay_lhd_LostFocus;

            txtMa_qs.PreviewLostFocus += txtMa_qs_PreviewLostFocus;
            txtMa_nt.PreviewLostFocus += txtMa_nt_PreviewLostFocus;

            ((UIElement)txtTy_gia).LostFocus += txtTy_gia_LostFocus;
            ((UIElement)txtTy_gia).GotFocus += txtTy_gia_GotFocus;

            txtGc_thue.PreviewKeyDown += txtGc_thue_PreviewKeyDown;

            // The grid handlers cover edit commit, adding and deleting rows, focus entry and keys.
            // WPF raises PreviewKeyDown before KeyDown, so the preview handler sees a key first.
            GrdCt.PreviewEditModeEnded += GrdCt_PreviewEditModeEnded;
            ((UIElement)GrdCt).PreviewGotKeyboardFocus += GrdCt_PreviewGotKeyboardFocus;
            GrdCt.AddNewRecord += GrdCt_AddNewRecord;
            GrdCt.RecordDelete += GrdCt_RecordDelete;
            ((UIElement)GrdCt).KeyDown += GrdCt_KeyDown;
            ((UIElement)GrdCt).KeyUp += GrdCt_KeyUp;
            ((UIElement)GrdCt).PreviewKeyDown += GrdCt_PreviewKeyDown;

            btnDinhkem.Click += btnDinhkem_Click;
            btnKH_Thue.Click += btnKH_Thue_Click;
            btnCap_nhat.Click += btnCap_nhat_Click;

            // Each check box gets paired Checked and Unchecked handlers, so a toggle in either
            // direction is handled.
            txtsua_kh_thue.Checked += txtsua_kh_thue_Checked;
            txtsua_kh_thue.Unchecked += txtsua_kh_thue_Unchecked;

            Chksua_tien.Checked += Chksua_tien_Checked;
            Chksua_tien.Unchecked += Chksua_tien_Unchecked;

            Chksua_tk_thue.Checked += Chksua_tk_thue_Checked;
            Chksua_tk_thue.Unchecked += Chksua_tk_thue_Unchecked;

            txtTk_du_voi_Tk_thue.PreviewGotFocus += txtTk_du_voi_Tk_thue_PreviewGotFocus;

            btnPhanbo.Click += btnPhanbo_Click;

            // The panel's left-button release is caught in the tunnelling preview phase, before
            // its child elements get it. Changes to the label's text are tracked separately.
            pnlSo_ct_tt.PreviewMouseLeftButtonUp += pnlSo_ct_tt_PreviewMouseLeftButtonUp;
            lblSo_ct_tt.TextChanged += lblSo_ct_tt_TextChanged;
        }

        #endregion
    } // end class
}
