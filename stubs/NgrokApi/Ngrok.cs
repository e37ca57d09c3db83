// Замена клиентской библиотеки NgrokApi, которой нет в доступном реестре пакетов.
// Содержит только то, что вызывает App: список туннелей через API ngrok (GET {baseUrl}/tunnels).
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace NgrokApi
{
    public class Ngrok
    {
        public Ngrok(string apiKey, string baseUrl)
        {
            Tunnels = new Tunnels(apiKey, baseUrl);
        }

        public Tunnels Tunnels { get; }
    }

    public class Tunnels
    {
        private readonly string _apiKey;
        private readonly string _baseUrl;

        public Tunnels(string apiKey, string baseUrl)
        {
            _apiKey = apiKey;
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// Все туннели учётной записи, страница за страницей (по next_page_uri).
        /// </summary>
        public async IAsyncEnumerable<Tunnel> List()
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _apiKey);
                client.DefaultRequestHeaders.Add("Ngrok-Version", "2");
                string uri = _baseUrl.TrimEnd('/') + "/tunnels";

                while (!string.IsNullOrEmpty(uri))
                {
                    JObject page = JObject.Parse(await client.GetStringAsync(uri));

                    foreach (JToken tunnel in page["tunnels"])
                        yield return new Tunnel { ForwardsTo = (string)tunnel["forwards_to"], PublicUrl = (string)tunnel["public_url"] };

                    uri = (string)page["next_page_uri"];
                }
            }
        }
    }

    public class Tunnel
    {
        public string ForwardsTo { get; set; }

        public string PublicUrl { get; set; }
    }
}
