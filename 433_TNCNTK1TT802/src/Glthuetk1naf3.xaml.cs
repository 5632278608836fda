/*
 * Runs a modal dialog with four numeric boxes and reports whether it closed through the OK
 * handler. On load the boxes take number formats from StartUp and focus goes to txtDs. ShowDialog
 * returns false unless ConfirmGridView_OnOk ran first.
 */
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Windows.Threading;
using Sm;
using SmErrorLib;
using SmReport;
using LorlaNor;

namespace TNCNTK1_TT80_2
{
    internal class CellData
    {
        /// <summary>
        /// Every property is a string, including MaxLen, MinValue and MaxValue.
        /// </summary>
        public string Encode { get; set; }
        public string Value { get; set; }
        public string Controltype { get; set; }
        public string Path { get; set; }
        public string MaxLen { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string HelpContextID { get; set; }
        public string DefaultValue { get; set; }
    }
    
	public partial class Glthuetk1nAF3 : FormFilter
	{
        #region Khai bao bien
       
        /// <summary>
        /// Only ConfirmGridView_OnOk sets this to true, so closing any other way leaves it false.
        /// </summary>
        private bool bResult;
        #endregion

        #region Khoi tao
        public Glthuetk1nAF3()
		{
			this.InitializeComponent();
		}
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        #endregion


        #region XuLyCuaXamWindow
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bResult = true;
            this.Close();
        }
        #endregion

        private void FrmGlthuetk1nAF3_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            // The two _nt boxes share one format and the other two share another.
            txtDs_nt.Format = txtThue_nt.Format = StartUp.Ip_tien_nt;
            txtDs.Format = txtThue.Format = StartUp.Ip_tien;
            txtDs.Focus();
        }


        /// <summary>
        /// Selecting all the text on focus lets typed input replace the old number.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
