/*
 * Code-behind for a voucher entry form built on FormTrans. The constructor loads the XAML and
 * hides one customer-name column by language. It then hands four input controls to the base form
 * as C_QS, C_NgayHT, C_Ma_nt and C_So_ct, and adjusts styling for the drill-down setting and the
 * English layout. A dependency-property callback reruns Update_Info_from_soct0 on the first
 * GrdCtgt record when so_ct0 changes. change_Property shows or hides that record in edit mode
 * depending on whether GrdCt has rows.
 */
using System;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LorlaNor;
using SmVoucherLib;
using System.Linq;
using System.Windows.Media;

namespace Poctpn3
{
   /// <summary>
   /// Interaction logic for FrmPoctpn3.xaml
   /// </summary>
   public partial class FrmPoctpn3 : FormTrans
   {
      public string Old_ma_kho = string.Empty;
      public string Old_ma_thue = string.Empty;
      public string Old_thue_suat = string.Empty;

      /// <summary>
      /// Static, so every open instance of this form reads and writes the same edit-mode flag.
      /// </summary>
      public static JalroTra.CodeValueBindingObject IsInEditMode;

      private JalroTra.CodeValueBindingObject Sd2Dvt;
      private JalroTra.CodeValueBindingObject Voucher_Ma_nt0;
      private JalroTra.CodeValueBindingObject IsCheckedSua_tien;
      private JalroTra.CodeValueBindingObject Voucher_Lan0;
      private JalroTra.CodeValueBindingObject IsCheckedSua_Thue;
      private JalroTra.CodeValueBindingObject IsCheckedSua_tkthue;
      public static JalroTra.CodeValueBindingObject Ma_GD_Value;
      private JalroTra.CodeValueBindingObject istrungTT;
      private JalroTra.CodeValueBindingObject Use_tax;
      private JalroTra.CodeValueBindingObject Check_CtrowNum;
      private DataSet DsVitual;
      private DataSet dsCheckData;
      private CodeChecker dsdm = new CodeChecker();
      private bool txtDiaChiFocusable = true;
      private DataTable tblpb = null;

      #region DependencyProperty
      /// <summary>
      /// Acts only when GrdCtgt has at least one record, and refreshes only the first one.
      /// </summary>
      private static void changeCall(DependencyObject sender, DependencyPropertyChangedEventArgs e)
      {
         FrmPoctpn3 frm = sender as FrmPoctpn3;
         if (frm.GrdCtgt.Records.Count != 0) frm.Update_Info_from_soct0(frm.GrdCtgt.Records[0] as DataRecord);
      }

      /// <summary>
      /// Nếu so_ct0 thay đổi -> call hàm Update...
      /// </summary>
      private string Fieldso_ct0
      {
         get
         {
            // Returns the stored value's ToString() text.
            return GetValue(Fieldso_ct0Property).ToString();
         }
         set
         {
            SetValue(Fieldso_ct0Property, value);
         }
      }
      #endregion
      public FrmPoctpn3()
      {
         InitializeComponent();
         // Must come after InitializeComponent, because GrdCtgt and its field layouts exist only
         // once the XAML has loaded.
         InitLayout();
         img_mst_info.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));

         this.C_QS = txtMa_qs;
         this.C_NgayHT = txtNgay_ct;
         this.C_Ma_nt = cbMa_nt;
         this.C_So_ct = txtSo_ct;

         // When DrillDownType is "1", the label is drawn blue, underlined and with a hand cursor
         // so it reads as a clickable link.
         if (BrowseHelper.DrillDownType == "1")
         {
            lblstt_rec_pc.Foreground = Brushes.Blue;
            lblstt_rec_pc.Cursor = System.Windows.Input.Cursors.Hand;
            lblstt_rec_pc.TextDecorations = TextDecorations.Underline;
         }

         if (StartUpTrans.M_LAN.Equals("E"))
         {
            // In the English layout the second of the four total-grid columns is star-sized and
            // takes whatever width is left.
            grdTotal.SetValue(JalroTra.GridLayout.ColumnWidthsProperty, "560,12*,252,140");
         }
      }

      private void InitLayout()
      {
         var fieldCollection = GrdCtgt.FieldLayouts[0].Fields;
         // Vietnamese hides ten_kh2 and any other language hides ten_kh. The Any check keeps the
         // indexer from being used on a field the layout lacks.
         if (StartUpTrans.M_LAN == "V")
         {
            if (fieldCollection.Any(x => x.Name == "ten_kh2"))
               fieldCollection["ten_kh2"].Visibility = Visibility.Collapsed;
         }
         else
         {
            if (fieldCollection.Any(x => x.Name == "ten_kh"))
               fieldCollection["ten_kh"].Visibility = Visibility.Collapsed;
         }
      }


      private void change_Property()
      {
         // Only in edit mode with exactly one GrdCtgt record. With zero or several records nothing
         // changes. Hidden keeps the row's space, unlike Collapsed.
         if (IsInEditMode.Value)
         {
            if (GrdCtgt.Records.Count == 1)
            {
               if (GrdCt.Records.Count == 0)
               {
                  GrdCtgt.Records[0].Visibility = Visibility.Hidden;
               }
               else
               {
                  GrdCtgt.Records[0].Visibility = Visibility.Visible;
               }
            }
         }
      }
   }
}
