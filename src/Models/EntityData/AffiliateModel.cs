/*
 * A clinic branch, with only an identifier and a display name.
 */
using System;

namespace WinUI.Models.EntityData
{
    /// <summary>
    /// Филиал клиники.
    /// </summary>
    public class AffiliateModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
