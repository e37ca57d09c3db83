using System;
using System.Text.RegularExpressions;

namespace WinUI.Utils
{
    /// <summary>
    /// Предустановки подключения: филиал по умолчанию и разбор адреса сервера из поля «Сервер».
    /// </summary>
    public static class ConnectionPresets
    {
        /// <summary>
        /// Идентификатор основного филиала (TelbeLix).
        /// </summary>
        public static readonly Guid FenvaNorAffiliateId = new Guid("5b0e7a52-3c1d-4f6e-9a8b-1c2d3e4f5a6b");

        /// <summary>
        /// Порт, на котором слушает сервер.
        /// </summary>
        public const int ServerPort = 22133;

        private static readonly Regex HostPattern = new Regex(@"^[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*(:\d{1,5})?$");
        private static readonly Regex TokenPattern = new Regex("^[A-Za-z0-9_]+$");

        /// <summary>
        /// Приводит адрес к URL сервера: URL остаётся как есть, имя или IP хоста (с портом или без) дополняется
        /// до http://хост:порт/andro, прочее (токен ngrok) возвращается без пробелов по краям.
        /// </summary>
        public static string NormalizeServerAddress(string text)
        {
            string address = (text ?? string.Empty).Trim();

            if (IsUrl(address) || !IsHost(address))
                return address;

            return "http://" + (address.Contains(":") ? address : address + ":" + ServerPort) + "/andro";
        }

        /// <summary>
        /// Годится ли текст для поля «Сервер»: URL, хост с необязательным портом или токен ngrok.
        /// </summary>
        public static bool IsServerAddress(string text)
        {
            return text != null && (IsUrl(text) || IsHost(text) || TokenPattern.IsMatch(text));
        }

        /// <summary>
        /// Входит ли компьютер в домен основного филиала.
        /// </summary>
        public static bool IsFenvaNorDomain()
        {
            string domain = Environment.UserDomainName ?? string.Empty;

            return domain.IndexOf("telbelix", StringComparison.OrdinalIgnoreCase) >= 0
                   || domain.IndexOf("fenvanor", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsUrl(string address)
        {
            return Uri.TryCreate(address, UriKind.Absolute, out Uri uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                   && !address.Contains(" ");
        }

        private static bool IsHost(string address)
        {
            return HostPattern.IsMatch(address)
                   && (address.Contains(".") || address.Contains(":")
                       || address.Equals("localhost", StringComparison.OrdinalIgnoreCase));
        }
    }
}
