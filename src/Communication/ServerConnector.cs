using Contracts.Responses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using WinUI.Models.EntityData;

namespace WinUI.Communication
{
    /// <summary>
    /// Обращения к серверу клиники (HTTP и JSON) по адресу App.ServerUrl от имени филиала App.CurrentAffiliateId.
    /// Методы синхронные: запрос выполняется в пуле потоков, поэтому вызов из потока окна не блокируется взаимно.
    /// </summary>
    public static class ServerConnector
    {
        private static HttpClient client;

        /// <summary>
        /// Создаёт клиент для текущего адреса сервера и филиала.
        /// </summary>
        public static void ResetClient()
        {
            client = new HttpClient { BaseAddress = new Uri(App.ServerUrl.TrimEnd('/') + "/") };
            client.DefaultRequestHeaders.Add("Affiliate-Id", App.CurrentAffiliateId.ToString());
        }

        public static List<AffiliateModel> GetAllAffiliates()
        {
            return Send<List<AffiliateModel>>(HttpMethod.Get, "affiliates", null);
        }

        public static UserLoginResult LoginUser(string login, string password)
        {
            return Send<UserLoginResult>(HttpMethod.Post, "users/login", new { Login = login, Password = password });
        }

        public static void ChangePassword(Guid userId, string password)
        {
            Send<object>(HttpMethod.Post, "users/" + userId + "/password", new { Password = password });
        }

        /// <summary>
        /// Строки таблицы филиала (doctors, diagnoses, pricelist, users).
        /// </summary>
        public static List<T> GetTable<T>(string table)
        {
            return Send<List<T>>(HttpMethod.Get, "tables/" + table, null);
        }

        /// <summary>
        /// Сохраняет таблицу филиала целиком: строки, которых нет в списке, удаляются.
        /// </summary>
        public static void SaveTable<T>(string table, List<T> rows)
        {
            Send<object>(HttpMethod.Put, "tables/" + table, rows);
        }

        private static T Send<T>(HttpMethod method, string path, object body)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, path);

            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            return Task.Run(async () =>
            {
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    string text = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                        throw new InvalidOperationException($"Сервер ответил: {(int)response.StatusCode} {text}");

                    return JsonConvert.DeserializeObject<T>(text);
                }
            }).GetAwaiter().GetResult();
        }
    }
}
