/*
 * Shows a checklist of books from a copied DataSet and reports the user's selection back to the
 * caller. The constructor copies the given DataSet and wraps each row of its first table in a
 * BookViewModel that the grid binds to. Keys and Space change IsChecked on those models. On
 * closing, each model's IsChecked is written back into the copy's tag column by position, and the
 * checked ma_qs codes are joined into strBooks. The caller reads strBooks and dsBooks after the
 * dialog returns.
 */
using Infragistics.Windows.DataPresenter;
using SmDefine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;

namespace SmPermissionQs
{
    public partial class FrmBookList : FormList
    {

        CodeValueBindingObject Voucher_Lan0;
        public DataSet dsBooks = null;
        List<BookViewModel> Books = null;
        public string strBooks = "";

        public FrmBookList(DataSet ds)
        {
            InitializeComponent();
            this.DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);
            // Works on a copy, so changing checks and then cancelling leaves the caller's DataSet
            // untouched; the caller copies dsBooks back only when the dialog returns true.
            dsBooks = ds.Copy();
            LoadData();
        }

        #region Functions
        private void LoadData()
        {
            // Books keeps row order, so Books[i] corresponds to dsBooks.Tables[0].Rows[i]; the
            // closing and Space handlers depend on this.
            Books =
                (
                    from book in dsBooks.Tables[0].AsEnumerable()
                    select new BookViewModel
                    {
                        ma_qs = book["ma_qs"].ToString().Trim(),
                        ten_qs = book["ten_qs"].ToString().Trim(),
                        ten_qs2 = book["ten_qs2"].ToString().Trim(),
                        IsChecked = Convert.ToBoolean(book["tag"])
                    }
                    ).ToList();

            GrdBookList.DataContext = new CommunityViewModel(Books);
        }
        #endregion

        #region From Event
        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            // Looked up at load rather than in the constructor; set true only when the display
            // language code is "V".
            Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            if (GrdBookList.Records.Count > 0)
            {
                GrdBookList.ActiveRecord = GrdBookList.Records[0] as DataRecord;
                GrdBookList.Focus();
            }

        }

        private void FormList_Closing(object sender, CancelEventArgs e)
        {
            if (Books.Count == 0) return;
            strBooks = "";
            List<BookViewModel> lst = Books.ToList();
            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].IsChecked) strBooks = strBooks + "," + lst[i].ma_qs;
                dsBooks.Tables[0].Rows[i]["tag"] = lst[i].IsChecked;
            }
            // Drops the leading comma added by the loop: checked codes A01 and B02 build
            // ",A01,B02" and end as "A01,B02".
            strBooks = (strBooks.Length == 0) ? "" : strBooks.Substring(1);
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {

            // Ctrl+A checks every book and Ctrl+U unchecks every book.
            if ((e.Key == Key.A) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                foreach (BookViewModel bm in Books)
                {
                    bm.IsChecked = true ;
                }
            }
            if ((e.Key == Key.U) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                foreach (BookViewModel bm in Books)
                {
                    bm.IsChecked = false;
                }
            }
            if ((e.Key == Key.Escape) && (Keyboard.Modifiers == ModifierKeys.None)) this.Close();
        }

        private void GrdBookList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int iIndex = -1;
            // Uses the active record's Index directly into Books, which holds only while grid
            // records stay in Books order.
            if (Keyboard.IsKeyDown(Key.Space) && GrdBookList.ActiveRecord != null)
            {
                iIndex = GrdBookList.ActiveRecord.Index;
                Books[iIndex].IsChecked = !Books[iIndex].IsChecked;
            }
        }
        #endregion

        private void ConfirmGV_OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

      

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
