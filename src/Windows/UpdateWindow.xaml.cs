using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace WinUI.Windows
{
    /// <summary>
    /// Логика взаимодействия для UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private readonly TaskCompletionSource<bool> _continuePressed = new TaskCompletionSource<bool>();
        private bool _canClose;

        public UpdateWindow()
        {
            this.InitializeComponent();
        }

        public void SetStatus(string text)
        {
            TextStatus.Text = text;
        }

        public void SetProgress(int percent)
        {
            ProgressDownload.Value = percent;
        }

        /// <summary>
        /// Показывает ошибку и кнопку «Продолжить».
        /// </summary>
        public void ShowError(string text)
        {
            TextError.Text = text;
            TextError.Visibility = Visibility.Visible;
            BtnContinue.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Завершается по нажатию «Продолжить» или по истечении времени.
        /// </summary>
        public Task WaitForContinueAsync(TimeSpan timeout)
        {
            return Task.WhenAny(_continuePressed.Task, Task.Delay(timeout));
        }

        /// <summary>
        /// Закрывает окно; пользователь сам закрыть его не может, пока идёт обновление.
        /// </summary>
        public void ForceClose()
        {
            _canClose = true;
            this.Close();
        }

        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            _continuePressed.TrySetResult(true);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !_canClose;
        }
    }
}
