/*
 * Builds a fixed row of nine voucher buttons, each tagged with an ID constant, and funnels all
 * their clicks into one OnClick event that passes the clicked button as sender. The caption
 * properties read and replace each button's content, so labels can be changed after construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLio
{
    public class VoucherButtonGroup : StackPanel
    {
        public delegate void ClickHandler(object sender, RoutedEventArgs e);

	    /// <summary>
	    /// Raised for every button; a handler tells them apart by the sender's ID, which matches
	    /// the constants below.
	    /// </summary>
	    public event ClickHandler OnClick;

        protected VoucherButton btnSave             = new VoucherButton();
        protected VoucherButton btnNew              = new VoucherButton();
        protected VoucherButton btnCopy             = new VoucherButton();
        protected VoucherButton btnPrint            = new VoucherButton();
        protected VoucherButton btnEdit             = new VoucherButton();
        protected VoucherButton btnDelete           = new VoucherButton();
        protected VoucherButton btnView             = new VoucherButton();
        protected VoucherButton btnSearch           = new VoucherButton();
        protected VoucherButton btnExit             = new VoucherButton();

        //const for button ID
        public const  int SAVE                      = 0;
        public const  int NEW                       = 1;
        public const  int COPY                      = 2;
        public const  int PRINT                     = 3;
        public const  int EDIT                      = 4;
        public const  int DELETE                    = 5;
        public const  int VIEW                      = 6;
        public const  int SEARCH                    = 7;
        public const  int EXIT                      = 8;

        public VoucherButtonGroup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The panel keeps its default vertical stacking, so every button after the first uses a
        /// top margin of -23 to lift it onto the first button's line. Its left margin is 63 times
        /// its ID and its right margin 504 minus that. For example, edit (ID 4) gets 252 and 252,
        /// which leaves 63 pixels of the 567-wide panel for each 60-wide button.
        /// </summary>
        private void InitializeComponent()
        {
            this.Width                              = 567;
            this.Height                             = 23;

            btnSave.ID                              = SAVE;
            btnSave.Margin                          = new Thickness(0,0,504,0);
            btnSave.Height                          = 23;
            btnSave.Width                           = 60;
            btnSave.Content                         = "_Lưu";
            btnSave.Click                           += new RoutedEventHandler(OnClicked);
            Children.Add(btnSave);

            btnNew.ID 							    = NEW;
            btnNew.Margin                           = new Thickness(63, -23, 441, 0);
            btnNew.Height                           = 23;
            btnNew.Width                            = 60;
            btnNew.Content                          = "_Mới";
            btnNew.Click                            += new RoutedEventHandler(OnClicked);
            Children.Add(btnNew);

            btnCopy.ID                              = COPY;
            btnCopy.Margin                          = new Thickness(126, -23, 378, 0);
            btnCopy.Height                          = 23;
            btnCopy.Width                           = 60;
            btnCopy.Content                         = "Sao ché_p";
            btnCopy.Click                           += new RoutedEventHandler(OnClicked);
            Children.Add(btnCopy);

            btnPrint.ID                             = PRINT;
            btnPrint.Margin                         = new Thickness(189, -23, 315, 0);
            btnPrint.Height                         = 23;
            btnPrint.Width                          = 60;
            btnPrint.Content                        = "_In";
            btnPrint.Click                          += new RoutedEventHandler(OnClicked);
            Children.Add(btnPrint);

            btnEdit.ID                              = EDIT;
            btnEdit.Margin                          = new Thickness(252, -23, 252, 0);
            btnEdit.Height                          = 23;
            btnEdit.Width                           = 60;
            btnEdit.Content                         = "_Sửa";
            btnEdit.Click                           += new RoutedEventHandler(OnClicked);
            Children.Add(btnEdit);

            btnDelete.ID                            = DELETE;
            btnDelete.Margin                        = new Thickness(315, -23, 189, 0);
            btnDelete.Height                        = 23;
            btnDelete.Width                         = 60;
            btnDelete.Content                       = "_Xoá";
            btnDelete.Click                         += new RoutedEventHandler(OnClicked);
            Children.Add(btnDelete);

            btnView.ID                              = VIEW;
            btnView.Margin                          = new Thickness(378, -23, 126, 0);
            btnView.Height                          = 23;
            btnView.Width                           = 60;
            btnView.Content                         = "X_em";
            btnView.Click                           += new RoutedEventHandler(OnClicked);
            Children.Add(btnView);
 
            btnSearch.ID                            = SEARCH;
            btnSearch.Margin                        = new Thickness(441, -23, 63, 0);
            btnSearch.Height                        = 23;
            btnSearch.Width                         = 60;
            btnSearch.Content                       = "_Tìm";
            btnSearch.Click                         += new RoutedEventHandler(OnClicked);
            Children.Add(btnSearch);

            btnExit.ID                              = EXIT;
            btnExit.Margin                          = new Thickness(504, -23, 0, 0);
            btnExit.Height                          = 23;
            btnExit.Width                           = 60;
            btnExit.Content                         = "_Quay ra";
            btnExit.Click                           += new RoutedEventHandler(OnClicked);
            Children.Add(btnExit);
        }

        void OnClicked(object sender, RoutedEventArgs e)
        {
            if (OnClick != null) OnClick(sender, e);
        }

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

}
}
