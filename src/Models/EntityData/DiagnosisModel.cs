using System;

namespace WinUI.Models.EntityData
{
    /// <summary>
    /// Диагноз из справочника филиала.
    /// </summary>
    public class DiagnosisModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
