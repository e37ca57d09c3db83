/*
 * Runs startup for the client: it fills the dependency container, carries user settings over once,
 * then checks for an update before any login happens. If an update is found, the package is
 * downloaded to a temp zip, the bootstrapper is refreshed from it and started with the zip path,
 * install folder, main exe name and current process id, and this process shuts down. Any update
 * failure still lets the installed version start. The static properties hold session state shared
 * by all windows (user, affiliate, server URL), which the login window later overwrites.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using NgrokApi;
using NLog;
using Reports.ReportGenerator;
using Ninject;
using Ninject.Modules;
using Nelibur.ObjectMapper;
using Contracts.Responses;
using System.Collections.Generic;
using WinUI.Models.EntityData;
using WinUI.Utils;
using WinUI.Windows;

namespace WinUI
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// One container for the whole process; its bindings are added by InitDependencies during
        /// OnStartup.
        /// </summary>
        private static readonly IKernel kernel = new StandardKernel();
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until the login window maps the server's user response into it after successful
        /// authentication.
        /// </summary>
        public static UserModel CurrentUser { get; set; }
        public static List<UserModel> Executors { get; set; }

        /// <summary>
        /// Филиал, выбранный при входе.
        /// </summary>
        public static Guid CurrentAffiliateId { get; set; } = ReadAffiliateFromSettings();

        public static IKernel Kernel => kernel;

        /// <summary>
        /// URL сервера. По умолчанию совпадает с адресом из конфиг-файлов, но может быть задан на экране входа.
        /// </summary>
        public static string ServerUrl { get; set; } = WinUI.Properties.Settings.Default.ServerUrl;

        public static MainWindow TheMainWindow { get; set; }

        /// <summary>
        /// Читает идентификатор филиала из параметра AffiliateId.
        /// Если он не задан – используется идентификатор филиала по умолчанию.
        /// </summary>
        private static Guid ReadAffiliateFromSettings()
        {
            // Any exception while reading the setting is logged and treated like an unset value.
            try
            {
                Guid configured = WinUI.Properties.Settings.Default.AffiliateId;
                // Guid.Empty means "not configured", so an unset or zeroed setting also falls
                // through to the default affiliate id.
                if (configured != Guid.Empty)
                    return configured;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Failed to read AffiliateId from config. Using default affiliate.", ex);
            }

            return ConnectionPresets.FenvaNorAffiliateId;
        }

        /// <summary>
        /// Получение URL сервера:
        /// - адрес в виде URL используется как есть;
        /// - иначе адрес считается токеном ngrok и разрешается в публичный адрес через ngrok API.
        /// </summary>
        public static async Task<string> ResolveServerUrlAsync(string address)
        {
            // The normalized text decides the branch: a well-formed absolute URI is returned
            // unchanged, anything else is used as an ngrok API key.
            string normalized = ConnectionPresets.NormalizeServerAddress(address);

            if (Uri.IsWellFormedUriString(normalized, UriKind.Absolute))
                return normalized;

            Ngrok api = new Ngrok(normalized, "https://api.ngrok.com");

            // Tunnels are read as an async stream and the first whose forward target ends with ":"
            // plus the server port wins; its public URL P becomes P + "/andro".
            await foreach (var tunnel in api.Tunnels.List())
            {
                if (tunnel.ForwardsTo.EndsWith(":" + ConnectionPresets.ServerPort))
                    return tunnel.PublicUrl + "/andro";
            }

            // Reached when the account has no tunnels or none forwards to the server port; callers
            // catch this and keep or request another address.
            throw new InvalidOperationException("Не удалось определить адрес сервера. Проверьте адрес или токен ngrok.");
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            // Attached first so exceptions during the rest of startup are logged; the handler only
            // logs and does not keep the process alive.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            InitDependencies();

            logger.Debug("AndrologyWin Starts!");

            try
            {
                // The flag is false whenever the settings start from defaults, so Upgrade copies
                // the previous values once and saving the flag stops it from repeating.
                if (!WinUI.Properties.Settings.Default.SettingsUpgraded)
                {
                    WinUI.Properties.Settings.Default.Upgrade();
                    WinUI.Properties.Settings.Default.SettingsUpgraded = true;
                    WinUI.Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Failed to carry over user settings from the previous version.", ex);
            }

            // Shown before the check so the user sees progress; every branch below either closes
            // it or shuts the application down.
            UpdateWindow updateWindow = new UpdateWindow();
            updateWindow.Show();

            try
            {
                // A null result means no update is available.
                Services.UpdateInfo update = await Services.UpdateChecker.CheckAsync();

                if (update != null)
                {
                    logger.Debug($"Update available: {update.Version}. Downloading...");
                    updateWindow.SetStatus($"Найдено обновление {update.Version}. Загрузка...");

                    // Created on the UI thread, so the download's percent reports are raised there
                    // and may update the window directly.
                    Progress<int> progress = new Progress<int>(percent => updateWindow.SetProgress(percent));
                    string zipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "andrology-" + update.Version + ".zip");

                    await Services.UpdateChecker.DownloadAsync(update, zipPath, progress);

                    string updaterPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdaterExe);

                    // A missing bootstrapper throws UpdateException, which the general catch below
                    // shows to the user with its own message.
                    if (!System.IO.File.Exists(updaterPath))
                    {
                        throw new Services.UpdateException(
                            $"Не найден модуль обновления ({UpdaterExe}).");
                    }

                    // Runs before launch so the bootstrapper that installs the package is the one
                    // shipped in it; if that fails, the installed one is used.
                    UpdateBootstrapperFromPackage(zipPath, updaterPath);

                    updateWindow.SetStatus("Установка обновления...");

                    // A trailing backslash inside quotes ("dir\") would escape the closing quote
                    // in Windows argument parsing, so it is trimmed.
                    string installDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
                    // The paths are quoted because they may contain spaces; the process id is the
                    // fourth, unquoted argument.
                    string arguments = $"\"{zipPath}\" \"{installDir}\" \"{MainExe}\" {System.Diagnostics.Process.GetCurrentProcess().Id}";

                    System.Diagnostics.Process.Start(updaterPath, arguments);

                    // Returning here skips base.OnStartup and server URL resolution, since this
                    // process is about to exit.
                    Shutdown();
                    return;
                }

                updateWindow.ForceClose();
            }
            catch (Services.UpdateUnavailableException ex)
            {
                // An unreachable update server is only a warning; the user sees no error.
                logger.Warn($"Update server unavailable: {ex.Message} Starting the installed version.");
                updateWindow.ForceClose();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Automatic update failed. Starting the installed version.", ex);

                // Only UpdateException messages are shown as they are; any other failure gets a
                // generic text.
                string humanMessage = ex is Services.UpdateException updateError
                    ? $"Ошибка обновления: {updateError.Message}"
                    : "Ошибка обновления: не удалось установить обновление.";

                // Ошибка обновления не должна блокировать вход в программу: пользователь может продолжить работу
                // текущей версией.
                updateWindow.SetStatus("Приложение будет запущено без обновления.");
                updateWindow.ShowError(humanMessage);
                await updateWindow.WaitForContinueAsync(TimeSpan.FromSeconds(8));
                updateWindow.ForceClose();
            }

            // Reached only when the update step finished without shutting down.
            base.OnStartup(e);

            try
            {
                // On failure ServerUrl keeps its value from settings; the login window resolves
                // its own address again.
                App.ServerUrl = await ResolveServerUrlAsync(WinUI.Properties.Settings.Default.ServerUrl);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Failed to resolve server URL from config. It will be requested in the login window.", ex);
            }
        }


        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            logger.Error(e.ExceptionObject);
        }

        /// <summary>
        /// Used both to find the bootstrapper next to the running exe and as the entry name at the
        /// package root.
        /// </summary>
        private const string UpdaterExe = "ClientBootstrapper.exe";
        private const string MainExe = "WinUI.exe";

        /// <summary>
        /// Обновляет загрузчик обновлений из пакета, чтобы загрузчик входил в автоматическое обновление.
        /// </summary>
        private static void UpdateBootstrapperFromPackage(string zipPath, string oldUpdaterPath)
        {
            try
            {
                // GetEntry with a bare file name matches only an entry at the archive root.
                using (var archive = ZipFile.OpenRead(zipPath))
                {
                    var entry = archive.GetEntry(UpdaterExe);

                    if (entry == null)
                    {
                        logger.Debug("Package does not contain ClientBootstrapper.exe; keeping the installed bootstrapper.");
                        return;
                    }

                    // Extracting to a ".new" sibling first means a failed extraction leaves the
                    // installed bootstrapper as it was.
                    string staged = oldUpdaterPath + ".new";
                    entry.ExtractToFile(staged, overwrite: true);

                    System.IO.File.Copy(staged, oldUpdaterPath, overwrite: true);
                    System.IO.File.Delete(staged);

                    logger.Debug("Bootstrapper updated from the package.");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller goes on to start whichever bootstrapper is
                // on disk.
                logger.ErrorException("Failed to update the bootstrapper from the package. Keeping the installed one.", ex);
            }
        }

        private void InitDependencies()
        {
            // Bound as a constant, so every resolution returns this same instance.
            kernel.Bind<IReportGenerator>().ToConstant(new ReportGenerator());
            // This mapping is needed by the login window, which maps the server's user response to
            // UserModel after authentication.
            TinyMapper.Bind<UserResponse, UserModel>();
        }
    }
}
