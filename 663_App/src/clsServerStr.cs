using System.Windows;

using System.Windows.Controls;


using JalroTra;


namespace App

{
}
