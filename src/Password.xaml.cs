/*
 * WPF window whose constructor only builds the content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace EWalletAsm
{
    public partial class Password : Window
    {
        public Password()
        {
            // Without this call, none of the XAML-declared controls exist or appear.
            this.InitializeComponent();
        }
    }
}
