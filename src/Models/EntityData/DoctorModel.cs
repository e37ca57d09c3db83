using System;

namespace WinUI.Models.EntityData
{
    /// <summary>
    /// Врач из справочника филиала.
    /// </summary>
    public class DoctorModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
