/*
 * A dialog that edits the help link stored for one language id. The constructor fills the text
 * boxes and keeps the original link. On OK, a changed link replaces that language's helplink rows
 * through one batched SQL command, then the window closes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Britevex.Windows.Forms;
using Britevex.Windows.Messages;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for frmRegisterF1.xaml
    /// </summary>
    public partial class FrmRegisterF1 : Form
    {
        #region Field
        /// <summary>
        /// Language id from the constructor; it keys both the delete and the insert on OK.
        /// </summary>
        private string HelpID;
        private string Linktuong_doi;
        private string WebRoot;
        #endregion

        #region Constructor

        public FrmRegisterF1(string _languageID, string _linktuong_doi, string _root)
        {
            InitializeComponent();
            HelpID = _languageID;
            Linktuong_doi = _linktuong_doi;
            WebRoot = _root;
            txtLanguageID.Text = _languageID;
            txtLinktuong_doi.Text = _linktuong_doi;
            txtLinktuong_doi.Focus();
        }
        #endregion

        #region Event
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // If the trimmed text equals the original link, nothing is written and the dialog
            // stays open.
            if (!Linktuong_doi.Equals(txtLinktuong_doi.Text.Trim()))
            {
                SqlCommand cmd = new SqlCommand();
                // Both statements run in one command, so the language's old rows go before the new
                // row is inserted.
                cmd.CommandText = "DELETE FROM helplink WHERE language_id like @language_id;";
                cmd.CommandText += "INSERT INTO helplink(language_id, linktuong_doi) VALUES(@language_id1, @linktuong_doi);";
                cmd.Parameters.Add("@language_id", SqlDbType.VarChar).Value = HelpID;
                cmd.Parameters.Add("@language_id1", SqlDbType.VarChar).Value = HelpID;
                cmd.Parameters.Add("@linktuong_doi", SqlDbType.VarChar).Value = txtLinktuong_doi.Text;
                Sql.ExcuteNonQuery(cmd);
                this.Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
