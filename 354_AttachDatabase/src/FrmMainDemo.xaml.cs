/*
 * A dialog for the sample data-set name, checked the same way as the main name: it is required and
 * may not contain spaces or listed special characters. btnNhan_Click hides the window with isOK
 * true only when the check passes; cancel hides it with isOK false. Either way the text stays in
 * txtTenCSDLDemo for the caller. Down and Return act as Tab, Up as Shift+Tab, and Escape closes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
namespace AttachDatabase;

public partial class FrmMainDemo : Window, System.Windows.Markup.IComponentConnector
{
  public bool isOK;

  public FrmMainDemo() => this.InitializeComponent();

  private void Window_Loaded(object sender, RoutedEventArgs e)
  {
    // Starts false so closing without pressing OK reports no result.
    this.isOK = false;
    this.txtTenCSDLDemo.Focus();
    this.Dispatcher.BeginInvoke((Delegate) (Action) (() => this.Activate()), DispatcherPriority.Background, Array.Empty<object>());
  }

  private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
  {
    switch (e.Key)
    {
      case Key.Down:
      case Key.Return:
        // Unlike the login form, there is no ComboBox exception here, so Down always moves focus
        // forward.
        KeyEventArgs keyEventArgs1 = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab);
        keyEventArgs1.RoutedEvent = Keyboard.KeyDownEvent;
        InputManager.Current.ProcessInput((InputEventArgs) keyEventArgs1);
        e.Handled = true;
        break;
      case Key.Up:
        WinAPISenkey.SenKey(ModifierKeys.Shift, Key.Tab);
        e.Handled = true;
        break;
    }
  }

  private void Window_KeyDown(object sender, KeyEventArgs e)
  {
    switch (e.Key)
    {
      case Key.Up:
      case Key.Down:
        // Swallowed on key-down so only the key-up handler moves focus.
        e.Handled = true;
        break;
      case Key.Escape:
        e.Handled = true;
        this.Close();
        break;
    }
  }

  private void btnNhan_Click(object sender, RoutedEventArgs e)
  {
    if (!this.validateInput())
      return;
    this.isOK = true;
    // Hide keeps the window and its text readable after the dialog ends.
    this.Hide();
  }

  private void btnHuy_Click(object sender, RoutedEventArgs e)
  {
    this.isOK = false;
    this.Hide();
  }

  public bool validateInput()
  {
    if (string.IsNullOrEmpty(this.txtTenCSDLDemo.Text.Trim().ToString()))
    {
      int num = (int) MessageBox.Show("Vui lòng nhập tên bộ số liệu mẫu!", "Acme Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      this.txtTenCSDLDemo.Focus();
      return false;
    }
    // Any of these characters, including space, makes the name fail. Example: "Mau01" passes,
    // while "Mau.01" is rejected at the ".".
    string str1 = "/*-+.`!@#$%^&*()=\\|{}[];:'\",<>? ";
    string str2 = this.txtTenCSDLDemo.Text.Trim().ToString();
    for (int index = 0; index < str2.Length; ++index)
    {
      if (((IEnumerable<char>) str1.ToString()).Contains<char>(str2[index]))
      {
        int num = (int) MessageBox.Show("Tên bộ số liệu mẫu không được chứa khoảng trắng và các kí tự đặc biệt!", "Acme Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        this.txtTenCSDLDemo.Focus();
        return false;
      }
    }
    return true;
  }
}
