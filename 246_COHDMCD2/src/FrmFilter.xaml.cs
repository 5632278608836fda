/*
 * Report filter dialog that validates the account, order-date and document-date inputs and builds
 * a SQL WHERE condition from the unit, customer, order-number range and grid filter. It then hides
 * itself and passes everything to StartUp.CallReport. Account lookups fill a label in the current
 * language and cache both names in the static ten_tk/ten_tk2.
 */
using System;
using System.Windows;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmReport4;

namespace COHDMCD2{

/// <summary>
/// Interaction logic for frmfilter.xaml
/// </summary>
public partial class FrmFilter : FormFilter{
/// <summary>
/// Both language names of the last looked-up account; static, so every FrmFilter instance shares
/// them.
/// </summary>
public static string ten_tk;
public static string ten_tk2;
public bool isFirstLoad = true;
public FrmFilter(){
InitializeComponent();
BindingSysObj = StartupBase.SysObj;
Loaded += FrmFilter_Loaded;
}

/// <summary>
/// A preset account is looked up on load so its name shows before the user leaves the box.
/// </summary>
private void FrmFilter_Loaded(object sender, RoutedEventArgs e){
GridSearch.SysObj = StartupBase.SysObj;
GridSearch.tableList = StartUp.TableList;

if (!string.IsNullOrEmpty(txttk.Text.Trim())){
txttk.SearchInit();

// Language code V shows ten_tk and any other code shows ten_tk2, while both names are cached; with
// no matching row, the names and label are cleared.
if (txttk.RowResult != null){
if (StartupBase.M_LAN.Trim().ToUpper().Equals("V")){
tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
}
else{
tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
}
ten_tk = txttk.RowResult["ten_tk"].ToString();
ten_tk2 = txttk.RowResult["ten_tk2"].ToString();
}
else
ten_tk = ten_tk2 = tblten_tk.Text = "";
}

txttk.IsFocus = true;
}

private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e){
if (CheckValid()){
StartUp.mau_bc = Convert.ToInt16(cbmau_bc.Value);
Hide();

var strCondition = GetStringCondition();
// Each date goes to StartUp as dd-MM-yyyy only when its box has text; an empty box leaves that
// StartUp field unchanged.
if (!string.IsNullOrEmpty(txtngay_dh1.Text))
StartUp.hdTuNgay_ = string.Format("{0:dd-MM-yyyy}", txtngay_dh1.Value);
if(!string.IsNullOrEmpty(txtngay_dh2.Text))
StartUp.hdDenNgay_ = string.Format("{0:dd-MM-yyyy}", txtngay_dh2.Value);
if(!string.IsNullOrEmpty(txtngay_ct1.Text))
StartUp.ctTuNgay_ = string.Format("{0:dd-MM-yyyy}", txtngay_ct1.Value);
if(!string.IsNullOrEmpty(txtngay_ct2.Text))
StartUp.ctDenNgay_ = string.Format("{0:dd-MM-yyyy}", txtngay_ct2.Value);
// Each empty date box is sent as an empty string, otherwise the editor's raw value is sent.
StartUp.CallReport(isFirstLoad, string.IsNullOrEmpty(txtngay_dh1.Text) ? "" :txtngay_dh1.Value, string.IsNullOrEmpty(txtngay_dh2.Text) ? "" :txtngay_dh2.Value, string.IsNullOrEmpty(txtngay_ct1.Text) ? "" :txtngay_ct1.Value, string.IsNullOrEmpty(txtngay_ct2.Text) ? "" :txtngay_ct2.Value, txttk.Text, txtMa_qs.Text, tblten_tk.Text, strCondition, StartUp.mau_bc);

}
}

/// <summary>
/// Starts from 1=1 so every filter can be appended with ' and '; with no input the result stays
/// 1=1.
/// </summary>
public string GetStringCondition(){
var len_ma_hdm = StartupBase.SysObj.GetDatabaseFieldLength("ma_hdm");
var condition = "1=1";
// Prefix match through LIKE; single quotes are doubled to stay inside the string literal.
if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
condition += " and ma_dvcs like '" + txtma_dvcs.Text.Replace("'", "''") + "%'";
// Order numbers are compared right-aligned: with field length 8, input 123 becomes '     123' and
// meets dbo.PadL(RTRIM(ma_hdm), 8, ' '), so shorter codes sort first, as numbers would.
if (!string.IsNullOrEmpty(txtSo_dh1.Text))
condition += " and dbo.PadL(RTRIM(ma_hdm), " + len_ma_hdm + ", ' ') >= '" + txtSo_dh1.Text.Trim().PadLeft(len_ma_hdm, ' ').Replace("'", "''") + "'";
if (!string.IsNullOrEmpty(txtSo_dh2.Text))
condition += " and dbo.PadL(RTRIM(ma_hdm), " + len_ma_hdm + ", ' ') <= '" + txtSo_dh2.Text.Trim().PadLeft(len_ma_hdm, ' ').Replace("'", "''") + "'";
if (!string.IsNullOrEmpty(txtKh.Text.Trim()))
condition += " and ma_kh like '" + txtKh.Text.Replace("'", "''") + "%'";

// Only the first generated grid filter is appended, and only when it is non-empty.
GridSearch._GenerateSQLString();
if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])){
condition += " and " + GridSearch.arrStrFilter[0];
}
return condition;
}

/// <summary>
/// Document dates are required, must be valid and must be in order. Order dates are checked only
/// when typed, and because those checks skip isValid, one pass can show several messages.
/// </summary>
private bool CheckValid(){
var isValid = true;
if (!txtngay_ct1.IsValueValid){
ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
MessageBoxImage.Asterisk);
txtngay_ct1.Focus();
isValid = false;
}
else if (!txtngay_ct2.IsValueValid){
ExMessageBox.Show(80, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
MessageBoxImage.Asterisk);
txtngay_ct2.Focus();
isValid = false;
}
else if ((txtngay_ct1.dValue == DateTime.MinValue || txtngay_ct2.dValue == DateTime.MinValue) && isValid){
ExMessageBox.Show(85, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
MessageBoxImage.Asterisk);
isValid = false;
}
if (txtngay_ct1.dValue != DateTime.MinValue && txtngay_ct2.dValue != DateTime.MinValue && isValid){
if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value){
ExMessageBox.Show(95, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
MessageBoxImage.Asterisk);
isValid = false;
txtngay_ct1.Focus();
}
}

if (!string.IsNullOrEmpty(txtngay_dh1.Text.Trim()))
if (!txtngay_dh1.IsValueValid){

ExMessageBox.Show(250, StartupBase.SysObj, "Ngày lọc đh không hợp lệ!", "", MessageBoxButton.OK,
MessageBoxImage.Asterisk);
txtngay_dh1.Focus();
isValid = false;
}

if (!string.IsNullOrEmpty(txtngay_dh2.Text.Trim()))
if (!txtngay_dh2.IsValueValid){
ExMessageBox.Show(300, StartupBase.SysObj, "Ngày lọc đh không hợp lệ!", "", MessageBoxButton.OK,
MessageBoxImage.Asterisk);
txtngay_dh2.Focus();
isValid = false;
}
if (txtngay_dh1.dValue != DateTime.MinValue && txtngay_dh2.dValue != DateTime.MinValue && isValid){
if ((DateTime)txtngay_dh1.Value > (DateTime)txtngay_dh2.Value){
ExMessageBox.Show(450, StartupBase.SysObj, "Ngày lọc đh không hợp lệ!", "", MessageBoxButton.OK,
MessageBoxImage.Asterisk);
isValid = false;
txtngay_dh1.Focus();
}
}


// The account is checked last, only when everything else passed, and focus returns to the account
// box.
if (!txttk.CheckLostFocus() && isValid){
ExMessageBox.Show(100, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK,
MessageBoxImage.Asterisk);
isValid = false;
txttk.IsFocus = true;
}
return isValid;
}

/// <summary>
/// Here the language code is compared exactly with V, without the trimming and upper-casing used
/// for accounts.
/// </summary>
private void txtKh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e){
if (txtKh.RowResult != null){
if (StartupBase.M_LAN == "V") tblTen_kh.Text = txtKh.RowResult["ten_kh"].ToString();
else tblTen_kh.Text = txtKh.RowResult["ten_kh2"].ToString();
}
else
tblTen_kh.Text = "";
}

/// <summary>
/// Reruns the naming logic on every exit from the account box, so the label and cache follow the
/// latest lookup.
/// </summary>
private void txttk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e){
if (txttk.RowResult== null){
ten_tk = ten_tk2 = tblten_tk.Text = "";
return;
}
if (StartupBase.M_LAN.Trim().ToUpper().Equals("V")){
tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
}
else{
tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
}
ten_tk = txttk.RowResult["ten_tk"].ToString();
ten_tk2 = txttk.RowResult["ten_tk2"].ToString();
}
}
}
