/*
 * Builds a row of nine voucher action buttons (save, new, copy, print, edit, delete, view, search,
 * exit) in code on a StackPanel. The constructor gives each button its integer ID and label, and
 * routes its Click to one private handler. That handler re-raises the click as the group's OnClick
 * event, with the clicked button as sender. VoucherButtonGroupEx subscribes to that event and
 * switches on the sender's ID to raise one of nine per-action events, so a form can handle either
 * the shared event or the specific ones.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace JalroTra
{
    public class VoucherButtonGroup : StackPanel
    {
        #region ClickHandler Class 

        public delegate void ClickHandler(object sender, RoutedEventArgs e);

        /// <summary>
        /// Raised for a click on any of the nine buttons; sender is the clicked VoucherButton, so
        /// handlers can read its ID.
        /// </summary>
        public event ClickHandler OnClick;

        #endregion

        #region Variable
        /// <summary>
        /// IDs assigned to the buttons and matched by VoucherButtonGroupEx's switch; each value
        /// must stay distinct or two buttons would trigger the same action.
        /// </summary>
        public const int SAVE           = 0;
        public const int NEW            = 1;
        public const int COPY           = 2;
        public const int PRINT          = 3;
        public const int EDIT           = 4;
        public const int DELETE         = 5;
        public const int VIEW           = 6;
        public const int SEARCH         = 7;
        public const int EXIT           = 8;


        /// <summary>
        /// Protected so subclasses can reach the buttons; the Content properties below read and
        /// replace their labels.
        /// </summary>
        protected VoucherButton btnSave     = new VoucherButton();
        protected VoucherButton btnNew      = new VoucherButton();
        protected VoucherButton btnCopy     = new VoucherButton();
        protected VoucherButton btnPrint    = new VoucherButton();
        protected VoucherButton btnEdit     = new VoucherButton();
        protected VoucherButton btnDelete   = new VoucherButton();
        protected VoucherButton btnView     = new VoucherButton();
        protected VoucherButton btnSearch   = new VoucherButton();
        protected VoucherButton btnExit     = new VoucherButton();

        #endregion

        #region Constructor
        public VoucherButtonGroup()
        {
            //Initial components
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// StackPanel stacks children vertically, so each button after the first uses a top margin
        /// of -23, equal to its height, to pull it back onto the first row. The k-th button (from
        /// 0) gets a left margin of k*63 and a right margin of (8-k)*63, so left+60+right is always
        /// 564 and each 60-wide button gets its own 63-wide column; Print, k=3, gets 189 and 315.
        /// Moving a button means changing both margins together.
        /// </summary>
        private void InitializeComponent()
        {
            this.Width              = 567;
            this.Height             = 23;

            btnSave.ID              = SAVE;
            btnSave.Margin          = new Thickness(0, 0, 6 * 84, 0);
            btnSave.Height          = 23;
            btnSave.Width           = 60;
            btnSave.Content         = "_Lưu";
            btnSave.Click           += new RoutedEventHandler(OnClicked);
            this.Children.Add(btnSave);

            btnNew.ID               = NEW;
            btnNew.Margin           = new Thickness(63, -23, 441, 0);
            btnNew.Height            = 23;
            btnNew.Width            = 60;
            btnNew.Content          = "_Mới";
            btnNew.Click            += new RoutedEventHandler(OnClicked);
            this.Children.Add(btnNew);

            btnCopy.ID              = COPY;
            btnCopy.Margin          = new Thickness(126, -23, 378, 0);
            btnCopy.Height            = 23;
            btnCopy.Width           = 60;
            btnCopy.Content         = "Sao ché_p";
            btnCopy.Click           += new RoutedEventHandler(OnClicked);
            this.Children.Add(btnCopy);

            btnPrint.ID             = PRINT;
            btnPrint.Margin         = new Thickness(189, -23, 315, 0);
            btnPrint.Height            = 23;
            btnPrint.Width          = 60;
            btnPrint.Content        = "_In";
            btnPrint.Click          += new RoutedEventHandler(OnClicked);
            this.Children.Add(btnPrint);

            btnEdit.ID              = EDIT;
            btnEdit.Margin          = new Thickness(252, -23, 252, 0);
            btnEdit.Height            = 23;
            btnEdit.Width           = 60;
            btnEdit.Content         = "_Sửa";
            btnEdit.Click           += new RoutedEventHandler(OnClicked);
            this.Children.Add(btnEdit);

            btnDelete.ID            = DELETE;
            btnDelete.Margin        = new Thickness(315, -23, 189, 0);
            btnDelete.Height            = 23;
            btnDelete.Width         = 60;
            btnDelete.Content       = "_Xoá";
            btnDelete.Click         += new RoutedEventHandler(OnClicked);
            this.Children.Add(btnDelete);

            btnView.ID              = VIEW;
            btnView.Margin          = new Thickness(378, -23, 126, 0);
            btnView.Height            = 23;
            btnView.Width           = 60;
            btnView.Content         = "X_em";
            btnView.Click           += new RoutedEventHandler(OnClicked);
            this.Children.Add(btnView);
            
            btnSearch.ID            = SEARCH;
            btnSearch.Margin        = new Thickness(441, -23, 63, 0);
            btnSearch.Height            = 23;
            btnSearch.Width         = 60;
            btnSearch.Content       = "_Tìm";
            btnSearch.Click         += new RoutedEventHandler(OnClicked);
            this.Children.Add(btnSearch);

            btnExit.ID              = EXIT;
            btnExit.Margin          = new Thickness(504, -23, 0, 0);
            btnExit.Height            = 23;
            btnExit.Width           = 60;
            btnExit.Content         = "_Quay ra";
            btnExit.Click           += new RoutedEventHandler(OnClicked);
            this.Children.Add(btnExit);
        }

        /// <summary>
        /// The single handler attached to every button's Click; it passes the sender and event args
        /// unchanged to OnClick, and does nothing when nobody has subscribed.
        /// </summary>
        private void OnClicked(object sender, RoutedEventArgs e)
        {
            if (OnClick != null)
                OnClick(sender, e);
        }

        #region Button Property

        /// <summary>
        /// Each Content property reads or replaces one button's label; an underscore in the string
        /// marks the following letter as the button's access key. The getter calls ToString on
        /// Content, so reading after setting null throws NullReferenceException.
        /// </summary>
        public string SaveContent
        {
            get { return btnSave.Content.ToString(); }
            set { btnSave.Content = value; }
        }
        
        public string NewContent
        {
            get { return btnNew.Content.ToString(); }
            set { btnNew.Content = value; }
        }

        public string CopyContent
        {
            get { return btnCopy.Content.ToString(); }
            set { btnCopy.Content = value; }
        }

        public string PrintContent
        {
            get { return btnPrint.Content.ToString(); }
            set { btnPrint.Content = value; }
        }

        public string EditContent
        {
            get { return btnEdit.Content.ToString(); }
            set { btnEdit.Content = value; }
        }

        public string DeleteContent
        {
            get { return btnDelete.Content.ToString(); }
            set { btnDelete.Content = value; }
        }
        
        public string ViewContent
        {
            get { return btnView.Content.ToString(); }
            set { btnView.Content = value; }
        }
        
        public string SearchContent
        {
            get { return btnSearch.Content.ToString(); }
            set { btnSearch.Content = value; }
        }

        public string ExitContent
        {
            get { return btnExit.Content.ToString(); }
            set { btnExit.Content = value; }
        }
        #endregion
    }

    public class VoucherButtonGroupEx : VoucherButtonGroup
    {
        #region Delegate List

        public delegate void SaveHandler(object sender, RoutedEventArgs e);
        public delegate void NewHandler(object sender, RoutedEventArgs e);
        public delegate void CopyHandler(object sender, RoutedEventArgs e);
        public delegate void PrintHandler(object sender, RoutedEventArgs e);
        public delegate void EditHandler(object sender, RoutedEventArgs e);
        public delegate void DeleteHandler(object sender, RoutedEventArgs e);
        public delegate void ViewHandler(object sender, RoutedEventArgs e);
        public delegate void SearchHandler(object sender, RoutedEventArgs e);
        public delegate void ExitHandler(object sender, RoutedEventArgs e);
        
        #endregion

        #region Event Handler List

        public event SaveHandler OnSaveVoucher;

        public event NewHandler OnNewVoucher;

        public event CopyHandler OnCopyVoucher;

        public event PrintHandler OnPrintVoucher;

        public event EditHandler OnEditVoucher;

        public event DeleteHandler OnDeleteVoucher;

        public event ViewHandler OnViewVoucher;

        public event SearchHandler OnSearchVoucher;

        public event ExitHandler OnExitVoucher;
        
        #endregion

        #region Constructor

        /// <summary>
        /// The base constructor has already built and wired the buttons when this subscription
        /// runs. Because this handler subscribes first, it runs before any OnClick handler a caller
        /// adds later.
        /// </summary>
        public VoucherButtonGroupEx()
        {
            OnClick += new ClickHandler(VoucherButtonGroupEx_OnClick);
        }
       
        #endregion

        private void VoucherButtonGroupEx_OnClick(object sender, RoutedEventArgs e)
        {
            // The cast relies on OnClick's sender being a VoucherButton, which holds for clicks
            // routed through OnClicked. An ID outside 0 to 8 matches no case and raises nothing.
            switch (((VoucherButton)sender).ID)
            {
                case VoucherButtonGroup.SAVE:
                    btnSave_Click(sender, e);
                    break;
                case VoucherButtonGroup.NEW:
                    btnNew_Click(sender, e);
                    break;
                case VoucherButtonGroup.COPY:
                    btnCopy_Click(sender, e);
                    break;
                case VoucherButtonGroup.PRINT:
                    btnPrint_Click(sender, e);
                    break;
                case VoucherButtonGroup.EDIT:
                    btnEdit_Click(sender, e);
                    break;
                case VoucherButtonGroup.DELETE:
                    btnDelete_Click(sender, e);
                    break;
                case VoucherButtonGroup.VIEW:
                    btnView_Click(sender, e);
                    break;
                case VoucherButtonGroup.SEARCH:
                    btnSearch_Click(sender, e);
                    break;
                case VoucherButtonGroup.EXIT:
                    btnExit_Click(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Each btn*_Click raises its action event only when that event has subscribers, so an
        /// action nobody handles is a no-op.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (OnSaveVoucher != null)
                OnSaveVoucher(sender, e);
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            if (OnNewVoucher != null)
                OnNewVoucher(sender, e);
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (OnCopyVoucher != null)
                OnCopyVoucher(sender, e);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (OnPrintVoucher != null)
                OnPrintVoucher(sender, e);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (OnEditVoucher != null)
                OnEditVoucher(sender, e);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (OnDeleteVoucher != null)
                OnDeleteVoucher(sender, e);
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            if (OnViewVoucher != null)
                OnViewVoucher(sender, e);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (OnSearchVoucher != null)
                OnSearchVoucher(sender, e);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (OnExitVoucher != null)
                OnExitVoucher(sender, e);
        }
    }
}
