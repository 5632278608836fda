/*
 * Looks up goods by the text in txtSearch with a Classifier that all instances share, shows the
 * resulting table in the brw grid and sets a note saying whether matches were found. Giam_ck holds
 * the answer. A search sets it to the classifier's prediction, and the two buttons set it to 1 or
 * 0 and close the dialog. The static Search(string) fills the box, runs the lookup before the form
 * is shown and then shows it modally.
 */
using Smtracuuthue;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InvtLib {
    /// <summary>
    /// Interaction logic for FrmGiamthue.xaml
    /// </summary>
    public partial class FrmGiamthue : JalroTra.Form {
             

        /// <summary>
        /// Created on the first search and then reused by every form instance, because the field is
        /// static.
        /// </summary>
        private static Classifier cls = null;
        public int Giam_ck { get; set; } 
        public FrmGiamthue() {
            InitializeComponent();
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Enter in the search box runs a search (see txtSearch_KeyDown) instead of getting the
            // base form's Enter handling.
            if (sender == txtSearch) return false;
           
            return base.IsEnterToPassObject(sender);
        }

        private void btnCoGiam_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult to true closes the dialog, so Search(string) returns 1.
            this.Giam_ck = 1;
            this.DialogResult = true;
        }

        private void btnKoGiam_Click(object sender, RoutedEventArgs e) {
            // Same as the other button, but Search(string) returns 0.
            this.Giam_ck = 0;
            this.DialogResult = true;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        private void Search()
        {            
            if (cls == null) cls = Classifier.Create();
            ResultSet r = cls.Predict(txtSearch.Text);
            DataTable dt = cls.ToTable(r);            
            brw.DataSource = dt.DefaultView;
            // When r is null, Giam_ck keeps its earlier value.
            if (r != null) this.Giam_ck = r.Predict;
            // The note's language follows IsVie, and its wording depends on whether the table has
            // rows.
            if(dt.Rows.Count == 0)
                if(JalroTra.StartupBase.IsVie) lblNote.Text = "Không tìm thấy các mặt hàng giảm thuế và không giảm thuế gtgt theo phụ lục I, II, III của nghị định 44/2023/NĐ-CP và phụ lục QĐ 43/2018/QĐ-TTg.";
                else lblNote.Text = "Not found goods reduction and no non-reduction of VAT are according to Appendix I, II, III of Decree 44/2023/ND-CP and Appendix Decision 43/2018/QĐ-TTg.";
            else
                if (JalroTra.StartupBase.IsVie) lblNote.Text = "Kết quả tra cứu các mặt hàng giảm thuế và không giảm thuế gtgt theo phụ lục I, II, III của nghị định 44/2023/NĐ-CP và phụ lục QĐ 43/2018/QĐ-TTg.";
                else lblNote.Text = "The results of searching for goods to reduction and non-reduction of VAT are according to Appendix I, II, III of Decree 44/2023/ND-CP and Appendix Decision 43/2018/QĐ-TTg.";
        }

        public static int Search(string text)
        {
            FrmGiamthue frm = new FrmGiamthue();
            frm.txtSearch.Text = text;
            frm.Search();
            // A dialog closed without either button gives -1, so callers can tell a cancelled
            // dialog from the answers 0 and 1.
            if (frm.ShowDialog() == false) return -1;
            else return frm.Giam_ck;
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Only a plain Enter triggers the search, not Enter held with Shift, Ctrl or Alt.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Enter)
                Search();
        }
    }
}
