using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using SmVcLib4;
using Inctpng.Components;

namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        /// <summary>
        /// Static, so every open instance of the form shares and overwrites these values.
        /// </summary>
        public static int iRow = 0;
        public static int OldiRow = 0;
        public static bool HiddenFieldSetted = false;
        public static CodeSLValueObject CtgtRecordCount = new CodeSLValueObject();

        /// <summary>
        /// The callback runs only when the effective value changes, so setting false while the
        /// value is already false never calls OnTTT1HdChange.
        /// </summary>
        public static readonly DependencyProperty IsUpdateTTT1hdProperty =
            DependencyProperty.Register("IsUpdateTTT1hd", typeof(bool), typeof(FrmInctpng),
                new UIPropertyMetadata(false, OnTTT1HdChange));

        /// <summary>
        /// Value type: assigning or passing it copies both fields, so changing a copy leaves the
        /// stored entry unchanged.
        /// </summary>
        private struct TT_Tkkt
        {
            public string dstk_no;
            public decimal tien;
        }

#if PASTED_GENERATED_CODE // the controls of FrmInctpng.xaml and their handlers; the markup compiler generates the fields and the hookups from it
        internal FrmInctpng FormMain;
        internal GridLayout GrdLayout00;
        internal GridLayout GrdLayout10;
        internal XamTabControl tabctrlMain;
        internal TabItemEx tabRcpt;
        internal ReceiptVoucherLayout GrdRcpt;
        internal TabItemEx tabIssue;
        internal IssueVoucherLayout Grdpx;
        internal GridLayout grdBox;
        internal ReceiptVoucherBox gbRcpt;
        internal IssueVoucherBox gbPx;
        internal GridLayout GrdLayout30;
        internal GroupBox gbDhm;
        internal GridLayout GrdLayoutDhm;
        internal Button btnChonHDB;
        internal TextBox txtSo_ct_kt_info;
        internal StackPanel pnlSo_ct_kt;
        internal XamTabControl TabInfo;
        internal TabItemEx tiHT;
        internal GridLayout GrdLayoutCT;
        internal DragDropBasicGridView DragDropGrid;
        internal Grid XamDataGridLayout;
        internal DataGridView GrdCt;
        internal TabItemEx tiCP;
        internal GridLayout GrdTongChiPhi;
        internal StackPanel stkCP;
        internal GridLayout GrdMoneyCP;
        internal GridLayout GrdInfoCP;
        internal TextBlock tbltk_i;
        internal AutoCompleteTextBox txttk_i;
        internal TextBlock tblma_kh_i;
        internal AutoCompleteTextBox txtMa_kh_i;
        internal TextBlock tblTen_kh_cp;
        internal TextBlock tbltong_cp;
        internal NumericTextBox txttong_cp_nt;
        internal NumericTextBox txttong_cp;
        internal TextBlock tblloai_pb;
        internal MaskedTextBox txtloai_pb;
        internal Button btnPhanBo;
        internal DataGridView GrdCp;
        internal TabItemEx tiThue;
        internal GridLayout GrdLayoutThue;
        internal DragDropBasicGridView DragDropGridGT;
        internal Grid XamDataGridLayoutGT;
        internal DataGridView GrdCtgt;
        internal TabItemEx tabItemNote;
        internal GridLayout gridlayout50;
        internal TextBlock tblGhi_chu;
        internal TextBox txtghi_chu;
        internal Button btnDinhkem;
        internal StackPanel stackIsChecked;
        internal CheckBox ChkXuat_ban_thang;
        internal CheckBox ChkGopCTTT30;
        internal CheckBox ChkSuaTien;
        internal CheckBox ChkPx_gia_dd;
        internal GridLayout GrdLayout40;
        internal StackPanel GrdthueCheck;
        internal CheckBox ChkSuanhieu_hdthue;
        internal CheckBox ChkSuaHtThue;
        internal CheckBox ChkSuaTienThue;
        internal CheckBox ChkCo_ck;
        internal Button btnPbck;
        internal GridLayout btn_pb;
        internal Button btnSoHD;
        internal StackPanel pnlSo_ct_pb;
        internal TextBox lblSo_ct_pb;
        internal GridLayout grd_TaoPc;
        internal Button btnTaoPc;
        internal TextBlock lblstt_rec_pc;
        internal GroupBox gbHDThue;
        internal GridLayout GrdLayoutHdThue;
        internal GridLayout grdHdThue;
        internal TextBlock tblMa_TC;
        internal AutoCompleteTextBox txtMa_Tc;
        internal TextBlock tblNgay_ct0;
        internal DateTextBox txtngay_cthd;
        internal TextBlock tblso_ct0;
        internal TextBox txtSo_cthd;
        internal TextBlock tblmau_hd;
        internal AutoCompleteTextBox txtmau_hd;
        internal TextBlock tblso_seri_hd;
        internal TextBox txtky_hieu;
        internal TextBlock tblma_thue;
        internal AutoCompleteTextBox txtMa_thuehd;
        internal TextBlock tblThue_suat;
        internal NumericTextBox txtThue_suathd;
        internal TextBlock tblTk_thue;
        internal GridLayout GrdTkThue;
        internal AutoCompleteTextBox txtTk_thue_nohd;
        internal TextBlock tblPhan_cach;
        internal AutoCompleteTextBox txtTk_thue_cohd;
        internal ExTextBox tblghi_chu;
        internal TextBox txtGC_thue;
        internal TextBlock tblHan_ck;
        internal AutoCompleteTextBox txtma_thckhd;
        internal TextBlock tblHan_tt;
        internal NumericTextBox txtHan_tthd;
        internal GroupBox gbTotal;
        internal GridLayout GridLayoutTotalPH;
        internal GridLayout GridLayoutTotal;
        internal GridLayout GrdLayout21;
        internal TextBlock tblt_tien_nt;
        internal NumericTextBox txtT_Tien_nt;
        internal TextBlock tblt_ck_nt;
        internal NumericTextBox txtt_ck_nt;
        internal TextBlock tblt_tien_sau_ck_nt;
        internal NumericTextBox txtt_tien_sau_ck_nt;
        internal TextBlock tblt_cp_nt;
        internal NumericTextBox txtT_cp_nt;
        internal TextBlock tblt_thue_nt;
        internal NumericTextBox txtT_thue_nt;
        internal TextBlock tblt_tt_nt;
        internal NumericTextBox txtT_tt_nt;
        internal GridLayout GrdLayout20;
        /// <summary>
        /// This row repeats the totals above field for field and in the same order: amount,
        /// discount, amount after discount, costs, tax, payment total.
        /// </summary>
        internal NumericTextBox txtT_Tien_Nt0;
        internal NumericTextBox txtt_ck0;
        internal NumericTextBox txtt_tien_sau_ck0;
        internal NumericTextBox txtT_cp_Nt0;
        internal NumericTextBox txtT_thue_Nt0;
        internal NumericTextBox txtT_tt_Nt0;

        private void InitializeLayout()
        {
            // FormMain must be set first. Every subscription below goes through it, and while it
            // is null the first += would throw.
            FormMain = this;
            // These form events are added with +=, so calling InitializeLayout a second time would
            // run each command handler twice. The controls below are recreated instead, replacing
            // the earlier instances.
            FormMain.Cm_Moi += V_Moi;
            FormMain.Cm_Sua += V_Sua;
            FormMain.Cm_Nhan += V_Nhan;
            FormMain.Cm_Copy += V_Copy;
            FormMain.Cm_In += V_In;
            FormMain.Cm_Huy += V_Huy;
            FormMain.Cm_Xoa += V_Xoa;
            FormMain.Cm_Xem += V_Xem;
            FormMain.Cm_Dau += V_Dau;
            FormMain.Cm_Truoc += V_Truoc;
            FormMain.Cm_Sau += V_Sau;
            FormMain.Cm_Cuoi += V_Cuoi;
            FormMain.Cm_Tim += V_Tim;
            FormMain.EditModeEnded += FormMain_EditModeEnded;
            FormMain.Loaded += FormTrans_Loaded;

            GrdLayout00 = new GridLayout();
            GrdLayout10 = new GridLayout();
            tabctrlMain = new XamTabControl();
            // SelectionChanged is a routed event, so selectors placed inside these tabs also raise
            // it here, and the handler receives their changes unless it checks the event source.
            tabctrlMain.SelectionChanged += tabcontrlMain_SelectionChanged;
            tabRcpt = new TabItemEx();
            GrdRcpt = new ReceiptVoucherLayout();
            tabIssue = new TabItemEx();
            Grdpx = new IssueVoucherLayout();
            grdBox = new GridLayout();
            gbRcpt = new ReceiptVoucherBox();
            gbPx = new IssueVoucherBox();
            GrdLayout30 = new GridLayout();
            gbDhm = new GroupBox();
            GrdLayoutDhm = new GridLayout();
            btnChonHDB = new Button();
            btnChonHDB.Click += btnKt_hdm_Click;
            txtSo_ct_kt_info = new TextBox();
            txtSo_ct_kt_info.TextChanged += lblSo_ct_kt_info_TextChanged;
            pnlSo_ct_kt = new StackPanel();
            // The tunnelling preview event reaches the panel before any child handles the click,
            // so a click on a child that consumes the bubbling mouse events still arrives here.
            pnlSo_ct_kt.PreviewMouseLeftButtonUp += pnlSo_ct_kt_PreviewMouseLeftButtonUp;
            TabInfo = new XamTabControl();
            // As with tabctrlMain, SelectionChanged from selectors nested inside these tabs
            // bubbles up to this handler too.
            TabInfo.SelectionChanged += TabInfo_SelectionChanged;
            tiHT = new TabItemEx();
            GrdLayoutCT = new GridLayout();
            DragDropGrid = new DragDropBasicGridView();
            XamDataGridLayout = new Grid();
            // Each handler is attached right after its control is created; moving a += above the
            // matching new would throw a NullReferenceException.
            GrdCt = new DataGridView();
            GrdCt.PreviewEditModeEnded += GrdCt_EditModeEnded;
            GrdCt.AddNewRecord += GrdCt_AddNewRecord;
            GrdCt.RecordDelete += GrdCt_RecordDelete;
            GrdCt.PreviewKeyDown += GrdCt_PreviewKeyDown;
            GrdCt.KeyUp += GrdCt_KeyUp;
            GrdCt.CellDeactivating += GrdCt_CellDeactivating;
            GrdCt.KeyDown += GrdCt_KeyDown;
            tiCP = new TabItemEx();
            GrdTongChiPhi = new GridLayout();
            stkCP = new StackPanel();
            GrdMoneyCP = new GridLayout();
            GrdInfoCP = new GridLayout();
            tbltk_i = new TextBlock();
            txttk_i = new AutoCompleteTextBox();
            txttk_i.TextChanged += txttk_i_TextChanged;
            tblma_kh_i = new TextBlock();
            txtMa_kh_i = new AutoCompleteTextBox();
            txtMa_kh_i.PreviewLostFocus += txtMa_kh_i_PreviewLostFocus;
            txtMa_kh_i.TextChanged += txtMa_kh_i_TextChanged;
            tblTen_kh_cp = new TextBlock();
            tbltong_cp = new TextBlock();
            txttong_cp_nt = new NumericTextBox();
            txttong_cp_nt.LostFocus += txttong_cp_nt_LostFocus;
            txttong_cp_nt.GotFocus += txttong_cp_nt_GotFocus;
            txttong_cp = new NumericTextBox();
            txttong_cp.LostFocus += txttong_cp_LostFocus;
            txttong_cp.GotFocus += txttong_cp_GotFocus;
            tblloai_pb = new TextBlock();
            txtloai_pb = new MaskedTextBox();
            txtloai_pb.LostFocus += txtloai_pb_LostFocus;
            btnPhanBo = new Button();
            btnPhanBo.Click += btnPhanBo_Click;
            GrdCp = new DataGridView();
            GrdCp.AddNewRecord += GrdCp_AddNewRecord;
            GrdCp.PreviewEditModeEnded += GrdCp_EditModeEnded;
            tiThue = new TabItemEx();
            GrdLayoutThue = new GridLayout();
            DragDropGridGT = new DragDropBasicGridView();
            XamDataGridLayoutGT = new Grid();
            GrdCtgt = new DataGridView();
            GrdCtgt.PreviewEditModeEnded += GrdCtgt_EditModeEnded;
            GrdCtgt.AddNewRecord += GrdCtgt_AddNewRecord;
            GrdCtgt.RecordDelete += GrdCtgt_RecordDelete;
            GrdCtgt.KeyUp += GrdCtgt_KeyUp;
            GrdCtgt.KeyDown += GrdCtgt_KeyDown;
            GrdCtgt.RecordActivated += GrdCtgt_RecordActivated;
            tabItemNote = new TabItemEx();
            gridlayout50 = new GridLayout();
            tblGhi_chu = new TextBlock();
            txtghi_chu = new TextBox();
            btnDinhkem = new Button();
            btnDinhkem.Click += btnDinhkem_Click;
            stackIsChecked = new StackPanel();
            ChkXuat_ban_thang = new CheckBox();
            ChkGopCTTT30 = new CheckBox();
            ChkSuaTien = new CheckBox();
            ChkSuaTien.Click += ChkSuaTien_Click;
            ChkPx_gia_dd = new CheckBox();
            ChkPx_gia_dd.Click += ChkPx_gia_dd_Click;
            GrdLayout40 = new GridLayout();
            GrdthueCheck = new StackPanel();
            ChkSuanhieu_hdthue = new CheckBox();
            ChkSuanhieu_hdthue.Click += ChkSuanhieu_hdthue_Click;
            // Checked and Unchecked also fire when code sets IsChecked, while Click fires only on
            // a user click. This box therefore reacts both to values set in code and to the user
            // toggling it, and a user click raises Click plus one of these two.
            ChkSuanhieu_hdthue.Checked += ChkSuanhieu_hdthue_Checked;
            ChkSuanhieu_hdthue.Unchecked += ChkSuanhieu_hdthue_Unchecked;
            ChkSuaHtThue = new CheckBox();
            ChkSuaHtThue.Click += ChkSuaHtThue_Click;
            ChkSuaTienThue = new CheckBox();
            ChkSuaTienThue.Click += ChkSuaTienThue_Click;
            // Unchecked also runs when code clears the box, not only after a user click handled by
            // ChkSuaTienThue_Click.
            ChkSuaTienThue.Unchecked += ChkSuaTienThue_Unchecked;
            ChkCo_ck = new CheckBox();
            // With no Click handler, this box reacts to every IsChecked change, including ones
            // made from code.
            ChkCo_ck.Checked += ChkCo_ck_Checked;
            ChkCo_ck.Unchecked += ChkCo_ck_Unchecked;
            btnPbck = new Button();
            btnPbck.Click += btnPbck_Click;
            btn_pb = new GridLayout();
            btnSoHD = new Button();
            btnSoHD.Click += btnSoHD_Click;
            pnlSo_ct_pb = new StackPanel();
            // Preview event for the same reason as pnlSo_ct_kt: clicks on child controls still
            // reach the panel.
            pnlSo_ct_pb.PreviewMouseLeftButtonUp += pnlSo_ct_pb_PreviewMouseLeftButtonUp;
            lblSo_ct_pb = new TextBox();
            lblSo_ct_pb.TextChanged += lblSo_ct_pb_TextChanged;
            grd_TaoPc = new GridLayout();
            btnTaoPc = new Button();
            btnTaoPc.Click += btnLapPc_Click;
            lblstt_rec_pc = new TextBlock();
            // A TextBlock is hit only where text or a background is drawn, so with empty text and
            // no background it receives no mouse clicks.
            lblstt_rec_pc.MouseDown += lblstt_rec_pc_MouseDown;
            gbHDThue = new GroupBox();
            GrdLayoutHdThue = new GridLayout();
            grdHdThue = new GridLayout();
            // Tunnelling through the container, this fires whenever any field inside grdHdThue is
            // about to take keyboard focus, so one handler covers the whole group.
            grdHdThue.PreviewGotKeyboardFocus += grdHdThue_PreviewGotKeyboardFocus;
            tblMa_TC = new TextBlock();
            txtMa_Tc = new AutoCompleteTextBox();
            txtMa_Tc.PreviewLostFocus += txtMa_Tc_PreviewLostFocus;
            tblNgay_ct0 = new TextBlock();
            txtngay_cthd = new DateTextBox();
            // Marking PreviewLostKeyboardFocus handled cancels the focus change, so handlers on
            // this event can keep the user in the box.
            txtngay_cthd.PreviewLostKeyboardFocus += txtngay_cthd_PreviewLostKeyboardFocus;
            tblso_ct0 = new TextBlock();
            txtSo_cthd = new TextBox();
            txtSo_cthd.PreviewLostKeyboardFocus += txtSo_cthd_PreviewLostKeyboardFocus;
            tblmau_hd = new TextBlock();
            txtmau_hd = new AutoCompleteTextBox();
            txtmau_hd.PreviewLostFocus += txtmau_hd_PreviewLostFocus;
            tblso_seri_hd = new TextBlock();
            txtky_hieu = new TextBox();
            txtky_hieu.PreviewGotKeyboardFocus += txtky_hieu_PreviewGotKeyboardFocus;
            txtky_hieu.PreviewLostKeyboardFocus += txtky_hieu_PreviewLostKeyboardFocus;
            tblma_thue = new TextBlock();
            txtMa_thuehd = new AutoCompleteTextBox();
            txtMa_thuehd.PreviewLostFocus += txtMa_thuehd_PreviewLostFocus;
            tblThue_suat = new TextBlock();
            txtThue_suathd = new NumericTextBox();
            tblTk_thue = new TextBlock();
            GrdTkThue = new GridLayout();
            txtTk_thue_nohd = new AutoCompleteTextBox();
            txtTk_thue_nohd.PreviewLostFocus += txtTk_thue_nohd_PreviewLostFocus;
            txtTk_thue_nohd.PreviewGotFocus += txtTk_thue_nohd_PreviewGotFocus;
            tblPhan_cach = new TextBlock();
            txtTk_thue_cohd = new AutoCompleteTextBox();
            txtTk_thue_cohd.PreviewLostFocus += txtTk_thue_cohd_PreviewLostFocus;
            txtTk_thue_cohd.PreviewGotFocus += txtTk_thue_cohd_PreviewGotFocus;
            tblghi_chu = new ExTextBox();
            txtGC_thue = new TextBox();
            txtGC_thue.PreviewLostKeyboardFocus += txtGC_thue_PreviewLostKeyboardFocus;
            tblHan_ck = new TextBlock();
            txtma_thckhd = new AutoCompleteTextBox();
            txtma_thckhd.PreviewLostFocus += txtma_thckhd_PreviewLostFocus;
            tblHan_tt = new TextBlock();
            txtHan_tthd = new NumericTextBox();
            txtHan_tthd.PreviewLostKeyboardFocus += txtHan_tthd_PreviewLostKeyboardFocus;
            gbTotal = new GroupBox();
            GridLayoutTotalPH = new GridLayout();
            GridLayoutTotal = new GridLayout();
            GrdLayout21 = new GridLayout();
            tblt_tien_nt = new TextBlock();
            txtT_Tien_nt = new NumericTextBox();
            tblt_ck_nt = new TextBlock();
            txtt_ck_nt = new NumericTextBox();
            tblt_tien_sau_ck_nt = new TextBlock();
            txtt_tien_sau_ck_nt = new NumericTextBox();
            tblt_cp_nt = new TextBlock();
            txtT_cp_nt = new NumericTextBox();
            tblt_thue_nt = new TextBlock();
            txtT_thue_nt = new NumericTextBox();
            // Only the tax totals, here and in txtT_thue_Nt0, get an input handler; no other total
            // box is wired to an event in this method.
            txtT_thue_nt.PreviewLostKeyboardFocus += txtT_thue_nt_PreviewLostKeyboardFocus;
            tblt_tt_nt = new TextBlock();
            txtT_tt_nt = new NumericTextBox();
            GrdLayout20 = new GridLayout();
            txtT_Tien_Nt0 = new NumericTextBox();
            txtt_ck0 = new NumericTextBox();
            txtt_tien_sau_ck0 = new NumericTextBox();
            txtT_cp_Nt0 = new NumericTextBox();
            txtT_thue_Nt0 = new NumericTextBox();
            txtT_thue_Nt0.PreviewLostKeyboardFocus += txtT_thue_Nt0_PreviewLostKeyboardFocus;
            txtT_tt_Nt0 = new NumericTextBox();
        }
#endif
    }
}
