/*
 * Collects argument values for one named database routine and runs it. LoadListPrameter turns a
 * comma-separated parameter list into rows, each with a label and a text box. It then reads the
 * routine's type from sys.objects and picks a SQL template. AcceptButton_Click fills that template
 * with the entered values and sends it through Startup.ExcuteReader, showing the result in the
 * main form's grid. FunctionName must be set before LoadListPrameter runs, because both the type
 * lookup and the template use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data.SqlClient;
using JalroTra;

namespace DataAnalysis
{
    /// <summary>
    /// Interaction logic for FormFunction.xaml
    /// </summary>
    public partial class FormFunction : Window
    {
        public FormFunction()
        {
            InitializeComponent();
        }

        #region Method
        private string sqlFormat;
        private bool isFunc;
        public string FunctionName
        {
            get { return functionName; }
            set { functionName = value; }
        }
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter acts like Tab: focus moves to the next control and its text is selected,
                // so values can be typed one after another.
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(tRequest);
                    if (Keyboard.FocusedElement is TextBox)
                        (Keyboard.FocusedElement as TextBox).SelectAll();
                    if (Keyboard.FocusedElement is PasswordBox)
                        (Keyboard.FocusedElement as PasswordBox).SelectAll();
                }
            }
            else if (e.Key == Key.Escape)
            {
                Close();
            }
            else base.OnKeyDown(e);
        }
        public void LoadListPrameter(string listParas)
        {
            string[] arChar = listParas.Split(new char[] { ',' });
            for (int i = 0; i < arChar.Length; i++)
            {
                this.gridParams.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
                #region Parameter
                string actionName = arChar[i].Trim();
                // Keeps the text before the first space, so "@from date = null" becomes "@from".
                // Each entry must contain a space, or IndexOf returns -1 and Substring throws.
                actionName = actionName.Substring(0, actionName.IndexOf(' '));
                TextBlock tbParam = new TextBlock() { Text = actionName };
                Grid.SetRow(tbParam, i);
                Grid.SetColumn(tbParam, 0);
                gridParams.Children.Add(tbParam);

                // An entry with "=" is taken to have a default value. The flag goes in the text
                // box's Tag so AcceptButton_Click can send "default" when the box is left empty.
                bool IsDefault = arChar[i].Contains("=");

                // TabIndex follows the parameter order, so Enter and Tab move through the boxes in
                // the order the values are sent.
                TextBox txtbParam = new TextBox() { Margin = new Thickness(0, 2, 0, 2), TabIndex = i, Tag = IsDefault };
                Grid.SetRow(txtbParam, i);
                Grid.SetColumn(txtbParam, 2);
                gridParams.Children.Add(txtbParam);
                if (i == 0) txtbParam.Focus();
                #endregion
            }

            // Only the routine's type code decides the call form. Quotes are doubled so a name
            // containing ' still forms a valid literal.
            string type = this.ExecuteScalar(@"select type from sys.Objects where name = '" + (FunctionName ?? "").Replace("'", "''") + "'").ToString();
            isFunc = type == "FN";
            // For a scalar function F the template is "select dbo.F({0})". For anything else it is
            // "F {0}", which runs as a procedure call with its arguments.
            sqlFormat = isFunc ? "select dbo." + FunctionName + "({0})" : FunctionName + " {0}";
        }

        public object ExecuteScalar(string sql)
        {
            SqlCommand cm = new SqlCommand(sql, new SqlConnection(Startup.M_Connect_String));
            try
            {
                cm.Connection.Open();
                return cm.ExecuteScalar();
            }
            finally
            {
                cm.Connection.Close();
            }
        }
        #endregion

        #region Event
        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            string listParams = " ";
            // Children were added label-then-box in parameter order, so the text boxes come out in
            // argument order.
            foreach (var item in gridParams.Children)
            {
                if (item is TextBox)
                {
                    var txtb = item as TextBox;
                    if ((bool)txtb.Tag && txtb.Text == "")
                    {
                        listParams += "default,";
                        continue;
                    }
                    listParams += "'" + txtb.Text.Replace("'", "''") + "',";
                }
            }
            listParams = listParams.Remove(listParams.Length - 1);
            SqlCommand cmd = new SqlCommand(string.Format(sqlFormat, listParams));
            try
            {
                // ExcuteReader opens its own connection and attaches it to cmd. Its exceptions
                // reach the catch below, which leaves the form open so the values can be
                // corrected.
                Startup._Form.grdExeFunc.DataSource = Startup.ExcuteReader(cmd).DefaultView;
                Startup._Form.tabresult_exefun.IsSelected = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            // Closes the connection ExcuteReader attached if it is still open, for example when
            // Fill threw after Open.
            if (cmd.Connection != null && !(cmd.Connection.State == System.Data.ConnectionState.Closed)) cmd.Connection.Close();
            cmd.Dispose();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        private string functionName;
    }
}
