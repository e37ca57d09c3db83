using System;

namespace WinUI.Services
{
    /// <summary>
    /// Ошибка обновления; сообщение показывается пользователю.
    /// </summary>
    public class UpdateException : Exception
    {
        public UpdateException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Сервер обновлений недоступен: приложение запускается без обновления.
    /// </summary>
    public class UpdateUnavailableException : UpdateException
    {
        public UpdateUnavailableException(string message) : base(message)
        {
        }
    }
}
