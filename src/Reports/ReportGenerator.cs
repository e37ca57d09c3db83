namespace Reports.ReportGenerator
{
    /// <summary>
    /// Генератор отчётов; регистрируется в контейнере зависимостей при запуске.
    /// </summary>
    public interface IReportGenerator
    {
    }

    public class ReportGenerator : IReportGenerator
    {
    }
}
