/*
 * Loads the stored definition of a named view or procedure from the dataset picked in the combo
 * box and shows it in a rich text box. Both fetch buttons run sp_helptext on the typed name and
 * join the returned rows into one string. The first button shows that text read-only and disables
 * OK. The edit button rewrites the first CREATE PROCEDURE, PROC or VIEW header as ALTER, makes the
 * box editable and enables OK. OK then sends the box text to C_Data.ThucThi for the same dataset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using DevExpress.XtraReports.UI;
using System.Windows.Documents;


namespace Database
{
    /// <summary>
    /// Interaction logic for AlterViewStore.xaml
    /// </summary>
    public partial class AlterViewStore : Window
    {
        public AlterViewStore()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The combo is filled with the Ten of each C_Data in FrmMain.List_database; its text is
        /// later passed as the dataset name to GetDataQuery and ThucThi.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbbListData.Items.Clear();
            foreach (C_Data item in FrmMain.List_database)
            {
                cbbListData.Items.Add(item.Ten);
            }
        }
        private void btSetSize_Click(object sender, RoutedEventArgs e)
        {

        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The box is cleared before validation, so a failed check leaves it empty.
            this.richTextBox1.Document.Blocks.Clear();
            if (cbbListData.Text.Trim() == "")
            {
                MessageBox.Show("Không có bộ số liệu");
                return;
            }            
                  
            if (string.IsNullOrEmpty(this.txtName.Text.Trim()))
            {
                MessageBox.Show("Chưa vào tên VIEW/PROC", "Error");
                this.txtName.Focus();
                return;
            }
            try
            {
                string strBlock = "";
                // Brackets wrap the name and each ] is doubled, so a name such as a]b is sent as
                // [a]]b], one bracketed identifier.
                string strq = "exec sp_helptext [" + txtName.Text.Trim().Replace("]", "]]") + "]"; 
                
                    
                DataSet ds = C_Data.GetDataQuery(strq, cbbListData.Text);
                // A null result ends the handler without a message, leaving the box empty.
                if (ds == null)
                {
                    return;
                }
                // Read-only view: OK is disabled, so text shown here cannot be executed.
                this.richTextBox1.IsReadOnly = true;
                this.btOk.IsEnabled = false;


                // sp_helptext returns the definition over many rows in one column; the rows are
                // joined with no separator, so line breaks come only from the row text.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    strBlock += dr[0].ToString();
                }


                    this.richTextBox1.Document.Blocks.Add(new Paragraph(new Run(strBlock)));
                


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erorr!");
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // The whole document text, with any edits, is sent to ThucThi against the selected
            // dataset.
            TextRange textRange = new TextRange(richTextBox1.Document.ContentStart,richTextBox1.Document.ContentEnd);
            string str = textRange.Text;
            C_Data.ThucThi(str, true, cbbListData.Text);
        }

        private void btSua_Click(object sender, RoutedEventArgs e)
        {
            if (cbbListData.Text.Trim() == "")
            {
                MessageBox.Show("Không có bộ số liệu");
                return;
            }     
            
            // Unlike button1, the dataset check runs before the box is cleared, so a missing
            // dataset leaves the old text in place.
            richTextBox1.Document.Blocks.Clear();           
                  
            if (string.IsNullOrEmpty(this.txtName.Text.Trim()))
            {
                MessageBox.Show("Chưa vào tên VIEW/PROC", "Error");
                this.txtName.Focus();
                return;
            }
            try
            {
                string strBlock = "";
                string strq = "exec sp_helptext [" + txtName.Text.Trim().Replace("]", "]]") + "]";


                DataSet ds = C_Data.GetDataQuery(strq, cbbListData.Text);
                
                if (ds == null)
                {
                    return;
                }
                
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    strBlock += dr[0].ToString();
                }
                // Edit mode: the box becomes writable and OK is enabled for the rewritten text.
                richTextBox1.IsReadOnly = false;
                this.btOk.IsEnabled = true;
                // Searches run on an uppercase copy so they ignore case, and each position found
                // is applied to strBlock, which has the same length.
                string str = strBlock.ToUpper();
                // Each pattern ends in one space, so "CREATE PROC " does not match "CREATE
                // PROCEDURE ", and a header followed by a tab or line break is not found.
                string SearchStr = "CREATE PROCEDURE ";
                string SearchStrPro = "CREATE PROC ";
                string SearchStrView = "CREATE VIEW ";


                string strBlock1 = "";
                string strBlockTemp = "";
                

               

                // The pass rewrites only the earliest CREATE PROCEDURE, PROC or VIEW header, then
                // the loop ends. Example: "create view v as select 1" becomes
                // "\r\nGO\r\n ALTER VIEW v as select 1".
                while ((str.IndexOf(SearchStr) >= 0 || str.IndexOf(SearchStrPro) >=0) ||(str.IndexOf(SearchStrView) >=0) )
                {
                    int pos = -1;
                    int length = 0;
                    if (str.IndexOf(SearchStr) >= 0)
                    {
                        pos = str.IndexOf(SearchStr);
                        length = SearchStr.Length;
                    }

                    // The PROC and VIEW checks replace pos only when their match starts earlier,
                    // so the earliest header of the three wins.
                    if (str.IndexOf(SearchStrPro) >= 0 && (pos < 0 || str.IndexOf(SearchStrPro) < pos))
                    {
                        pos = str.IndexOf(SearchStrPro);
                        length = SearchStrPro.Length;
                    }
                    if (str.IndexOf(SearchStrView) >= 0 && (pos < 0 || str.IndexOf(SearchStrView) < pos))
                    {
                        pos = str.IndexOf(SearchStrView);
                        length = SearchStrView.Length;
                    }

                    // The header is cut from the original text by position and length, then
                    // uppercased before CREATE is swapped; "create proc " becomes "\r\nGO\r\n
                    // ALTER PROC ".
                    strBlock1 = strBlock.Substring(pos, length);
                    strBlockTemp = strBlock1.ToUpper().Replace("CREATE ", "\r\nGO\r\n ALTER ");
                    strBlock = strBlock.Substring(0, pos) + strBlockTemp + strBlock.Substring(pos + length);
                    str = strBlock.ToUpper();
                    break;
                }
                    // The GO is removed, so the text does not start with a batch separator.
                    int posgo = strBlock.IndexOf("\r\nGO\r\n");
                    // IndexOf removes the first such sequence; when no header was rewritten, the
                    // text is shown unchanged unless it already contains that sequence.
                    if (posgo >= 0)
                        this.richTextBox1.Document.Blocks.Add(new Paragraph(new Run(strBlock.Remove(posgo, "\r\nGO\r\n".Length))));
                    else
                        this.richTextBox1.Document.Blocks.Add(new Paragraph(new Run(strBlock)))

                ;
            }
            catch(Exception ex)
            {
                // Failures from the query, such as an unknown object name, are shown as the
                // exception message.
                MessageBox.Show(ex.Message, "Erorr!");
            }
            
        }
    }
}
