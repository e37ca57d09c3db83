using System;

namespace Contracts.Responses
{
    /// <summary>
    /// Ответ сервера на попытку входа.
    /// </summary>
    public class UserLoginResult
    {
        public bool IsAuthenticated { get; set; }

        public UserResponse User { get; set; }
    }

    /// <summary>
    /// Пользователь в том виде, в каком его передаёт сервер.
    /// </summary>
    public class UserResponse
    {
        public Guid Id { get; set; }

        public string Login { get; set; }

        public string Name { get; set; }
    }
}
