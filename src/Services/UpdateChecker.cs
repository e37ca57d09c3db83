/*
 * Reads a JSON manifest from the UpdateUrl setting and downloads the package it names. CheckAsync
 * fetches the manifest and resolves PackageUrl against the manifest's own address. It returns the
 * update only if its Version is newer than this assembly's. DownloadAsync streams that package to
 * a file and reports percent. An unreachable manifest server gives UpdateUnavailableException,
 * while a bad manifest or a failed download gives UpdateException, so callers can tell them apart.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace WinUI.Services
{
    /// <summary>
    /// Проверка и загрузка обновлений по описанию (JSON с полями Version и PackageUrl) из настройки UpdateUrl.
    /// </summary>
    public static class UpdateChecker
    {
        /// <summary>
        /// One shared client; the 15-second timeout surfaces as TaskCanceledException, which is
        /// caught below.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Возвращает обновление, если его версия новее установленной, иначе null.
        /// </summary>
        public static async Task<UpdateInfo> CheckAsync()
        {
            // A malformed UpdateUrl throws UriFormatException here, outside both try blocks.
            Uri manifestUrl = new Uri(WinUI.Properties.Settings.Default.UpdateUrl);
            string text;

            try
            {
                using (HttpResponseMessage response = await client.GetAsync(manifestUrl))
                {
                    response.EnsureSuccessStatusCode();
                    text = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                throw new UpdateUnavailableException($"Сервер обновлений {manifestUrl} недоступен: {ex.Message}");
            }

            try
            {
                UpdateInfo update = JsonConvert.DeserializeObject<UpdateInfo>(text);
                update.PackageUrl = new Uri(manifestUrl, update.PackageUrl).ToString();

                // Versions compare component by component, and a missing component counts lower,
                // so "1.2" is older than 1.2.0.0. A "null" manifest or a bad version string throws
                // and is wrapped below.
                return new Version(update.Version) > typeof(UpdateChecker).Assembly.GetName().Version ? update : null;
            }
            catch (Exception ex)
            {
                throw new UpdateException("не удалось прочитать описание обновления (" + ex.Message + ").");
            }
        }

        /// <summary>
        /// Загружает пакет обновления в файл path, сообщая ход загрузки в процентах.
        /// </summary>
        public static async Task DownloadAsync(UpdateInfo update, string path, IProgress<int> progress)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(update.PackageUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    // A null or zero length skips the loop's percentages, so only the final 100 is
                    // reported.
                    long? total = response.Content.Headers.ContentLength;

                    using (Stream input = await response.Content.ReadAsStreamAsync())
                    using (FileStream output = File.Create(path))
                    {
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        int read;

                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read);
                            done += read;

                            // Example: after 81920 of 200000 bytes, 81920*100/200000 reports 40.
                            if (total > 0)
                                progress.Report((int)(done * 100 / total));
                        }
                    }
                }

                // Reported after the file is closed, so 100 means the package is fully written.
                progress.Report(100);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is IOException)
            {
                // Other exceptions, such as UnauthorizedAccessException from File.Create, pass
                // through unwrapped.
                throw new UpdateException("не удалось загрузить пакет обновления (" + ex.Message + ").");
            }
        }
    }
}
