/*
 * Shows modal message boxes with only an OK button, one with a warning icon and one with an
 * information icon; each call blocks until the user closes it.
 */
using System.Windows;

namespace WinUI.Utils
{
    /// <summary>
    /// Всплывающие сообщения пользователю.
    /// </summary>
    public static class PopupMessageManager
    {
        public static void Warning(string text)
        {
            MessageBox.Show(text, "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void Info(string text)
        {
            MessageBox.Show(text, "Информация", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
