/*
 * The main window after login shows the current user's name in its title and registers itself as
 * App.TheMainWindow. Its menu opens the administration and analysis windows without blocking, both
 * owned by this window. It also opens the password dialog modally and sends the new password to
 * the server here.
 */
using System;
using System.Windows;
using WinUI.Communication;
using WinUI.Utils;

namespace WinUI.Windows
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
            // App.CurrentUser must be set before this window is created, or this line throws.
            Title = "Пользователь: " + App.CurrentUser.Name;
            App.TheMainWindow = this;
        }

        private void MenuAdmin_Click(object sender, RoutedEventArgs e)
        {
            new AdminWindow { Owner = this }.Show();
        }

        private void MenuChangePassword_Click(object sender, RoutedEventArgs e)
        {
            ChangePasswordWindow window = new ChangePasswordWindow { Owner = this };
            window.ShowDialog();

            // A null Password skips both the server call and any message.
            if (window.Password == null)
                return;

            try
            {
                ServerConnector.ChangePassword(App.CurrentUser.Id, window.Password);
                PopupMessageManager.Info("Пароль изменён.");
            }
            catch (Exception ex)
            {
                PopupMessageManager.Warning("Не удалось сменить пароль на сервере «" + App.ServerUrl + "».\n" + ex.Message);
            }
        }

        private void MenuAnalysis_Click(object sender, RoutedEventArgs e)
        {
            new EditAnalysisWindow { Owner = this }.Show();
        }
    }
}
