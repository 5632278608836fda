/*
 * Dialog for editing the relative help link stored for one language id. The constructor fills the
 * two text boxes from its arguments. OK writes to the helplink table only when the trimmed link
 * differs from the one passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using LordeVik;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmDefine;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
namespace JalroTra
{
    public partial class FrmRegisterF1 : Form
    {
        string HelpID;
        string Linktuong_doi;
        string WebRoot;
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
        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // With an unchanged link nothing is written and the dialog stays open. The comparison
            // trims, but the untrimmed text is what gets stored.
            if (!Linktuong_doi.Equals(txtLinktuong_doi.Text.Trim()))
            {
                SqlCommand sql = new SqlCommand();
                // Both statements go in one command: the delete removes every row for this
                // language, then the insert adds the new one, leaving one row per language id.
                sql.CommandText = "DELETE FROM helplink WHERE language_id = @language_id;";
                sql.CommandText += "INSERT INTO helplink(language_id, linktuong_doi) VALUES(@language_id1, @linktuong_doi);";
                sql.Parameters.Add("@language_id", System.Data.SqlDbType.VarChar).Value = HelpID;
                // The same id is bound under two parameter names, one for each statement.
                sql.Parameters.Add("@language_id1", System.Data.SqlDbType.VarChar).Value = HelpID;
                sql.Parameters.Add("@linktuong_doi", System.Data.SqlDbType.VarChar).Value = txtLinktuong_doi.Text;
                Sql.ExcuteNonQuery(sql);
                this.Close();
            }
            
        }
        void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
