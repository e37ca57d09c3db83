/*
 * Dialog that asks for a new password twice and exposes it through Password only when both entries
 * match and have at least 8 characters. The caller reads Password after the window closes.
 */
using System;
using System.Windows;
using WinUI.Utils;

namespace WinUI.Windows
{
    /// <summary>
    /// Логика взаимодействия для ChangePasswordWindow.xaml
    /// </summary>
    public partial class ChangePasswordWindow : Window
    {
        /// <summary>
        /// Stays null unless Accept passed both checks, so null means the dialog was closed without
        /// a valid password.
        /// </summary>
        public String Password { get; set; }

        public ChangePasswordWindow()
        {
            InitializeComponent();
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Mismatch is checked first: "abc" against "abd" reports the mismatch, not the length.
            if (PwdOne.Password != PwdTwo.Password)
            {
                PopupMessageManager.Info("Пароли не совпадают!");
                return;
            }

            // Length counts characters: a matching 7-character password is rejected, 8 is
            // accepted.
            if (PwdOne.Password.Length < 8)
            {
                PopupMessageManager.Info("Пароль должен быть длиной минимум в 8 символов!");
                return;
            }

            Password = PwdOne.Password;

            this.Close();
        }
    }
}
