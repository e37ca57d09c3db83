using System;

namespace WinUI.Models.EntityData
{
    /// <summary>
    /// Пользователь программы (пароль хранится только на сервере).
    /// </summary>
    public class UserModel
    {
        public Guid Id { get; set; }

        public string Login { get; set; }

        public string Name { get; set; }
    }
}
