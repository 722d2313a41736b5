/*
 * Displays a product name, a validity text and a serial key given at construction, and a copy
 * button puts the shown key on the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.Ultimate.Controls
{
    /// <summary>
    /// Interaction logic for SerialKeysInfoCtrl.xaml
    /// </summary>
    public partial class SerialKeysInfoCtrl : UserControl
    {
        public SerialKeysInfoCtrl(string productName, string validTill, string serialKey)
        {
            InitializeComponent();
            txtBlockProductName.Text = productName;
            txtBlockValidDate.Text = validTill;
            txtBlockSerialKey.Text = serialKey;
        }

        private void copyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Leading and trailing whitespace is trimmed first, so any padding in the displayed
            // text is not pasted along with the key.
            Clipboard.SetText(txtBlockSerialKey.Text.Trim());
        }
    }
}
