namespace WinUI.Services
{
    /// <summary>
    /// Найденное обновление: версия и адрес пакета.
    /// </summary>
    public class UpdateInfo
    {
        public string Version { get; set; }

        public string PackageUrl { get; set; }
    }
}
