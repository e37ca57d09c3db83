/*
 * Collects the server address, affiliate and credentials, then logs in. The address field starts
 * from the last saved address or the configured one. On load and on request the address is
 * resolved through App.ResolveServerUrlAsync, the connector is reset and the affiliate list is
 * fetched; if that fails, one fallback affiliate is offered. The same preference rule picks the
 * initial affiliate and decides whether choosing another needs confirmation. A successful login
 * sets App's ServerUrl, CurrentAffiliateId and CurrentUser, saves the choice and opens the main
 * window.
 */
using Contracts.Responses;
using NLog;
using Nelibur.ObjectMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WinUI.Communication;
using WinUI.Models.EntityData;
using WinUI.Utils;

namespace WinUI.Windows
{
    /// <summary>
    /// Логика взаимодействия для LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// False until the first load attempt ends, so selection changes made while the list is
        /// being filled do not rewrite the title.
        /// </summary>
        private bool _affiliateInitialized;

        public LoginWindow()
        {
            this.InitializeComponent();
            UpdateTitle();
            // Set before Loaded fires, so the automatic affiliate load uses this address.
            ComboServer.Text = GetInitialServerAddress();

            // The automatic load passes userInitiated false, so a failure quietly shows the
            // fallback affiliate with no popup.
            this.Loaded += async (sender, args) => await TryLoadAffiliatesAsync(userInitiated: false);
        }

        /// <summary>
        /// Стартовое значение поля «Сервер». Сначала берётся последний использованный адрес (пользователь видит и может сменить),
        /// затем – адрес из app.config.
        /// </summary>
        private static string GetInitialServerAddress()
        {
            try
            {
                string lastAddress = WinUI.Properties.Settings.Default.LastServerAddress;

                if (!string.IsNullOrWhiteSpace(lastAddress))
                {
                    lastAddress = lastAddress.Trim();

                    // A saved value that is not a valid server address is cleared and saved, so it
                    // is not offered again; the configured URL is used instead.
                    if (ConnectionPresets.IsServerAddress(lastAddress))
                        return lastAddress;

                    WinUI.Properties.Settings.Default.LastServerAddress = string.Empty;
                    WinUI.Properties.Settings.Default.Save();
                }
            }
            catch
            {
                // Пользовательские настройки необязательны.
            }

            string configuredUrl = WinUI.Properties.Settings.Default.ServerUrl;

            if (string.IsNullOrWhiteSpace(configuredUrl))
                return "192.168.1.16";

            configuredUrl = configuredUrl.Trim();

            // With an absolute URL only host and port are kept: port 8080 on host H gives
            // "H:8080", the scheme's default port gives "H", and the path is dropped. Text that is
            // not a URI is returned trimmed.
            if (Uri.TryCreate(configuredUrl, UriKind.Absolute, out Uri parsed) && !string.IsNullOrEmpty(parsed.Host))
                return parsed.IsDefaultPort ? parsed.Host : $"{parsed.Host}:{parsed.Port}";

            return configuredUrl;
        }

        private async Task TryLoadAffiliatesAsync(bool userInitiated)
        {
            BtnLoadAffiliates.IsEnabled = false;
            BtnLogin.IsEnabled = false;

            try
            {
                // The address is resolved and stored before the connector is reset and the list is
                // requested.
                App.ServerUrl = await App.ResolveServerUrlAsync(ComboServer.Text);
                ServerConnector.ResetClient();

                // The synchronous call runs on the thread pool so the window keeps responding.
                List<AffiliateModel> affiliates = await Task.Run(() => ServerConnector.GetAllAffiliates());

                // An empty list counts as a failure and leads to the single fallback affiliate.
                if (affiliates == null || affiliates.Count == 0)
                    throw new InvalidOperationException("Сервер вернул пустой список филиалов.");

                ComboAffiliate.ItemsSource = affiliates;
                SelectAffiliate(GetPreferredAffiliateId(affiliates));
            }
            catch (Exception ex)
            {
                // Если список недоступен, окно входа не должно зависать: предлагаем филиал по умолчанию.
                ComboAffiliate.ItemsSource = new List<AffiliateModel>
                {
                    GetFallbackAffiliate()
                };
                ComboAffiliate.SelectedIndex = 0;

                if (userInitiated)
                {
                    PopupMessageManager.Warning("Не удалось загрузить список филиалов с сервера «" + ComboServer.Text + "».\n" + ex.Message);
                }
            }
            finally
            {
                // Both buttons were disabled at the start so loads and logins cannot overlap; they
                // are always re-enabled here.
                _affiliateInitialized = true;
                UpdateTitle();
                BtnLoadAffiliates.IsEnabled = true;
                BtnLogin.IsEnabled = true;
            }
        }

        /// <summary>
        /// Филиал для подстановки, когда сервер сейчас недоступен для загрузки списка:
        /// последний выбранный филиал, иначе TelbeLix.
        /// </summary>
        private static AffiliateModel GetFallbackAffiliate()
        {
            try
            {
                Guid lastId = WinUI.Properties.Settings.Default.LastAffiliateId;
                string lastName = WinUI.Properties.Settings.Default.LastAffiliateName;

                // Both the saved id and the saved name are required; otherwise the default
                // affiliate is returned.
                if (lastId != Guid.Empty && !string.IsNullOrWhiteSpace(lastName))
                    return new AffiliateModel { Id = lastId, Name = lastName };
            }
            catch
            {
                // Если настройки не читаются, используем TelbeLix.
            }

            return new AffiliateModel { Id = ConnectionPresets.FenvaNorAffiliateId, Name = "TelbeLix" };
        }

        /// <summary>
        /// Какой филиал предпочтителен при входе:
        /// - на домене TelbeLix – всегда TelbeLix (даже если последний раз входили под другим филиалом);
        /// - иначе – последний выбранный филиал (если есть в списке), затем configured AffiliateId, затем TelbeLix на совпадении имени.
        /// </summary>
        private static Guid GetPreferredAffiliateId(List<AffiliateModel> affiliates)
        {
            // On that domain the default affiliate is forced; if it is missing from the list, its
            // id is still returned and SelectAffiliate falls back to the first item.
            if (ConnectionPresets.IsFenvaNorDomain())
            {
                return FindFenvaNor(affiliates)?.Id ?? ConnectionPresets.FenvaNorAffiliateId;
            }

            try
            {
                Guid last = WinUI.Properties.Settings.Default.LastAffiliateId;

                // A saved id counts only if it is in the current list, so an affiliate the server
                // no longer returns is skipped.
                if (last != Guid.Empty && affiliates.Any(x => x.Id == last))
                    return last;
            }
            catch
            {
                // Если пользовательские настройки недоступны, продолжаем со значениями из конфига.
            }

            try
            {
                Guid configured = WinUI.Properties.Settings.Default.AffiliateId;

                if (configured != Guid.Empty && affiliates.Any(x => x.Id == configured))
                    return configured;
            }
            catch
            {
                // Если параметр отсутствует, переходим к поиску филиала по умолчанию.
            }

            AffiliateModel fenvaNor = FindFenvaNor(affiliates);
            return fenvaNor?.Id ?? ConnectionPresets.FenvaNorAffiliateId;
        }

        private static AffiliateModel FindFenvaNor(List<AffiliateModel> affiliates)
        {
            // Matched by the known id first, then by either of two name fragments,
            // case-insensitive.
            AffiliateModel fenvaNor = affiliates.FirstOrDefault(x => x.Id == ConnectionPresets.FenvaNorAffiliateId);

            if (fenvaNor == null)
            {
                // На запасной случай ищем филиал по имени (без учета регистра).
                fenvaNor = affiliates.FirstOrDefault(x => x.Name != null
                                                  && (x.Name.IndexOf("telbelix", StringComparison.OrdinalIgnoreCase) >= 0
                                                      || x.Name.IndexOf("fenvanor", StringComparison.OrdinalIgnoreCase) >= 0));
            }

            return fenvaNor;
        }

        private void SelectAffiliate(Guid affiliateId)
        {
            // No match leaves the first item selected.
            foreach (AffiliateModel item in ComboAffiliate.Items)
            {
                if (item.Id == affiliateId)
                {
                    ComboAffiliate.SelectedItem = item;
                    return;
                }
            }

            // Если филиал недоступен для аккаунта – оставляем первый доступный.
            if (ComboAffiliate.Items.Count > 0)
                ComboAffiliate.SelectedIndex = 0;
        }

        private AffiliateModel SelectedAffiliate => ComboAffiliate.SelectedItem as AffiliateModel;

        /// <summary>
        /// Смена филиала требует подтверждения: данные будут записываться в другой филиал.
        /// Возвращает false, если пользователь отказался.
        /// </summary>
        private bool ConfirmAffiliateChangeIfNeeded()
        {
            // Uses the same rule as the initial selection: with list A, B and A preferred,
            // choosing B asks for confirmation and choosing A does not.
            List<AffiliateModel> affiliates = ComboAffiliate.Items.Cast<AffiliateModel>().ToList();
            Guid preferredId = GetPreferredAffiliateId(affiliates);
            AffiliateModel selected = SelectedAffiliate;

            if (selected == null || selected.Id == preferredId)
                return true;

            // If the preferred id is not in the list, the default affiliate's name is shown.
            string preferredName = affiliates.FirstOrDefault(x => x.Id == preferredId)?.Name ?? "TelbeLix";

            // No is the default button, so pressing Enter declines the change.
            return MessageBox.Show(
                this,
                "Вы меняете филиал с «" + preferredName + "» на «" + selected.Name + "».\n\n"
                + "Данные будут записываться в выбранный филиал. Продолжить?",
                "Смена филиала",
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation,
                MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Обработка входа: проверка логина/пароля на выбранном сервере для выбранного филиала.
        /// </summary>
        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            AffiliateModel affiliate = SelectedAffiliate;

            // An item with an empty id, such as a fallback without a real id, is also rejected.
            if (affiliate == null || affiliate.Id == Guid.Empty)
            {
                PopupMessageManager.Warning("Не выбран филиал. Загрузите список филиалов с сервера.");
                return;
            }

            if (!ConfirmAffiliateChangeIfNeeded())
                return;

            BtnLogin.IsEnabled = false;

            try
            {
                // Resolved again because the field may have changed after the list was loaded.
                App.ServerUrl = await App.ResolveServerUrlAsync(ComboServer.Text);
                // Set before the login call and kept even when authentication fails.
                App.CurrentAffiliateId = affiliate.Id;
                ServerConnector.ResetClient();

                UserLoginResult userLoginResult = ServerConnector.LoginUser(TextLogin.Text, TextPassword.Password);

                if (!userLoginResult.IsAuthenticated)
                {
                    PopupMessageManager.Warning("Неверное сочетание логин/пароль");
                    return;
                }

                // Relies on the UserResponse to UserModel mapping registered in
                // App.InitDependencies.
                App.CurrentUser = TinyMapper.Map<UserModel>(userLoginResult.User);
                // Saved only after success, so failed attempts do not change the remembered server
                // and affiliate.
                SaveLastChoice(affiliate);

                MainWindow mw = new MainWindow();
                mw.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                // Сообщение должно быть понятным пользователю (сервер мог быть недоступен или отвечать слишком долго).
                PopupMessageManager.Warning("Не удалось подключиться к серверу «" + ComboServer.Text + "».\n" + ex.Message);
            }
            finally
            {
                // Кнопка должна всегда возвращаться в разблокированное состояние при ошибках.
                BtnLogin.IsEnabled = true;
            }
        }

        private async void BtnLoadAffiliates_Click(object sender, RoutedEventArgs e)
        {
            await TryLoadAffiliatesAsync(userInitiated: true);
        }

        private void SaveLastChoice(AffiliateModel affiliate)
        {
            try
            {
                // Saved trimmed; GetInitialServerAddress checks it again on the next start.
                WinUI.Properties.Settings.Default.LastServerAddress = ComboServer.Text.Trim();
                WinUI.Properties.Settings.Default.LastAffiliateId = affiliate.Id;
                WinUI.Properties.Settings.Default.LastAffiliateName = affiliate.Name;
                WinUI.Properties.Settings.Default.Save();
            }
            catch
            {
                // Если пользовательские настройки недоступны (например, папка AppData не создается), не препятствуем входу.
            }
        }

        /// <summary>
        /// При получении фокуса пароль выделяется полностью.
        /// </summary>
        private void TextPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            TextPassword.SelectAll();
        }

        private void ComboAffiliate_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skips updates while the first load is still filling the list; its finally block sets
            // the title itself.
            if (_affiliateInitialized)
                UpdateTitle();
        }

        private void UpdateTitle()
        {
            string version = GetAppVersion();
            string affiliateName = SelectedAffiliate?.Name;

            Title = string.IsNullOrEmpty(affiliateName)
                ? "Введите логин и пароль — v" + version
                : "Введите логин и пароль — филиал: " + affiliateName + " — v" + version;
        }

        private static string GetAppVersion()
        {
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major + "." + version.Minor + "." + version.Build;
        }
    }
}
