/*
 * A dialog that asks for a data-set name, checks that it is not empty and has no spaces or listed
 * special characters, and on OK hides with isOK set so the caller can read the name from
 * txtTenCSDL. Down and Return move focus forward, Up moves it back, and Escape closes the window.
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

public partial class FrmMain : Window, System.Windows.Markup.IComponentConnector
{
  public bool isOK;

  public FrmMain() => this.InitializeComponent();

  private void Window_Loaded(object sender, RoutedEventArgs e)
  {
    // Starts false; only btnNhan_Click sets it true, after validation passes.
    this.isOK = false;
    this.txtTenCSDL.Focus();
    this.Dispatcher.BeginInvoke((Delegate) (Action) (() => this.Activate()), DispatcherPriority.Background, Array.Empty<object>());
  }

  private void btnNhan_Click(object sender, RoutedEventArgs e)
  {
    if (!this.validateInput())
      return;
    this.isOK = true;
    // Hide keeps the window and its text available to the caller.
    this.Hide();
  }

  public bool validateInput()
  {
    if (string.IsNullOrEmpty(this.txtTenCSDL.Text.Trim().ToString()))
    {
      int num = (int) MessageBox.Show("Vui lòng nhập tên bộ số liệu!", "Acme Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      this.txtTenCSDL.Focus();
      return false;
    }
    // A name fails if it contains any of these characters, including space. Because the text is
    // trimmed first, only inner spaces fail. Example: "KeToan11" passes, while "Ke Toan" and
    // "KT-11" are rejected.
    string str1 = "/*-+.`!@#$%^&*()=\\|{}[];:'\",<>? ";
    string str2 = this.txtTenCSDL.Text.Trim().ToString();
    for (int index = 0; index < str2.Length; ++index)
    {
      if (((IEnumerable<char>) str1.ToString()).Contains<char>(str2[index]))
      {
        int num = (int) MessageBox.Show("Tên bộ số liệu không được chứa khoảng trắng và các kí tự đặc biệt!", "Acme Accounting 11", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        this.txtTenCSDL.Focus();
        return false;
      }
    }
    return true;
  }

  private void btnHuy_Click(object sender, RoutedEventArgs e)
  {
    this.isOK = false;
    this.Hide();
  }

  private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
  {
    switch (e.Key)
    {
      case Key.Down:
      case Key.Return:
        // A synthetic Tab key-down moves focus to the next control; Up goes back through
        // Shift+Tab.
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
        // Swallowed here because the key-up handler does the navigation.
        e.Handled = true;
        break;
      case Key.Escape:
        e.Handled = true;
        this.Close();
        break;
    }
  }
}
